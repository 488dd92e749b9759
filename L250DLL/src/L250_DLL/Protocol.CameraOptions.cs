/*
 * Holds a camera's settings (event image and transmit masks, ping timing, server port, debug,
 * image and roaming switches) and converts them to and from a binary block whose preamble sets the
 * layout. The default constructor fills every setting from the two mask tables and fixed values.
 * The copy constructor clones another instance. ParseBlock reads a received packet's block in a
 * fixed field order. ToByteArray writes the fields back in that same order, with sections present
 * or absent according to the preamble's layout number. Equals compares two instances by the text
 * ToString builds from their public properties through reflection.
 */
using PlusDeviceHandler;
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace L250_DLL
{
    public partial class Protocol
    {
        public partial class CameraOptions
        {
            /// <summary>
            /// ToByteArray writes this value as one byte, and ParseBlock casts one byte back to it.
            /// All three members fit in a byte. A byte that matches no member is still stored as an
            /// undefined enum value.
            /// </summary>
            public enum ImageCompression
            {
                LOW = 10,
                STANDARD = 25,
                HIGH = 75
            }

            /// <summary>
            /// Carried on the wire as a single byte, just like ImageCompression. The numbers run 0
            /// to 2.
            /// </summary>
            public enum ImageSize
            {
                LOW = 0,
                MEDIUM = 1,
                HIGH = 2,
            }

            /// <summary>
            /// Builds a settings object ready to serialize with layout 11. Because of that,
            /// ToByteArray writes every optional section: masks 21 to 32, the roaming flag, and the
            /// trailing event mask bytes.
            /// </summary>
            public CameraOptions() // Init Default Values
            {
                // Create Preamble
                preamble = new Protocol.BlockPreamble();

                // The preamble is created before anything else because ParseBlock and ToByteArray
                // both read preamble.layout to decide which sections exist.
                preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_CAMERA_ENGINEERING;
                preamble.length = 321;
                // Layout 11 passes every gate in ParseBlock and ToByteArray: the >= 8 gate, the >=
                // 10 gate and the >= 11 gate.
                preamble.layout = 11;

                // Event Image Masks
                eventImageMask1 = DEFAULT_IMAGE_MASK[0];
                // Mask N takes DEFAULT_IMAGE_MASK[N-1], so the 32 properties map one-to-one onto
                // the 32 table entries in order.
                eventImageMask2 = DEFAULT_IMAGE_MASK[1];
                eventImageMask3 = DEFAULT_IMAGE_MASK[2];
                eventImageMask4 = DEFAULT_IMAGE_MASK[3];
                eventImageMask5 = DEFAULT_IMAGE_MASK[4];
                eventImageMask6 = DEFAULT_IMAGE_MASK[5];
                eventImageMask7 = DEFAULT_IMAGE_MASK[6];
                eventImageMask8 = DEFAULT_IMAGE_MASK[7];
                eventImageMask9 = DEFAULT_IMAGE_MASK[8];
                eventImageMask10 = DEFAULT_IMAGE_MASK[9];
                eventImageMask11 = DEFAULT_IMAGE_MASK[10];
                eventImageMask12 = DEFAULT_IMAGE_MASK[11];
                eventImageMask13 = DEFAULT_IMAGE_MASK[12];
                eventImageMask14 = DEFAULT_IMAGE_MASK[13];
                eventImageMask15 = DEFAULT_IMAGE_MASK[14];
                eventImageMask16 = DEFAULT_IMAGE_MASK[15];
                eventImageMask17 = DEFAULT_IMAGE_MASK[16];
                eventImageMask18 = DEFAULT_IMAGE_MASK[17];
                eventImageMask19 = DEFAULT_IMAGE_MASK[18];
                eventImageMask20 = DEFAULT_IMAGE_MASK[19];
                eventImageMask21 = DEFAULT_IMAGE_MASK[20];
                eventImageMask22 = DEFAULT_IMAGE_MASK[21];
                eventImageMask23 = DEFAULT_IMAGE_MASK[22];
                eventImageMask24 = DEFAULT_IMAGE_MASK[23];
                eventImageMask25 = DEFAULT_IMAGE_MASK[24];
                eventImageMask26 = DEFAULT_IMAGE_MASK[25];
                eventImageMask27 = DEFAULT_IMAGE_MASK[26];
                eventImageMask28 = DEFAULT_IMAGE_MASK[27];
                eventImageMask29 = DEFAULT_IMAGE_MASK[28];
                eventImageMask30 = DEFAULT_IMAGE_MASK[29];
                eventImageMask31 = DEFAULT_IMAGE_MASK[30];
                eventImageMask32 = DEFAULT_IMAGE_MASK[31];

                // Event Transmit Masks
                eventTransmitMask1 = DEFAULT_TRANSMIT_MASK[0];
                // Same mapping as the image masks: transmit mask N takes
                // DEFAULT_TRANSMIT_MASK[N-1].
                eventTransmitMask2 = DEFAULT_TRANSMIT_MASK[1];
                eventTransmitMask3 = DEFAULT_TRANSMIT_MASK[2];
                eventTransmitMask4 = DEFAULT_TRANSMIT_MASK[3];
                eventTransmitMask5 = DEFAULT_TRANSMIT_MASK[4];
                eventTransmitMask6 = DEFAULT_TRANSMIT_MASK[5];
                eventTransmitMask7 = DEFAULT_TRANSMIT_MASK[6];
                eventTransmitMask8 = DEFAULT_TRANSMIT_MASK[7];
                eventTransmitMask9 = DEFAULT_TRANSMIT_MASK[8];
                eventTransmitMask10 = DEFAULT_TRANSMIT_MASK[9];
                eventTransmitMask11 = DEFAULT_TRANSMIT_MASK[10];
                eventTransmitMask12 = DEFAULT_TRANSMIT_MASK[11];
                eventTransmitMask13 = DEFAULT_TRANSMIT_MASK[12];
                eventTransmitMask14 = DEFAULT_TRANSMIT_MASK[13];
                eventTransmitMask15 = DEFAULT_TRANSMIT_MASK[14];
                eventTransmitMask16 = DEFAULT_TRANSMIT_MASK[15];
                eventTransmitMask17 = DEFAULT_TRANSMIT_MASK[16];
                eventTransmitMask18 = DEFAULT_TRANSMIT_MASK[17];
                eventTransmitMask19 = DEFAULT_TRANSMIT_MASK[18];
                eventTransmitMask20 = DEFAULT_TRANSMIT_MASK[19];
                eventTransmitMask21 = DEFAULT_TRANSMIT_MASK[20];
                eventTransmitMask22 = DEFAULT_TRANSMIT_MASK[21];
                eventTransmitMask23 = DEFAULT_TRANSMIT_MASK[22];
                eventTransmitMask24 = DEFAULT_TRANSMIT_MASK[23];
                eventTransmitMask25 = DEFAULT_TRANSMIT_MASK[24];
                eventTransmitMask26 = DEFAULT_TRANSMIT_MASK[25];
                eventTransmitMask27 = DEFAULT_TRANSMIT_MASK[26];
                eventTransmitMask28 = DEFAULT_TRANSMIT_MASK[27];
                eventTransmitMask29 = DEFAULT_TRANSMIT_MASK[28];
                eventTransmitMask30 = DEFAULT_TRANSMIT_MASK[29];
                eventTransmitMask31 = DEFAULT_TRANSMIT_MASK[30];
                eventTransmitMask32 = DEFAULT_TRANSMIT_MASK[31];

                // Timing is counted in plain units: 1440 minutes is 24 hours, 4320 minutes is 72
                // hours, and the status update runs every 30 seconds.
                dailyServerPingMinutes = 1440;
                failedServerPingMinutes = 4320;
                statusUpdateSeconds = 30;
                gpsEnabled = true;
                cellularEnabled = true;
                serverPort = 8585;
                wdmsDebug = false;
                filesysDebug = false;
                serialDebug = false;
                storeGps = false;
                // STANDARD has the value 25, and that is the byte ToByteArray writes for a default
                // object.
                jpegCompressionRatio = ImageCompression.STANDARD;
                ledHeartbeatEnabled = true;

                // MEDIUM has the value 1, and that is the byte written for a default object.
                L250_imageSize = ImageSize.MEDIUM;

                imageFooterEnabled = true;
                systemLogEnabled = false;
                // This value reaches the wire only when the layout is 8 or higher, which holds for
                // the default layout 11.
                roamingEnabled = true;
            }

            /// <summary>
            /// Copies every setting from opt, field by field. opt must not be null, because its
            /// members are read without a check.
            /// </summary>
            public CameraOptions(CameraOptions opt) // Copy constructor
            {
                // The preamble is taken from opt as well, so the copy serializes with opt's layout
                // and not with the default layout 11.
                preamble = opt.preamble;

                // The image masks are copied in the same order as their numbering, 1 to 32.
                eventImageMask1 = opt.eventImageMask1;
                eventImageMask2 = opt.eventImageMask2;
                eventImageMask3 = opt.eventImageMask3;
                eventImageMask4 = opt.eventImageMask4;
                eventImageMask5 = opt.eventImageMask5;
                eventImageMask6 = opt.eventImageMask6;
                eventImageMask7 = opt.eventImageMask7;
                eventImageMask8 = opt.eventImageMask8;
                eventImageMask9 = opt.eventImageMask9;
                eventImageMask10 = opt.eventImageMask10;
                eventImageMask11 = opt.eventImageMask11;
                eventImageMask12 = opt.eventImageMask12;
                eventImageMask13 = opt.eventImageMask13;
                eventImageMask14 = opt.eventImageMask14;
                eventImageMask15 = opt.eventImageMask15;
                eventImageMask16 = opt.eventImageMask16;
                eventImageMask17 = opt.eventImageMask17;
                eventImageMask18 = opt.eventImageMask18;
                eventImageMask19 = opt.eventImageMask19;
                eventImageMask20 = opt.eventImageMask20;
                eventImageMask21 = opt.eventImageMask21;
                eventImageMask22 = opt.eventImageMask22;
                eventImageMask23 = opt.eventImageMask23;
                eventImageMask24 = opt.eventImageMask24;
                eventImageMask25 = opt.eventImageMask25;
                eventImageMask26 = opt.eventImageMask26;
                eventImageMask27 = opt.eventImageMask27;
                eventImageMask28 = opt.eventImageMask28;
                eventImageMask29 = opt.eventImageMask29;
                eventImageMask30 = opt.eventImageMask30;
                eventImageMask31 = opt.eventImageMask31;
                eventImageMask32 = opt.eventImageMask32;

                // The transmit masks are copied one by one in the same way.
                eventTransmitMask1 = opt.eventTransmitMask1;
                eventTransmitMask2 = opt.eventTransmitMask2;
                eventTransmitMask3 = opt.eventTransmitMask3;
                eventTransmitMask4 = opt.eventTransmitMask4;
                eventTransmitMask5 = opt.eventTransmitMask5;
                eventTransmitMask6 = opt.eventTransmitMask6;
                eventTransmitMask7 = opt.eventTransmitMask7;
                eventTransmitMask8 = opt.eventTransmitMask8;
                eventTransmitMask9 = opt.eventTransmitMask9;
                eventTransmitMask10 = opt.eventTransmitMask10;
                eventTransmitMask11 = opt.eventTransmitMask11;
                eventTransmitMask12 = opt.eventTransmitMask12;
                eventTransmitMask13 = opt.eventTransmitMask13;
                eventTransmitMask14 = opt.eventTransmitMask14;
                eventTransmitMask15 = opt.eventTransmitMask15;
                eventTransmitMask16 = opt.eventTransmitMask16;
                eventTransmitMask17 = opt.eventTransmitMask17;
                eventTransmitMask18 = opt.eventTransmitMask18;
                eventTransmitMask19 = opt.eventTransmitMask19;
                eventTransmitMask20 = opt.eventTransmitMask20;
                eventTransmitMask20 = opt.eventTransmitMask20;

                eventTransmitMask21 = opt.eventTransmitMask21;
                eventTransmitMask22 = opt.eventTransmitMask22;
                eventTransmitMask23 = opt.eventTransmitMask23;
                eventTransmitMask24 = opt.eventTransmitMask24;
                eventTransmitMask25 = opt.eventTransmitMask25;
                eventTransmitMask26 = opt.eventTransmitMask26;
                eventTransmitMask27 = opt.eventTransmitMask27;
                eventTransmitMask28 = opt.eventTransmitMask28;
                eventTransmitMask29 = opt.eventTransmitMask29;
                eventTransmitMask30 = opt.eventTransmitMask30;
                eventTransmitMask31 = opt.eventTransmitMask31;
                eventTransmitMask32 = opt.eventTransmitMask32;

                // The scalar settings come after the masks, in the same order the default
                // constructor sets them.
                dailyServerPingMinutes = opt.dailyServerPingMinutes;
                failedServerPingMinutes = opt.failedServerPingMinutes;
                statusUpdateSeconds = opt.statusUpdateSeconds;
                gpsEnabled = opt.gpsEnabled;
                cellularEnabled = opt.cellularEnabled;
                serverPort = opt.serverPort;
                wdmsDebug = opt.wdmsDebug;
                filesysDebug = opt.filesysDebug;
                serialDebug = opt.serialDebug;
                storeGps = opt.storeGps;
                jpegCompressionRatio = opt.jpegCompressionRatio;
                ledHeartbeatEnabled = opt.ledHeartbeatEnabled;

                L250_imageSize = opt.L250_imageSize;

                imageFooterEnabled = opt.imageFooterEnabled;
                systemLogEnabled = opt.systemLogEnabled;
                roamingEnabled = opt.roamingEnabled;
            }

            /// <summary>
            /// Decodes pkt.block into this object, reading each field in the exact order
            /// ToByteArray writes it. The layout number read from the block's own preamble decides
            /// which sections are present. Fields that a lower layout leaves out are not touched,
            /// so they keep whatever they held before, such as constructor defaults or values from
            /// an earlier parse.
            /// </summary>
            public void ParseBlock(ref GenericPkt pkt)
            {
                // ndx is the shared read cursor. Every Parse call receives it by reference, so
                // each read starts where the previous one ended.
                int ndx = 0;
                // The preamble must be parsed first. It moves ndx past itself and supplies the
                // layout that the gates below test.
                preamble.Parse(ref pkt.block, ref ndx);

                // Masks 1 to 20 are present in every layout. Each ParseUInt32 call consumes one
                // 32-bit value.
                eventImageMask1 = ParseUInt32(ref pkt.block, ref ndx);
                eventImageMask2 = ParseUInt32(ref pkt.block, ref ndx);
                eventImageMask3 = ParseUInt32(ref pkt.block, ref ndx);
                eventImageMask4 = ParseUInt32(ref pkt.block, ref ndx);
                eventImageMask5 = ParseUInt32(ref pkt.block, ref ndx);
                eventImageMask6 = ParseUInt32(ref pkt.block, ref ndx);
                eventImageMask7 = ParseUInt32(ref pkt.block, ref ndx);
                eventImageMask8 = ParseUInt32(ref pkt.block, ref ndx);
                eventImageMask9 = ParseUInt32(ref pkt.block, ref ndx);
                eventImageMask10 = ParseUInt32(ref pkt.block, ref ndx);
                eventImageMask11 = ParseUInt32(ref pkt.block, ref ndx);
                eventImageMask12 = ParseUInt32(ref pkt.block, ref ndx);
                eventImageMask13 = ParseUInt32(ref pkt.block, ref ndx);
                eventImageMask14 = ParseUInt32(ref pkt.block, ref ndx);
                eventImageMask15 = ParseUInt32(ref pkt.block, ref ndx);
                eventImageMask16 = ParseUInt32(ref pkt.block, ref ndx);
                eventImageMask17 = ParseUInt32(ref pkt.block, ref ndx);
                eventImageMask18 = ParseUInt32(ref pkt.block, ref ndx);
                eventImageMask19 = ParseUInt32(ref pkt.block, ref ndx);
                eventImageMask20 = ParseUInt32(ref pkt.block, ref ndx);

                //Protocol Layout >= 10
                if (preamble.layout >= 10)
                {
                    // Layouts below 10 carry only 20 masks per group. For layout 9, masks 21 to 32
                    // are skipped here and keep their prior values.
                    eventImageMask21 = ParseUInt32(ref pkt.block, ref ndx);
                    eventImageMask22 = ParseUInt32(ref pkt.block, ref ndx);
                    eventImageMask23 = ParseUInt32(ref pkt.block, ref ndx);
                    eventImageMask24 = ParseUInt32(ref pkt.block, ref ndx);
                    eventImageMask25 = ParseUInt32(ref pkt.block, ref ndx);
                    eventImageMask26 = ParseUInt32(ref pkt.block, ref ndx);
                    eventImageMask27 = ParseUInt32(ref pkt.block, ref ndx);
                    eventImageMask28 = ParseUInt32(ref pkt.block, ref ndx);
                    eventImageMask29 = ParseUInt32(ref pkt.block, ref ndx);
                    eventImageMask30 = ParseUInt32(ref pkt.block, ref ndx);
                    eventImageMask31 = ParseUInt32(ref pkt.block, ref ndx);
                    eventImageMask32 = ParseUInt32(ref pkt.block, ref ndx);
                }

                // The transmit masks follow directly after the last image mask that was read, so
                // the image mask gate must match the writer's gate, or every later field shifts.
                eventTransmitMask1 = ParseUInt32(ref pkt.block, ref ndx);
                eventTransmitMask2 = ParseUInt32(ref pkt.block, ref ndx);
                eventTransmitMask3 = ParseUInt32(ref pkt.block, ref ndx);
                eventTransmitMask4 = ParseUInt32(ref pkt.block, ref ndx);
                eventTransmitMask5 = ParseUInt32(ref pkt.block, ref ndx);
                eventTransmitMask6 = ParseUInt32(ref pkt.block, ref ndx);
                eventTransmitMask7 = ParseUInt32(ref pkt.block, ref ndx);
                eventTransmitMask8 = ParseUInt32(ref pkt.block, ref ndx);
                eventTransmitMask9 = ParseUInt32(ref pkt.block, ref ndx);
                eventTransmitMask10 = ParseUInt32(ref pkt.block, ref ndx);
                eventTransmitMask11 = ParseUInt32(ref pkt.block, ref ndx);
                eventTransmitMask12 = ParseUInt32(ref pkt.block, ref ndx);
                eventTransmitMask13 = ParseUInt32(ref pkt.block, ref ndx);
                eventTransmitMask14 = ParseUInt32(ref pkt.block, ref ndx);
                eventTransmitMask15 = ParseUInt32(ref pkt.block, ref ndx);
                eventTransmitMask16 = ParseUInt32(ref pkt.block, ref ndx);
                eventTransmitMask17 = ParseUInt32(ref pkt.block, ref ndx);
                eventTransmitMask18 = ParseUInt32(ref pkt.block, ref ndx);
                eventTransmitMask19 = ParseUInt32(ref pkt.block, ref ndx);
                eventTransmitMask20 = ParseUInt32(ref pkt.block, ref ndx);

                //Protocol Layout >= 10
                if (preamble.layout >= 10)
                {
                    // The same layout >= 10 gate as for the image masks decides whether transmit
                    // masks 21 to 32 are read.
                    eventTransmitMask21 = ParseUInt32(ref pkt.block, ref ndx);
                    eventTransmitMask22 = ParseUInt32(ref pkt.block, ref ndx);
                    eventTransmitMask23 = ParseUInt32(ref pkt.block, ref ndx);
                    eventTransmitMask24 = ParseUInt32(ref pkt.block, ref ndx);
                    eventTransmitMask25 = ParseUInt32(ref pkt.block, ref ndx);
                    eventTransmitMask26 = ParseUInt32(ref pkt.block, ref ndx);
                    eventTransmitMask27 = ParseUInt32(ref pkt.block, ref ndx);
                    eventTransmitMask28 = ParseUInt32(ref pkt.block, ref ndx);
                    eventTransmitMask29 = ParseUInt32(ref pkt.block, ref ndx);
                    eventTransmitMask30 = ParseUInt32(ref pkt.block, ref ndx);
                    eventTransmitMask31 = ParseUInt32(ref pkt.block, ref ndx);
                    eventTransmitMask32 = ParseUInt32(ref pkt.block, ref ndx);
                }

                // After the masks come three 32-bit timing values and then a 16-bit port. Byte
                // sizes here must match the casts in ToByteArray.
                dailyServerPingMinutes = ParseUInt32(ref pkt.block, ref ndx);
                failedServerPingMinutes = ParseUInt32(ref pkt.block, ref ndx);
                statusUpdateSeconds = ParseUInt32(ref pkt.block, ref ndx);
                // The port is read before the boolean flags, which mirrors the write order in
                // ToByteArray. It is not the order of the property declarations.
                serverPort = ParseUInt16(ref pkt.block, ref ndx);
                // Each flag takes one byte. Worked size after the preamble for layout 9: 40 masks
                // times 4 bytes is 160, plus 12 for the timings, 2 for the port and 12 flag and
                // enum bytes, which makes 186.
                gpsEnabled = ParseBool(ref pkt.block, ref ndx);
                cellularEnabled = ParseBool(ref pkt.block, ref ndx);
                wdmsDebug = ParseBool(ref pkt.block, ref ndx);
                filesysDebug = ParseBool(ref pkt.block, ref ndx);
                serialDebug = ParseBool(ref pkt.block, ref ndx);
                storeGps = ParseBool(ref pkt.block, ref ndx);

                // convert to byte then cast to CameraOptions.ImageCompression
                jpegCompressionRatio = (CameraOptions.ImageCompression)ParseByte(ref pkt.block, ref ndx);
                // This flag sits between the two enum bytes, matching the writer.
                ledHeartbeatEnabled = ParseBool(ref pkt.block, ref ndx);
                // cast to CameraOptions.ImageSize
                L250_imageSize = (CameraOptions.ImageSize)ParseByte(ref pkt.block, ref ndx);
                imageFooterEnabled = ParseBool(ref pkt.block, ref ndx);
                // This is the last field present in every layout. For a layout below 8, reading
                // stops here.
                systemLogEnabled = ParseBool(ref pkt.block, ref ndx);

                // Protocol Layout >= 8
                if (preamble.layout >= 8)
                    roamingEnabled = ParseBool(ref pkt.block, ref ndx);
            }

            /// <summary>
            /// Serializes the settings as preamble bytes followed by the fields in ParseBlock's
            /// order. The preamble's own layout chooses which gated sections are written. Each
            /// value is written with BinaryWriter, which stores a uint as 4 little-endian bytes, a
            /// ushort as 2, and a bool or byte as 1.
            /// </summary>
            public byte[] ToByteArray()
            {
                // Every write goes into this in-memory stream, and the stream's contents become
                // the returned array.
                MemoryStream m = new MemoryStream();
                BinaryWriter b = new BinaryWriter(m);
                // The preamble bytes come first, so the layout they carry is what a reader uses to
                // interpret the rest of the block.
                b.Write(preamble.ToByteArray());

                // Masks 1 to 20 are written in every layout.
                b.Write(eventImageMask1);
                b.Write(eventImageMask2);
                b.Write(eventImageMask3);
                b.Write(eventImageMask4);
                b.Write(eventImageMask5);
                b.Write(eventImageMask6);
                b.Write(eventImageMask7);
                b.Write(eventImageMask8);
                b.Write(eventImageMask9);
                b.Write(eventImageMask10);
                b.Write(eventImageMask11);
                b.Write(eventImageMask12);
                b.Write(eventImageMask13);
                b.Write(eventImageMask14);
                b.Write(eventImageMask15);
                b.Write(eventImageMask16);
                b.Write(eventImageMask17);
                b.Write(eventImageMask18);
                b.Write(eventImageMask19);
                b.Write(eventImageMask20);

                //Protocol Layout >= 10
                if (preamble.layout >= 10)
                {
                    // Written only for layout 10 and above. This gate must match ParseBlock's, or
                    // the two sides disagree on every later offset.
                    b.Write(eventImageMask21);
                    b.Write(eventImageMask22);
                    b.Write(eventImageMask23);
                    b.Write(eventImageMask24);
                    b.Write(eventImageMask25);
                    b.Write(eventImageMask26);
                    b.Write(eventImageMask27);
                    b.Write(eventImageMask28);
                    b.Write(eventImageMask29);
                    b.Write(eventImageMask30);
                    b.Write(eventImageMask31);
                    b.Write(eventImageMask32);
                }

                // The transmit masks follow the image masks directly, with no length or separator
                // between the groups.
                b.Write(eventTransmitMask1);
                b.Write(eventTransmitMask2);
                b.Write(eventTransmitMask3);
                b.Write(eventTransmitMask4);
                b.Write(eventTransmitMask5);
                b.Write(eventTransmitMask6);
                b.Write(eventTransmitMask7);
                b.Write(eventTransmitMask8);
                b.Write(eventTransmitMask9);
                b.Write(eventTransmitMask10);
                b.Write(eventTransmitMask11);
                b.Write(eventTransmitMask12);
                b.Write(eventTransmitMask13);
                b.Write(eventTransmitMask14);
                b.Write(eventTransmitMask15);
                b.Write(eventTransmitMask16);
                b.Write(eventTransmitMask17);
                b.Write(eventTransmitMask18);
                b.Write(eventTransmitMask19);
                b.Write(eventTransmitMask20);

                //Protocol Layout >= 10
                if (preamble.layout >= 10)
                {
                    // The same layout >= 10 gate applies to transmit masks 21 to 32.
                    b.Write(eventTransmitMask21);
                    b.Write(eventTransmitMask22);
                    b.Write(eventTransmitMask23);
                    b.Write(eventTransmitMask24);
                    b.Write(eventTransmitMask25);
                    b.Write(eventTransmitMask26);
                    b.Write(eventTransmitMask27);
                    b.Write(eventTransmitMask28);
                    b.Write(eventTransmitMask29);
                    b.Write(eventTransmitMask30);
                    b.Write(eventTransmitMask31);
                    b.Write(eventTransmitMask32);
                }

                // Three 4-byte timing values.
                b.Write(dailyServerPingMinutes);
                b.Write(failedServerPingMinutes);
                b.Write(statusUpdateSeconds);
                // The ushort port is written as exactly 2 bytes, which matches ParseUInt16 on the
                // read side.
                b.Write(serverPort);
                // BinaryWriter writes each bool as a single byte, 1 or 0.
                b.Write(gpsEnabled);
                b.Write(cellularEnabled);
                b.Write(wdmsDebug);
                b.Write(filesysDebug);
                b.Write(serialDebug);
                b.Write(storeGps);
                // The enum is written as one byte, so STANDARD becomes 25.
                b.Write((byte)jpegCompressionRatio);
                b.Write(ledHeartbeatEnabled);
                // ImageSize is written as one byte holding 0, 1 or 2.
                b.Write((byte)L250_imageSize);
                b.Write(imageFooterEnabled);
                b.Write(systemLogEnabled);

                // Protocol Layout >= 8
                if (preamble.layout >= 8)
                    b.Write(roamingEnabled);

                // Protocol Layout >= 11
                if (preamble.layout >= 11)
                {
                    // For layout 11 and above, a zero-filled array of MAX_EVENT_MASK
                    // bytes is appended after the last setting. It does not depend on any property
                    // value.
                    byte[] eventMask = new byte[MAX_EVENT_MASK];
                    b.Write(eventMask);
                }

                // ToArray returns only the bytes that were written, whatever the stream's internal
                // capacity.
                return m.ToArray();
            }

            /// <summary>
            /// Treats two instances as equal when ToString produces identical text for both, which
            /// means every public property renders the same.
            /// </summary>
            public bool Equals(ref CameraOptions opt)
            {
                // A null argument is reported as unequal, not thrown as an exception.
                if (opt == null)
                    return false;
                // The comparison is by text, so two values whose ToString output matches count as
                // equal even when the values themselves are not identical.
                if (this.ToString() == opt.ToString())
                    return true;
                else
                    return false;
            }
            /// <summary>
            /// Builds one "Name: value" line for each public property found by reflection. Any
            /// property that is enumerable and not a string also gets its items listed with an
            /// index. A dashed line closes the output. Equals depends on this exact text.
            /// </summary>
            public override string ToString()
            {
                // The property list is fetched by reflection once for each instance and cached in
                // _PropertyInfos. GetType() is used, so a derived type's properties are included
                // too.
                if (_PropertyInfos == null)
                    _PropertyInfos = this.GetType().GetProperties();

                StringBuilder output = new StringBuilder();

                foreach (var property in _PropertyInfos)
                {
                    // A null property value is shown as "(null)", so the ToString call on the next
                    // line never receives null.
                    var value = property.GetValue(this, null) ?? "(null)";

                    output.AppendLine(property.Name + ": " + value.ToString());

                    // Strings are excluded even though they are enumerable, so a string is not
                    // split into one line per character.
                    if (value is System.Collections.IEnumerable && !(value is string))
                    {
                        // The index restarts at 0 for each enumerable property, so its items show
                        // as 0:, 1:, and so on, under the property's own line.
                        int index = 0;
                        foreach (object obj in (value as System.Collections.IEnumerable))
                            output.AppendLine(index++ + ": " + obj.ToString());
                    }
                }

                // The separator line ends every dump, so two outputs match only if all the
                // property lines before it match as well.
                output.AppendLine("----------------------------------------------------------------------");

                return output.ToString();
            }

            /// <summary>
            /// Labels count from zero while the property names count from one, so
            /// eventTransmitMask26 carries "Transmit Mask 25".
            /// </summary>
            [UnifiedOption("Transmit Mask 25", typeof(uint), DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask26 { get; set; }
            [UnifiedOption("Transmit Mask 26", typeof(uint), DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask27 { get; set; }
            [UnifiedOption("Transmit Mask 27", typeof(uint), DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask28 { get; set; }
            [UnifiedOption("Transmit Mask 28", typeof(uint), DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask29 { get; set; }
            [UnifiedOption("Transmit Mask 29", typeof(uint), DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask30 { get; set; }
            [UnifiedOption("Transmit Mask 30", typeof(uint), DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask31 { get; set; }
            [UnifiedOption("Transmit Mask 31", typeof(uint), DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask32 { get; set; }


            /// <summary>
            /// The attribute names TimeSpan with DbStorageUnitType.Minutes, while the property
            /// itself holds a plain count of minutes. ToByteArray writes it as a 4-byte uint.
            /// </summary>
            [UnifiedOption("Daily Server Ping Period", typeof(TimeSpan), DbStorageUnitType.Minutes, 1)]
            public uint dailyServerPingMinutes { get; set; }

            /// <summary>
            /// Also a minute count, read and written as a 4-byte uint right after the daily period.
            /// </summary>
            [UnifiedOption("Failed Server Ping Period", typeof(TimeSpan), DbStorageUnitType.Minutes, 1)]
            public uint failedServerPingMinutes { get; set; }

            /// <summary>
            /// A count of seconds, marked with DbStorageUnitType.Seconds. It is the third timing
            /// field on the wire.
            /// </summary>
            [UnifiedOption("Status Update Period", typeof(TimeSpan), DbStorageUnitType.Seconds, 1)]
            public uint statusUpdateSeconds { get; set; }

            /// <summary>
            /// The attribute type is int while the property is a ushort. Port values are 0 to
            /// 65535, and they travel as 2 bytes.
            /// </summary>
            [UnifiedOption("Server Port", typeof(int), DbStorageUnitType.Default, 1)]
            public ushort serverPort { get; set; }

            [UnifiedOption("GPS Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool gpsEnabled { get; set; }

            [UnifiedOption("Server Connect Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool cellularEnabled { get; set; }

            [UnifiedOption("WDMS Debug Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool wdmsDebug { get; set; }

            [UnifiedOption("Filesys Debug Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool filesysDebug { get; set; }

            [UnifiedOption("Serial Debug Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool serialDebug { get; set; }

            [UnifiedOption("Store GPS Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool storeGps { get; set; }

            /// <summary>
            /// The attribute type is int while the value is an ImageCompression. The byte that is
            /// read or written is the enum's number, such as 25 for STANDARD.
            /// </summary>
            [UnifiedOption("JPEG Compression Ratio", typeof(int), DbStorageUnitType.Default, 1)]
            public CameraOptions.ImageCompression jpegCompressionRatio { get; set; }

            [UnifiedOption("Heartbeat LED Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool ledHeartbeatEnabled { get; set; }

            /// <summary>
            /// An ImageSize value, stored on the wire as one byte holding 0 to 2.
            /// </summary>
            [UnifiedOption("Image Resolution", typeof(int), DbStorageUnitType.Default, 1)]
            public CameraOptions.ImageSize L250_imageSize { get; set; }

            [UnifiedOption("Image Footer Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool imageFooterEnabled { get; set; }

            [UnifiedOption("System Log Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool systemLogEnabled { get; set; }

            /// <summary>
            /// Read and written only when the layout is 8 or higher. On lower layouts this property
            /// keeps its prior value.
            /// </summary>
            [UnifiedOption("Roaming Enabled", typeof(bool), DbStorageUnitType.Default, 1)]
            public bool roamingEnabled { get; set; }

            /// <summary>
            /// Defaults for image masks 1 to 32, indexed 0 to 31 by the default constructor. It is
            /// a field, not a property, so ToString and Equals ignore it.
            /// </summary>
            uint[] DEFAULT_IMAGE_MASK = {0x54A3_F000, 0x7101_100D, 0x0000_0120, 0x0002_4800,
                                                  0x0000_0000,  0x0000_0000, 0x0000_0080, 0x0800_0000,
                                                  0x0000_2200,  0x0020_004C, 0x0252_0000, 0x0000_0034,
                                                  0x8000_0000,  0x2A00_0007, 0x0000_0002, 0xB400_0000,
                                                  0x0000_0001,  0x0800_0000, 0x0040_0200, 0x0000_0000,
                                                  0x0000_0000,  0x0000_0020, 0x0000_0000, 0x0000_0000,
                                                  0x0000_0000,  0x0000_0000, 0x0000_0000, 0x0000_0000,
                                                  0x0000_0000,  0x0000_0000, 0x0000_0000, 0x0000_0000};

            /// <summary>
            /// Defaults for transmit masks 1 to 32, used the same way as DEFAULT_IMAGE_MASK. Like
            /// that table, it is left out of ToString because it is not a property.
            /// </summary>
            uint[] DEFAULT_TRANSMIT_MASK = {0xFFFF_FFF7, 0x7FFF_FFFF, 0xFF00_1FFE, 0xFFFF_FFF8,
                                                  0x01FF_FFFF, 0xFFFF_8000, 0xE01B_FFFF, 0x4FFF_FFF0,
                                                  0xFFDF_2E00, 0x2000_F84E, 0xFFFE_0030, 0x0980_0083,
                                                  0xECCC_203D, 0xFE62_9007, 0x002F_FF01, 0xFE7F_8000,
                                                  0x0079_0001, 0xBC01_C000, 0x0040_023F, 0x0000_0000,
                                                  0x0000_0000, 0x0000_0000, 0x0000_0000, 0x0000_0000,
                                                  0x0000_0000, 0x0000_0000, 0x0000_0000, 0x0000_0000,
                                                  0x0000_0000, 0x0000_0000, 0x0000_0000, 0x0000_0000 };

            /// <summary>
            /// Starts as null and is filled on the first ToString call. After that, each later call
            /// reuses the same array.
            /// </summary>
            private PropertyInfo[] _PropertyInfos = null;
        }
        #region Options
        /// <summary>
        /// Options structure for the MMu Options
        /// </summary>
        [UnifiedOptions]
        public partial class MmuOptions
        {
            /// <summary>
            /// The preamble supplies the layout number that decides which gated sections ParseBlock
            /// reads and ToByteArray writes.
            /// </summary>
            public Protocol.BlockPreamble preamble { get; set; }

            // Masks
            private const int MAX_EVENT_MASK = 32;

            /// <summary>
            /// These counts are private constants, fixed at compile time.
            /// </summary>
            private const int NUM_LEGACY_PROGRAM_TESTS = 6;
            private const int NUM_PROGRAM_TESTS = 24;
            private const int NUM_RANDOM_TESTS = 24;

            /// <summary>
            /// Labels count from zero while the property names count from one, so eventImageMask1
            /// carries "Image Mask 0".
            /// </summary>
            [UnifiedOption("Image Mask 0", typeof(uint), DbStorageUnitType.Default, 1)]
            public uint eventImageMask1 { get; set; }
            [UnifiedOption("Image Mask 1", typeof(uint), DbStorageUnitType.Default, 1)]
            public uint eventImageMask2 { get; set; }
            [UnifiedOption("Image Mask 2", typeof(uint), DbStorageUnitType.Default, 1)]
            public uint eventImageMask3 { get; set; }
            [UnifiedOption("Image Mask 3", typeof(uint), DbStorageUnitType.Default, 1)]
            public uint eventImageMask4 { get; set; }
            [UnifiedOption("Image Mask 4", typeof(uint), DbStorageUnitType.Default, 1)]
            public uint eventImageMask5 { get; set; }
            [UnifiedOption("Image Mask 5", typeof(uint), DbStorageUnitType.Default, 1)]
            public uint eventImageMask6 { get; set; }
            [UnifiedOption("Image Mask 6", typeof(uint), DbStorageUnitType.Default, 1)]
            public uint eventImageMask7 { get; set; }
            [UnifiedOption("Image Mask 7", typeof(uint), DbStorageUnitType.Default, 1)]
            public uint eventImageMask8 { get; set; }
            [UnifiedOption("Image Mask 8", typeof(uint), DbStorageUnitType.Default, 1)]
            public uint eventImageMask9 { get; set; }
            [UnifiedOption("Image Mask 9", typeof(uint), DbStorageUnitType.Default, 1)]
            public uint eventImageMask10 { get; set; }
        }
        #endregion
    }
}
