using System.IO;
using System.Xml.Serialization;

namespace LDeviceInstaller.Util
{
    /// <summary>
    /// Reads a model of type T from an XML file found in one of several folders.
    /// </summary>
    public static class ModelFactory<T> where T : class
    {
        /// <summary>
        /// Reads name + ".xml" from the first listed folder that has that file, and reports that
        /// folder in directory. When no folder has it, the result is null and directory is empty.
        /// </summary>
        public static T CreateModel(string name, out string directory, params string[] folders)
        {
            foreach (string folder in folders)
            {
                string file = Path.Combine(folder, name + ".xml");
                if (File.Exists(file))
                {
                    directory = folder;
                    using (FileStream stream = File.OpenRead(file))
                    {
                        return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                    }
                }
            }

            directory = "";
            return null;
        }
    }
}
