using System.Globalization;

namespace LDeviceInstaller.Util
{
    /// <summary>
    /// The culture codes that name the Strings folders: FullNameCode such as "ja-JP" and
    /// LanguageCode such as "ja".
    /// </summary>
    public class CultureObject
    {
        public string FullNameCode { get; private set; }
        public string LanguageCode { get; private set; }

        public CultureObject(CultureInfo culture)
        {
            FullNameCode = culture.Name;
            LanguageCode = culture.TwoLetterISOLanguageName;
        }
    }
}
