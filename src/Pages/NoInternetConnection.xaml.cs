/*
 * Shows a page for when MainWindow.IsServerRunning fails, with buttons to quit or to try again and
 * a privacy policy link. A successful retry turns off hit testing and fades the page out, and
 * PageClosedCallback is raised when that fade completes so the owner moves on. A failed retry
 * leaves the page as it is and shows no new message. The policy link opens whatever string the
 * application resources hold under PrivacyPolicyPage.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace LDeviceInstaller.Pages
{
    /// <summary>
    /// Interaction logic for NoInternetConnection.xaml
    /// </summary>
    public partial class NoInternetConnection : Grid
    {
        //=====================================================================
        // MEMBERS

        private Storyboard FadeInStoryboard;
        /// <summary>
        /// Either storyboard can be null if its resource is missing, so Run and AdvanceToInstall
        /// check before starting them.
        /// </summary>
        private Storyboard FadeOutStoryboard;

        public event PageClosedEventHandler PageClosedCallback;

        public NoInternetConnection()
        {
            InitializeComponent();
            FadeInStoryboard = this.TryFindResource("FadeInStoryboard") as Storyboard;
            FadeOutStoryboard = this.TryFindResource("FadeOutStoryboard") as Storyboard;
        }


        //=========================================================================================
        // PUBLIC METHODS
        public void Run()
        {
            MainWindow.LogEvent("No internet connection: Run");
            if (FadeInStoryboard != null)
            {
                FadeInStoryboard.Begin();
            }
        }

        private void btn_Yes_Share_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.LogEvent("No internet connection: btn_Yes_Share_Click: user wants to quit");

            // On this page the Yes button quits and the No button retries.
            App.Current.Shutdown();
        }

        private void btn_No_Share_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.LogEvent("No internet connection: btn_No_Share_Click: user wants to try again");

            // When the server check fails, nothing happens, and the user can click again.
            if(MainWindow.IsServerRunning())
            {
                MainWindow.LogEvent("No internet connection: btn_No_Share_Click: connected, proceed with installation");
                AdvanceToInstall(false);
            }
        }

        //===================================================================
        // SCRIPTING OBJECT CODE
        private void AdvanceToInstall(bool OptIn)
        {
            if (FadeOutStoryboard != null)
            {
                this.IsHitTestVisible = false;
                FadeOutStoryboard.Begin();
            }
        }

        private void Privacy_Policy_Click(object sender, MouseButtonEventArgs e)
        {
            MainWindow.LogEvent("No internet connection: Privacy_Policy_Click");
            // The pattern match opens the link only if the resource exists and is a string.
            if(Application.Current.TryFindResource("PrivacyPolicyPage") is string privacyPolicyPage)
            {
                System.Diagnostics.Process.Start(privacyPolicyPage);
            }
            // Marking the event handled stops it from reaching parent elements that also handle
            // mouse clicks.
            e.Handled = true; // prevents the XAML event bubbling to parant control
        }
        //=================================================================
        // ANIMATION COMPLETE EVENTHANDLERS
        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            // The owner must attach a handler before this fires, because the event is invoked
            // directly.
            PageClosedCallback();
        }

        private void FadeInStoryboard_Completed(object sender, EventArgs e)
        {
            // Buttons and the link accept clicks only after the fade-in has finished.
            this.IsHitTestVisible = true;
        }
    }
}
