/*
 * Declares the COM dispatch interface for the MaxIm camera, where each member is bound by its
 * DispId, so those numbers must match the COM object. In the shown code only NumX and NumY are
 * read, by Main, which multiplies each by the solver's pixel size and divides by 3600 to get the
 * field width and height in degrees.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MaxIm
{
	[ComImport]
	[Guid("26819E04-F8BA-11D2-AA9C-444553540000")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeIdentifier]
	public interface ICCDCamera
	{
		[DispId(4)]
		short BinX { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(4)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(4)] set; }
		[DispId(5)]
		short BinY { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(5)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(5)] set; }
		[DispId(8)]
		short NumX { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(8)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(8)] set; }
		[DispId(9)]
		short NumY { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(9)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(9)] set; }
		[DispId(10)]
		bool LinkEnabled { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(10)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(10)] set; }
		[DispId(19)]
		bool ImageReady { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(19)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(19)] set; }
		/// <summary>
		/// PreserveSig makes the declared bool the call's result instead of turning a failing
		/// HRESULT into an exception.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(39)]
		bool SaveImage([MarshalAs(UnmanagedType.Struct)] object FilePath);
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(40)]
		bool Expose(double Duration, short Light, [Optional] [MarshalAs(UnmanagedType.Struct)] object Filter);
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(48)]
		void Calibrate();
	}
}
