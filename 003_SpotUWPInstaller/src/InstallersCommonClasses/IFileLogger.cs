/*
 * A contract for writing one log message and flagging whether it is an error.
 */
namespace InstallersCommonClasses
{
    public interface IFileLogger
    {
        void WriteLog(string message, bool error);
    }
}
