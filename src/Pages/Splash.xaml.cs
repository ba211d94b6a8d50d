/*
 * Plays the storyboard found under the resource key Splash when Run is called, and raises
 * PageClosedCallback when it completes so the owner learns the splash has ended.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace LDeviceInstaller.Pages
{
    /// <summary>
    /// Interaction logic for Splash.xaml
    /// </summary>
    public partial class Splash : System.Windows.Controls.Grid
    {
        /// <summary>
        /// Null if no Splash resource is found; Run then starts nothing, so neither
        /// Splash_Completed nor PageClosedCallback fires.
        /// </summary>
        private Storyboard MainStoryboard;

        public static readonly DependencyProperty IsShowingProperty =
            DependencyProperty.Register("IsShowing", typeof(bool), typeof(Splash), new PropertyMetadata(false));

        public bool IsShowing
        {
            get { return (bool)GetValue(IsShowingProperty); }
            set { SetValue(IsShowingProperty, value); }
        }

        public event PageClosedEventHandler PageClosedCallback;

        public Splash()
        {
            InitializeComponent();
            MainStoryboard = this.TryFindResource("Splash") as Storyboard;
        }

        public void Run()
        {
            if (MainStoryboard != null)
            {
                MainStoryboard.Begin();
            }
        }

        private void Splash_Completed(object sender, EventArgs e)
        {
            PageClosedCallback();
        }
    }
}
