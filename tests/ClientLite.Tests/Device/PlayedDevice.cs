/*
 * Acts out the device end of the host link over a loopback TCP socket. The constructor starts a
 * listener on a free port and publishes its address through an environment variable. AcceptLoop
 * takes each connection and starts a ReadLoop that decodes framed packets; OnPacket records each
 * packet and passes it to Answer, whose replies go back through Send and Frame. FromHost and Kept
 * are shared between the reader thread and the tests under m_oLock, which also serialises writes
 * to the stream. Dispose clears the variable and closes the listener and the stream, ending the
 * loops through the exceptions they swallow.
 */
using System.Net;
using System.Net.Sockets;
using L250_DLL;
using static L250_DLL.Protocol;

namespace ClientLite.Tests.Device
{
    /// <summary>
    /// The device side of the FTDI link in tests: listens on 127.0.0.1 (port 0), points FTDI_STANDIN at
    /// itself, reads the packets the host writes and answers them through Answer with packets built from
    /// the project's Protocol classes. Data packets the host writes are kept per device and type.
    /// </summary>
    public sealed class PlayedDevice : IDisposable
    {
        /// <summary>
        /// Written into every packet that Packet builds.
        /// </summary>
        public const ushort MAGIC = 50707;
        /// <summary>
        /// Every packet read from the host, in arrival order, including those that arrive while
        /// Silent is set.
        /// </summary>
        public readonly List<GenericPkt> FromHost = new List<GenericPkt>();
        /// <summary>
        /// Payloads of non-command packets, keyed by destination and type; most kinds keep only the
        /// latest payload, while flex-field blocks accumulate.
        /// </summary>
        public readonly Dictionary<(DeviceType, PacketType), List<byte[]>> Kept = new Dictionary<(DeviceType, PacketType), List<byte[]>>();
        /// <summary>
        /// Called on the read thread for each packet; a null or empty result sends no reply.
        /// </summary>
        public Func<GenericPkt, IEnumerable<GenericPkt>> Answer;
        /// <summary>
        /// When set, packets are still recorded but Answer is not called.
        /// </summary>
        public bool Silent;

        private readonly TcpListener m_oListener;
        /// <summary>
        /// Volatile because the accept thread sets it while other threads write through it; each
        /// new connection replaces it.
        /// </summary>
        private volatile NetworkStream m_oStream;
        private readonly object m_oLock = new object();

        public PlayedDevice(Func<GenericPkt, IEnumerable<GenericPkt>> answer_in)
        {
            Answer = answer_in;
            m_oListener = new TcpListener(IPAddress.Loopback, 0);
            m_oListener.Start();
            // Port 0 lets the system pick a free port, and the chosen port is read back from
            // LocalEndpoint to build the address.
            Environment.SetEnvironmentVariable("FTDI_STANDIN", "127.0.0.1:" + ((IPEndPoint)m_oListener.LocalEndpoint).Port);
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Every reply gets STX 2 and MAGIC and is addressed to the PC device; block_in must fit
        /// within pkt.block or Array.Copy throws.
        /// </summary>
        public static GenericPkt Packet(DeviceType from_in, uint serial_in, PacketType type_in, byte[] block_in, ushort fw_in = 1200, ushort more_in = 0)
        {
            var pkt = new GenericPkt();
            pkt.pktPreamble.stx = 2;
            pkt.pktPreamble.magicNumber = MAGIC;
            pkt.pktPreamble.pktType = type_in;
            pkt.pktPreamble.sourceDevice = from_in;
            pkt.pktPreamble.sourceSerial = serial_in;
            pkt.pktPreamble.destDevice = DeviceType.PRO_PC_DEVICE;
            pkt.pktPreamble.fwVersion = fw_in;
            pkt.pktPreamble.expectMorePackets = more_in;
            pkt.pktPreamble.blockLength = (ushort)block_in.Length;
            Array.Copy(block_in, pkt.block, block_in.Length);
            return pkt;
        }

        /// <summary>Frames a packet as the host's WritePacket does: checksum over all bytes after STX, then ETX.</summary>
        public static byte[] Frame(GenericPkt pkt_in)
        {
            // The last three bytes of data are overwritten. The loop sums from index 1 up to them
            // and leaves index on the first, so a sum of 0x1234 is written as 0x34, 0x12 and then
            // 3, and the sum wraps at 16 bits.
            var data = pkt_in.ToByteArray(pkt_in.pktPreamble.blockLength);
            ushort checkSum = 0;
            int index;
            for (index = 1; index < data.Length - 3; index++)
                checkSum = (ushort)(checkSum + data[index]);
            data[index] = (byte)(checkSum & 0xff);
            data[index + 1] = (byte)(checkSum >> 8);
            data[index + 2] = 3;
            return data;
        }

        /// <summary>A block preamble (magic, layout, length) followed by the given bytes.</summary>
        public static byte[] Block(MagicNumber magic_in, byte layout_in, params byte[][] parts_in)
        {
            var body = parts_in.SelectMany(p => p).ToArray();
            // The length field counts the body plus 7.
            var preamble = new BlockPreamble { magicNumber = magic_in, layout = layout_in, length = (ushort)(body.Length + 7) };
            return preamble.ToByteArray().Concat(body).ToArray();
        }

        public static byte[] Text(string s_in, int length_in)
        {
            // Writes ASCII text padded with zero bytes to length_in; text longer than that makes
            // CopyTo throw.
            var bytes = new byte[length_in];
            System.Text.Encoding.ASCII.GetBytes(s_in).CopyTo(bytes, 0);
            return bytes;
        }

        public static CommandPacket CommandOf(GenericPkt pkt_in)
        {
            var cmd = new CommandPacket();
            cmd.ParseBlock(ref pkt_in);
            return cmd;
        }

        /// <summary>Waits until the condition holds, or the time is up.</summary>
        public static void WaitFor(Func<bool> condition_in, int ms_in = 3000)
        {
            // Polls every 10 ms, at most ms_in / 10 times, which is 300 checks for the default
            // 3000. On timeout it returns without throwing, so callers must assert afterwards.
            for (int i = 0; i < ms_in / 10 && !condition_in(); i++)
                Thread.Sleep(10);
        }

        public List<GenericPkt> Received(PacketType type_in)
        {
            // Returns a filtered copy taken under the lock, so packets that arrive later do not
            // affect it.
            lock (m_oLock)
                return FromHost.Where(p => p.pktPreamble.pktType == type_in).ToList();
        }

        public void Send(params GenericPkt[] pkts_in)
        {
            foreach (var pkt in pkts_in)
                SendBytes(Frame(pkt));
        }

        public void SendBytes(byte[] bytes_in)
        {
            // Before any host connects, the stream is null and the bytes are dropped; the lock
            // keeps concurrent replies from interleaving.
            lock (m_oLock)
                m_oStream?.Write(bytes_in, 0, bytes_in.Length);
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    // Each new connection replaces m_oStream, so replies go to the latest client
                    // while older readers keep running.
                    var client = m_oListener.AcceptTcpClient();
                    client.NoDelay = true;
                    m_oStream = client.GetStream();
                    new Thread(() => ReadLoop(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        private void ReadLoop(TcpClient client_in)
        {
            var stream = client_in.GetStream();
            try
            {
                while (true)
                {
                    // The 21-byte header is decoded at fixed offsets. blockLength at offset 19
                    // gives the number of block bytes that follow, plus three trailing checksum
                    // and ETX bytes, which are read but not checked.
                    var head = ReadExactly(stream, 21);
                    var blockLength = BitConverter.ToUInt16(head, 19);
                    var rest = ReadExactly(stream, blockLength + 3);
                    var pkt = new GenericPkt();
                    pkt.pktPreamble.stx = head[0];
                    pkt.pktPreamble.magicNumber = BitConverter.ToUInt16(head, 1);
                    pkt.pktPreamble.pktType = (PacketType)head[3];
                    pkt.pktPreamble.sourceDevice = (DeviceType)head[4];
                    pkt.pktPreamble.sourceSerial = BitConverter.ToUInt32(head, 5);
                    pkt.pktPreamble.destDevice = (DeviceType)head[9];
                    pkt.pktPreamble.destSerial = BitConverter.ToUInt32(head, 10);
                    pkt.pktPreamble.pktNumber = head[14];
                    pkt.pktPreamble.fwVersion = BitConverter.ToUInt16(head, 15);
                    pkt.pktPreamble.expectMorePackets = BitConverter.ToUInt16(head, 17);
                    pkt.pktPreamble.blockLength = blockLength;
                    Array.Copy(rest, pkt.block, blockLength);
                    // OnPacket runs on this thread, so a slow Answer delays reading the next
                    // packet.
                    OnPacket(pkt);
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnPacket(GenericPkt pkt_in)
        {
            var type = pkt_in.pktPreamble.pktType;
            lock (m_oLock)
            {
                FromHost.Add(pkt_in);
                // Commands, speak requests and bootloader commands are only logged; every other
                // packet also keeps its payload in Kept.
                if (type != PacketType.PRO_PKT_TYPE_COMMAND && type != PacketType.PRO_PKT_TYPE_SLAVE_SPEAK && type != PacketType.PRO_PKT_TYPE_BOOTLOADER_COMMAND)
                {
                    var key = (pkt_in.pktPreamble.destDevice, type);
                    if (!Kept.TryGetValue(key, out var list))
                        Kept[key] = list = new List<byte[]>();
                    // flex-field blocks are kept in order from block 0 on; any other kind replaces the last
                    if (type != PacketType.PRO_PKT_TYPE_SOFTWARE_FLEX_FIELD || pkt_in.block[7] == 0)
                        list.Clear();
                    // Only blockLength bytes are kept, not the whole pkt.block buffer.
                    list.Add(pkt_in.block.Take(pkt_in.pktPreamble.blockLength).ToArray());
                }
            }
            // Checked after recording, so a silent device still logs what the host sends.
            if (Silent)
                return;
            // Answer and the paced sends run outside the lock, so the test thread can read
            // FromHost while replies are being sent.
            var replies = Answer?.Invoke(pkt_in)?.ToList();
            if (replies == null || replies.Count == 0)
                return;
            // a device takes a moment to answer, and sends the packets of a longer answer one after another
            foreach (var reply in replies)
            {
                Thread.Sleep(20);
                Send(reply);
            }
        }

        private static byte[] ReadExactly(NetworkStream stream_in, int count_in)
        {
            var buffer = new byte[count_in];
            // Stream.ReadExactly throws at end of stream, which ends ReadLoop when the host
            // disconnects.
            stream_in.ReadExactly(buffer, 0, count_in);
            return buffer;
        }

        public void Dispose()
        {
            // Stopping the listener makes AcceptTcpClient throw and ends AcceptLoop; closing the
            // stream ends the latest ReadLoop.
            Environment.SetEnvironmentVariable("FTDI_STANDIN", null);
            m_oListener.Stop();
            m_oStream?.Close();
        }
    }
}
