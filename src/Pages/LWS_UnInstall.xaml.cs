/*
 * Shows a page with a single button that leads on to the next step. Run fades the page in, and hit
 * testing returns when that fade ends. A click turns off hit testing and starts the fade-out. When
 * the fade-out completes, PageClosedCallback is raised so the owner can replace the page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace LDeviceInstaller.Pages
{
    /// <summary>
    /// Interaction logic for LWS_UnInstall.xaml
    /// </summary>
    public partial class LWS_UnInstall : Grid
    {
        //=====================================================================
        // PROPERTIES

        private Storyboard FadeInStoryboard;
        private Storyboard FadeOutStoryboard;

        //=====================================================================
        // EVENT HOOKS

        public event PageClosedEventHandler PageClosedCallback;


        //=====================================================================
        // MEMBERS


        public LWS_UnInstall()
        {
            MainWindow.LogEvent("LWS_UnInstall: constructor");

            InitializeComponent();
            FadeInStoryboard = this.TryFindResource("FadeInStoryboard") as Storyboard;
            FadeOutStoryboard = this.TryFindResource("FadeOutStoryboard") as Storyboard;
            // Bindings in the page's XAML resolve against this page's own members.
            this.DataContext = this;
        }

        private void btn_Install_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.LogEvent("LWS_UnInstall: btn_Install_Click: user wants to proceed with LWS uninstallation and then GarlanixCapture install");
            // If the fade-out resource is missing, the click does nothing and the page never
            // raises PageClosedCallback.
            if (FadeOutStoryboard != null)
            {
                // Hit testing stays off until the page is replaced, so a second click during the
                // fade-out cannot start it again.
                this.IsHitTestVisible = false;
                FadeOutStoryboard.Begin();
            }
        }

       void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            // The event is raised with no null check, so a handler must be attached before the
            // fade-out finishes.
            PageClosedCallback();
        }

        public void Run ()
        {
            MainWindow.LogEvent("LWS_UnInstall: Run");
            if (FadeInStoryboard != null)
            {
                FadeInStoryboard.Begin();
            }            
        }

        //=================================================================
        // ANIMATION COMPLETE EVENTHANDLERS
        void FadeInStoryboard_Completed(object sender, EventArgs e)
        {
            // Clicks are ignored until the fade-in has finished.
            this.IsHitTestVisible = true;
        }
    }
}
