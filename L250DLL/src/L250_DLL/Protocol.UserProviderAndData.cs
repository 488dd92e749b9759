/*
 * Converts fixed-layout binary blocks to and from objects: calibration records, users, service
 * providers, image and wave-file chunks, event-log pages, commands and binary-image chunks. Each
 * ParseBlock starts at offset 0 of pkt.block and passes one cursor, idx, by ref through every
 * helper parse call, so fields must be read in exactly the wire order. Where a ToByteArray exists,
 * it writes the same fields in the same order through a BinaryWriter over a MemoryStream. Text
 * fields are held twice, as fixed-width private byte arrays that match the wire and as public
 * strings. Parsing decodes the arrays into the strings after all bytes are read, and serialising
 * re-encodes the strings to the fixed widths before writing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace L250_DLL {
    public partial class Protocol {

        public partial class Calibration {
            /// <summary>
            /// Values are numbered from 0. ParseBlock casts a raw byte to this type, so a byte
            /// outside 0–3 becomes an unnamed enum value rather than an error.
            /// </summary>
            public enum CalibrationType : int { WET_BATH = 0, DRY_GAS, STABILITY, CONFIRMATION }

            /// <summary>
            /// Read immediately after calExpireDate and before the sixteen integration floats.
            /// </summary>
            public UInt16 calIntervalDays { get; set; }
            /// <summary>
            /// The calIntegration properties run from 20 to 95 in steps of 5, which makes sixteen
            /// floats read back to back at the end of the block. Adding, removing or reordering one
            /// means changing ParseBlock and the copy constructor in step.
            /// </summary>
            public float calIntegration20 { get; set; }
            public float calIntegration25 { get; set; }
            public float calIntegration30 { get; set; }
            public float calIntegration35 { get; set; }
            public float calIntegration40 { get; set; }
            public float calIntegration45 { get; set; }
            public float calIntegration50 { get; set; }
            public float calIntegration55 { get; set; }
            public float calIntegration60 { get; set; }
            public float calIntegration65 { get; set; }
            public float calIntegration70 { get; set; }
            public float calIntegration75 { get; set; }
            public float calIntegration80 { get; set; }
            public float calIntegration85 { get; set; }
            public float calIntegration90 { get; set; }
            public float calIntegration95 { get; set; }

            /// <summary>
            /// Creates every sub-object that ParseBlock later fills in place through Parse calls,
            /// so none of them can be null when a block arrives. The preamble is given layout 3 and
            /// the calibration magic number.
            /// </summary>
            public Calibration() {
                preamble = new BlockPreamble();
                preamble.layout = 3;
                preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_CALIBRATION;
                calDate = new DateTime250();
                blow = new Blow();
                fc = new FcAnalysis();
                calExpireDate = new DateTime250();
            }
            /// <summary>
            /// Both dates are rebuilt through the DateTime250 copy constructor. Every other member
            /// is assigned directly from cal.
            /// </summary>
            public Calibration(Calibration cal) {
                preamble = cal.preamble;
                calDate = new DateTime250(cal.calDate);
                solutionValue = cal.solutionValue;
                blow = cal.blow;
                fc = cal.fc;
                calType = cal.calType;
                fcGainSetting = cal.fcGainSetting;
                calStatus = cal.calStatus;
                calExpireDate = new DateTime250(cal.calExpireDate);
                calIntervalDays = cal.calIntervalDays;
                calIntegration20 = cal.calIntegration20;
                calIntegration25 = cal.calIntegration25;
                calIntegration30 = cal.calIntegration30;
                calIntegration35 = cal.calIntegration35;
                calIntegration40 = cal.calIntegration40;
                calIntegration45 = cal.calIntegration45;
                calIntegration50 = cal.calIntegration50;
                calIntegration55 = cal.calIntegration55;
                calIntegration60 = cal.calIntegration60;
                calIntegration65 = cal.calIntegration65;
                calIntegration70 = cal.calIntegration70;
                calIntegration75 = cal.calIntegration75;
                calIntegration80 = cal.calIntegration80;
                calIntegration85 = cal.calIntegration85;
                calIntegration90 = cal.calIntegration90;
                calIntegration95 = cal.calIntegration95;
            }

            /// <summary>
            /// Reads in wire order: preamble, calibration date, solution value, blow, fc analysis,
            /// a one-byte type, gain setting, status, expiry date, interval days, then the
            /// integration floats. Each step continues from where the last one left idx, so a
            /// change in any earlier field's size shifts every later field.
            /// </summary>
            public void ParseBlock(ref GenericPkt pkt) {
                int idx = 0;
                preamble.Parse(ref pkt.block, ref idx);
                calDate.Parse(ref pkt.block, ref idx);
                solutionValue = ParseUInt16(ref pkt.block, ref idx);
                blow.Parse(ref pkt.block, ref idx);
                // This is the only step that also receives the firmware version from the packet
                // preamble.
                fc.Parse(ref pkt.block, ref idx, pkt.pktPreamble.fwVersion);
                // The type takes a single byte on the wire, although the enum's underlying type is
                // int.
                calType = (CalibrationType)ParseByte(ref pkt.block, ref idx);
                fcGainSetting = ParseUInt16(ref pkt.block, ref idx);
                calStatus = ParseUInt16(ref pkt.block, ref idx);
                calExpireDate.Parse(ref pkt.block, ref idx);
                calIntervalDays = ParseUInt16(ref pkt.block, ref idx);
                calIntegration20 = ParseFloat(ref pkt.block, ref idx);
                calIntegration25 = ParseFloat(ref pkt.block, ref idx);
                calIntegration30 = ParseFloat(ref pkt.block, ref idx);
                calIntegration35 = ParseFloat(ref pkt.block, ref idx);
                calIntegration40 = ParseFloat(ref pkt.block, ref idx);
                calIntegration45 = ParseFloat(ref pkt.block, ref idx);
                calIntegration50 = ParseFloat(ref pkt.block, ref idx);
                calIntegration55 = ParseFloat(ref pkt.block, ref idx);
                calIntegration60 = ParseFloat(ref pkt.block, ref idx);
                calIntegration65 = ParseFloat(ref pkt.block, ref idx);
                calIntegration70 = ParseFloat(ref pkt.block, ref idx);
                calIntegration75 = ParseFloat(ref pkt.block, ref idx);
                calIntegration80 = ParseFloat(ref pkt.block, ref idx);
                calIntegration85 = ParseFloat(ref pkt.block, ref idx);
                calIntegration90 = ParseFloat(ref pkt.block, ref idx);
                calIntegration95 = ParseFloat(ref pkt.block, ref idx);
            }

            /// <summary>
            /// Per-instance cache of this object's public properties, filled on the first ToString
            /// call and reused on later calls.
            /// </summary>
            PropertyInfo[] _PropertyInfos = null;
            /// <summary>
            /// Builds a debug dump by reflection, one "Name: value" line per public property,
            /// followed by a separator line. Private fields are not included.
            /// </summary>
            override public string ToString() {
                if (_PropertyInfos == null)
                    _PropertyInfos = this.GetType().GetProperties();

                StringBuilder sb = new StringBuilder();

                foreach (var info in _PropertyInfos) {
                    // A null property value is shown as the text "(null)" instead of throwing when
                    // ToString is called on it.
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());

                    // If this is an IEnumerable, print the items.
                    if (value is System.Collections.IEnumerable && !(value is string)) {
                        // Arrays are IEnumerable, so an array property prints its type-name line
                        // and then one line per element, numbered from 0. Strings are excluded
                        // because they would otherwise be listed character by character.
                        int i = 0;
                        foreach (var item in value as System.Collections.IEnumerable)
                            sb.AppendLine(i++ + ": " + item.ToString());
                    }
                }
                // The separator marks the end of one object's dump when several are logged
                // together.
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }

        /// <summary>
        /// User record block: a preamble, an int key, four fixed-width text fields, a UInt32 pass
        /// key, a deleted flag and two filler bytes.
        /// </summary>
        public class User {
            private const int FULLNAME_SIZE = 40;
            private const int NICKNAME_SIZE = 14;
            private const int USERNUM_SIZE = 10;
            private const int PROGRAMNUM_SIZE = 20;
            /// <summary>
            /// If each text field is written at its fixed width, the fields after the preamble
            /// total 95 bytes: 4 (userKey), 40+14+10+20 = 84 (text), 4 (passKey), 1 (deleted) and 2
            /// (filler). That leaves 7 of the 102 for the preamble.
            /// </summary>
            private const UInt16 blockLength = 102;

            public BlockPreamble preamble { get; set; }
            public int userKey { get; set; }
            /// <summary>
            /// Two bytes taken from the block on parse and written back unchanged by ToByteArray. A
            /// new User writes zeros here.
            /// </summary>
            private byte[] filler;
            private byte[] _fullName;
            private byte[] _nickName;
            private byte[] _userNumber;
            private byte[] _programNumber;
            /// <summary>
            /// The string forms are what callers edit. ToByteArray re-encodes them, so changes to
            /// the private arrays alone never reach the wire.
            /// </summary>
            public string fullName { get; set; }
            public string nickName { get; set; }
            public string userNumber { get; set; }
            public string programNumber { get; set; }
            public UInt32 passKey { get; set; }
            public bool deleted { get; set; }

            /// <summary>
            /// Sets the user magic number, layout 0 and the fixed length on the preamble. It also
            /// sizes each byte array to its field width so ParseBlock can index into it directly.
            /// </summary>
            public User() {
                preamble = new BlockPreamble();
                preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_USER;
                preamble.layout = 0;
                preamble.length = blockLength;
                filler = new byte[2];
                _fullName = new byte[FULLNAME_SIZE];
                _nickName = new byte[NICKNAME_SIZE];
                _userNumber = new byte[USERNUM_SIZE];
                _programNumber = new byte[PROGRAMNUM_SIZE];
                fullName = "";
                nickName = "";
                userNumber = "";
                programNumber = "";
            }
            /// <summary>
            /// filler is cloned into a new array. The preamble and the four text byte arrays are
            /// assigned directly from user.
            /// </summary>
            public User(User user) {
                preamble = user.preamble;
                userKey = user.userKey;
                passKey = user.passKey;
                deleted = user.deleted;
                filler = (byte[])user.filler.Clone();
                _fullName = user._fullName;
                _nickName = user._nickName;
                _userNumber = user._userNumber;
                _programNumber = user._programNumber;
                fullName = user.fullName;
                nickName = user.nickName;
                userNumber = user.userNumber;
                programNumber = user.programNumber;
            }

            /// <summary>
            /// Order: preamble, userKey, 40 name bytes, 14 nickname bytes, 10 user-number bytes, 20
            /// program-number bytes, passKey, deleted, two filler bytes.
            /// </summary>
            public void ParseBlock(ref GenericPkt pkt) {
                int idx = 0;
                preamble.Parse(ref pkt.block, ref idx);
                userKey = ParseInt32(ref pkt.block, ref idx);
                for (int i = 0; i < FULLNAME_SIZE; i++)
                    _fullName[i] = ParseByte(ref pkt.block, ref idx);
                for (int i = 0; i < NICKNAME_SIZE; i++)
                    _nickName[i] = ParseByte(ref pkt.block, ref idx);
                for (int i = 0; i < USERNUM_SIZE; i++)
                    _userNumber[i] = ParseByte(ref pkt.block, ref idx);
                for (int i = 0; i < PROGRAMNUM_SIZE; i++)
                    _programNumber[i] = ParseByte(ref pkt.block, ref idx);
                passKey = ParseUInt32(ref pkt.block, ref idx);
                deleted = ParseBool(ref pkt.block, ref idx);
                filler[0] = ParseByte(ref pkt.block, ref idx);
                filler[1] = ParseByte(ref pkt.block, ref idx);
                // Strings are decoded only after every byte has been read, each from its own
                // fixed-width array.
                fullName = ByteArrayToString(_fullName);
                nickName = ByteArrayToString(_nickName);
                userNumber = ByteArrayToString(_userNumber);
                programNumber = ByteArrayToString(_programNumber);
            }

            /// <summary>
            /// Writes the same field order that ParseBlock reads.
            /// </summary>
            public byte[] ToByteArray() {
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);

                // Re-encodes each string to its fixed width first, so the arrays written below
                // reflect the current property values.
                _fullName = StringToByteArray(fullName, FULLNAME_SIZE);
                _nickName = StringToByteArray(nickName, NICKNAME_SIZE);
                _userNumber = StringToByteArray(userNumber, USERNUM_SIZE);
                _programNumber = StringToByteArray(programNumber, PROGRAMNUM_SIZE);

                writer.Write(preamble.ToByteArray());
                writer.Write(userKey);
                writer.Write(_fullName);
                writer.Write(_nickName);
                writer.Write(_userNumber);
                writer.Write(_programNumber);
                writer.Write(passKey);
                // BinaryWriter writes a bool as one byte, which matches the single byte counted
                // for deleted in the 102.
                writer.Write(deleted);
                writer.Write(filler);

                return stream.ToArray();
            }
            /// <summary>
            /// An overload taking a ref parameter, not an override of object.Equals. It returns
            /// false for null.
            /// </summary>
            public bool Equals(ref User user) {
                if (user == null)
                    return false;
                // Compares the reflection dumps, so equality covers the public properties only,
                // including whatever the preamble's ToString prints. The private byte arrays and
                // filler are ignored.
                if (this.ToString() != user.ToString())
                    return false;
                return true;
            }
            /// <summary>
            /// Returns the constant length also stored in preamble.length by the constructor.
            /// </summary>
            public UInt16 BlockSize() {
                return blockLength;
            }
            PropertyInfo[] _PropertyInfos = null;
            override public string ToString() {
                if (_PropertyInfos == null)
                    _PropertyInfos = this.GetType().GetProperties();

                StringBuilder sb = new StringBuilder();

                foreach (var info in _PropertyInfos) {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());

                    // If this is an IEnumerable, print the items.
                    if (value is System.Collections.IEnumerable && !(value is string)) {
                        int i = 0;
                        foreach (var item in value as System.Collections.IEnumerable)
                            sb.AppendLine(i++ + ": " + item.ToString());
                    }
                }
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }
        /// <summary>
        /// Service-provider block: a preamble, two 7-byte numbers, a name and three contacts of 31
        /// bytes each, a 14-byte phone number, a UInt32 default user and five 40-byte flexible text
        /// fields.
        /// </summary>
        public class ServiceProvider {
            private const int NUMBER_SIZE = 7;
            private const int NAME_CONTACT_SIZE = 31;
            private const int PHONE_NUM_SIZE = 14;
            private const int FLEX_SIZE = 40;
            /// <summary>
            /// If each text field is written at its fixed width, the fields after the preamble
            /// total 356 bytes: 7+7 + 4×31 = 124 + 14 + 4 + 5×40 = 200. That leaves 7 of the 363
            /// for the preamble.
            /// </summary>
            private const UInt16 blockLength = 363;

            private byte[] _providerNumber;
            private byte[] _distributionNumber;
            private byte[] _name;
            private byte[] _contact1;
            private byte[] _contact2;
            private byte[] _contact3;
            private byte[] _phoneNumber;
            private byte[] _flexField1;
            private byte[] _flexField2;
            private byte[] _flexField3;
            private byte[] _flexField4;
            private byte[] _flexField5;

            public BlockPreamble preamble { get; set; }
            public UInt32 defaultUser { get; set; }
            public string providerNumber { get; set; }
            public string distributionNumber { get; set; }
            public string name { get; set; }
            public string contact1 { get; set; }
            public string contact2 { get; set; }
            public string contact3 { get; set; }
            public string phoneNumber { get; set; }
            public string flexField1 { get; set; }
            public string flexField2 { get; set; }
            public string flexField3 { get; set; }
            public string flexField4 { get; set; }
            public string flexField5 { get; set; }

            /// <summary>
            /// Sizes each byte array to its width and fills the strings with placeholder defaults.
            /// defaultUser starts at 0.
            /// </summary>
            public ServiceProvider() {
                preamble = new BlockPreamble();
                preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_SERVICE_PROVIDER;
                preamble.layout = 0;
                preamble.length = blockLength;
                _providerNumber = new byte[NUMBER_SIZE];
                _distributionNumber = new byte[NUMBER_SIZE];
                _name = new byte[NAME_CONTACT_SIZE];
                _contact1 = new byte[NAME_CONTACT_SIZE];
                _contact2 = new byte[NAME_CONTACT_SIZE];
                _contact3 = new byte[NAME_CONTACT_SIZE];
                _phoneNumber = new byte[PHONE_NUM_SIZE];
                _flexField1 = new byte[FLEX_SIZE];
                _flexField2 = new byte[FLEX_SIZE];
                _flexField3 = new byte[FLEX_SIZE];
                _flexField4 = new byte[FLEX_SIZE];
                _flexField5 = new byte[FLEX_SIZE];
                providerNumber = "";
                distributionNumber = "";
                name = "CydeZo";
                contact1 = "n/a";
                contact2 = "n/a";
                contact3 = "n/a";
                phoneNumber = "n/a";
                flexField1 = "";
                flexField2 = "";
                flexField3 = "";
                flexField4 = "";
                flexField5 = "";
            }
            /// <summary>
            /// Every member, including the private byte arrays and the preamble, is assigned
            /// directly from provider.
            /// </summary>
            public ServiceProvider(ServiceProvider provider) {
                preamble = provider.preamble;
                defaultUser = provider.defaultUser;
                _providerNumber = provider._providerNumber;
                _distributionNumber = provider._distributionNumber;
                _name = provider._name;
                _contact1 = provider._contact1;
                _contact2 = provider._contact2;
                _contact3 = provider._contact3;
                _phoneNumber = provider._phoneNumber;
                _flexField1 = provider._flexField1;
                _flexField2 = provider._flexField2;
                _flexField3 = provider._flexField3;
                _flexField4 = provider._flexField4;
                _flexField5 = provider._flexField5;
                providerNumber = provider.providerNumber;
                distributionNumber = provider.distributionNumber;
                name = provider.name;
                contact1 = provider.contact1;
                contact2 = provider.contact2;
                contact3 = provider.contact3;
                phoneNumber = provider.phoneNumber;
                flexField1 = provider.flexField1;
                flexField2 = provider.flexField2;
                flexField3 = provider.flexField3;
                flexField4 = provider.flexField4;
                flexField5 = provider.flexField5;
            }

            /// <summary>
            /// The numeric defaultUser sits between the phone number and the first flex field on
            /// the wire. ToByteArray must keep it in that exact position.
            /// </summary>
            public void ParseBlock(ref GenericPkt pkt) {
                int idx = 0;
                preamble.Parse(ref pkt.block, ref idx);
                for (int i = 0; i < NUMBER_SIZE; i++)
                    _providerNumber[i] = ParseByte(ref pkt.block, ref idx);
                for (int i = 0; i < NUMBER_SIZE; i++)
                    _distributionNumber[i] = ParseByte(ref pkt.block, ref idx);
                for (int i = 0; i < NAME_CONTACT_SIZE; i++)
                    _name[i] = ParseByte(ref pkt.block, ref idx);
                for (int i = 0; i < NAME_CONTACT_SIZE; i++)
                    _contact1[i] = ParseByte(ref pkt.block, ref idx);
                for (int i = 0; i < NAME_CONTACT_SIZE; i++)
                    _contact2[i] = ParseByte(ref pkt.block, ref idx);
                for (int i = 0; i < NAME_CONTACT_SIZE; i++)
                    _contact3[i] = ParseByte(ref pkt.block, ref idx);
                for (int i = 0; i < PHONE_NUM_SIZE; i++)
                    _phoneNumber[i] = ParseByte(ref pkt.block, ref idx);
                defaultUser = ParseUInt32(ref pkt.block, ref idx);
                for (int i = 0; i < FLEX_SIZE; i++)
                    _flexField1[i] = ParseByte(ref pkt.block, ref idx);
                for (int i = 0; i < FLEX_SIZE; i++)
                    _flexField2[i] = ParseByte(ref pkt.block, ref idx);
                for (int i = 0; i < FLEX_SIZE; i++)
                    _flexField3[i] = ParseByte(ref pkt.block, ref idx);
                for (int i = 0; i < FLEX_SIZE; i++)
                    _flexField4[i] = ParseByte(ref pkt.block, ref idx);
                for (int i = 0; i < FLEX_SIZE; i++)
                    _flexField5[i] = ParseByte(ref pkt.block, ref idx);

                // The decoding order here does not affect the wire; only the read loops above fix
                // the byte positions.
                providerNumber = ByteArrayToString(_providerNumber);
                distributionNumber = ByteArrayToString(_distributionNumber);
                name = ByteArrayToString(_name);
                phoneNumber = ByteArrayToString(_phoneNumber);
                contact1 = ByteArrayToString(_contact1);
                contact2 = ByteArrayToString(_contact2);
                contact3 = ByteArrayToString(_contact3);
                flexField1 = ByteArrayToString(_flexField1);
                flexField2 = ByteArrayToString(_flexField2);
                flexField3 = ByteArrayToString(_flexField3);
                flexField4 = ByteArrayToString(_flexField4);
                flexField5 = ByteArrayToString(_flexField5);
            }

            /// <summary>
            /// Re-encodes all twelve strings to their fixed widths, then writes in the same order
            /// ParseBlock reads.
            /// </summary>
            public byte[] ToByteArray() {
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                _providerNumber = StringToByteArray(providerNumber, NUMBER_SIZE);
                _distributionNumber = StringToByteArray(distributionNumber, NUMBER_SIZE);
                _name = StringToByteArray(name, NAME_CONTACT_SIZE);
                _contact1 = StringToByteArray(contact1, NAME_CONTACT_SIZE);
                _contact2 = StringToByteArray(contact2, NAME_CONTACT_SIZE);
                _contact3 = StringToByteArray(contact3, NAME_CONTACT_SIZE);
                _phoneNumber = StringToByteArray(phoneNumber, PHONE_NUM_SIZE);
                _flexField1 = StringToByteArray(flexField1, FLEX_SIZE);
                _flexField2 = StringToByteArray(flexField2, FLEX_SIZE);
                _flexField3 = StringToByteArray(flexField3, FLEX_SIZE);
                _flexField4 = StringToByteArray(flexField4, FLEX_SIZE);
                _flexField5 = StringToByteArray(flexField5, FLEX_SIZE);

                writer.Write(preamble.ToByteArray());
                writer.Write(_providerNumber);
                writer.Write(_distributionNumber);
                writer.Write(_name);
                writer.Write(_contact1);
                writer.Write(_contact2);
                writer.Write(_contact3);
                writer.Write(_phoneNumber);

                // Four bytes written between the phone number and the flex fields, matching where
                // ParseBlock reads them.
                writer.Write(defaultUser);

                writer.Write(_flexField1);
                writer.Write(_flexField2);
                writer.Write(_flexField3);
                writer.Write(_flexField4);
                writer.Write(_flexField5);

                return stream.ToArray();
            }

            /// <summary>
            /// Same scheme as User.Equals: false for null, otherwise the public-property dumps are
            /// compared and the private byte arrays are ignored.
            /// </summary>
            public bool Equals(ref ServiceProvider sp) {
                if (sp == null)
                    return false;
                if (this.ToString() != sp.ToString())
                    return false;
                return true;
            }
            public UInt16 BlockSize() {
                return blockLength;
            }
            PropertyInfo[] _PropertyInfos = null;
            /// <summary>
            /// Same reflection dump as the other classes. Each string property prints as one line.
            /// </summary>
            override public string ToString() {
                if (_PropertyInfos == null)
                    _PropertyInfos = this.GetType().GetProperties();

                StringBuilder sb = new StringBuilder();

                foreach (var info in _PropertyInfos) {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());

                    // If this is an IEnumerable, print the items.
                    if (value is System.Collections.IEnumerable && !(value is string)) {
                        int i = 0;
                        foreach (var item in value as System.Collections.IEnumerable)
                            sb.AppendLine(i++ + ": " + item.ToString());
                    }
                }
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }
        /// <summary>
        /// One chunk of an image sent over several packets. The header carries the packet number,
        /// total count, byte count and checksum. There is no preamble and no serialiser.
        /// </summary>
        public class ImageData {
            /// <summary>
            /// Capacity of imageData; a chunk never holds more than this many bytes.
            /// </summary>
            public const int IMAGE_DATA_SIZE = 1024;
            public byte packetNumber { get; set; }
            public byte totalPackets { get; set; }
            public UInt16 dataCount { get; set; }
            public UInt16 imageChecksum { get; set; }
            public byte[] imageData { get; set; }

            public ImageData() {
                packetNumber = 0;
                totalPackets = 0;
                dataCount = 0;
                imageChecksum = 0;
                imageData = new byte[IMAGE_DATA_SIZE];
            }
            public int ImageDataSize() {
                return IMAGE_DATA_SIZE;
            }

            /// <summary>
            /// Reads a 1-byte packet number, a 1-byte total, a 2-byte data count and a 2-byte
            /// checksum, then copies the payload that follows.
            /// </summary>
            public void ParseBlock(ref GenericPkt pkt) {
                int idx = 0;
                packetNumber = ParseByte(ref pkt.block, ref idx);
                totalPackets = ParseByte(ref pkt.block, ref idx);
                dataCount = ParseUInt16(ref pkt.block, ref idx);
                imageChecksum = ParseUInt16(ref pkt.block, ref idx);
                // Clamps the copy to the smallest of the declared count, the buffer size and the
                // bytes left in the block. For example, a declared 2000 with 300 bytes remaining
                // gives 1024 vs 300, so 300 is copied. A block shorter than its header gives 0.
                int count = Math.Min(Math.Min((int)dataCount, imageData.Length), Math.Max(0, pkt.block.Length - idx));
                // dataCount is overwritten with the amount actually copied, so callers see the
                // true payload length.
                dataCount = (UInt16)count;
                // Only the first count bytes of imageData are replaced. Bytes after them keep
                // whatever they held before this call.
                Buffer.BlockCopy(pkt.block, idx, imageData, 0, count);
            }
            PropertyInfo[] _PropertyInfos = null;
            override public string ToString() {
                if (_PropertyInfos == null)
                    _PropertyInfos = this.GetType().GetProperties();

                StringBuilder sb = new StringBuilder();

                foreach (var info in _PropertyInfos) {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());

                    // If this is an IEnumerable, print the items.
                    if (value is System.Collections.IEnumerable && !(value is string)) {
                        int i = 0;
                        foreach (var item in value as System.Collections.IEnumerable)
                            sb.AppendLine(i++ + ": " + item.ToString());
                    }
                }
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }
        /// <summary>
        /// One chunk of a wave file: a 20-byte file name, 16-bit packet number, total, count and
        /// checksum, then a fixed 1024-byte data area. There is no preamble.
        /// </summary>
        public class WaveFileData {
            public const int WAVE_DATA_SIZE = 1024;
            /// <summary>
            /// 28 = 20 name bytes + 4 UInt16 fields × 2 bytes, so 1052 in total, as long as
            /// fileName stays 20 bytes long.
            /// </summary>
            private const UInt16 blockSize = WAVE_DATA_SIZE + 28;
            public byte[] fileName { get; set; }
            public UInt16 packetNumber { get; set; }
            public UInt16 totalPackets { get; set; }
            public UInt16 dataCount { get; set; }
            public UInt16 waveChecksum { get; set; }
            public byte[] waveData { get; set; }

            public WaveFileData() {
                fileName = new byte[20];
                packetNumber = 0;
                totalPackets = 0;
                dataCount = 0;
                waveChecksum = 0;
                waveData = new byte[WAVE_DATA_SIZE];
            }
            public int WaveDataSize() {
                return WAVE_DATA_SIZE;
            }
            public UInt16 BlockSize() {
                return blockSize;
            }
            /// <summary>
            /// Always writes the whole waveData buffer, whatever dataCount says, so the output
            /// length is fixed by the array sizes.
            /// </summary>
            public byte[] ToByteArray() {
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                writer.Write(fileName);
                writer.Write(packetNumber);
                writer.Write(totalPackets);
                writer.Write(dataCount);
                writer.Write(waveChecksum);
                writer.Write(waveData);
                return stream.ToArray();
            }

            /// <summary>
            /// The name is read byte by byte into the existing 20-byte fileName array. No string
            /// decoding is done here.
            /// </summary>
            public void ParseBlock(ref GenericPkt pkt) {
                int idx = 0;
                for (int i = 0; i < 20; i++)
                    fileName[i] = ParseByte(ref pkt.block, ref idx);
                packetNumber = ParseUInt16(ref pkt.block, ref idx);
                totalPackets = ParseUInt16(ref pkt.block, ref idx);
                dataCount = ParseUInt16(ref pkt.block, ref idx);
                waveChecksum = ParseUInt16(ref pkt.block, ref idx);
                // Same clamp as ImageData. With dataCount 500 and 1024 bytes remaining, 500 bytes
                // are copied and the rest of waveData keeps its prior contents.
                int count = Math.Min(Math.Min((int)dataCount, waveData.Length), Math.Max(0, pkt.block.Length - idx));
                dataCount = (UInt16)count;
                Buffer.BlockCopy(pkt.block, idx, waveData, 0, count);
            }
            PropertyInfo[] _PropertyInfos = null;
            override public string ToString() {
                if (_PropertyInfos == null)
                    _PropertyInfos = this.GetType().GetProperties();

                StringBuilder sb = new StringBuilder();

                foreach (var info in _PropertyInfos) {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());

                    // If this is an IEnumerable, print the items.
                    if (value is System.Collections.IEnumerable && !(value is string)) {
                        int i = 0;
                        foreach (var item in value as System.Collections.IEnumerable)
                            sb.AppendLine(i++ + ": " + item.ToString());
                    }
                }
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }
        /// <summary>
        /// One page of the event log: 20 events followed by the number of the first event and how
        /// many entries are populated.
        /// </summary>
        public class EventLogData {
            public const int EVENTS_PER_BLOCK = 20;
            private const UInt16 blockSize = 37;

            public Event[] events { get; set; }
            public UInt32 numberOfFirstEvent { get; set; }
            public UInt32 numberOfEventsPopulated { get; set; }

            /// <summary>
            /// Fills every slot with an Event so ParseBlock can call Parse on each one without a
            /// null check.
            /// </summary>
            public EventLogData() {
                events = new Event[EVENTS_PER_BLOCK];
                for (int i = 0; i < EVENTS_PER_BLOCK; i++)
                    events[i] = new Event();
            }
            /// <summary>
            /// All 20 events are parsed, populated or not. The two counters follow the last event.
            /// </summary>
            public void ParseBlock(ref GenericPkt pkt) {
                int idx = 0;
                for (int i = 0; i < EVENTS_PER_BLOCK; i++) {
                    events[i].Parse(ref pkt.block, ref idx);
                }
                // numberOfEventsPopulated is read but not used here to limit which events are
                // parsed.
                numberOfFirstEvent = ParseUInt32(ref pkt.block, ref idx);
                numberOfEventsPopulated = ParseUInt32(ref pkt.block, ref idx);
            }
            public UInt16 BlockSize() {
                return blockSize;
            }
            /// <summary>
            /// Writes all 20 events, then the two counters, in the order ParseBlock reads them.
            /// </summary>
            public byte[] ToByteArray() {
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                for (int i = 0; i < EVENTS_PER_BLOCK; i++)
                    writer.Write(events[i].ToByteArray());
                writer.Write(numberOfFirstEvent);
                writer.Write(numberOfEventsPopulated);
                return stream.ToArray();
            }
            PropertyInfo[] _PropertyInfos = null;
            override public string ToString() {
                if (_PropertyInfos == null)
                    _PropertyInfos = this.GetType().GetProperties();

                StringBuilder sb = new StringBuilder();

                foreach (var info in _PropertyInfos) {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());

                    // If this is an IEnumerable, print the items.
                    if (value is System.Collections.IEnumerable && !(value is string)) {
                        int i = 0;
                        foreach (var item in value as System.Collections.IEnumerable)
                            sb.AppendLine(i++ + ": " + item.ToString());
                    }
                }
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }
        /// <summary>
        /// Command block: a preamble, a command code stored as UInt32 and three 32-bit detail
        /// arguments.
        /// </summary>
        public class CommandPacket {
            /// <summary>
            /// 23 = 4 (command) + 3×4 (details) = 16 payload bytes, plus 7 for the preamble, the
            /// same split as the other preamble blocks.
            /// </summary>
            private const UInt16 blockSize = 23;

            /// <summary>
            /// A private field rather than a property, so ToString leaves it out of the dump.
            /// </summary>
            private BlockPreamble preamble;
            public Commands command { get; set; }
            public UInt32 detail1 { get; set; }
            public UInt32 detail2 { get; set; }
            public UInt32 detail3 { get; set; }

            /// <summary>
            /// A new packet defaults to the no-op command with all details zero.
            /// </summary>
            public CommandPacket() {
                preamble = new BlockPreamble();
                preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_COMMAND;
                preamble.layout = 0;
                preamble.length = blockSize;
                command = Commands.PRO_CMD_NOP;
                detail1 = detail2 = detail3 = 0;
            }
            public UInt16 BlockSize() {
                return blockSize;
            }
            public void ParseBlock(ref GenericPkt pkt) {
                int idx = 0;
                preamble.Parse(ref pkt.block, ref idx);
                // The raw UInt32 is cast to Commands, so an unknown code becomes an unnamed enum
                // value.
                command = (Commands)ParseUInt32(ref pkt.block, ref idx);
                detail1 = ParseUInt32(ref pkt.block, ref idx);
                detail2 = ParseUInt32(ref pkt.block, ref idx);
                detail3 = ParseUInt32(ref pkt.block, ref idx);
            }
            public byte[] ToByteArray() {
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                writer.Write(preamble.ToByteArray());
                // The enum is written as a 4-byte UInt32, matching ParseUInt32 on read.
                writer.Write((UInt32)command);
                writer.Write(detail1);
                writer.Write(detail2);
                writer.Write(detail3);
                return stream.ToArray();
            }
            PropertyInfo[] _PropertyInfos = null;
            override public string ToString() {
                if (_PropertyInfos == null)
                    _PropertyInfos = this.GetType().GetProperties();

                StringBuilder sb = new StringBuilder();

                foreach (var info in _PropertyInfos) {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());

                    // If this is an IEnumerable, print the items.
                    if (value is System.Collections.IEnumerable && !(value is string)) {
                        int i = 0;
                        foreach (var item in value as System.Collections.IEnumerable)
                            sb.AppendLine(i++ + ": " + item.ToString());
                    }
                }
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }
        public partial class BinaryImage {
            /// <summary>
            /// 526 = 4 (address) + 2 (length) + 1 (last flag) + 512 (data) = 519, plus 7 for the
            /// preamble.
            /// </summary>
            private const UInt16 blockLength = 526;

            private const int BINARY_IMAGE_SIZE = 512;
            public BlockPreamble preamble { get; set; }
            public UInt32 address { get; set; }
            public UInt16 binaryLength { get; set; }
            public bool isLastBlock { get; set; }
            public byte[] binary { get; set; }
            PropertyInfo[] _PropertyInfos = null;

            public BinaryImage() {
                preamble = new BlockPreamble();
                preamble.layout = 0;
                preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_BINARY_IMAGE;
                preamble.length = blockLength;
                // Defaults to a full 512-byte chunk. binaryLength is separate from binary.Length,
                // which stays 512.
                binaryLength = (UInt16)BINARY_IMAGE_SIZE;
                binary = new byte[BINARY_IMAGE_SIZE];
            }
            /// <summary>
            /// Reads preamble, a 4-byte address, a 2-byte length and a last-block flag, then a full
            /// data area.
            /// </summary>
            public void ParseBlock(ref GenericPkt pkt) {
                int idx = 0;
                preamble.Parse(ref pkt.block, ref idx);
                address = ParseUInt32(ref pkt.block, ref idx);
                binaryLength = ParseUInt16(ref pkt.block, ref idx);
                isLastBlock = ParseBool(ref pkt.block, ref idx);
                // Always reads binary.Length (512) bytes, whatever binaryLength says. A shorter
                // final chunk still occupies the whole area on the wire.
                for (int i = 0; i < binary.Length; i++)
                    binary[i] = ParseByte(ref pkt.block, ref idx);
            }
            public byte[] ToByteArray() {
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                writer.Write(preamble.ToByteArray());
                writer.Write(address);
                writer.Write(binaryLength);
                writer.Write(isLastBlock);
                // Writes the full array, so the serialised size stays fixed no matter what
                // binaryLength says.
                writer.Write(binary, 0, binary.Length);
                return stream.ToArray();
            }
            public UInt16 BlockSize() {
                return blockLength;
            }
        }
    }
}
