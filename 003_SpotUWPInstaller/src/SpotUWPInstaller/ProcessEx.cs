using System.Diagnostics;
using System.IO;

namespace SpotUWPInstaller
{
    public interface IProcessExFactory
    {
        IProcessEx Create();
    }

    public interface IProcessEx
    {
        ProcessStartInfo StartInfo { get; set; }

        StreamReader StandardOutput { get; }

        int ExitCode { get; }
        bool Start();
        void WaitForExit();
    }
}
