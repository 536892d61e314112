/*
 * Logging contract behind Logs; error marks the messages that FileLogger writes to its file.
 */
namespace InstallersCommonClasses
{
    public interface IFileLogger
    {
        void WriteLog(string message, bool error);
    }
}
