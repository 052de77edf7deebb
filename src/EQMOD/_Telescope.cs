using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace EQMOD
{
	/// <summary>
	/// COM interface for the telescope driver; calls are dispatched by DispId, so those numbers
	/// must match the server's.
	/// </summary>
	[ComImport]
	[Guid("28BD334B-02B8-422E-AA01-E7743ACB5775")]
	[TypeIdentifier]
	public interface _Telescope
	{
		// Summary:
		//     Version of this interface.
		[DispId(1745027175)]
		string DriverVersion { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1745027175)] [return: MarshalAs(UnmanagedType.BStr)] get; }
		//
		// Summary:
		//     The equatorial coordinate system used by this telescope.
		//
		// Returns:
		//     Type of 'EquatorialSystem'.
		[DispId(1745027174)]
		ASCOM.Interface.EquatorialCoordinateType EquatorialSystem { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1745027174)] get; }

		// Summary:
		//     Move the telescope to the given local horizontal coordinates, return when slew
		//     is complete
		//
		// Parameters:
		//   Azimuth:
		//     Type of 'Azimuth'.
		//
		//   altitude:
		//     Type of 'altitude'.
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809464)]
		void SlewToAltAz([In] double Azimuth, [In] double altitude);
		/// <summary>
		/// Altitude is spelled in lower case here.
		/// </summary>
		[DispId(1745027166)]
		double altitude { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1745027166)] get; }
		[DispId(1745027163)]
		double Azimuth { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1745027163)] get; }
		//
		// Summary:
		//     Indicates whether the telescope can be synched to equitorial coordinates.
		//
		// Returns:
		//     Type of 'CanSync'.
		[DispId(1745027156)]
		bool CanSync { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1745027156)] get; }
		//
		// Summary:
		//     Connect to or disconnect from the driver.
		//
		// Returns:
		//     Type of 'Connected'.
		[DispId(1745027153)]
		bool Connected { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1745027153)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1745027153)] set; }
		[DispId(1745027152)]
		double Declination { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1745027152)] get; }
		//
		// Summary:
		//     Long TelescopeDriver_Description.
		//
		// Returns:
		//     Type of 'Description'.
		[DispId(1745027150)]
		string Description { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1745027150)] [return: MarshalAs(UnmanagedType.BStr)] get; }
		//
		// Summary:
		//     Short Telescope Driver Description.
		//
		// Returns:
		//     Type of 'DriverInfo'.
		[DispId(1745027149)]
		string DriverInfo { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1745027149)] [return: MarshalAs(UnmanagedType.BStr)] get; }
		/// <summary>
		/// RightAscension and Declination are read-only; changing position goes through
		/// SlewToCoordinates or SyncToCoordinates.
		/// </summary>
		[DispId(1745027146)]
		double RightAscension { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1745027146)] get; }
		//
		// Summary:
		//     True if telescope is still executing a slew.
		//
		// Returns:
		//     Type of 'Slewing'.
		[DispId(1745027140)]
		bool Slewing { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1745027140)] get; }
		//
		// Summary:
		//     Indicates whether telescope is currently tracking.
		//
		// Returns:
		//     Type of 'Tracking'.
		[DispId(1745027136)]
		bool Tracking { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1745027136)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1745027136)] set; }
		//
		// Summary:
		//     Move the telescope to the given equatorial coordinates, return when slew is
		//     complete.
		//
		// Parameters:
		//   RightAscension:
		//     Type of 'RightAscension'.
		//
		//   Declination:
		//     Type of 'Declination'.
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809478)]
		void SlewToCoordinates([In] double RightAscension, [In] double Declination);
		//
		// Summary:
		//     Move the local horizontal coordinates of the telescopes current telescope position
		//     Make those coordinates agree with the given equatorial coordinates.
		//
		// Parameters:
		//   RightAscension:
		//     Type of 'RightAscension'.
		//
		//   Declination:
		//     Type of 'Declination'.
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809482)]
		void SyncToCoordinates([In] double RightAscension, [In] double Declination);
	}
}
