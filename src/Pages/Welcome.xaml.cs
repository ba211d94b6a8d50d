/*
 * Fades in a welcome page and lets the user open the licence file without the installer's
 * elevation. On Continue it fades out and raises PageClosedCallback when the fade-out ends. Clicks
 * are enabled once the fade-in completes and disabled as the fade-out starts, so Continue closes
 * the page once.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using LDeviceInstaller.Util;

namespace LDeviceInstaller.Pages
{
    /// <summary>
    /// Interaction logic for Welcome.xaml
    /// </summary>
    public partial class Welcome : System.Windows.Controls.Grid
    {
        private Storyboard FadeInStoryboard;
        private Storyboard FadeOutStoryboard;

        public event PageClosedEventHandler PageClosedCallback;

        public Welcome()
        {
            InitializeComponent();
            FadeInStoryboard = this.TryFindResource("FadeInStoryboard") as Storyboard;
            FadeOutStoryboard = this.TryFindResource("FadeOutStoryboard") as Storyboard;
        }

        public void Run()
        {
            if (FadeInStoryboard != null)
            {
                FadeInStoryboard.Begin();
            }
        }

        /// <summary>
        /// Assumes the hosting window is a MainWindow.
        /// </summary>
        private void License_Click(object sender, MouseButtonEventArgs e)
        {
            // MainWindow leaves the location empty when no licence file was found.
            string eulaFileLocation = ((MainWindow)Window.GetWindow(this)).EULAFileLocation;

            if (!String.IsNullOrEmpty(eulaFileLocation))
            {
                SystemUtility.ExecuteProcessUnElevated(eulaFileLocation, "", "");
            }

            // Marks the click handled so it does not bubble to parent elements.
            e.Handled = true;
        }

        private void btn_Continue_Click(object sender, RoutedEventArgs e)
        {
            // Without a fade-out storyboard the button does nothing, since the callback is raised
            // only from that storyboard's completion.
            if (FadeOutStoryboard != null)
            {
                IsHitTestVisible = false; // Don't let users hit the button, again.
                FadeOutStoryboard.Begin();
            }
        }

        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            // A handler must be attached before the fade-out ends, because invoking the event with
            // none throws NullReferenceException.
            PageClosedCallback();
        }

        private void FadeInStoryboard_Completed(object sender, EventArgs e)
        {
            IsHitTestVisible = true;
        }
    }
}
