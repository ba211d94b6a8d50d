using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace LDeviceInstaller.Util
{
    /// <summary>
    /// Listens on the main window's message loop for the window message that the installer engine
    /// broadcasts when the install is done, and raises InstallDoneCallback.
    /// </summary>
    public class Win32Helper
    {
        /// <summary>
        /// The name under which the engine registers its "install done" window message.
        /// </summary>
        private const string InstallDoneMessageName = "LDeviceInstaller_InstallDone";

        public static Win32Helper instance;

        public event Action InstallDoneCallback;

        private readonly uint _installDoneMessage;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern uint RegisterWindowMessage(string lpString);

        /// <summary>
        /// Create once the main window is loaded, so that its window handle exists.
        /// </summary>
        public Win32Helper()
        {
            instance = this;
            _installDoneMessage = RegisterWindowMessage(InstallDoneMessageName);

            IntPtr handle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            HwndSource.FromHwnd(handle).AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if ((uint)msg == _installDoneMessage && InstallDoneCallback != null)
            {
                InstallDoneCallback();
                handled = true;
            }
            return IntPtr.Zero;
        }
    }
}
