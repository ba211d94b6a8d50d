/*
 * Shows the installer's final page and ends the application either when the user continues or one
 * minute after the page has faded in. Continue first tries to start the program whose path is
 * stored in a machine-wide registry value, ignores any failure, and then shuts down. A separate
 * link opens the options page named by an application resource.
 */
using LDeviceInstaller.Util;
using System;
using System.Diagnostics;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace LDeviceInstaller.Pages
{
    /// <summary>
    /// Interaction logic for Finished.xaml
    /// </summary>
    public partial class Finished : System.Windows.Controls.Grid
    {
        private Storyboard FadeInStoryboard;
        /// <summary>
        /// Started only when the fade-in completes; its first tick shuts the application down, so
        /// the page stays up for about a minute at most.
        /// </summary>
        private DispatcherTimer _closeInstallerTimer = new DispatcherTimer();

        public event PageClosedEventHandler PageClosedCallback;

        public Finished()
        {
            InitializeComponent();
            FadeInStoryboard = this.TryFindResource("FadeInStoryboard") as Storyboard;
            _closeInstallerTimer.Tick += new EventHandler(CloseInstaller_Ticked);
            _closeInstallerTimer.Interval = TimeSpan.FromMinutes(1);
        }

        public void Run()
        {
            if (FadeInStoryboard != null)
            {
                FadeInStoryboard.Begin();
            }
        }

        private void OptionsPage_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Navigate to set up your button
            string optionsPage = System.Windows.Application.Current.TryFindResource("OptionsPage") as string;

            if (optionsPage != null)
            {
                System.Diagnostics.Process.Start(optionsPage);
            }

            e.Handled = true;
        }

        private void CloseInstaller_Ticked(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        private void FadeInStoryboard_Completed(object sender, EventArgs e)
        {
            _closeInstallerTimer.Start();
            IsHitTestVisible = true;
        }

        private void btn_Continue_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                string subkey = @"SOFTWARE\Calbelia\FenleRix";
                string keyName = "Shortcuts";

                // Opened with read-only permission checks on the local-machine hive; if the value
                // is missing, GetValue returns the empty default, Process.Start throws for the
                // empty file name, and the catch below absorbs it.
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(subkey, Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);

                string value = key.GetValue(keyName, "") as string;

                var process = new Process()
                {
                    StartInfo = { FileName = value }
                };

                process.Start();
            }
            catch
            {
                // Noop. Don't stop the UI from shutting off.
            }

            // Runs whether or not the launch above succeeded.
            System.Windows.Application.Current.Shutdown();        
        }
    }
}
