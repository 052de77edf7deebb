/*
 * Integer codes for star catalog choices, marked so COM type equivalence can match this enum
 * across interop.
 */
using System;
using System.Runtime.InteropServices;

namespace PinPoint
{
    [Guid("9B7024EA-BD35-11D2-8EE4-0080C70A9C3D")]
    [TypeIdentifier("9b7024e0-bd35-11d2-8ee4-0080c70a9c3d", "PinPoint.CatalogType")]
    public enum CatalogType
    {
        /// <summary>
        /// -1 sits outside the contiguous 0–11 range and marks no catalog.
        /// </summary>
        ppNone = -1,
        ppGuideStar = 0,
        ppUSNO_SA = 1,
        ppUSNO_ACT = 2,
        ppGSC_ACT = 3,
        ppTycho2 = 4,
        ppUSNO_A = 5,
        ppUCAC2 = 6,
        ppUSNO_B = 7,
        ppUSNO_B_NET = 8,
        ppNOMAD_NET = 9,
        ppUCAC3 = 10,
        ppUCAC4 = 11,
    }
}
