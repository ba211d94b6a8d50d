/*
 * Code-behind partial class for a resource dictionary, with no logic of its own.
 */
using System.Windows;

namespace LDeviceInstaller.Resources
{
    public partial class VisualReferences : ResourceDictionary
    {
        /// <summary>
        /// The constructor body is empty and sets nothing up.
        /// </summary>
        public VisualReferences()
        {
        }
    }
}
