namespace LDeviceInstaller
{
    /// <summary>
    /// The main window as the pages see it: Install reaches the window's InstallInProgress through
    /// Actual.
    /// </summary>
    public interface ICoreUI
    {
        MainWindow Actual { get; }
    }
}
