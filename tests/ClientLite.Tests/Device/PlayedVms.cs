using L250_DLL;
using static L250_DLL.Protocol;

namespace ClientLite.Tests.Device
{
    /// <summary>
    /// A played VMS unit (and its ISAM when WithIsam): answers the host's hello and its packet requests
    /// (PRO_VMS_CMD_REQ_PKT, detail1 = packet type) with what the host stored, else with the unit's own data.
    /// </summary>
    public class PlayedVms
    {
        public uint Serial = 1234567;
        public uint IsamSerial = 7654321;
        public bool WithIsam = true;
        public byte[] AppVersion = { 2, 1, 5 };
        public string IccId = "89014103211118510720";
        public readonly PlayedDevice Device;
        /// <summary>Extra answers a test adds, by requested packet type.</summary>
        public readonly Dictionary<PacketType, Func<DeviceType, byte[]>> Blocks = new Dictionary<PacketType, Func<DeviceType, byte[]>>();

        public PlayedVms()
        {
            Device = new PlayedDevice(Answer);
        }

        public uint SerialOf(DeviceType device_in) => device_in == DeviceType.PRO_ISAM_DEVICE ? IsamSerial : Serial;

        private IEnumerable<GenericPkt> Answer(GenericPkt pkt_in)
        {
            var dest = pkt_in.pktPreamble.destDevice;
            if (dest == DeviceType.PRO_ISAM_DEVICE && !WithIsam)
                yield break;
            if (pkt_in.pktPreamble.pktType == PacketType.PRO_PKT_TYPE_VMS_HELLO)
                yield return Reply(DeviceType.PRO_VMSM_DEVICE, PacketType.PRO_PKT_TYPE_VMS_HELLO, HelloBlock());
            if (pkt_in.pktPreamble.pktType != PacketType.PRO_PKT_TYPE_COMMAND || (dest != DeviceType.PRO_VMSM_DEVICE && dest != DeviceType.PRO_ISAM_DEVICE))
                yield break;
            var cmd = PlayedDevice.CommandOf(pkt_in);
            if (cmd.command != Commands.PRO_VMS_CMD_REQ_PKT)
                yield break;
            var type = (PacketType)cmd.detail1;
            List<byte[]> kept;
            lock (Device.FromHost)
                Device.Kept.TryGetValue((dest, type), out kept);
            if (kept != null && kept.Count > 0)
            {
                foreach (var block in kept.ToList())
                    yield return Reply(dest, type, block);
                yield break;
            }
            var built = Blocks.TryGetValue(type, out var make) ? make(dest) : Default(type);
            if (built != null)
                yield return Reply(dest, type, built);
        }

        public GenericPkt Reply(DeviceType from_in, PacketType type_in, byte[] block_in)
        {
            return PlayedDevice.Packet(from_in, SerialOf(from_in), type_in, block_in);
        }

        private byte[] HelloBlock()
        {
            var hello = new VmsHello { deviceId = VmsDeviceId.VMSM };
            return hello.ToByteArray();
        }

        private byte[] Default(PacketType type_in)
        {
            switch (type_in)
            {
                case PacketType.PRO_PKT_TYPE_VMS_HELLO:
                    return HelloBlock();
                case PacketType.PRO_PKT_TYPE_VMS_UNIT_INFO:
                    return PlayedDevice.Block(MagicNumber.PRO_MAGIC_NUMBER_VMS_UNIT_INFO, 0, PlayedDevice.Text("VMS" + Serial, 14),
                        PlayedDevice.Text("PN-100", 14), AppVersion, new byte[] { 1, 0, 0 });
                case PacketType.PRO_PKT_TYPE_VMS_ISAM_UNIT_INFO:
                    return PlayedDevice.Block(MagicNumber.PRO_MAGIC_NUMBER_VMS_UNIT_INFO, 0, PlayedDevice.Text("ISAM" + IsamSerial, 15),
                        PlayedDevice.Text("PN-200", 15), PlayedDevice.Text("1.0.0", 15), PlayedDevice.Text("5.4", 15),
                        PlayedDevice.Text("3.2.1", 15), PlayedDevice.Text("1.1", 15), PlayedDevice.Text("356938035643809", 16),
                        PlayedDevice.Text(IccId, 21), PlayedDevice.Text("MAP-7", 30), BitConverter.GetBytes(IsamSerial));
                case PacketType.PRO_PKT_TYPE_SOFTWARE_FLEX_FIELD:
                    return PlayedDevice.Block(MagicNumber.PRO_MAGIC_NUMBER_SOFTWARE_FLEX_FIELD, 0, new byte[] { 0, 1 }, new byte[500]);
            }
            return null;
        }
    }
}
