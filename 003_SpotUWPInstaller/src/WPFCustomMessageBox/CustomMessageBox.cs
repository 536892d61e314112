using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace WPFCustomMessageBox
{
    /// <summary>
    /// Each method builds a new window, shows it modally and returns the button pressed. Closing
    /// from the title bar leaves the result as MessageBoxResult.None. WPF windows need an STA
    /// thread, so callers off the UI thread must go through the dispatcher.
    /// </summary>
    public static class CustomMessageBox
    {
        /// <summary>Displays a message box that has a message and that returns a result.</summary>
        /// <example>
        /// <code>
        /// C#:
        ///   CustomMessageBox.Show("Hello world");
        /// VB .NET:
        ///   CustomMessageBox.Show("Hello world")
        /// </code>
        /// </example>
        /// <returns>The dialog box result.</returns>
        /// <param name="messageBoxText">A string that specifies the text to display.</param>
        public static MessageBoxResult Show(string messageBoxText)
        {
            // No icon and only the OK button are shown.
            CustomMessageBoxWindow messageBox = new CustomMessageBoxWindow(messageBoxText);
            messageBox.ShowDialog();
            return messageBox.Result;
        }

        /// <summary>Displays a message box that has a message and title bar caption; and that returns a result.</summary>
        /// <example>
        /// <code>
        /// C#:
        ///   CustomMessageBox.Show("Hello world", "Greeting");
        /// VB .NET:
        ///   CustomMessageBox.Show("Hello world", "Greeting")
        /// </code>
        /// </example>
        /// <returns>The dialog box result.</returns>
        /// <param name="messageBoxText">A string that specifies the text to display.</param>
        /// <param name="caption">A string that specifies the title bar caption to display.</param>
        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            CustomMessageBoxWindow messageBox = new CustomMessageBoxWindow(messageBoxText, caption);
            messageBox.ShowDialog();
            return messageBox.Result;
        }

        /// <summary>Displays a message box that has an owner window and a message; and that returns a result.</summary>
        /// <example>
        /// <code>
        /// C#:
        ///   CustomMessageBox.Show(this, "Hello world");
        /// VB .NET:
        ///   CustomMessageBox.Show(Me, "Hello world")
        /// </code>
        /// </example>
        /// <returns>The dialog box result.</returns>
        /// <param name="owner">The window that owns this message box.</param>
        /// <param name="messageBoxText">A string that specifies the text to display.</param>
        public static MessageBoxResult Show(Window owner, string messageBoxText)
        {
            CustomMessageBoxWindow messageBox = new CustomMessageBoxWindow(messageBoxText);
            // The owner is set before ShowDialog so the box stays over that window. The window
            // still centers on the screen, as the XAML sets.
            messageBox.Owner = owner;
            messageBox.ShowDialog();
            return messageBox.Result;
        }

        /// <summary>Displays a message box that has an owner window, a message, and a title bar caption; and that returns a result.</summary>
        /// <example>
        /// <code>
        /// C#:
        ///   CustomMessageBox.Show(this, "Hello world", "Greeting");
        /// VB .NET:
        ///   CustomMessageBox.Show(Me, "Hello world", "Greeting")
        /// </code>
        /// </example>
        /// <returns>The dialog box result.</returns>
        /// <param name="owner">The window that owns this message box.</param>
        /// <param name="messageBoxText">A string that specifies the text to display.</param>
        /// <param name="caption">A string that specifies the title bar caption to display.</param>
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption)
        {
            CustomMessageBoxWindow messageBox = new CustomMessageBoxWindow(messageBoxText, caption);
            messageBox.Owner = owner;
            messageBox.ShowDialog();
            return messageBox.Result;
        }

        /// <summary>Displays a message box that has a message, title bar caption, and button; and that returns a result.</summary>
        /// <example>
        /// <code>
        /// C#:
        ///   CustomMessageBox.Show("Hello world", "Greeting", MessageBoxButton.OK);
        /// VB .NET:
        ///   CustomMessageBox.Show("Hello world", "Greeting", MessageBoxButton.OK)
        /// </code>
        /// </example>
        /// <returns>The dialog box result.</returns>
        /// <param name="messageBoxText">A string that specifies the text to display.</param>
        /// <param name="caption">A string that specifies the title bar caption to display.</param>
        /// <param name="button">A MessageBoxButton value that specifies which button or buttons to display.</param>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            CustomMessageBoxWindow messageBox = new CustomMessageBoxWindow(messageBoxText, caption, button);
            messageBox.ShowDialog();
            return messageBox.Result;
        }

        /// <summary>Displays a message box that has a message, title bar caption, button, and icon; and that returns a result.</summary>
        /// <example>
        /// <code>
        /// C#:
        ///   CustomMessageBox.Show("Hello world", "Greeting", MessageBoxButton.OK, MessageBoxImage.Information);
        /// VB .NET:
        ///   CustomMessageBox.Show("Hello world", "Greeting", MessageBoxButton.OK, MessageBoxImage.Information)
        /// </code>
        /// </example>
        /// <returns>The dialog box result.</returns>
        /// <param name="messageBoxText">A string that specifies the text to display.</param>
        /// <param name="caption">A string that specifies the title bar caption to display.</param>
        /// <param name="button">A MessageBoxButton value that specifies which button or buttons to display.</param>
        /// <param name="icon">A MessageBoxImage value that specifies the icon to display.</param>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            // The icon replaces the collapsed image only after the buttons are set, so the icon
            // always ends up visible.
            CustomMessageBoxWindow messageBox = new CustomMessageBoxWindow(messageBoxText, caption, button, icon);
            messageBox.ShowDialog();
            return messageBox.Result;
        }

        /// <summary>Displays a message box with only Ok button. </summary>
        /// <returns>The dialog box result.</returns>
        /// <param name="messageBoxText">A string that specifies the text to display.</param>
        /// <param name="caption">A string that specifies the title bar caption to display.</param>
        /// <param name="okButtonText">A string that specifies the text for Ok button.</param>
        public static MessageBoxResult ShowOK(string messageBoxText, string caption, string okButtonText)
        {
            CustomMessageBoxWindow messageBox = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.OK);
            // Custom text gets an underscore prefix unless it already has one, so its first letter
            // becomes the Alt access key. For example, "Accept" becomes "_Accept".
            messageBox.OkButtonText = okButtonText;
            messageBox.ShowDialog();
            return messageBox.Result;
        }

        /// <summary>Displays a message box with only Ok button. </summary>
        /// <returns>The dialog box result.</returns>
        /// <param name="messageBoxText">A string that specifies the text to display.</param>
        /// <param name="caption">A string that specifies the title bar caption to display.</param>
        /// <param name="okButtonText">A string that specifies the text for Ok button.</param>
        public static MessageBoxResult ShowOK(string messageBoxText, string caption, string okButtonText, MessageBoxImage icon)
        {
            // MessageBoxImage.None falls through to the information icon, so this overload always
            // shows an icon.
            CustomMessageBoxWindow messageBox = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.OK, icon);
            messageBox.OkButtonText = okButtonText;
            messageBox.ShowDialog();
            return messageBox.Result;
        }

        /// <summary>Displays a message box with Ok and Cancel buttons.</summary>
        /// <returns>The dialog box result.</returns>
        /// <param name="messageBoxText">A string that specifies the text to display.</param>
        /// <param name="caption">A string that specifies the title bar caption to display.</param>
        /// <param name="okButtonText">A string that specifies the text for Ok button.</param>
        /// <param name="cancelButtonText">A string that specifies the text for Cancel button.</param>
        public static MessageBoxResult ShowOKCancel(string messageBoxText, string caption, string okButtonText, string cancelButtonText)
        {
            // Cancel is the XAML cancel button and OK the default button, so Esc and Enter map to
            // them.
            CustomMessageBoxWindow messageBox = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.OKCancel);
            messageBox.OkButtonText = okButtonText;
            messageBox.CancelButtonText = cancelButtonText;
            messageBox.ShowDialog();
            return messageBox.Result;
        }

        /// <summary>Displays a message box with Ok and Cancel buttons.</summary>
        /// <returns>The dialog box result.</returns>
        /// <param name="messageBoxText">A string that specifies the text to display.</param>
        /// <param name="caption">A string that specifies the title bar caption to display.</param>
        /// <param name="okButtonText">A string that specifies the text for Ok button.</param>
        /// <param name="cancelButtonText">A string that specifies the text for Cancel button.</param>
        public static MessageBoxResult ShowOKCancel(string messageBoxText, string caption, string okButtonText, string cancelButtonText, MessageBoxImage icon)
        {
            CustomMessageBoxWindow messageBox = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.OKCancel, icon);
            messageBox.OkButtonText = okButtonText;
            messageBox.CancelButtonText = cancelButtonText;
            messageBox.ShowDialog();
            return messageBox.Result;
        }

        /// <summary>Displays a message box with Yes and No buttons.</summary>
        /// <returns>The dialog box result.</returns>
        /// <param name="messageBoxText">A string that specifies the text to display.</param>
        /// <param name="caption">A string that specifies the title bar caption to display.</param>
        /// <param name="yesButtonText">A string that specifies the text for Yes button.</param>
        /// <param name="noButtonText">A string that specifies the text for No button.</param>
        public static MessageBoxResult ShowYesNo(string messageBoxText, string caption, string yesButtonText, string noButtonText)
        {
            // Focus starts on Yes. Only the click handlers set a result, so Enter is not tied to
            // Yes here.
            CustomMessageBoxWindow messageBox = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.YesNo);
            messageBox.YesButtonText = yesButtonText;
            messageBox.NoButtonText = noButtonText;
            messageBox.ShowDialog();
            return messageBox.Result;
        }

        /// <summary>Displays a message box with Yes and No buttons.</summary>
        /// <returns>The dialog box result.</returns>
        /// <param name="messageBoxText">A string that specifies the text to display.</param>
        /// <param name="caption">A string that specifies the title bar caption to display.</param>
        /// <param name="yesButtonText">A string that specifies the text for Yes button.</param>
        /// <param name="noButtonText">A string that specifies the text for No button.</param>
        public static MessageBoxResult ShowYesNo(string messageBoxText, string caption, string yesButtonText, string noButtonText, MessageBoxImage icon)
        {
            CustomMessageBoxWindow messageBox = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.YesNo, icon);
            messageBox.YesButtonText = yesButtonText;
            messageBox.NoButtonText = noButtonText;
            messageBox.ShowDialog();
            return messageBox.Result;
        }

        /// <summary>Displays a message box with Yes, No and Cancel buttons.</summary>
        /// <returns>The dialog box result.</returns>
        /// <param name="messageBoxText">A string that specifies the text to display.</param>
        /// <param name="caption">A string that specifies the title bar caption to display.</param>
        /// <param name="yesButtonText">A string that specifies the text for Yes button.</param>
        /// <param name="noButtonText">A string that specifies the text for No button.</param>
        /// <param name="cancelButtonText">A string that specifies the text for Cancel button.</param>
        public static MessageBoxResult ShowYesNoCancel(string messageBoxText, string caption, string yesButtonText, string noButtonText, string cancelButtonText)
        {
            // Buttons show left to right as Cancel, No, Yes, because the XAML order is fixed
            // whatever the button set.
            CustomMessageBoxWindow messageBox = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.YesNoCancel);
            messageBox.YesButtonText = yesButtonText;
            messageBox.NoButtonText = noButtonText;
            messageBox.CancelButtonText = cancelButtonText;
            messageBox.ShowDialog();
            return messageBox.Result;
        }

        /// <summary>Displays a message box with Yes, No and Cancel buttons.</summary>
        /// <returns>The dialog box result.</returns>
        /// <param name="messageBoxText">A string that specifies the text to display.</param>
        /// <param name="caption">A string that specifies the title bar caption to display.</param>
        /// <param name="yesButtonText">A string that specifies the text for Yes button.</param>
        /// <param name="noButtonText">A string that specifies the text for No button.</param>
        /// <param name="cancelButtonText">A string that specifies the text for Cancel button.</param>
        public static MessageBoxResult ShowYesNoCancel(string messageBoxText, string caption, string yesButtonText, string noButtonText, string cancelButtonText, MessageBoxImage icon)
        {
            CustomMessageBoxWindow messageBox = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.YesNoCancel, icon);
            messageBox.YesButtonText = yesButtonText;
            messageBox.NoButtonText = noButtonText;
            messageBox.CancelButtonText = cancelButtonText;
            messageBox.ShowDialog();
            return messageBox.Result;
        }
    }
}
