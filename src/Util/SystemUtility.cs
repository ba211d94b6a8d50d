using System.Diagnostics;

namespace LDeviceInstaller.Util
{
    public static class SystemUtility
    {
        /// <summary>
        /// Starts file without the installer's elevated rights: explorer.exe hands the file to the
        /// running desktop shell, which opens it with its associated program as the logged-on
        /// user. The shell takes no arguments for the file, so arguments is left unused.
        /// </summary>
        public static void ExecuteProcessUnElevated(string file, string arguments, string workingDirectory)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("explorer.exe", "\"" + file + "\"");
            startInfo.UseShellExecute = false;
            if (!string.IsNullOrEmpty(workingDirectory))
            {
                startInfo.WorkingDirectory = workingDirectory;
            }
            Process.Start(startInfo);
        }
    }
}
