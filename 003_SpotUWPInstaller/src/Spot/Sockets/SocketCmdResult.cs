/*
 * A plain data holder that pairs a status string with a content string.
 */
namespace Spot.Sockets
{
    public class SocketCmdResult
    {
        public SocketCmdResult() { }
        public string Status;
        public string Content;
    }
}
