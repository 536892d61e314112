/*
 * Finds a launcher settings file (.lsf) to import, either by scanning the folder that holds the
 * running executable or by asking the user through an open-file dialog. The dialog starts in that
 * folder only when the folder already contains a matching file.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace SpotUWPInstaller
{
    class ImportSettings
    {

        private string CurrentFolder
        {
            get
            {
                return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            }
        }

        public static readonly string SettingsFileExtension = ".lsf";
        public static readonly string SettingsFileFilter = "*" + SettingsFileExtension;

        /// <summary>
        /// Returns the full path of the first .lsf file GetFiles reports in the executable's
        /// folder, or an empty string when there is none.
        /// </summary>
        public string GetSettingsFileInCurrentFolder()
        {
            DirectoryInfo directory = new DirectoryInfo(CurrentFolder);
            FileInfo[] fileList = directory.GetFiles(SettingsFileFilter);

            if (fileList.Length == 0)
            {
                return "";
            }

            return fileList[0].FullName;
        }

        public string SelectFromFilePicker()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.Multiselect = false;
            openFileDialog.DefaultExt = SettingsFileExtension;
            openFileDialog.Filter = "Launcher settings file (" + SettingsFileExtension + ")|" + SettingsFileFilter;
            openFileDialog.Title = "Import settings file";
            openFileDialog.InitialDirectory = GetInitialDirectoryForFilePicker();

            // ShowDialog returns a nullable bool, so cancelling or closing the dialog gives an
            // empty string, the same result as finding no file.
            if (openFileDialog.ShowDialog() == true)
            {
                return openFileDialog.FileName;
            }

            return "";
        }

        /// <summary>
        /// Returning null leaves the starting folder to the dialog's own default.
        /// </summary>
        private string GetInitialDirectoryForFilePicker()
        {
            if (!string.IsNullOrEmpty(GetSettingsFileInCurrentFolder()))
            {
                return CurrentFolder;
            }

            return null;
        }
    }
}
