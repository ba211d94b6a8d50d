using System.Globalization;

namespace LDeviceInstaller.Util
{
    /// <summary>
    /// The culture of this application, taken once from the user's UI culture.
    /// </summary>
    public class CultureHelper
    {
        private static readonly CultureHelper _instance = new CultureHelper();

        public static CultureHelper Instance
        {
            get { return _instance; }
        }

        public CultureObject CultureObject { get; private set; }

        private CultureHelper()
        {
            CultureObject = new CultureObject(CultureInfo.CurrentUICulture);
        }
    }
}
