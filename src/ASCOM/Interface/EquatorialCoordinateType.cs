using System.Runtime.InteropServices;

namespace ASCOM.Interface
{
	// Summary:
	//     Coordinates supported by the telescope
	[Guid("135265BA-25AC-4F43-95E5-80D0171E48FA")]
	[TypeIdentifier("76618f90-032f-4424-a680-802467a55742", "ASCOM.Interface.EquatorialCoordinateType")]
	public enum EquatorialCoordinateType
	{
		// Summary:
		//     Custom or unknown equinox and/or reference frame.
		equOther = 0,
		//
		// Summary:
		//     Topocentric coordinates. Coordinates of the object as they are seen by the
		//     observer at their current location on Earth. This is the most common coordinate
		//     type for amateur telescopes.
		equLocalTopocentric = 1,
		//
		// Summary:
		//     J2000 equator/equinox. Synchronised to the J2000 standard equinox and ICRS
		//     reference frame. Most newer star atlases and charts (other than those explicitly
		//     interial co-ordinate systems) are based on this standard.
		equJ2000 = 2,
		//
		// Summary:
		//     J2050 equator/equinox. Synchronised to the J2050 standard equinox and ICRS
		//     reference frame. This is a proposed standard for future charts
		equJ2050 = 3,
		//
		// Summary:
		//     B1950 equator/equinox. Synchronised to the B1950 standard equinox and FK4
		//     reference frame. Older atlases and charts are based on this standard. Where
		//     possible it is suggested that new implementations choose a more global standard.
		equB1950 = 4
	}
}
