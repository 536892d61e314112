/*
 * Code-behind for a WPF dialog that works like the standard message box. The constructors fill in
 * the message, caption, icon and visible buttons, the text properties relabel the buttons, and
 * each click handler records a MessageBoxResult and closes the window. Callers show it with
 * ShowDialog and then read Result, which stays at its default None (0) when the window is closed
 * without a button, for example from the title bar.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace WPFCustomMessageBox
{
    /// <summary>
    /// Interaction logic for CustomMessageBoxWindow.xaml
    /// </summary>
    internal partial class CustomMessageBoxWindow : Window
    {
        internal string Caption
        {
            get { return this.Title; }
            set { this.Title = value; }
        }

        internal string Message
        {
            get { return this.TextBlock_Message.Text; }
            set { this.TextBlock_Message.Text = value; }
        }

        /// <summary>
        /// Setting null clears the label. Any other text goes through TryAddKeyboardAccellerator,
        /// so OK becomes _OK and gets an access key, while text that already contains an underscore
        /// is kept as it is. The getter returns the stored text, underscore included.
        /// </summary>
        internal string OkButtonText
        {
            get { return this.Label_Ok.Content.ToString(); }
            set { this.Label_Ok.Content = value == null ? null : Util.TryAddKeyboardAccellerator(value); }
        }

        /// <summary>
        /// Same null and underscore handling as OkButtonText.
        /// </summary>
        internal string CancelButtonText
        {
            get { return this.Label_Cancel.Content.ToString(); }
            set { this.Label_Cancel.Content = value == null ? null : Util.TryAddKeyboardAccellerator(value); }
        }

        internal string YesButtonText
        {
            get { return this.Label_Yes.Content.ToString(); }
            set { this.Label_Yes.Content = value == null ? null : Util.TryAddKeyboardAccellerator(value); }
        }

        internal string NoButtonText
        {
            get { return this.Label_No.Content.ToString(); }
            set { this.Label_No.Content = value == null ? null : Util.TryAddKeyboardAccellerator(value); }
        }

        public MessageBoxResult Result { get; set; }

        /// <summary>
        /// Without a caption or button argument the dialog has no icon and shows only OK.
        /// </summary>
        internal CustomMessageBoxWindow(string message)
        {
            InitializeComponent();
            this.Message = message;
            this.Image_MessageBox.Visibility = Visibility.Collapsed;
            this.DisplayButtons(MessageBoxButton.OK);
        }

        internal CustomMessageBoxWindow(string message, string caption)
        {
            InitializeComponent();
            this.Message = message;
            this.Caption = caption;
            this.Image_MessageBox.Visibility = Visibility.Collapsed;
            this.DisplayButtons(MessageBoxButton.OK);
        }

        internal CustomMessageBoxWindow(string message, string caption, MessageBoxButton button)
        {
            InitializeComponent();
            this.Message = message;
            this.Caption = caption;
            this.Image_MessageBox.Visibility = Visibility.Collapsed;
            this.DisplayButtons(button);
        }

        /// <summary>
        /// The only constructor that shows an icon together with the fixed OK button.
        /// </summary>
        internal CustomMessageBoxWindow(string message, string caption, MessageBoxImage image)
        {
            InitializeComponent();
            this.Message = message;
            this.Caption = caption;
            this.DisplayImage(image);
            this.DisplayButtons(MessageBoxButton.OK);
        }

        /// <summary>
        /// The image is collapsed first and then shown again by DisplayImage, which always makes it
        /// visible, so this overload always shows an icon.
        /// </summary>
        internal CustomMessageBoxWindow(string message, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            InitializeComponent();
            this.Message = message;
            this.Caption = caption;
            this.Image_MessageBox.Visibility = Visibility.Collapsed;
            this.DisplayButtons(button);
            this.DisplayImage(image);
        }

        /// <summary>
        /// Each case makes the needed buttons visible, collapses the rest and focuses the first
        /// one. OK and any value not listed fall to the default, which shows OK alone.
        /// </summary>
        private void DisplayButtons(MessageBoxButton button)
        {
            switch (button)
            {
                case MessageBoxButton.OKCancel:
                    this.Button_OK.Visibility = Visibility.Visible;
                    this.Button_OK.Focus();
                    this.Button_Cancel.Visibility = Visibility.Visible;
                    this.Button_Yes.Visibility = Visibility.Collapsed;
                    this.Button_No.Visibility = Visibility.Collapsed;
                    break;
                case MessageBoxButton.YesNo:
                    this.Button_Yes.Visibility = Visibility.Visible;
                    this.Button_Yes.Focus();
                    this.Button_No.Visibility = Visibility.Visible;
                    this.Button_OK.Visibility = Visibility.Collapsed;
                    this.Button_Cancel.Visibility = Visibility.Collapsed;
                    break;
                case MessageBoxButton.YesNoCancel:
                    this.Button_Yes.Visibility = Visibility.Visible;
                    this.Button_Yes.Focus();
                    this.Button_No.Visibility = Visibility.Visible;
                    this.Button_Cancel.Visibility = Visibility.Visible;
                    this.Button_OK.Visibility = Visibility.Collapsed;
                    break;
                default:
                    this.Button_OK.Visibility = Visibility.Visible;
                    this.Button_OK.Focus();
                    this.Button_Yes.Visibility = Visibility.Collapsed;
                    this.Button_No.Visibility = Visibility.Collapsed;
                    this.Button_Cancel.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// MessageBoxImage values share numbers with their aliases, so Error and Stop take the Hand
        /// case, Warning takes Exclamation and Information takes Asterisk. None and any other value
        /// fall to the default, so even None ends with an Information icon.
        /// </summary>
        private void DisplayImage(MessageBoxImage image)
        {
            System.Drawing.Icon icon;
            switch (image)
            {
                case MessageBoxImage.Exclamation:
                    icon = System.Drawing.SystemIcons.Exclamation;
                    break;
                case MessageBoxImage.Hand:
                    icon = System.Drawing.SystemIcons.Hand;
                    break;
                case MessageBoxImage.Asterisk:
                    icon = System.Drawing.SystemIcons.Information;
                    break;
                case MessageBoxImage.Question:
                    icon = System.Drawing.SystemIcons.Question;
                    break;
                default:
                    icon = System.Drawing.SystemIcons.Information;
                    break;
            }
            this.Image_MessageBox.Source = Util.ToImageSource(icon);
            this.Image_MessageBox.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Each handler sets Result before Close, so the value is in place when ShowDialog returns
        /// to the caller.
        /// </summary>
        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.OK;
            this.Close();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.Cancel;
            this.Close();
        }

        private void Button_Yes_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.Yes;
            this.Close();
        }

        private void Button_No_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.No;
            this.Close();
        }
    }
}
