/*
 * Defines the framed message exchanged between peers and converts it to and from a socket byte
 * stream. A frame is a 17-byte header (8 magic bytes, a 4-byte protocol version, 1 command byte
 * and a 4-byte peer id length), then the UTF-8 peer id, a 4-byte data length and the data.
 * GetBytes writes every integer least significant byte first. CreateFrom reads one frame through
 * Parse and ReceiveFully, looping until each requested byte count arrives or the socket stops
 * returning data.
 */
using System;
using System.Linq;

namespace Spot.Sockets
{
    public class LauncherPacket
    {
        private readonly ISpotSocketsLogger log;
        /// <summary>
        /// These are the command codes carried in the header's command byte. PING and PONG drive
        /// the keep-alive in PeerThread, and HELLO opens an outgoing connection.
        /// </summary>
        public static byte HELLO = 0x48;
        public static byte PING = 0x50;
        public static byte PONG = 0x41;

        public byte Cmd { get; private set; }
        public int ProtocolVersion { get; private set; }
        public string FromPeerId { get; private set; }
        public byte[] Data { get; private set; }

        /// <summary>
        /// Used by CreateFrom, which fills the properties from the socket through Parse.
        /// </summary>
        private LauncherPacket(ISpotSocketsLogger logger)
        {
            log = logger.ForContext<LauncherPacket>();
        }

        /// <summary>
        /// Builds an outgoing packet. ProtocolVersion stays 0 because no constructor sets it.
        /// </summary>
        public LauncherPacket(ISpotSocketsLogger logger, byte cmd, string fromPeerId, byte[] data)
        {
            log = logger.ForContext<LauncherPacket>();
            Cmd = cmd;
            FromPeerId = fromPeerId;
            Data = data;
        }

        public static LauncherPacket CreateFrom(ISpotSocketsLogger logger, ISocket socket)
        {
            var packet = new LauncherPacket(logger);
            // Parse returns false when the peer id or the data comes back short. That case is
            // raised as a "Disconnected" exception, the same message a short header produces.
            if (!packet.Parse(socket))
            {
                throw new System.Exception("Disconnected");
            }
            return packet;
        }

        private bool Parse(ISocket socket)
        {
            // magic(8)+version(4)+cmd(1)+peerIdLength(4) 
            int headerSize = 17;
            var headerBuffer = ReceiveFully(socket, headerSize);
            // ReceiveFully returns fewer bytes when the socket closes early, so this length check
            // detects a lost connection.
            if (headerBuffer.Length < headerSize)
            {
                log.Error("Fatal error reading header! Abort!");
                throw new System.Exception("Disconnected");
            }

            // The 8 magic bytes at offsets 0–7 are skipped. The version is read from bytes 8–11,
            // the command from byte 12 and the peer id length from bytes 13–16.
            ProtocolVersion = ByteArrayToInt(new ArraySegment<byte>(headerBuffer, 8, 4).ToArray());
            Cmd = headerBuffer[12];
            var peerIdLength = ByteArrayToInt(new ArraySegment<byte>(headerBuffer, 13, 4).ToArray());

            var peerIdBuffer = ReceiveFully(socket, peerIdLength);
            // With a zero length, FromPeerId stays null. PeerThread reads a null id as a sender
            // that has not identified itself.
            if (peerIdLength > 0)
            {
                if (peerIdBuffer.Length < peerIdLength)
                {
                    log.Error("Fatal error reading peerId! Abort!");
                    return false;
                }

                FromPeerId = System.Text.Encoding.UTF8.GetString(peerIdBuffer);
            }

            var dataSizeBuffer = ReceiveFully(socket, 4);
            if (dataSizeBuffer.Length < 4)
            {
                log.Error("Fatal error reading data size! Abort!");
                return false;
            }
            // For example, the bytes 05 00 00 00 give a data size of 5.
            var dataSize = ByteArrayToInt(dataSizeBuffer);
            // Data is always assigned, as an empty array when the size is 0, so callers can read
            // Data.Length without a null check.
            Data = ReceiveFully(socket, dataSize);
            if (dataSize > 0)
            {
                if (Data.Length < dataSize)
                {
                    log.Error("Fatal error reading data! Abort!");
                    return false;
                }
            }
            return true;
        }

        private int ByteArrayToInt(byte[] value)
        {
            return System.BitConverter.ToInt32(value, 0);
        }

        private const int ReceiveChunkSize = 8192;

        /// <summary>
        /// Reads exactly length bytes unless the peer stops sending. A negative length, such as one
        /// from a corrupt size field, throws OverflowException.
        /// </summary>
        private static byte[] ReceiveFully(ISocket socket, int length)
        {
            if (length < 0)
            {
                throw new OverflowException();
            }
            using (var stream = new System.IO.MemoryStream())
            {
                // Each read asks for at most 8192 bytes. For a length of 20000 with full receives,
                // the reads ask for 8192, then 8192, then a resized 3616-byte chunk.
                var chunk = new byte[Math.Min(length, ReceiveChunkSize)];
                while (stream.Length < length)
                {
                    int remaining = length - (int)stream.Length;
                    if (chunk.Length > remaining)
                    {
                        chunk = new byte[remaining];
                    }
                    int received = socket.Receive(chunk);
                    // A zero or negative return ends the loop, and the partial data gathered so
                    // far is returned.
                    if (received <= 0)
                    {
                        break;
                    }
                    stream.Write(chunk, 0, received);
                }
                return stream.ToArray();
            }
        }

        public byte[] GetBytes()
        {
            // This layout must match the fixed offsets Parse reads from, or the receiver will
            // misread every field.
            byte[] headerBytes = new byte[17];

            // header is: magic(8) + version(4) + cmd(1) + peerIdLength(4)
            headerBytes[0] = (byte)'L';
            headerBytes[1] = (byte)'A';
            headerBytes[2] = (byte)'U';
            headerBytes[3] = (byte)'N';
            headerBytes[4] = (byte)'C';
            headerBytes[5] = (byte)'H';
            headerBytes[6] = (byte)'E';
            headerBytes[7] = (byte)'R';
            // The version is written least significant byte first, matching BitConverter.ToInt32
            // on a little-endian machine.
            headerBytes[8] = (byte)(ProtocolVersion & 0xFF);
            headerBytes[9] = (byte)((ProtocolVersion >> 8) & 0xFF);
            headerBytes[10] = (byte)((ProtocolVersion >> 16) & 0xFF);
            headerBytes[11] = (byte)((ProtocolVersion >> 24) & 0xFF);
            headerBytes[12] = Cmd;

            // PeerId String Bytes
            byte[] peerIdBytes = System.Text.Encoding.UTF8.GetBytes(FromPeerId);
            // The length is the UTF-8 byte count, not the character count, because Parse reads
            // that many bytes.
            var peerIdLength = peerIdBytes.Length;

            headerBytes[13] = (byte)(peerIdLength & 0xFF);
            headerBytes[14] = (byte)((peerIdLength >> 8) & 0xFF);
            headerBytes[15] = (byte)((peerIdLength >> 16) & 0xFF);
            headerBytes[16] = (byte)((peerIdLength >> 24) & 0xFF);
            var packet = Concat(headerBytes, peerIdBytes);


            // data size
            var lenData = Data.Length;
            // For example, 300 data bytes give the size field 2C 01 00 00.
            byte[] dataSizeField = new byte[4];
            dataSizeField[0] = (byte)(lenData & 0xFF);
            dataSizeField[1] = (byte)((lenData >> 8) & 0xFF);
            dataSizeField[2] = (byte)((lenData >> 16) & 0xFF);
            dataSizeField[3] = (byte)((lenData >> 24) & 0xFF);
            packet = Concat(packet, dataSizeField);

            // data
            return Concat(packet, Data);
        }

        /// <summary>
        /// Copies the arrays back to back into one new buffer sized to their combined length.
        /// </summary>
        private byte[] Concat(params byte[][] arrays)
        {
            // Get the total number of bytes in the new array
            int TotalBytes = arrays.Sum(a => a.Length);

            // Iterate through all arrays copying them over the new one
            byte[] buffer = new byte[TotalBytes];
            int CurrentOffset = 0;
            foreach (byte[] a in arrays)
            {
                System.Buffer.BlockCopy(a, 0, buffer, CurrentOffset, a.Length);
                CurrentOffset += a.Length;
            }

            // Return our new array
            return buffer;
        }

        public override string ToString()
        {
            // Data is shown as ASCII text, so the Unix-time payloads of PING and PONG packets read
            // as digits.
            return string.Format("LauncherPacket[peer:{0} cmd:{1} procotol:{2} data:{3}]",
            FromPeerId,
            Cmd,
            ProtocolVersion,
            System.Text.Encoding.ASCII.GetString(Data)
            );
        }
    }
}
