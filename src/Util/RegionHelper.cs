using System.Runtime.InteropServices;

namespace LDeviceInstaller.Util
{
    /// <summary>
    /// The user's region as Windows records it.
    /// </summary>
    public static class RegionHelper
    {
        // GEOCLASS_NATION: the geographical id of the user's country or region.
        private const int GEOCLASS_NATION = 16;

        [DllImport("kernel32.dll")]
        private static extern int GetUserGeoID(int geoClass);

        /// <summary>
        /// The geographical id of the user's country or region, as set in the Windows region
        /// settings.
        /// </summary>
        public static int GetUserGeoId()
        {
            return GetUserGeoID(GEOCLASS_NATION);
        }
    }
}
