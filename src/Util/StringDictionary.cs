using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace LDeviceInstaller.Util
{
    /// <summary>
    /// The localized strings of coreui.xml: &lt;StringDictionary&gt;&lt;Strings&gt; holding one
    /// &lt;String Key="..."&gt; element a string.
    /// </summary>
    public class StringDictionary
    {
        [XmlArray("Strings")]
        [XmlArrayItem("String")]
        public List<StringDictionaryElement> Strings { get; set; } = new List<StringDictionaryElement>();

        /// <summary>
        /// The text stored under key, or fallback when no string has that key.
        /// </summary>
        public string GetText(string key, string fallback)
        {
            StringDictionaryElement element = Strings.FirstOrDefault(s => s.Key == key);
            return element != null && element.Text != null ? element.Text : fallback;
        }
    }
}
