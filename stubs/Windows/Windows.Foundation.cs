// Stand-in for Windows.Foundation of the Windows Runtime, which only Windows has: the status of an
// asynchronous operation, as the deployment stand-in in Windows.Management.Deployment reports it.
namespace Windows.Foundation
{
    public enum AsyncStatus
    {
        Started,
        Completed,
        Canceled,
        Error
    }
}
