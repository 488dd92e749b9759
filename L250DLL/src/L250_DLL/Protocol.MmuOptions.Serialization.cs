/*
 * Converts the MmuOptions settings between the device's binary block and object form, and renders
 * them as text for comparison. ParseBlock walks a received block with one shared byte offset. It
 * reads the preamble first and then every field in a fixed order. ToByteArray writes the same
 * fields in the same order, so a parsed block can be rebuilt and sent back. The layout number
 * carried in the preamble decides which optional groups exist: image and transmit masks 21 to 32
 * from layout 4, and the confirmation timeout from layout 5. ToString dumps every public property
 * by reflection, and Equals compares two such dumps.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace L250_DLL
{
    public partial class Protocol
    {
        public partial class MmuOptions
        {
            /// <summary>
            /// Each member's value is the byte stored in the block. A received byte that matches
            /// none of these names is still cast into an ImageCompression holding that number, and
            /// writing it back returns the same byte.
            /// </summary>
            public enum ImageCompression
            {
                LOW = 10,
                STANDARD = 25,
                HIGH = 75,
            };

            /// <summary>
            /// Only the number travels in the block, as a single byte, so renumbering a member
            /// changes what the device receives.
            /// </summary>
            public enum ImageSize
            {
                LOW = 0, // 640x480
                MEDIUM = 1, // 1280x960
                HIGH = 2, // 2592x1944
            };

            /// <summary>
            /// Fills this object from pkt.block. The offset off starts at 0, and each Parse helper
            /// reads at it and moves it past what it read. The statements must therefore stay in
            /// exactly the order ToByteArray writes them, because inserting, removing or reordering
            /// one shifts every later field. Fields whose layout test is not met are not touched
            /// and keep whatever value they held before the call.
            /// </summary>
            public void ParseBlock(ref Protocol.GenericPkt pkt)
            {
                int off = 0;

                // The preamble must be read first, because its layout value is what the optional
                // groups below are tested against.
                preamble.Parse(ref pkt.block, ref off);

                // The first twenty image masks are read for every layout, so a layout 3 block
                // always begins its mask section with masks 1 to 20.
                eventImageMask1 = ParseUInt32(ref pkt.block, ref off);
                eventImageMask2 = ParseUInt32(ref pkt.block, ref off);
                eventImageMask3 = ParseUInt32(ref pkt.block, ref off);
                eventImageMask4 = ParseUInt32(ref pkt.block, ref off);
                eventImageMask5 = ParseUInt32(ref pkt.block, ref off);
                eventImageMask6 = ParseUInt32(ref pkt.block, ref off);
                eventImageMask7 = ParseUInt32(ref pkt.block, ref off);
                eventImageMask8 = ParseUInt32(ref pkt.block, ref off);
                eventImageMask9 = ParseUInt32(ref pkt.block, ref off);
                eventImageMask10 = ParseUInt32(ref pkt.block, ref off);
                eventImageMask11 = ParseUInt32(ref pkt.block, ref off);
                eventImageMask12 = ParseUInt32(ref pkt.block, ref off);
                eventImageMask13 = ParseUInt32(ref pkt.block, ref off);
                eventImageMask14 = ParseUInt32(ref pkt.block, ref off);
                eventImageMask15 = ParseUInt32(ref pkt.block, ref off);
                eventImageMask16 = ParseUInt32(ref pkt.block, ref off);
                eventImageMask17 = ParseUInt32(ref pkt.block, ref off);
                eventImageMask18 = ParseUInt32(ref pkt.block, ref off);
                eventImageMask19 = ParseUInt32(ref pkt.block, ref off);
                eventImageMask20 = ParseUInt32(ref pkt.block, ref off);

                // Masks 21 to 32 exist only from layout 4. For a layout 3 block the reader goes
                // straight from image mask 20 to the first transmit mask; for layout 4 it reads
                // twelve more masks first.
                if (preamble.layout >= 4)
                {
                    eventImageMask21 = ParseUInt32(ref pkt.block, ref off);
                    eventImageMask22 = ParseUInt32(ref pkt.block, ref off);
                    eventImageMask23 = ParseUInt32(ref pkt.block, ref off);
                    eventImageMask24 = ParseUInt32(ref pkt.block, ref off);
                    eventImageMask25 = ParseUInt32(ref pkt.block, ref off);
                    eventImageMask26 = ParseUInt32(ref pkt.block, ref off);
                    eventImageMask27 = ParseUInt32(ref pkt.block, ref off);
                    eventImageMask28 = ParseUInt32(ref pkt.block, ref off);
                    eventImageMask29 = ParseUInt32(ref pkt.block, ref off);
                    eventImageMask30 = ParseUInt32(ref pkt.block, ref off);
                    eventImageMask31 = ParseUInt32(ref pkt.block, ref off);
                    eventImageMask32 = ParseUInt32(ref pkt.block, ref off);
                }

                // Transmit masks come only after all image masks, with the same split of twenty
                // fixed masks plus twelve gated ones. A layout 3 block therefore holds 20 image
                // and 20 transmit masks, and a layout 4 block holds 32 of each.
                eventTransmitMask1 = ParseUInt32(ref pkt.block, ref off);
                eventTransmitMask2 = ParseUInt32(ref pkt.block, ref off);
                eventTransmitMask3 = ParseUInt32(ref pkt.block, ref off);
                eventTransmitMask4 = ParseUInt32(ref pkt.block, ref off);
                eventTransmitMask5 = ParseUInt32(ref pkt.block, ref off);
                eventTransmitMask6 = ParseUInt32(ref pkt.block, ref off);
                eventTransmitMask7 = ParseUInt32(ref pkt.block, ref off);
                eventTransmitMask8 = ParseUInt32(ref pkt.block, ref off);
                eventTransmitMask9 = ParseUInt32(ref pkt.block, ref off);
                eventTransmitMask10 = ParseUInt32(ref pkt.block, ref off);
                eventTransmitMask11 = ParseUInt32(ref pkt.block, ref off);
                eventTransmitMask12 = ParseUInt32(ref pkt.block, ref off);
                eventTransmitMask13 = ParseUInt32(ref pkt.block, ref off);
                eventTransmitMask14 = ParseUInt32(ref pkt.block, ref off);
                eventTransmitMask15 = ParseUInt32(ref pkt.block, ref off);
                eventTransmitMask16 = ParseUInt32(ref pkt.block, ref off);
                eventTransmitMask17 = ParseUInt32(ref pkt.block, ref off);
                eventTransmitMask18 = ParseUInt32(ref pkt.block, ref off);
                eventTransmitMask19 = ParseUInt32(ref pkt.block, ref off);
                eventTransmitMask20 = ParseUInt32(ref pkt.block, ref off);
                if (preamble.layout >= 4)
                {
                    eventTransmitMask21 = ParseUInt32(ref pkt.block, ref off);
                    eventTransmitMask22 = ParseUInt32(ref pkt.block, ref off);
                    eventTransmitMask23 = ParseUInt32(ref pkt.block, ref off);
                    eventTransmitMask24 = ParseUInt32(ref pkt.block, ref off);
                    eventTransmitMask25 = ParseUInt32(ref pkt.block, ref off);
                    eventTransmitMask26 = ParseUInt32(ref pkt.block, ref off);
                    eventTransmitMask27 = ParseUInt32(ref pkt.block, ref off);
                    eventTransmitMask28 = ParseUInt32(ref pkt.block, ref off);
                    eventTransmitMask29 = ParseUInt32(ref pkt.block, ref off);
                    eventTransmitMask30 = ParseUInt32(ref pkt.block, ref off);
                    eventTransmitMask31 = ParseUInt32(ref pkt.block, ref off);
                    eventTransmitMask32 = ParseUInt32(ref pkt.block, ref off);
                }

                // From here up to the test tables the fields sit in a fixed run with no layout
                // test, so they appear in every layout.
                dailyServerPingMinutes = ParseUInt32(ref pkt.block, ref off);
                failedServerPingMinutes = ParseUInt32(ref pkt.block, ref off);
                statusUpdateSeconds = ParseUInt32(ref pkt.block, ref off);
                serverPort = ParseUInt16(ref pkt.block, ref off);
                gpsEnabled = ParseBool(ref pkt.block, ref off);
                cellularEnabled = ParseBool(ref pkt.block, ref off);
                wdmsDebug = ParseBool(ref pkt.block, ref off);
                filesysDebug = ParseBool(ref pkt.block, ref off);
                serialDebug = ParseBool(ref pkt.block, ref off);
                storeGps = ParseBool(ref pkt.block, ref off);
                // The byte is cast straight to the enum with no range check, so a value outside
                // LOW, STANDARD and HIGH is kept as its number rather than rejected.
                jpegCompressionRatio = (ImageCompression)ParseByte(ref pkt.block, ref off);
                ledHeartbeatEnabled = ParseBool(ref pkt.block, ref off);
                imageSize = (ImageSize)ParseByte(ref pkt.block, ref off);
                imageFooterEnabled = ParseBool(ref pkt.block, ref off);
                systemLogEnabled = ParseBool(ref pkt.block, ref off);
                roamingEnabled = ParseBool(ref pkt.block, ref off);

                // The number of entries read comes from the current length of programTests, not
                // from the block. The array must therefore be allocated with the device's entry
                // count before parsing. A null array throws here, and a wrong length misaligns
                // every field read after it.
                for (int i = 0; i < programTests.Length; i++)
                    programTests[i].Parse(ref pkt.block, ref off);

                // Random tests follow all program tests and are counted the same way, by
                // randomTests.Length.
                for (int i = 0; i < randomTests.Length; i++)
                    randomTests[i].Parse(ref pkt.block, ref off);

                // These four settings follow the test tables in every layout.
                humanFaceDetection = ParseBool(ref pkt.block, ref off);
                clientFaceRecognition = ParseBool(ref pkt.block, ref off);
                imageConfirmationAttempts = ParseByte(ref pkt.block, ref off);
                enableManualAlcoholTest = ParseBool(ref pkt.block, ref off);

                // The confirmation timeout is present only from layout 5. Older blocks end before
                // it and leave the field unchanged.
                if (preamble.layout >= 5)
                {
                    imageConfirmationTimeout = ParseUInt16(ref pkt.block, ref off);
                }
            }

            /// <summary>
            /// Builds the block in the order ParseBlock reads it. The layout held in preamble
            /// decides which optional groups are written, so the caller must set preamble to the
            /// layout the device expects before calling. BinaryWriter writes multi-byte numbers
            /// little-endian and each bool as one byte.
            /// </summary>
            public byte[] ToByteArray()
            {
                MemoryStream stream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(stream);

                // The preamble's own bytes lead the block, matching the first read in ParseBlock.
                writer.Write(preamble.ToByteArray());

                writer.Write(eventImageMask1);
                writer.Write(eventImageMask2);
                writer.Write(eventImageMask3);
                writer.Write(eventImageMask4);
                writer.Write(eventImageMask5);
                writer.Write(eventImageMask6);
                writer.Write(eventImageMask7);
                writer.Write(eventImageMask8);
                writer.Write(eventImageMask9);
                writer.Write(eventImageMask10);
                writer.Write(eventImageMask11);
                writer.Write(eventImageMask12);
                writer.Write(eventImageMask13);
                writer.Write(eventImageMask14);
                writer.Write(eventImageMask15);
                writer.Write(eventImageMask16);
                writer.Write(eventImageMask17);
                writer.Write(eventImageMask18);
                writer.Write(eventImageMask19);
                writer.Write(eventImageMask20);

                // This is the same layout 4 test as in ParseBlock, so a layout 3 object writes 20
                // image masks and a layout 4 object writes 32.
                if (preamble.layout >= 4)
                {
                    writer.Write(eventImageMask21);
                    writer.Write(eventImageMask22);
                    writer.Write(eventImageMask23);
                    writer.Write(eventImageMask24);
                    writer.Write(eventImageMask25);
                    writer.Write(eventImageMask26);
                    writer.Write(eventImageMask27);
                    writer.Write(eventImageMask28);
                    writer.Write(eventImageMask29);
                    writer.Write(eventImageMask30);
                    writer.Write(eventImageMask31);
                    writer.Write(eventImageMask32);
                }

                // Transmit masks follow the image masks under the same test, keeping the order
                // ParseBlock expects.
                writer.Write(eventTransmitMask1);
                writer.Write(eventTransmitMask2);
                writer.Write(eventTransmitMask3);
                writer.Write(eventTransmitMask4);
                writer.Write(eventTransmitMask5);
                writer.Write(eventTransmitMask6);
                writer.Write(eventTransmitMask7);
                writer.Write(eventTransmitMask8);
                writer.Write(eventTransmitMask9);
                writer.Write(eventTransmitMask10);
                writer.Write(eventTransmitMask11);
                writer.Write(eventTransmitMask12);
                writer.Write(eventTransmitMask13);
                writer.Write(eventTransmitMask14);
                writer.Write(eventTransmitMask15);
                writer.Write(eventTransmitMask16);
                writer.Write(eventTransmitMask17);
                writer.Write(eventTransmitMask18);
                writer.Write(eventTransmitMask19);
                writer.Write(eventTransmitMask20);
                if (preamble.layout >= 4)
                {
                    writer.Write(eventTransmitMask21);
                    writer.Write(eventTransmitMask22);
                    writer.Write(eventTransmitMask23);
                    writer.Write(eventTransmitMask24);
                    writer.Write(eventTransmitMask25);
                    writer.Write(eventTransmitMask26);
                    writer.Write(eventTransmitMask27);
                    writer.Write(eventTransmitMask28);
                    writer.Write(eventTransmitMask29);
                    writer.Write(eventTransmitMask30);
                    writer.Write(eventTransmitMask31);
                    writer.Write(eventTransmitMask32);
                }

                // Each Write call takes its width from the field's declared type. That width must
                // agree with the Parse helper used for the same field in ParseBlock, or later
                // fields shift.
                writer.Write(dailyServerPingMinutes);
                writer.Write(failedServerPingMinutes);
                writer.Write(statusUpdateSeconds);
                writer.Write(serverPort);
                writer.Write(gpsEnabled);
                writer.Write(cellularEnabled);
                writer.Write(wdmsDebug);
                writer.Write(filesysDebug);
                writer.Write(serialDebug);
                writer.Write(storeGps);
                // Both enums are cast to byte so each takes exactly one byte, matching the
                // single-byte reads in ParseBlock.
                writer.Write((byte)jpegCompressionRatio);
                writer.Write(ledHeartbeatEnabled);
                writer.Write((byte)imageSize);
                writer.Write(imageFooterEnabled);
                writer.Write(systemLogEnabled);
                writer.Write(roamingEnabled);

                // Each entry appends its own byte form in array order, and the number written is
                // the array's current length. A null array throws here.
                for (int i = 0; i < programTests.Length; i++)
                    writer.Write(programTests[i].ToByteArray());
                for (int i = 0; i < randomTests.Length; i++)
                    writer.Write(randomTests[i].ToByteArray());

                writer.Write(humanFaceDetection);
                writer.Write(clientFaceRecognition);
                writer.Write(imageConfirmationAttempts);
                writer.Write(enableManualAlcoholTest);
                // The timeout is written only from layout 5, mirroring the read in ParseBlock.
                if (preamble.layout >= 5)
                {
                    writer.Write(imageConfirmationTimeout);
                }
                // From layout 8 the block ends with MAX_EVENT_MASK bytes taken from a freshly
                // allocated array, so they are all zero and no field value is written here.
                if (preamble.layout >= 8)
                {
                    byte[] extraEventsMask = new byte[MAX_EVENT_MASK];
                    writer.Write(extraEventsMask);
                }

                // ToArray copies everything written to the stream, whatever its current position.
                return stream.ToArray();
            }

            /// <summary>
            /// Two option sets count as equal when their ToString dumps match exactly. Every public
            /// property therefore takes part, including the preamble and each collection element as
            /// rendered by its own ToString. A null argument returns false, and opt is only read,
            /// never reassigned.
            /// </summary>
            public bool Equals(ref Protocol.MmuOptions opt)
            {
                if (opt == null)
                    return false;

                if (this.ToString() == opt.ToString())
                    return true;

                return false;
            }

            /// <summary>
            /// Lists every public property as "Name: value", one per line. For collections other
            /// than strings it also adds one indexed line per element. A null value prints as
            /// "(null)". The property list is fetched by reflection on the first call and kept in
            /// _PropertyInfos for later calls.
            /// </summary>
            public override string ToString()
            {
                if (_PropertyInfos == null)
                    _PropertyInfos = this.GetType().GetProperties();

                StringBuilder sb = new StringBuilder();
                foreach (var info in _PropertyInfos)
                {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());

                    // If this is an enumeration, write each of the values, if it is a string, don't
                    if (typeof(System.Collections.IEnumerable).IsAssignableFrom(value.GetType()) &&
                       value.GetType() != typeof(string))
                    {
                        // The index restarts at 0 for each collection. For example, a
                        // three-element array prints lines starting "0: ", "1: " and "2: " under
                        // its property line.
                        int k = 0;

                        foreach (var item in (System.Collections.IEnumerable)value)
                        {
                            sb.AppendLine((k++).ToString() + ": " + item.ToString());
                        }
                    }

                }
                // The closing rule line separates one dump from the next when several are written
                // one after another.
                sb.AppendLine("----------------------------------------------------------------------");

                return sb.ToString();
            }
        }
    }
}
