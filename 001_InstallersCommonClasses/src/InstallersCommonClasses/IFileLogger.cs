/*
 * Logging contract: each message carries a flag marking it as an error.
 */
namespace InstallersCommonClasses
{
    public interface IFileLogger
    {
        void WriteLog(string message, bool error);
    }
}
