// Stand-in for the installer engine, the separate Windows program that starts LDeviceInstaller,
// installs and tells the window when it is done. It installs nothing: it starts the window, waits
// for its "install started" mutex, waits a few seconds in place of the install, broadcasts the
// "install done" window message and waits for the window to exit. Windows only.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace InstallEngine
{
    internal static class Program
    {
        private const string InstallStartedMutexName = @"Global\LDeviceInstaller_Install_Started";
        private const string InstallDoneMessageName = "LDeviceInstaller_InstallDone";
        private static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: InstallEngine.exe <path of LDeviceInstaller.exe>");
                return 2;
            }

            Process window = Process.Start(args[0]);
            Console.WriteLine("Started the window; waiting for the install to start.");

            Mutex installStarted;
            while (!Mutex.TryOpenExisting(InstallStartedMutexName, out installStarted))
            {
                if (window.WaitForExit(500))
                {
                    Console.WriteLine("The window exited with {0} before the install started.", window.ExitCode);
                    return window.ExitCode;
                }
            }
            installStarted.Dispose();

            Console.WriteLine("Install started; installing.");
            Thread.Sleep(TimeSpan.FromSeconds(5));

            PostMessage(HWND_BROADCAST, RegisterWindowMessage(InstallDoneMessageName), IntPtr.Zero, IntPtr.Zero);
            Console.WriteLine("Install done; waiting for the window to exit.");

            window.WaitForExit();
            Console.WriteLine("The window exited with {0}.", window.ExitCode);
            return window.ExitCode;
        }
    }
}
