/*
 * Declares the PamV3Options setting set as plain properties, each labelled by a UnifiedOption
 * attribute that gives a display name, a value type and a storage unit. The class itself is marked
 * with UnifiedOptions. The image and transmit masks come as 32 numbered properties each. They are
 * followed by timing, server connection, debug, image, logging and roaming settings and then the
 * two test-time arrays. The attributes record how each raw property maps to a unified setting:
 * counts of minutes or seconds map to TimeSpan, and the ushort port and the two image enums map to
 * int.
 */
using Newtonsoft.Json;
using System;

namespace L250_DLL
{
    public partial class Protocol
    {
        // L250 Specific Configuration
        [PlusDeviceHandler.UnifiedOptions]
        public partial class PamV3Options
        {
            /// <summary>
            /// This equals the number of image mask properties and the number of transmit mask
            /// properties below, 32 each. Changing the constant without changing the property
            /// lists, or the reverse, leaves them out of step.
            /// </summary>
            const int MAX_EVENT_MASK = 32;

            const byte VIO_DISABLED = 255;

            /// <summary>
            /// Six legacy program-test slots, against the 24 program and 24 random slots declared
            /// next. The two arrays at the end of the class are not sized from these constants
            /// here.
            /// </summary>
            const int NUM_LEGACY_PROGRAM_TESTS = 6;
            const int NUM_PROGRAM_TESTS = 24;
            const int NUM_RANDOM_TESTS = 24;

            /// <summary>
            /// The preamble has no UnifiedOption attribute, so it is not labelled as a setting the
            /// way the properties below are.
            /// </summary>
            public Protocol.BlockPreamble preamble { get; set; } // Framing 

            // Event Masks
            [PlusDeviceHandler.UnifiedOption("Image Mask 0", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask1 { get; set; }
            /// <summary>
            /// Display labels count from 0 while property names count from 1. So eventImageMask2 is
            /// "Image Mask 1", and eventImageMask32 is "Image Mask 31". Keep this offset of one
            /// when adding masks or matching a label to a property.
            /// </summary>
            [PlusDeviceHandler.UnifiedOption("Image Mask 1", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask2 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 2", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask3 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 3", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask4 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 4", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask5 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 5", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask6 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 6", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask7 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 7", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask8 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 8", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask9 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 9", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask10 { get; set; }
            /// <summary>
            /// Same offset here: "Image Mask 10" labels eventImageMask11.
            /// </summary>
            [PlusDeviceHandler.UnifiedOption("Image Mask 10", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask11 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 11", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask12 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 12", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask13 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 13", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask14 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 14", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask15 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 15", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask16 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 16", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask17 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 17", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask18 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 18", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask19 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 19", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask20 { get; set; }
            /// <summary>
            /// Masks 21 to 32 carry labels 20 to 31 and complete the MAX_EVENT_MASK image masks.
            /// </summary>
            [PlusDeviceHandler.UnifiedOption("Image Mask 20", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask21 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 21", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask22 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 22", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask23 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 23", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask24 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 24", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask25 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 25", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask26 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 26", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask27 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 27", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask28 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 28", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask29 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 29", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask30 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 30", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask31 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Image Mask 31", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventImageMask32 { get; set; }
            /// <summary>
            /// Transmit masks use the same zero-based labels, from "Transmit Mask 0" on
            /// eventTransmitMask1 to "Transmit Mask 31" on eventTransmitMask32.
            /// </summary>
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 0", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask1 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 1", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask2 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 2", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask3 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 3", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask4 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 4", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask5 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 5", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask6 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 6", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask7 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 7", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask8 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 8", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask9 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 9", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask10 { get; set; }
            /// <summary>
            /// Same offset here: "Transmit Mask 10" labels eventTransmitMask11.
            /// </summary>
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 10", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask11 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 11", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask12 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 12", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask13 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 13", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask14 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 14", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask15 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 15", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask16 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 16", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask17 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 17", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask18 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 18", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask19 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 19", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask20 { get; set; }
            /// <summary>
            /// eventTransmitMask21 is labelled 20. From here to eventTransmitMask32 the transmit
            /// set grows to 32 entries, matching MAX_EVENT_MASK.
            /// </summary>
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 20", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask21 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 21", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask22 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 22", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask23 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 23", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask24 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 24", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask25 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 25", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask26 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 26", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask27 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 27", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask28 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 28", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask29 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 29", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask30 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 30", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask31 { get; set; }
            [PlusDeviceHandler.UnifiedOption("Transmit Mask 31", typeof(uint), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public uint eventTransmitMask32 { get; set; }

            // Timing configuration
            [PlusDeviceHandler.UnifiedOption("Daily Server Ping Period", typeof(TimeSpan), PlusDeviceHandler.DbStorageUnitType.Minutes, 1)]
            public uint dailyServerPingMinutes { get; set; }
            /// <summary>
            /// Same pattern as the daily ping period above: the property holds a whole count of
            /// minutes, and the attribute declares it as a TimeSpan with Minutes as the unit. A
            /// stored 90 therefore stands for 90 minutes, that is 1 hour 30 minutes.
            /// </summary>
            [PlusDeviceHandler.UnifiedOption("Failed Server Ping Period", typeof(TimeSpan), PlusDeviceHandler.DbStorageUnitType.Minutes, 1)]
            public uint failedServerPingMinutes { get; set; }
            /// <summary>
            /// This period is counted in seconds instead of minutes, per the Seconds unit, so a
            /// stored 300 stands for five minutes.
            /// </summary>
            [PlusDeviceHandler.UnifiedOption("Status Update Period", typeof(TimeSpan), PlusDeviceHandler.DbStorageUnitType.Seconds, 1)]
            public uint statusUpdateSeconds { get; set; }

            // Server connection config
            [PlusDeviceHandler.UnifiedOption("Server Port", typeof(int), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public ushort serverPort { get; set; }
            /// <summary>
            /// Every bool setting from here on is declared as bool in its attribute, so true and
            /// false pass through unchanged. The server port just above is a ushort from 0 to 65535
            /// declared as int, which holds every such value.
            /// </summary>
            [PlusDeviceHandler.UnifiedOption("GPS Enabled", typeof(bool), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public bool gpsEnabled { get; set; }
            /// <summary>
            /// The label reads "Server Connect Enabled" while the property is cellularEnabled, so
            /// looking up by label and looking up by property name use different strings.
            /// </summary>
            [PlusDeviceHandler.UnifiedOption("Server Connect Enabled", typeof(bool), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public bool cellularEnabled { get; set; }
            /// <summary>
            /// The three debug switches for WDMS, file system and serial output are separate flags
            /// that can each be set on its own.
            /// </summary>
            [PlusDeviceHandler.UnifiedOption("WDMS Debug Enabled", typeof(bool), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public bool wdmsDebug { get; set; }
            [PlusDeviceHandler.UnifiedOption("Filesys Debug Enabled", typeof(bool), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public bool filesysDebug { get; set; }
            [PlusDeviceHandler.UnifiedOption("Serial Debug Enabled", typeof(bool), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public bool serialDebug { get; set; }
            /// <summary>
            /// This flag is a setting of its own, separate from gpsEnabled, and the attribute lists
            /// it under its own label.
            /// </summary>
            [PlusDeviceHandler.UnifiedOption("Store GPS Enabled", typeof(bool), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public bool storeGps { get; set; }

            // Image configuration
            [PlusDeviceHandler.UnifiedOption("JPEG Compression Ratio", typeof(int), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public ImageCompression jpegCompressionRatio { get; set; }

            // Watchdog LED usage
            [PlusDeviceHandler.UnifiedOption("Heartbeat LED Enabled", typeof(bool), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public bool ledHeartbeatEnabled { get; set; }

            /// <summary>
            /// imageSize is held as the ImageSize enum but declared as int in its attribute, like
            /// the JPEG compression ratio above. The unified value is therefore the enum's number
            /// rather than its name.
            /// </summary>
            [PlusDeviceHandler.UnifiedOption("Image Resolution", typeof(int), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public ImageSize imageSize { get; set; }

            /// <summary>
            /// The footer switch is a plain bool setting and, unlike the two image enums, needs no
            /// number mapping.
            /// </summary>
            [PlusDeviceHandler.UnifiedOption("Image Footer Enabled", typeof(bool), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public bool imageFooterEnabled { get; set; }

            // Syslog option
            [PlusDeviceHandler.UnifiedOption("System Log Enabled", typeof(bool), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public bool systemLogEnabled { get; set; }

            // Cellular Roaming
            [PlusDeviceHandler.UnifiedOption("Roaming Enabled", typeof(bool), PlusDeviceHandler.DbStorageUnitType.Default, 1)]
            public bool roamingEnabled { get; set; }

            /// <summary>
            /// The test-time arrays carry no UnifiedOption attribute and have no initializer, so
            /// both are null until assigned. Any code that walks them by Length needs them
            /// allocated first.
            /// </summary>
            public ProgramTestTime[] programTests { get; set; }
            /// <summary>
            /// Random test times are held in an array separate from programTests, and the two
            /// arrays can differ in length.
            /// </summary>
            public RandomTestTime[] randomTests { get; set; }
        }
    }
}
