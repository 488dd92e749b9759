using System;
#if CLIENTLITE
using PlusDeviceHandler;
#endif

namespace L250_DLL
{
    public partial class Protocol
    {
        public partial class MmuOptions
        {
#if CLIENTLITE
            [UnifiedOption("Image Mask 10", typeof(uint))]
#endif
            public uint eventImageMask11 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Image Mask 11", typeof(uint))]
#endif
            public uint eventImageMask12 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Image Mask 12", typeof(uint))]
#endif
            public uint eventImageMask13 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Image Mask 13", typeof(uint))]
#endif
            public uint eventImageMask14 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Image Mask 14", typeof(uint))]
#endif
            public uint eventImageMask15 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Image Mask 15", typeof(uint))]
#endif
            public uint eventImageMask16 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Image Mask 16", typeof(uint))]
#endif
            public uint eventImageMask17 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Image Mask 17", typeof(uint))]
#endif    
            public uint eventImageMask18 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Image Mask 18", typeof(uint))]
#endif
            public uint eventImageMask19 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Image Mask 19", typeof(uint))]
#endif
            public uint eventImageMask20 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Image Mask 20", typeof(uint))]
#endif
            public uint eventImageMask21 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Image Mask 21", typeof(uint))]
#endif
            public uint eventImageMask22 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Image Mask 22", typeof(uint))]
#endif
            public uint eventImageMask23 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Image Mask 23", typeof(uint))]
#endif
            public uint eventImageMask24 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Image Mask 24", typeof(uint))]
#endif
            public uint eventImageMask25 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Image Mask 25", typeof(uint))]
#endif
            public uint eventImageMask26 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Image Mask 26", typeof(uint))]
#endif
            public uint eventImageMask27 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Image Mask 27", typeof(uint))]
#endif
            public uint eventImageMask28 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Image Mask 28", typeof(uint))]
#endif
            public uint eventImageMask29 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Image Mask 29", typeof(uint))]
#endif
            public uint eventImageMask30 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Image Mask 30", typeof(uint))]
#endif
            public uint eventImageMask31 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Image Mask 31", typeof(uint))]
#endif
            public uint eventImageMask32 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 0", typeof(uint))]
#endif
            public uint eventTransmitMask1 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 1", typeof(uint))]
#endif
            public uint eventTransmitMask2 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 2", typeof(uint))]
#endif
            public uint eventTransmitMask3 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 3", typeof(uint))]
#endif
            public uint eventTransmitMask4 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 4", typeof(uint))]
#endif
            public uint eventTransmitMask5 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 5", typeof(uint))]
#endif
            public uint eventTransmitMask6 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 6", typeof(uint))]
#endif
            public uint eventTransmitMask7 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 7", typeof(uint))]
#endif
            public uint eventTransmitMask8 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 8", typeof(uint))]
#endif
            public uint eventTransmitMask9 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 9", typeof(uint))]
#endif
            public uint eventTransmitMask10 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 10", typeof(uint))]
#endif
            public uint eventTransmitMask11 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 11", typeof(uint))]
#endif
            public uint eventTransmitMask12 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 12", typeof(uint))]
#endif
            public uint eventTransmitMask13 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 13", typeof(uint))]
#endif
            public uint eventTransmitMask14 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 14", typeof(uint))]
#endif
            public uint eventTransmitMask15 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 15", typeof(uint))]
#endif
            public uint eventTransmitMask16 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 16", typeof(uint))]
#endif
            public uint eventTransmitMask17 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 17", typeof(uint))]
#endif
            public uint eventTransmitMask18 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 18", typeof(uint))]
#endif
            public uint eventTransmitMask19 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 19", typeof(uint))]
#endif
            public uint eventTransmitMask20 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 20", typeof(uint))]
#endif
            public uint eventTransmitMask21 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 21", typeof(uint))]
#endif
            public uint eventTransmitMask22 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 22", typeof(uint))]
#endif
            public uint eventTransmitMask23 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 23", typeof(uint))]
#endif
            public uint eventTransmitMask24 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 24", typeof(uint))]
#endif
            public uint eventTransmitMask25 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 25", typeof(uint))]
#endif
            public uint eventTransmitMask26 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 26", typeof(uint))]
#endif
            public uint eventTransmitMask27 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 27", typeof(uint))]
#endif
            public uint eventTransmitMask28 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 28", typeof(uint))]
#endif
            public uint eventTransmitMask29 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 29", typeof(uint))]
#endif
            public uint eventTransmitMask30 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 30", typeof(uint))]
#endif
            public uint eventTransmitMask31 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Transmit Mask 31", typeof(uint))]
#endif
            public uint eventTransmitMask32 { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Daily Server Ping Period", typeof(TimeSpan), DbStorageUnitType.Minutes)]
#endif
            public uint dailyServerPingMinutes { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Failed Server Ping Period", typeof(TimeSpan), DbStorageUnitType.Minutes)]
#endif
            public uint failedServerPingMinutes { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Status Update Period", typeof(TimeSpan), DbStorageUnitType.Seconds)]
#endif
            public uint statusUpdateSeconds { get; set; } // int32_t(4) 
#if CLIENTLITE
            [UnifiedOption("Server Port", typeof(int))]
#endif
            public ushort serverPort { get; set; } // int16_t(2) 
#if CLIENTLITE
            [UnifiedOption("GPS Enabled", typeof(bool))]
#endif
            public bool gpsEnabled { get; set; } // bool(1) 
#if CLIENTLITE
            [UnifiedOption("Server Connect Enabled", typeof(bool))]
#endif
            public bool cellularEnabled { get; set; } // bool(1) 
#if CLIENTLITE
            [UnifiedOption("WDMS Debug Enabled", typeof(bool))]
#endif
            public bool wdmsDebug { get; set; } // bool(1) 
#if CLIENTLITE
            [UnifiedOption("Filesys Debug Enabled", typeof(bool))]
#endif
            public bool filesysDebug { get; set; } // bool(1) 
#if CLIENTLITE
            [UnifiedOption("Serial Debug Enabled", typeof(bool))]
#endif
            public bool serialDebug { get; set; } // bool(1) 
#if CLIENTLITE
            [UnifiedOption("Store GPS Enabled", typeof(bool))]
#endif
            public bool storeGps { get; set; } // bool(1) 
#if CLIENTLITE
            [UnifiedOption("JPEG Compression Ratio", typeof(int))]
#endif 
            public ImageCompression jpegCompressionRatio { get; set; } // int (4)
#if CLIENTLITE
            [UnifiedOption("Heartbeat LED Enabled", typeof(bool))]
#endif
            public bool ledHeartbeatEnabled { get; set; } // bool (1)
#if CLIENTLITE
            [UnifiedOption("Image Resolution", typeof(int))]
#endif
            public ImageSize imageSize { get; set; } // int(4)
#if CLIENTLITE
            [UnifiedOption("Image Footer Enabled", typeof(bool))]
#endif
            public bool imageFooterEnabled { get; set; } // bool(1)
#if CLIENTLITE
            [UnifiedOption("System Log Enabled", typeof(bool))]
#endif
            public bool systemLogEnabled { get; set; } // bool(1)
#if CLIENTLITE
            [UnifiedOption("Roaming Enabled", typeof(bool))]
#endif
            public bool roamingEnabled { get; set; } // bool(1)
            public ProgramTestTime[] programTests { get; set; } // ProgramTestTime[24]
            public RandomTestTime[] randomTests { get; set; } // RandomTestTime[24]
#if CLIENTLITE
            [UnifiedOption("humanFaceDetection", typeof(bool))]
#endif
            public bool humanFaceDetection { get; set; } // bool (1)
#if CLIENTLITE
            [UnifiedOption("clientFaceRecognition", typeof(bool))]
#endif
            public bool clientFaceRecognition { get; set; } // bool (1)
#if CLIENTLITE
            [UnifiedOption("imageConfirmationAttempts", typeof(byte))]
#endif
            public byte imageConfirmationAttempts { get; set; } // byte (1)
#if CLIENTLITE
            [UnifiedOption("enableManualAlcoholTest", typeof(bool))]
#endif
            public bool enableManualAlcoholTest { get; set; } // bool (1)
#if CLIENTLITE
            [UnifiedOption("imageConfirmationTimeout", typeof(TimeSpan), DbStorageUnitType.Seconds)]
#endif
            public ushort imageConfirmationTimeout { get; set; } // ushort (2)

            private readonly uint[] DEFAULT_IMAGE_MASK = new uint[]
            {
                0x54A3F000, 0x7101100D, 0x00000120, 0x00024800, 0x00000000, 0x00000000, 0x00000080, 0x08000000,
                0x00002200, 0x0020004C, 0x02520000, 0x00000034, 0x80000000, 0x2A000007, 0x00000002, 0xB4000000,
                0x00000001, 0x08000000, 0x00400200, 0x00000000, 0x00000000, 0x08000000, 0x00000000, 0x00000000,
                0x00000000, 0x08000000, 0x00000000, 0x00000000, 0x00000000, 0x08000000, 0x00000000, 0x00000000,
            };
            private readonly uint[] DEFAULT_TRANSMIT_MASK = new uint[]
            {
                0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF,
                0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF,
                0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF,
                0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF,
            };
#if CLIENTLITE
            private System.Reflection.PropertyInfo[] _PropertyInfos = null;
#endif

            public MmuOptions()
            {
                this.preamble = new BlockPreamble();
                this.preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_CAMERA_ENGINEERING;
                this.preamble.length = 639;
                this.preamble.layout = 0x8;

                this.eventImageMask1 = DEFAULT_IMAGE_MASK[0x00];
                this.eventImageMask2 = DEFAULT_IMAGE_MASK[0x01];
                this.eventImageMask3 = DEFAULT_IMAGE_MASK[0x02];
                this.eventImageMask4 = DEFAULT_IMAGE_MASK[0x03];
                this.eventImageMask5 = DEFAULT_IMAGE_MASK[0x04];
                this.eventImageMask6 = DEFAULT_IMAGE_MASK[0x05];
                this.eventImageMask7 = DEFAULT_IMAGE_MASK[0x06];
                this.eventImageMask8 = DEFAULT_IMAGE_MASK[0x07];
                this.eventImageMask9 = DEFAULT_IMAGE_MASK[0x08];
                this.eventImageMask10 = DEFAULT_IMAGE_MASK[0x09];
                this.eventImageMask11 = DEFAULT_IMAGE_MASK[0x0A];
                this.eventImageMask12 = DEFAULT_IMAGE_MASK[0x0B];
                this.eventImageMask13 = DEFAULT_IMAGE_MASK[0x0C];
                this.eventImageMask14 = DEFAULT_IMAGE_MASK[0x0D];
                this.eventImageMask15 = DEFAULT_IMAGE_MASK[0x0E];
                this.eventImageMask16 = DEFAULT_IMAGE_MASK[0x0F];
                this.eventImageMask17 = DEFAULT_IMAGE_MASK[0x10];
                this.eventImageMask18 = DEFAULT_IMAGE_MASK[0x11];
                this.eventImageMask19 = DEFAULT_IMAGE_MASK[0x12];
                this.eventImageMask20 = DEFAULT_IMAGE_MASK[0x13];
                this.eventImageMask21 = DEFAULT_IMAGE_MASK[0x14];
                this.eventImageMask22 = DEFAULT_IMAGE_MASK[0x15];
                this.eventImageMask23 = DEFAULT_IMAGE_MASK[0x16];
                this.eventImageMask24 = DEFAULT_IMAGE_MASK[0x17];
                this.eventImageMask25 = DEFAULT_IMAGE_MASK[0x18];
                this.eventImageMask26 = DEFAULT_IMAGE_MASK[0x19];
                this.eventImageMask27 = DEFAULT_IMAGE_MASK[0x1A];
                this.eventImageMask28 = DEFAULT_IMAGE_MASK[0x1B];
                this.eventImageMask29 = DEFAULT_IMAGE_MASK[0x1C];
                this.eventImageMask30 = DEFAULT_IMAGE_MASK[0x1D];
                this.eventImageMask31 = DEFAULT_IMAGE_MASK[0x1E];
                this.eventImageMask32 = DEFAULT_IMAGE_MASK[0x1F];

                this.eventTransmitMask1 = DEFAULT_TRANSMIT_MASK[0x00];
                this.eventTransmitMask2 = DEFAULT_TRANSMIT_MASK[0x01];
                this.eventTransmitMask3 = DEFAULT_TRANSMIT_MASK[0x02];
                this.eventTransmitMask4 = DEFAULT_TRANSMIT_MASK[0x03];
                this.eventTransmitMask5 = DEFAULT_TRANSMIT_MASK[0x04];
                this.eventTransmitMask6 = DEFAULT_TRANSMIT_MASK[0x05];
                this.eventTransmitMask7 = DEFAULT_TRANSMIT_MASK[0x06];
                this.eventTransmitMask8 = DEFAULT_TRANSMIT_MASK[0x07];
                this.eventTransmitMask9 = DEFAULT_TRANSMIT_MASK[0x08];
                this.eventTransmitMask10 = DEFAULT_TRANSMIT_MASK[0x09];
                this.eventTransmitMask11 = DEFAULT_TRANSMIT_MASK[0x0A];
                this.eventTransmitMask12 = DEFAULT_TRANSMIT_MASK[0x0B];
                this.eventTransmitMask13 = DEFAULT_TRANSMIT_MASK[0x0C];
                this.eventTransmitMask14 = DEFAULT_TRANSMIT_MASK[0x0D];
                this.eventTransmitMask15 = DEFAULT_TRANSMIT_MASK[0x0E];
                this.eventTransmitMask16 = DEFAULT_TRANSMIT_MASK[0x0F];
                this.eventTransmitMask17 = DEFAULT_TRANSMIT_MASK[0x10];
                this.eventTransmitMask18 = DEFAULT_TRANSMIT_MASK[0x11];
                this.eventTransmitMask19 = DEFAULT_TRANSMIT_MASK[0x12];
                this.eventTransmitMask20 = DEFAULT_TRANSMIT_MASK[0x13];
                this.eventTransmitMask21 = DEFAULT_TRANSMIT_MASK[0x14];
                this.eventTransmitMask22 = DEFAULT_TRANSMIT_MASK[0x15];
                this.eventTransmitMask23 = DEFAULT_TRANSMIT_MASK[0x16];
                this.eventTransmitMask24 = DEFAULT_TRANSMIT_MASK[0x17];
                this.eventTransmitMask25 = DEFAULT_TRANSMIT_MASK[0x18];
                this.eventTransmitMask26 = DEFAULT_TRANSMIT_MASK[0x19];
                this.eventTransmitMask27 = DEFAULT_TRANSMIT_MASK[0x1A];
                this.eventTransmitMask28 = DEFAULT_TRANSMIT_MASK[0x1B];
                this.eventTransmitMask29 = DEFAULT_TRANSMIT_MASK[0x1C];
                this.eventTransmitMask30 = DEFAULT_TRANSMIT_MASK[0x1D];
                this.eventTransmitMask31 = DEFAULT_TRANSMIT_MASK[0x1E];
                this.eventTransmitMask32 = DEFAULT_TRANSMIT_MASK[0x1F];

                this.dailyServerPingMinutes = 0x5A0;
                this.failedServerPingMinutes = 0x10E0;
                this.statusUpdateSeconds = 0x1E;
                this.gpsEnabled = true;
                this.cellularEnabled = true;
                this.serverPort = 8585;
                this.wdmsDebug = false;
                this.filesysDebug = false;
                this.serialDebug = false;
                this.storeGps = false;
                this.jpegCompressionRatio = ImageCompression.STANDARD;
                this.ledHeartbeatEnabled = true;
                this.imageSize = ImageSize.MEDIUM;
                this.imageFooterEnabled = true;
                this.systemLogEnabled = false;
                this.roamingEnabled = true;
                this.programTests = new ProgramTestTime[NUM_PROGRAM_TESTS];
                for (int i = 0; i < this.programTests.Length; i++)
                    this.programTests[i] = new ProgramTestTime();
                this.randomTests = new RandomTestTime[NUM_RANDOM_TESTS];
                for (int i = 0; i < this.randomTests.Length; i++)
                    this.randomTests[i] = new RandomTestTime();
                this.humanFaceDetection = false;
                this.clientFaceRecognition = false;
                this.imageConfirmationAttempts = 2;
                this.enableManualAlcoholTest = true;
                this.imageConfirmationTimeout = 60;
            }

            public MmuOptions(MmuOptions opt)
            {
                this.preamble = opt.preamble;
                if (opt.preamble.layout < 0x4)
                {
                    this.programTests = new ProgramTestTime[NUM_LEGACY_PROGRAM_TESTS];
                    for (int i = 0; i < this.programTests.Length; i++)
                        this.programTests[i] = new ProgramTestTime();
                }
                else
                {
                    this.programTests = new ProgramTestTime[NUM_PROGRAM_TESTS];
                    for (int i = 0; i < this.programTests.Length; i++)
                        this.programTests[i] = new ProgramTestTime();
                }
                this.randomTests = new RandomTestTime[NUM_RANDOM_TESTS];
                for (int i = 0; i < this.randomTests.Length; i++)
                    this.randomTests[i] = new RandomTestTime();

                this.eventImageMask1 = opt.eventImageMask1;
                this.eventImageMask2 = opt.eventImageMask2;
                this.eventImageMask3 = opt.eventImageMask3;
                this.eventImageMask4 = opt.eventImageMask4;
                this.eventImageMask5 = opt.eventImageMask5;
                this.eventImageMask6 = opt.eventImageMask6;
                this.eventImageMask7 = opt.eventImageMask7;
                this.eventImageMask8 = opt.eventImageMask8;
                this.eventImageMask9 = opt.eventImageMask9;
                this.eventImageMask10 = opt.eventImageMask10;
                this.eventImageMask11 = opt.eventImageMask11;
                this.eventImageMask12 = opt.eventImageMask12;
                this.eventImageMask13 = opt.eventImageMask13;
                this.eventImageMask14 = opt.eventImageMask14;
                this.eventImageMask15 = opt.eventImageMask15;
                this.eventImageMask16 = opt.eventImageMask16;
                this.eventImageMask17 = opt.eventImageMask17;
                this.eventImageMask18 = opt.eventImageMask18;
                this.eventImageMask19 = opt.eventImageMask19;
                this.eventImageMask20 = opt.eventImageMask20;
                this.eventImageMask21 = opt.eventImageMask21;
                this.eventImageMask22 = opt.eventImageMask22;
                this.eventImageMask23 = opt.eventImageMask23;
                this.eventImageMask24 = opt.eventImageMask24;
                this.eventImageMask25 = opt.eventImageMask25;
                this.eventImageMask26 = opt.eventImageMask26;
                this.eventImageMask27 = opt.eventImageMask27;
                this.eventImageMask28 = opt.eventImageMask28;
                this.eventImageMask29 = opt.eventImageMask29;
                this.eventImageMask30 = opt.eventImageMask30;
                this.eventImageMask31 = opt.eventImageMask31;
                this.eventImageMask32 = opt.eventImageMask32;

                this.eventTransmitMask1 = opt.eventTransmitMask1;
                this.eventTransmitMask2 = opt.eventTransmitMask2;
                this.eventTransmitMask3 = opt.eventTransmitMask3;
                this.eventTransmitMask4 = opt.eventTransmitMask4;
                this.eventTransmitMask5 = opt.eventTransmitMask5;
                this.eventTransmitMask6 = opt.eventTransmitMask6;
                this.eventTransmitMask7 = opt.eventTransmitMask7;
                this.eventTransmitMask8 = opt.eventTransmitMask8;
                this.eventTransmitMask9 = opt.eventTransmitMask9;
                this.eventTransmitMask10 = opt.eventTransmitMask10;
                this.eventTransmitMask11 = opt.eventTransmitMask11;
                this.eventTransmitMask12 = opt.eventTransmitMask12;
                this.eventTransmitMask13 = opt.eventTransmitMask13;
                this.eventTransmitMask14 = opt.eventTransmitMask14;
                this.eventTransmitMask15 = opt.eventTransmitMask15;
                this.eventTransmitMask16 = opt.eventTransmitMask16;
                this.eventTransmitMask17 = opt.eventTransmitMask17;
                this.eventTransmitMask18 = opt.eventTransmitMask18;
                this.eventTransmitMask19 = opt.eventTransmitMask19;
                this.eventTransmitMask20 = opt.eventTransmitMask20;
                this.eventTransmitMask21 = opt.eventTransmitMask21;
                this.eventTransmitMask22 = opt.eventTransmitMask22;
                this.eventTransmitMask23 = opt.eventTransmitMask23;
                this.eventTransmitMask24 = opt.eventTransmitMask24;
                this.eventTransmitMask25 = opt.eventTransmitMask25;
                this.eventTransmitMask26 = opt.eventTransmitMask26;
                this.eventTransmitMask27 = opt.eventTransmitMask27;
                this.eventTransmitMask28 = opt.eventTransmitMask28;
                this.eventTransmitMask29 = opt.eventTransmitMask29;
                this.eventTransmitMask30 = opt.eventTransmitMask30;
                this.eventTransmitMask31 = opt.eventTransmitMask31;
                this.eventTransmitMask32 = opt.eventTransmitMask32;

                this.dailyServerPingMinutes = opt.dailyServerPingMinutes;
                this.failedServerPingMinutes = opt.failedServerPingMinutes;
                this.statusUpdateSeconds = opt.statusUpdateSeconds;
                this.gpsEnabled = opt.gpsEnabled;
                this.cellularEnabled = opt.cellularEnabled;
                this.serverPort = opt.serverPort;
                this.wdmsDebug = opt.wdmsDebug;
                this.filesysDebug = opt.filesysDebug;
                this.serialDebug = opt.serialDebug;
                this.storeGps = opt.storeGps;
                this.jpegCompressionRatio = opt.jpegCompressionRatio;
                this.ledHeartbeatEnabled = opt.ledHeartbeatEnabled;
                this.imageSize = opt.imageSize;
                this.imageFooterEnabled = opt.imageFooterEnabled;
                this.systemLogEnabled = opt.systemLogEnabled;
                this.roamingEnabled = opt.roamingEnabled;

                for (int i = 0; i < this.programTests.Length; i++)
                    this.programTests[i] = new ProgramTestTime(opt.programTests[i]);
                for (int i = 0; i < this.randomTests.Length; i++)
                    this.randomTests[i] = new RandomTestTime(opt.randomTests[i]);

                this.humanFaceDetection = opt.humanFaceDetection;
                this.clientFaceRecognition = opt.clientFaceRecognition;
                this.imageConfirmationAttempts = opt.imageConfirmationAttempts;
                this.enableManualAlcoholTest = opt.enableManualAlcoholTest;
                this.imageConfirmationTimeout = opt.imageConfirmationTimeout;
            }
        }
    }
}
