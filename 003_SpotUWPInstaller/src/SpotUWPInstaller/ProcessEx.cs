/*
 * Puts process launching behind interfaces. Callers ask an IProcessExFactory for an IProcessEx,
 * set StartInfo, then call Start and WaitForExit before reading StandardOutput or ExitCode.
 */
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

    public class ProcessExFactory : IProcessExFactory
    {
        /// <summary>
        /// Each call gives a new wrapper around a new Process, so every run needs its own Create
        /// call.
        /// </summary>
        public IProcessEx Create()
        {
            return new ProcessEx();
        }
    }

    /// <summary>
    /// Passes every member through to a System.Diagnostics.Process.
    /// </summary>
    public class ProcessEx : IProcessEx
    {
        /// <summary>
        /// Created together with the wrapper, which owns it for its whole life.
        /// </summary>
        private readonly Process _process = new Process();

        public ProcessStartInfo StartInfo
        {
            get => _process.StartInfo;
            set => _process.StartInfo = value;
        }

        /// <summary>
        /// Process only allows reading this when StartInfo.RedirectStandardOutput was set before
        /// Start.
        /// </summary>
        public StreamReader StandardOutput => _process.StandardOutput;

        /// <summary>
        /// Process only allows reading this after the process has exited, so call WaitForExit
        /// first.
        /// </summary>
        public int ExitCode => _process.ExitCode;

        public bool Start()
        {
            return _process.Start();
        }

        public void WaitForExit()
        {
            _process.WaitForExit();
        }
    }
}
