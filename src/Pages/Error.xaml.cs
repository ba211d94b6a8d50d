/*
 * Shows a failure message chosen by a resource key and ends the program when the user acknowledges
 * it. Run looks up the text, falls back to a general title and fades the page in. The page binds
 * to its own dependency properties because it is its own DataContext. The OK button exits the
 * process with the Success code.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace LDeviceInstaller.Pages
{
    /// <summary>
    /// Interaction logic for Error.xaml
    /// </summary>
    public partial class Error : System.Windows.Controls.Grid
    {
        private Storyboard FadeInStoryboard;
        private Storyboard FadeOutStoryboard;

        public static readonly DependencyProperty IsShowingProperty =
             DependencyProperty.Register("IsShowing", typeof(bool), typeof(Error), new PropertyMetadata(false));

        public bool IsShowing
        {
            get { return (bool)GetValue(IsShowingProperty); }
            set { SetValue(IsShowingProperty, value); }
        }

        public static readonly DependencyProperty ErrorMessageProperty =
             DependencyProperty.Register("ErrorMessage", typeof(string), typeof(Error), new PropertyMetadata(""));

        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public static readonly DependencyProperty ErrorTitleProperty =
             DependencyProperty.Register("ErrorTitle", typeof(string), typeof(Error), new PropertyMetadata(""));

        public string ErrorTitle
        {
            get { return (string)GetValue(ErrorTitleProperty); }
            set { SetValue(ErrorTitleProperty, value); }
        }


        public Error()
        {
            InitializeComponent();
            // Bindings in the markup resolve against this page, so setting ErrorMessage or
            // ErrorTitle updates the text shown.
            DataContext = this;

            FadeInStoryboard = this.TryFindResource("FadeInStoryboard") as Storyboard;
            FadeOutStoryboard = this.TryFindResource("FadeOutStoryboard") as Storyboard;
        }

        /// <summary>
        /// For a key such as Disk, the message comes from resource Err:Disk and the title from
        /// Err:DiskTitle; a message with no matching resource is left null.
        /// </summary>
        public void Run(string key)
        {
            ErrorMessage = this.TryFindResource(String.Format("Err:{0}", key)) as string;
            ErrorTitle = this.TryFindResource(String.Format("Err:{0}Title", key)) as string;

            // A missing or empty title is replaced by the Err:FailedTitle resource, so the page
            // shows a general heading whenever that resource exists.
            if (String.IsNullOrEmpty(ErrorTitle))
            {
                ErrorTitle = this.TryFindResource("Err:FailedTitle") as string;
            }

            if (FadeInStoryboard != null)
            {
                FadeInStoryboard.Begin();
            }
        }

        private void FadeInStoryboard_Completed(object sender, EventArgs e)
        {
            // The page lies above the others, so it takes clicks only once it is shown.
            IsHitTestVisible = true;
        }

        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
    
        }

        /// <summary>
        /// Ends the process at once with the Success exit code, without running a fade-out.
        /// </summary>
        private void btn_Okay_Click(object sender, RoutedEventArgs e)
        {
            Environment.Exit((int)ExitCodes.Success);
        }

    }
}
