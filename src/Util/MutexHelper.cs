using System.Collections.Generic;
using System.Threading;

namespace LDeviceInstaller.Util
{
    /// <summary>
    /// Signals to the installer engine through named mutexes that it watches for.
    /// </summary>
    public static class MutexHelper
    {
        public enum Messages
        {
            Install_Started
        }

        /// <summary>
        /// The mutexes this process created. They are held until the process ends, so the engine
        /// keeps seeing them.
        /// </summary>
        private static readonly List<Mutex> _heldMutexes = new List<Mutex>();

        /// <summary>
        /// Creates and holds the named mutex for message, Global\LDeviceInstaller_ and the message's
        /// name, such as Global\LDeviceInstaller_Install_Started. True when this call created it,
        /// false when it already existed.
        /// </summary>
        public static bool RegisterMessage(Messages message)
        {
            bool createdNew;
            Mutex mutex = new Mutex(true, @"Global\LDeviceInstaller_" + message, out createdNew);
            if (createdNew)
            {
                _heldMutexes.Add(mutex);
            }
            else
            {
                mutex.Dispose();
            }
            return createdNew;
        }
    }
}
