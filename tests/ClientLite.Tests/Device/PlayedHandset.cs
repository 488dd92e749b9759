using L250_DLL;
using static L250_DLL.Protocol;

namespace ClientLite.Tests.Device
{
    /// <summary>
    /// The played FC250 family (handset, relay, camera, PAM controller and sampler, cell app): the devices in
    /// Present answer the host's keep-alive and slave-speak packets with their status, acknowledge each data packet
    /// with a command packet, and answer each read command in
    /// Reads with what the host stored for that device, else with the block that Blocks builds.
    /// </summary>
    public class PlayedHandset
    {
        public readonly PlayedDevice Device;
        public readonly HashSet<DeviceType> Present = new HashSet<DeviceType> { DeviceType.PRO_FC250_HANDSET_DEVICE };
        public ushort Firmware = 1200;

        public static readonly Dictionary<DeviceType, PacketType> StatusOf = new Dictionary<DeviceType, PacketType>
        {
            { DeviceType.PRO_FC250_HANDSET_DEVICE, PacketType.PRO_PKT_TYPE_HANDSET_STATUS },
            { DeviceType.PRO_FC250_RELAY_DEVICE, PacketType.PRO_PKT_TYPE_RELAY_STATUS },
            { DeviceType.PRO_FC250_CAMERA_DEVICE, PacketType.PRO_PKT_TYPE_CAMERA_250_STATUS },
            { DeviceType.PRO_MMU_BASE_DEVICE, PacketType.PRO_PKT_TYPE_MMU_STATUS },
            { DeviceType.PRO_PAMV3_SAMPLER_DEVICE, PacketType.PRO_PKT_TYPE_PAMV3_SAMPLER_STATUS },
            { DeviceType.PRO_CELL_APP_DEVICE, PacketType.PRO_PKT_TYPE_CELL_APP_STATUS },
        };

        /// <summary>The read commands the played devices answer, with the packet type of the answer.</summary>
        public static readonly Dictionary<Commands, PacketType> Reads = new Dictionary<Commands, PacketType>
        {
            { Commands.PRO_CMD_READ_HANDSET_STATUS_PKT, PacketType.PRO_PKT_TYPE_HANDSET_STATUS },
            { Commands.PRO_CMD_READ_HANDSET_OPTIONS_PKT, PacketType.PRO_PKT_TYPE_HANDSET_OPTIONS },
            { Commands.PRO_CMD_READ_SOFTWARE_FLEX_FIELD, PacketType.PRO_PKT_TYPE_SOFTWARE_FLEX_FIELD },
            { Commands.PRO_CMD_READ_DATES_PKT, PacketType.PRO_PKT_TYPE_DATES },
            { Commands.PRO_CAM_CMD_READ_OPTIONS_PKT, PacketType.PRO_PKT_TYPE_CAMERA_DEVICE_OPTIONS },
            { Commands.PRO_HMB_CMD_READ_DEVICE_OPTIONS_PKT, PacketType.PRO_PKT_TYPE_MMU_OPTIONS },
            { Commands.PRO_CMD_READ_HANDSET_ENGINEERING_PKT, PacketType.PRO_PKT_TYPE_HANDSET_ENGINEERING },
            { Commands.PRO_CMD_READ_USER_PKT, PacketType.PRO_PKT_TYPE_USER },
            { Commands.PRO_CMD_READ_SERVICE_PROVIDER_PKT, PacketType.PRO_PKT_TYPE_SERVICE_PROVIDER },
            { Commands.PRO_CMD_READ_CALIBRATION_PKT, PacketType.PRO_PKT_TYPE_HANDSET_CALIBRATION },
            { Commands.PRO_CMD_READ_FC_ANALYSIS_PACKET, PacketType.PRO_PKT_TYPE_FC_ANALYSIS },
            { Commands.PRO_CMD_READ_BLOW_PKT, PacketType.PRO_PKT_TYPE_BLOW },
        };

        /// <summary>Blocks the devices send when the host has stored none, by packet type.</summary>
        public readonly Dictionary<PacketType, Func<DeviceType, byte[]>> Blocks = new Dictionary<PacketType, Func<DeviceType, byte[]>>();

        /// <summary>Further answers a test adds; each sees every packet from the host.</summary>
        public readonly List<Func<GenericPkt, IEnumerable<GenericPkt>>> Extra = new List<Func<GenericPkt, IEnumerable<GenericPkt>>>();

        public PlayedHandset()
        {
            Device = new PlayedDevice(Answer);
        }

        public static uint SerialOf(DeviceType device_in) => 1000000u + (uint)device_in;

        public GenericPkt Reply(DeviceType from_in, PacketType type_in, byte[] block_in, ushort more_in = 0)
        {
            return PlayedDevice.Packet(from_in, SerialOf(from_in), type_in, block_in, Firmware, more_in);
        }

        /// <summary>The block a device sends for a packet type: what the host stored, else what Blocks builds, else an empty block.</summary>
        public byte[] BlockOf(DeviceType device_in, PacketType type_in)
        {
            List<byte[]> kept;
            lock (Device.FromHost)
                Device.Kept.TryGetValue((device_in, type_in), out kept);
            if (kept != null && kept.Count > 0)
                return kept[kept.Count - 1];
            return Blocks.TryGetValue(type_in, out var make) ? make(device_in) : new byte[7];
        }

        private IEnumerable<GenericPkt> Answer(GenericPkt pkt_in)
        {
            var replies = new List<GenericPkt>();
            foreach (var extra in Extra.ToList())
                replies.AddRange(extra(pkt_in) ?? Enumerable.Empty<GenericPkt>());
            var dest = pkt_in.pktPreamble.destDevice;
            var type = pkt_in.pktPreamble.pktType;
            if (type == PacketType.PRO_PKT_TYPE_COMMAND && dest == DeviceType.PRO_BROADCAST_DEVICE)
            {
                foreach (var device in Present)
                    replies.Add(Reply(device, StatusOf[device], BlockOf(device, StatusOf[device])));
            }
            else if (Present.Contains(dest) && type != PacketType.PRO_PKT_TYPE_COMMAND && type != PacketType.PRO_PKT_TYPE_SLAVE_SPEAK)
                replies.Add(Reply(dest, PacketType.PRO_PKT_TYPE_COMMAND, new CommandPacket().ToByteArray()));
            else if (Present.Contains(dest) && type == PacketType.PRO_PKT_TYPE_SLAVE_SPEAK)
                replies.Add(Reply(dest, StatusOf[dest], BlockOf(dest, StatusOf[dest])));
            else if (Present.Contains(dest) && type == PacketType.PRO_PKT_TYPE_COMMAND &&
                     Reads.TryGetValue(PlayedDevice.CommandOf(pkt_in).command, out var answerType))
            {
                if (answerType == PacketType.PRO_PKT_TYPE_SOFTWARE_FLEX_FIELD)
                {
                    List<byte[]> kept;
                    lock (Device.FromHost)
                        Device.Kept.TryGetValue((dest, answerType), out kept);
                    foreach (var block in kept ?? new List<byte[]> { EmptyFlexField() })
                        replies.Add(Reply(dest, answerType, block));
                }
                else
                    replies.Add(Reply(dest, answerType, BlockOf(dest, answerType)));
            }
            return replies;
        }

        public static byte[] EmptyFlexField()
        {
            return PlayedDevice.Block(MagicNumber.PRO_MAGIC_NUMBER_SOFTWARE_FLEX_FIELD, 0, new byte[] { 0, 1 }, new byte[500]);
        }
    }
}
