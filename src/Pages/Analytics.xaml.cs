/*
 * Asks the user whether to share analytics and stores the answer as a string under a per-user
 * registry key. It then fades out and tells its owner it is done through PageClosedCallback. The
 * owner calls Run to fade the page in. Input is taken only after the fade-in finishes, and it is
 * turned off again once an answer is given so that the fade-out runs once.
 */
using Microsoft.Win32;
using System;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows;
using LDeviceInstaller.Util;

namespace LDeviceInstaller.Pages
{
    /// <summary>
    /// Interaction logic for Analytics.xaml
    /// </summary> 
    // The Main Analytics page.
    public partial class Analytics : System.Windows.Controls.Grid
    {
        private Storyboard FadeInStoryboard;
        private Storyboard FadeOutStoryboard;
        /// <summary>
        /// Opened or created with read-write access in the constructor and kept for the page's
        /// lifetime; AdvanceToInstall writes the answer through it.
        /// </summary>
        private RegistryKey _HKCUOptInOutRegistryKey;

        public event PageClosedEventHandler PageClosedCallback;
        private string _registryPath = "SOFTWARE\\Calbelia\\FenleRix\\Analytics";
        private string _registryName = "Enabled";

        public Analytics()
        {
            InitializeComponent();
            FadeInStoryboard = this.TryFindResource("FadeInStoryboard") as Storyboard;
            FadeOutStoryboard = this.TryFindResource("FadeOutStoryboard") as Storyboard;

            _HKCUOptInOutRegistryKey = Registry.CurrentUser.CreateSubKey(_registryPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
        }

        public void Run()
        {
            if (FadeInStoryboard != null)
            {
                FadeInStoryboard.Begin();
            }
        }

        private void btn_Yes_Share_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            AdvanceToInstall(true);
        }

        private void btn_No_Share_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            AdvanceToInstall(false);
        }

        private void AdvanceToInstall(bool OptIn)
        {
            // Stored as the string "1" or "0", not as a number, under the value name held in
            // _registryName.
            _HKCUOptInOutRegistryKey.SetValue(_registryName, OptIn ? "1" : "0");

            if (FadeOutStoryboard != null)
            {
                IsHitTestVisible = false; // Don't let users hit the buttons, again.
                FadeOutStoryboard.Begin();
            }
        }

        /// <summary>
        /// Opens the page named by the application resource PrivacyPolicyPage, if one is defined,
        /// as an unelevated process; marking the event handled stops the click from reaching parent
        /// elements.
        /// </summary>
        private void Privacy_Policy_Click(object sender, MouseButtonEventArgs e)
        {
            string privacyPolicyPage = System.Windows.Application.Current.TryFindResource("PrivacyPolicyPage") as string;

            if (privacyPolicyPage != null)
            {
                SystemUtility.ExecuteProcessUnElevated(privacyPolicyPage, "", "");
            }

            e.Handled = true;
        }

        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            PageClosedCallback();
        }

        private void FadeInStoryboard_Completed(object sender, EventArgs e)
        {
            IsHitTestVisible = true;
        }
    }
}
