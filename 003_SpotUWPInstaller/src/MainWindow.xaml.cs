using System.Windows;

namespace SpotUWPInstaller
{
    /// <summary>
    /// Shows the latest message of the log and the flow's progress, both raised from any thread.
    /// </summary>
    public partial class MainWindow : Window
    {
        internal MainWindow(BaseProcess process)
        {
            InitializeComponent();
            Title = BaseProcess.APP_NAME;

            BaseProcess.Logger.LogMessageEvHandler += (sender, message) => Dispatcher.Invoke(() => TextBlock_Message.Text = message.Trim());
            process.ProgressChanged += (sender, percentage) => Dispatcher.Invoke(() => ProgressBar_Progress.Value = percentage);
        }
    }
}
