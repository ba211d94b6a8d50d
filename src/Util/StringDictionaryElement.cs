using System.Xml.Serialization;

namespace LDeviceInstaller.Util
{
    /// <summary>
    /// One string of coreui.xml: &lt;String Key="..."&gt;text&lt;/String&gt;.
    /// </summary>
    public class StringDictionaryElement
    {
        [XmlAttribute]
        public string Key { get; set; }

        [XmlText]
        public string Text { get; set; }
    }
}
