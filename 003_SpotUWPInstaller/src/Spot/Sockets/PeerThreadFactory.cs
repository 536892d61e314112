/*
 * Creates PeerThreads either for accepted sockets or for outgoing connections. SocketServer takes
 * this factory through its constructor, so another factory can be supplied there.
 */
namespace Spot.Sockets
{
    public class PeerThreadFactory
    {
        public PeerThread GetPeerThread(ISpotSocketsLogger logger, ISocket socket, string localPeerId, IPeerListener callback)
        {
            return new PeerThread(logger, socket, localPeerId, callback);
        }
        public PeerThread GetPeerThread(ISpotSocketsLogger logger, string localPeerId, string id, string ip, int port, IPeerListener callback)
        {
            return new PeerThread(logger, localPeerId, id, ip, port, callback);
        }
    }
}
