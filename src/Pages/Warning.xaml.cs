/*
 * Shows a warning whose title and message come from string resources picked by a key, fades it in,
 * and ends the whole process with an exit code that names the button pressed. Run sets the two
 * dependency properties, which the page's bindings read because DataContext is the page itself.
 * The fade-in storyboard, when it is found, starts in Run, and its completion makes the page
 * clickable.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace LDeviceInstaller.Pages
{
    /// <summary>
    /// Interaction logic for Warning.xaml
    /// </summary>
    public partial class Warning : System.Windows.Controls.Grid
    {
        private Storyboard FadeInStoryboard;

        public static readonly DependencyProperty WarningMessageProperty =
             DependencyProperty.Register("WarningMessage", typeof(string), typeof(Warning), new PropertyMetadata(""));

        public string WarningMessage
        {
            get { return (string)GetValue(WarningMessageProperty); }
            set { SetValue(WarningMessageProperty, value); }
        }

        public static readonly DependencyProperty WarningTitleProperty =
             DependencyProperty.Register("WarningTitle", typeof(string), typeof(Warning), new PropertyMetadata(""));

        public string WarningTitle
        {
            get { return (string)GetValue(WarningTitleProperty); }
            set { SetValue(WarningTitleProperty, value); }
        }

        public Warning()
        {
            InitializeComponent();
            DataContext = this;

            // TryFindResource gives null when the resource is absent, and Run then shows the text
            // without animating.
            FadeInStoryboard = this.TryFindResource("FadeInStoryboard") as Storyboard;
        }

        /// <summary>
        /// Reads both texts before starting the fade-in. A missing or non-string resource leaves
        /// its property null.
        /// </summary>
        public void Run(string key)
        {
            // Key "Disk" reads "Warn:Disk" for the message and "Warn:DiskTitle" for the title.
            WarningMessage = this.TryFindResource(String.Format("Warn:{0}", key)) as string;
            WarningTitle = this.TryFindResource(String.Format("Warn:{0}Title", key)) as string;

            if (FadeInStoryboard != null)
            {
                FadeInStoryboard.Begin();
            }
        }

        private void FadeInStoryboard_Completed(object sender, EventArgs e)
        {
            // The page lies above every other page, so it takes clicks only once it is shown.
            IsHitTestVisible = true;
        }

        private void btn_Primary_Click(object sender, RoutedEventArgs e)
        {
            // Environment.Exit ends the process at once, so no later page runs and the starting
            // process reads which button was pressed from the exit code.
            Environment.Exit((int)ExitCodes.WarnPrimaryButton);
        }

        private void btn_Secondary_Click(object sender, RoutedEventArgs e)
        {
            // Works like the primary button, but with its own exit code.
            Environment.Exit((int)ExitCodes.WarnSecondaryButton);
        }
    }
}
