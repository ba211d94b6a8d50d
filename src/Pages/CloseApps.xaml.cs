/*
 * Shows a page asking the user to close other applications while MainWindow.IsFileLocked reports a
 * locked file, then either retry or quit. Run fades the page in, and FadeInStoryboard_Completed
 * turns hit testing back on. A retry click either fades the page out toward installation or shows
 * a second message for three seconds through a DispatcherTimer. Once the fade-out completes,
 * PageClosedCallback tells the owner the page is finished, so a handler must be attached before
 * the user can get that far.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Management;
using System.Windows.Documents;
using System.Windows.Threading;

namespace LDeviceInstaller.Pages
{
    /// <summary>
    /// Interaction logic for CloseApps.xaml
    /// </summary>
    public partial class CloseApps : Grid
    {
        //=====================================================================
        // MEMBERS

        public event PageClosedEventHandler PageClosedCallback;

        /// <summary>
        /// Both storyboards come from the page's resources and can be null if a resource is missing
        /// or is not a Storyboard, which is why every use checks for null first.
        /// </summary>
        private Storyboard FadeInStoryboard;
        private Storyboard FadeOutStoryboard;

        private RegistryKey _HKLMRestartRegistryKey;

        //=====================================================================
        // REG KEYS
        string _registryPath = @"SOFTWARE\Calbelia\Capture\Restart";
        string _registryName = "Enabled";

        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so its handler can change control
        /// visibility directly.
        /// </summary>
        DispatcherTimer _retryMessageTimer = new DispatcherTimer();
      

        public CloseApps()
        {
            InitializeComponent();
            // TryFindResource gives null instead of throwing when the key is not found, and "as"
            // also gives null for a resource of the wrong type.
            FadeInStoryboard = this.TryFindResource("FadeInStoryboard") as Storyboard;
            FadeOutStoryboard = this.TryFindResource("FadeOutStoryboard") as Storyboard;

            // Each tick brings back the first message, so after a failed retry the second message
            // stays up for the three-second interval.
            _retryMessageTimer.Tick += RetryMessageTimer_Elapsed;
            _retryMessageTimer.Interval = TimeSpan.FromSeconds(3);
        }

        //=========================================================================================
        // PUBLIC METHODS
        public void Run()
        {
            MainWindow.LogEvent("Close Apps: Run ");
            if (FadeInStoryboard != null)
            {
                FadeInStoryboard.Begin();
            }
        }

        private void btn_Yes_Share_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.LogEvent("Close Apps: btn_Yes_Share_Click: user wants to retry");

            // Only an unlocked result moves on; a locked result keeps the user on this page to
            // close apps and click again.
            if (!MainWindow.IsFileLocked())
            {
                MainWindow.LogEvent("Close Apps: btn_Yes_Share_Click: file is not locked, continue installation");

                // file is unlocked, we can move on with the installation
                _retryMessageTimer.Stop();
                AdvanceToInstall(true);
            } 
            else
            {
                MainWindow.LogEvent("Close Apps: btn_Yes_Share_Click: at least one file is still locked");
                // The two messages share one spot, so one is shown and the other hidden until the
                // timer swaps them back.
                closeAppMsg2.Visibility = Visibility.Visible;
                closeAppMsg.Visibility = Visibility.Hidden;

                _retryMessageTimer.Start();
            }
        }

        private void btn_No_Share_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.LogEvent("Close Apps: btn_No_Share_Click: user wants to quit");
            // Quitting ends the whole application here, without fading out or raising
            // PageClosedCallback.
            App.Current.Shutdown();
        }

        //===================================================================
        // SCRIPTING OBJECT CODE
        private void AdvanceToInstall(bool OptIn)
        {
            if (FadeOutStoryboard != null)
            {
                // Hit testing is off during the fade-out, so a second click can't restart it.
                this.IsHitTestVisible = false;
                FadeOutStoryboard.Begin();
            }
        }

        //=================================================================
        // ANIMATION COMPLETE EVENTHANDLERS
        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            MainWindow.LogEvent("Close Apps: FadeOutStoryboard_Completed");
            // The event is raised only after the fade-out finishes, so the owner swaps pages once
            // this one is no longer visible.
            PageClosedCallback();
        }

        private void FadeInStoryboard_Completed(object sender, EventArgs e)
        {
            MainWindow.LogEvent("Close Apps: FadeInStoryboard_Completed");
            this.IsHitTestVisible = true;
        }

        private void RetryMessageTimer_Elapsed(object sender, EventArgs e)
        {
            // Stopping inside the handler makes the timer fire once per Start instead of repeating
            // every three seconds.
            _retryMessageTimer.Stop();
            closeAppMsg.Visibility = Visibility.Visible;
            closeAppMsg2.Visibility = Visibility.Hidden;
        }
    }
}
