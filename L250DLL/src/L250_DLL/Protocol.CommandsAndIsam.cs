using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;
using ClientLiteUtils;

namespace L250_DLL
{
    public partial class Protocol
    {
        public enum Commands
        {
            PRO_CMD_NOP = 0,                                  /* (0)  NO OPERATION! */
            PRO_CMD_TAKE_IGN_ALC_TEST,                 /* (1)  MAKE A TYPE 1 | 2 TEST!*/
            PRO_CMD_SLEEP = 3,                  /* (3)  SLEEP!  */
            PRO_CMD_BEGIN_LOW_POWER,                     /* (4)  SHUT HANDSET OFF WITH RELAY POWER CONNECTED! W/LCD, IR, FUEL CELL */
            PRO_CMD_BEGIN_WARMUP,                            /* (5)  SHUT HANDSET WARMS UP FOR 180 SEC & CHECKS IF OK TO TAKE TEST   */
            PRO_CMD_DO_BIST_FUNCTION,                       /* (6)  DO BUILT IN SELF TEST! */
            PRO_CMD_DO_CLST_FUNCTION,                      /* (7)  DO CAMERA SELF TEST (CLST) (i.e. TAKE (6) TEST!  */
            PRO_CMD_READ_HANDSET_STATUS_PKT,          /* (8)  READ HANDSET STATUS PACKET  */
            PRO_CMD_READ_CALIBRATION_PKT,                 /* (9)  READ HANDSET CALIBRATION PACKET  */
            PRO_CMD_READ_HANDSET_OPTIONS_PKT,            /* (10) READ HANDSET OPTIONS PACKET  */
            PRO_CMD_READ_RELAY_OPTIONS_PKT,               /* (11) READ RELAY OPTIONS PACKET  */
            PRO_CMD_READ_RELAY_STATUS_PKT,                /* (12) READ RELAY STATUS PACKET  */
            PRO_CMD_READ_EVENT_LOG_DATA_PKT,              /* (13) READ HANDSET EVENT LOG DATA PACKET  */
            PRO_CMD_CLEAR_EVENT_LOG_DATA,                   /* (14) CLEAR HANDSET EVENT LOG  */
            PRO_CMD_FORMAT_FLASH,                                  /* (15) FORMAT FLASH MEMORY! */
            PRO_CMD_BEGIN_PWR_ON_SELF_TEST,              /* (16) HANDSET POWER ON SELF TEST  */
            PRO_CMD_WRITE_HANDSET_OPTIONS_PKT,          /* (17) WRITE HANDSET OPTIONS PACKET  */
            PRO_CMD_WRITE_RELAY_OPTIONS_PKT,             /* (18) WRITE RELAY OPTIONS PKT  */
            PRO_CMD_READ_DATES_PKT,                              /* (19) READ HANDSET DATES PACKET  */
            PRO_CMD_READ_SERVICE_PROVIDER_PKT,     /* (20) READ HANDSET SERVICE PROVIDER PACKET  */
            PRO_CMD_READ_HANDSET_ENGINEERING_PKT, /* (21) READ HANDSET ENGR PKT           */
            PRO_CMD_READ_FACTORY_PKT,                            /* (22) READ HANDSET FACTORY PACKET  */
            PRO_CMD_READ_USER_PKT,                                  /* (23) READ HANDSET USER ID PACKET  */
            PRO_CMD_READ_EVT_LOG_MASTER_PKT,             /* (24) READ HANDSET EVENT LOG MASTER RECORD PACKET  */
            PRO_CMD_REQUEST_CONNECTION,                        /* (25) A REQUEST TO CONNECT!  */
            PRO_CMD_RESET_GRACE_PERIODS,                     /* (26) RESET SHUTOFF GRACE PERIODS  */
            PRO_CMD_STOP_SENDING_EVENT_DATA,              /* (27) STOP SENDING EVENT DATA   */
            PRO_CMD_DO_WET_BATH_SIMULATOR_TEST,        /* (28) DO IBSS & WBSS & CLST TEST   */
            PRO_CMD_DO_HUMAN_ALCOHOL_TEST,                /* (29) DO HUMAN ALCOHOL TEST   */
            PRO_CMD_DO_WET_BATH_CALIBRATION,               /* (30) DO WET BATH CALIBRATION   */
            PRO_CMD_STOP_SENDING_BINARY_BLOCKS,       /* (31) STOP SENDING BINARY DATA BLOCKS!   */
            PRO_CMD_READ_APP_DESCRIPTOR_PKT,             /* (32) READ APP DESCRIPTOR PKT   */
            PRO_CMD_ERASE_APPLICATION,                           /* (33) ERASE APPLICATION FIRMWARE.  DOING SO SORT OF KILLS THE UNIT   */
            PRO_CMD_ZAP_DATES_PKT,                                 /* (34) ZAP OUT HANDSET DATES PACKET  */
            PRO_CMD_ZAP_SERVICE_PROVIDER_PKT,           /* (35) ZAP OUT HANDSET SERVICE PROVIDER PACKET  */
            PRO_CMD_ZAP_HANDSET_ENGINEERING_PKT,      /* (36) ZAP OUT HANDSET ENGR PKT                           */
            PRO_CMD_ZAP_FACTORY_PKT,                                /* (37) ZAP OUT HANDSET FACTORY PACKET  */
            PRO_CMD_ZAP_USER_PKT,                                      /* (38) ZAP OUT HANDSET USER ID PACKET  */
            PRO_CMD_ZAP_EVT_LOG_MASTER_PKT,                  /* (39) ZAP OUT HANDSET EVENT LOG MASTER RECORD PACKET  */
            PRO_CMD_ZAP_HANDSET_OPTIONS_PKT,              /* (40) ZAP HANDSET OPTIONS  */
            PRO_CMD_READ_MULTIPLE_PKTS,                          /* (41) READ HANDSET MULTIPLE PACKETS WHERE MULTIPLE REFERS  */
            PRO_CMD_DO_WET_BATH_HOT_CAL_ADJUST,         /* (42) DO HOT CALIBRATION ADJUST!  */
            PRO_CMD_DO_WET_BATH_COLD_CAL_ADJUST,        /* (43) DO COLD CALIBRATION ADJUST!  */
            PRO_CMD____UNUSED___,                                    /* (44) UNUSED  */
            PRO_CMD_TEST_WDT,                                          /* (45) RUN A TEST THAT WILL CAUSE WATCH DOG TIMEOUT.  */
            PRO_CMD_HS_FORMAT_FLASH,                           /* (46) ================= B3 COMMANDS BEGIN HERE ============= */
            PRO_CMD_HS_CAL_STORE_CONVERGENCE,          /* (47) HANDSET IGNORE THIS */
            PRO_CMD_HS_SET_FC_RESISTORS,                     /* (48) HANDSET TRANSMIT FUEL CELL RESISTOR RATIOS FOR A PARTICULAR FC */
            PRO_CMD_HS_GET_ALC_RESPONSE_PLOTS,           /* (49) HANDSET TRANSMIT FUEL CELL ALC RESPONSE PLOTS TO LOGGIT */
            PRO_CMD_HS_TEST_LOW_POWER_COMPATIBILITY, /* (50) HANDSET RUN FUNCTIONS TO TEST COMPATIBILITY WITH LOW POWER CONVERTERS */
            PRO_CMD_ZAP_CALIBRATION_PKT,                      /* (51) HANDSET ERASE MODEL CALIBRATION DATA */
            PRO_CMD_RESET_HOT_CAL_MODEL,                       /* (52) HANDSET ERASE CURRENT HOT MODEL AND DEFAULT TO NEW MODEL */
            PRO_CMD_RESET_COLD_CAL_MODEL,                     /* (53) HANDSET ERASE CURRENT COLD MODEL AND DEFAULT TO NEW MODEL */
            PRO_CMD_UPDATE_MODEL_COFS,                           /* (54) HANDSET PUT COFS IN THE MODEL CURRENTLY IN USE                        */
            PRO_CMD_HS_OVERRIDE_CAL,                           /* (55) HANDSET FORCE START OF NEW CALIBRATION ON NEXT TEST ONLY */
            PRO_CMD_HS_SET_IR_LED,                                  /* (56) HANDSET SET IR LED FOR UP TO 10 SEC */
            PRO_CMD_HS_DRIVE_CAM_ABORT,                        /* (57) HANDSET TAKE CAMERA THROUGH START OF TEST THEN ABORT FOR TECH HELP */
            PRO_CMD_CLR_FAILED,                                     /* (58) HANDSET CLEAR FAILED RESULT LOCKOUT FUNCTION */
            PRO_CMD_UPDATE_CAL_MODEL,                             /* (59) HANDSET UPDATE CAL MODEL ON NEXT TEST */
            PRO_CMD_READ_BINARY_IMAGE_PKT,              /* (60) HANDSET SEND BINARY IMAGE IN BINARY_DATA_PKT */
            PRO_CMD_RESET,                                                /* (61) HANDSET RESET PROCESSOR VIA THE WDT  */
            PRO_CMD_SET_INTERVAL,                               /* (62) HANDSET SET INTERVAL.  INTERVAL IS 0 - 15 (<10 USED FOR TEST, <30 FOR RETEST, >=30 off)   */
            PRO_CMD_ENGINEERING_TEST,                       /* (63) HANDSET PERFORM ENGINEERING TEST (DRIVE FC IGNORE WARMUP).  0: Blank, 1: CAM->PASS */
            PRO_CMD_SET_HIGH_CLIMATIC_FAC,                 /* (64) HANDSET SET A HIGH CLIMATIC CONDITION TO COUNTER DEWPOINT ON TEST */
            PRO_CMD_READ_TEMP_HISTOGRAM,                     /* (65) HANDSET READ AND SEND OUT TEMP HIST PKT */
            PRO_CMD_ZAP_TEMP_HISTOGRAM,                       /* (66) HANDSET ZAP TEMP HIST PKT */
            PRO_CMD_READ_VOLTAGE_HISTOGRAM,                 /* (67) HANDSET READ AND SEND OUT VOLTAGE HIST PKT */
            PRO_CMD_ZAP_VOLTAGE_HISTOGRAM,                   /* (68) HANDSET ZAP VOLTAGE HIST PKT */
            PRO_CMD_FORMAT_HS_SD_CARD,                         /* (69) HANDSET SD FORMAT COMMAND */
            PRO_CMD_HS_DOWNLOAD_IMAGES,                        /* (70) HANDSET TRANSFERS IMAGES TO BE BRIEF/UPDATED?GRAYSCALE AND CELL TO CLIENT */
            PRO_CMD_HS_ACK_LAST_PACKET,                         /* (71) HANDSET GETS ACK FROM CLIENT */
            PRO_CMD_READ_BLOW_PKT,                                    /* (72) HANDSET GETS A BLOW DATA PACKET */
            PRO_CMD_READ_FC_ANALYSIS_PACKET,                /* (73) HANDSET GETS FUEL CELL ANALYSIS PACKET. USED FOR TEST AUTOMATION JUST AFTER SVI */
            PRO_CMD_READ_INFO_PKT,                                     /* (74) READ INFO PACKET */
            PRO_CMD_MATE_SERIAL_NUMBERS,                          /* (75) READ OPTIONS PACKETS! */
            PRO_CMD_CLEAR_EVTLOG_DATE_RANGE,               /* (76) CLEAR EVENT LOG FROM DATE RANGE */
            PRO_CMD_READ_SOFTWARE_FLEX_FIELD,             /* (77) READ SW FLEX FIELDS PKT */
            PRO_CMD_ZAP_SOFTWARE_FLEX_FIELD,                /* (78) ZAP SW FLEX FIELD PKT FEATURE BITS */
            PRO_CMD_MONITOR_HUM_DATA,                          /* (79) GET RH% AND TEMP FOR THE HUMIDITY SENSORS */
            PRO_CMD_SOLENOID_TEST,                                 /* (80) PERFORM SOLENOID INTERRUPT TEST */
            PRO_CMD_HS_MAIN_MENU,                                   /* (81) RETURN TO THE MAIN HS MENU WILL ON RESULTS SCREEN*/
            PRO_CMD_GET_SD_FIRMARE_IMAGE_INFO,              /* (82) GET IMAGE INFO FOR IMAGES IN SD CARD */
            PRO_CMD_DELETE_SD_FIRMARE_IMAGE,                  /* (83) DELETE FIRMWARE IMAGE IN SD CARD */
            PRO_CMD_BINARY_DATA_ACK,                               /* (84) BINARY DATA PACKET */
            PRO_CMD_TRANSFER_BOOTLOADER,                       /* (85) ENTER BTLOADER TO TRANSFER FIRMWARE IMAGE */
            PRO_CMD_ACK_PC_COMMAND,                              /* (86) CMD SENT BACK FROM PC IF PENDING OPERATION. USED WITH CAM TIMEUP! */
            PRO_CMD_PLAY_TUNE,                                          /* (87) COMMAND TO PLAY TUNE */
            PRO_CMD_BLOW_DRY_GAS,                                   /* (88) DRY READ TEST WITH DRY GAS SOLENOID */
            PRO_CMD_REQUEST_CELL_APP_INFO,                     /* (89) REQUEST CELL APP INFO FROM HS */
            PRO_CMD_START_BT_OPT_TRANSFER,                    /* (90) REQUEST BT OPT TRANSFER FROM HS */
            PRO_CMD_CLEAR_LAST_KNOWN_DEVICES,               /* (91) CLEAR LAST KNOWN BT DEVICES */

            /* (100-199) RELAY COMMAND NUMBERS!  */

            PRO_REL_CMD_NOP = 100,                  /* (100) NO OPERATION! */
            PRO_REL_CMD_OPEN_STARTER_RELAY,         /* (101) OPEN THE STARTER RELAY!  */
            PRO_REL_CMD_CLOSE_HORN_RELAY,           /* (102) CLOSE THE HORN RELAY!  */
            PRO_REL_CMD_OPEN_HORN_RELAY,            /* (103) OPEN THE HORN RELAY!  */
            PRO_REL_CMD_CLOSE_LIGHT_RELAY,          /* (104) CLOSE THE LIGHTS RELAY!  */
            PRO_REL_CMD_OPEN_LIGHT_RELAY,           /* (105) OPEN THE LIGHTS RELAY!   */
            PRO_REL_CMD_CLEAR_FOR_FREE_START,       /* (106) CLEAR THE FOR FREE START   */
            PRO_REL_CMD_END_STALL_PROTECT,          /* (107) END THE STALL PROTECT   */
            PRO_REL_CMD_START_SOUND,                /* (108) START SOUND CYCLE   */
            PRO_REL_CMD_END_SOUND,                  /* (109) END SOUND CYCLE!   */
            PRO_REL_CMD_READ_EVENT_LOG_DATA_PKT,    /* (110) READ RELAY EVENT LOG DATA PACKET  */
            PRO_REL_CMD_READ_EVT_LOG_MASTER_PKT,    /* (111) READ RELAY EVENT LOG MASTER RECORD PACKET  */
            PRO_REL_CMD_CLEAR_EVENT_LOG_DATA,       /* (112) CLEAR RELAY EVENT LOG   */
            PRO_REL_CMD_CLOSE_STARTER_RELAY,       /* (113) CLOSE THE STARTER RESISTOR RELAY!  */
            PRO_REL_CMD_TEST_LOW_POWER_COMPATIBILITY, /* (114) HANDSET RUN FUNCTIONS TO TEST COMPATIBILITY WITH LOW POWER CONVERTERS */
            PRO_REL_CMD_READ_RELAY_OPTIONS_PKT,     /* (115) READ RELAY OPTIONS PACKET  */
            PRO_REL_CMD_READ_RELAY_STATUS_PKT,      /* (116) READ RELAY STATUS PACKET  */
            PRO_REL_CMD_FORMAT_FLASH,               /* (117) FORMAT FLASH MEMORY   */
            PRO_REL_CMD_WRITE_RELAY_OPTIONS_PKT,    /* (118) WRITE RELAY OPTIONS PKT  */
            PRO_REL_CMD_READ_DATES_PKT,             /* (119) READ RELAY DATES PACKET  */
            PRO_REL_CMD_READ_FACTORY_PKT,           /* (120) READ RELAY FACTORY PACKET  */
            PRO_REL_CMD_READ_USER_PKT,              /* (121) READ RELAY USER ID PACKET  */
            PRO_REL_CMD_CAMERA_POWER,               /* (122) POWER OFF THE CAMERA PROCESSOR!  */
            PRO_REL_CMD_READ_HANDSET_OPTIONS_PKT,   /* (123) GET HS OPTIONS PKT  */
            PRO_REL_CMD_READ_HANDSET_STATUS_PKT,    /* (124) GET HS STATUS PKT  */
            PRO_REL_CMD_READ_ENGINEERING_PKT,       /* (125) GET RELAY ENGINEERING  */
            PRO_REL_CMD_READ_CALIBRATION_DATA,      /* (126) READ RELAY CALIBRATION PACKET   */
            PRO_REL_CMD_GENERATE_EVENTS,            /* (127) GENERATE RELAY EVENTS!  */
            PRO_REL_CMD_READ_CLIENT_OPTIONS_PKT,    /* (128) GET CLIENT OPTIONS PKT  */
            PRO_REL_CMD_READ_SERVICE_PROVIDER_PKT,  /* (129) READ SERVICE PROVIDER PKT  */
            PRO_REL_CMD_READ_HISTORY_LOG_PKT,       /* (130) READ HS HISTORY LOG PKT  */
            PRO_REL_CMD_ZAP_HISTORY_LOG_PKT,        /* (131) ZAP HS HISTORY LOG  */
            PRO_REL_CMD_ZAP_DATES_PKT,              /* (132) ZAP OUT RELAY DATES PACKET  */
            PRO_REL_CMD_CLEAR_FAILURE_FLAGS,        /* (133) CLEAR RELAY PWR, SVI, SVO, DROPOUT, FAILED CMD RETRY, FAILURE FLAGS  */
            PRO_REL_CMD_OPEN_HEARING_IMPARED_RELAY, /* (134) CLOSE THE HEADLIGHT RELAY!  */
            PRO_REL_CMD_CLOSE_HEARING_IMPARED_RELAY,/* (135) OPEN THE HEADLIGHT RELAY!  */
            PRO_REL_CMD_ZAP_RELAY_STATUS,           /* (136) RELAY ZAP STATUS PACKET  */
            PRO_REL_CMD_HANDSET_POWER,              /* (137) TURN THE HANDSET'S POWER OFF AND ON.  */
            PRO_REL_CMD_ERASE_EXT_FLASH,            /* (138) ERASE EXTERNAL FLASH MEMORY DEVICE   */
            PRO_REL_CMD_CLEAR_TEST_MODE_TIMER,      /* (139) CLEAR THE TEST MODE GRACE PERIOD TIMER   */
            PRO_REL_CMD_START_ARRIVAL_TEST,         /* (140) START THE ARRIVAL TEST IMMEDIATELY (WHEN HOUR GOES INTO 0100-2200) */
            PRO_REL_CMD_OPEN_HYBRID_RELAY,          /* (141) OPEN THE HYBRID RELAY */
            PRO_REL_CMD_CLOSE_HYBRID_RELAY,         /* (142) CLOSE THE HYBRID RELAY */

            /* (200-299) CAMERA COMMAND NUMBERS!  */


            PRO_CAM_CMD_POWER = 200,                            /* (200) POWER CAMERA UP AND DOWN—IBM SETS IGNITION TO CAUSE HOST TO POWER UP */
            PRO_CAM_CMD_CLEAR_EVENT_IMAGES,              /* (201) CLEAR CAM EVENT IMAGES   */
            PRO_CAM_CMD_CLEAR_CLIENT_IMAGE,               /* (202) CLEAR CAM CLIENT IMAGE   */
            PRO_CAM_CMD_RESET,                                     /* (203) RESET CAM PROCESSOR VIA THE WDT   */
            PRO_CAM_CMD_SET_LED,                                 /* (204) SET CAM LEAD  */
            PRO_CAM_CMD_STORE_EVENT_IMAGE,                 /* (205) CAM TO STORE EVENT IMAGE  */
            PRO_CAM_CMD_STORE_CLIENT_IMAGE,               /* (206) CAM TO STORE CLIENT IMAGE  */
            PRO_CAM_CMD_ACQUIRE_IMAGE,                       /* (207) CAM TO START TO ACQUIRE IMAGE  */
            PRO_CAM_CMD_READ_IMAGE_INFO_PKT,              /* (208) READ CAM IMAGE INFO  */
            PRO_CAM_CMD_READ_IMAGE_DATA_PKT,              /* (209) READ CAM IMAGE DATA  */
            PRO_CAM_CMD_READ_CAMERA_STATUS_PKT,          /* (210) READ CAM STATUS  */
            PRO_CAM_CMD_LEGACY_ACK_LAST_PACKET = 11,           /* (11) GENERIC CAM ACK PACKET SINCE 180914  */
            PRO_CAM_CMD_ACK_LAST_PACKET = 211,                     /* (211) CAM ACK PACKET  */
            PRO_CAM_CMD_NETWORK_DISCONNECT,                 /* (212) CAM DISCONNECT NETWORK CONNECTION  */
            PRO_CAM_CMD_PROVISION_CELL_CHIP,                  /* (213) CAM BEGIN PROVISIONING  */
            PRO_CAM_CMD_PLAY_AUDIO,                                 /* (214) CAM PLAY AUDIO FILE  */
            PRO_CAM_CMD_ERASE_AUDIO,                               /* (215) CAM ERASE AUDIO FILE  */
            PRO_CAM_CMD_WRITE_AUDIO,                                 /* (216) CAM WRITE AUDIO FILE  */
            PRO_CAM_CMD_READ_FACTORY_PKT,                       /* (217) CAM READ FACTORY PACKET */
            PRO_CAM_CMD_READ_ENGINEERING_PKT,                 /* (218) CAM READ ENGINEERING PACKET */
            PRO_CAM_CMD_PLAY_TONE,                                      /* (219) CAM PLAY TONE */
            PRO_CAM_CMD_PLAY_PHRASE,                                   /* (220) CAM PLAY PHRASE */
            PRO_CAM_CMD_SET_MODE,                                       /* (221) CAM SET MODE TO MATCH HS */
            PRO_CAM_CMD_DETECT_TARGET,                             /* (222) GET RX/RY FROM CENTER SQUARE AND SEE IF IT IS LESS THAN CALIBRATION FOR N IMAGES */
            PRO_CAM_CMD_TRACK_TARGET,                              /* (223) 30 FPS AND THE CAM HAS TO KNOW IF IT FAILED TO GET R VALUES IN 10 IMAGES */
            PRO_CAM_CMD_START_WDMS_CLIENT,                      /* (224) START SENDING WDMS PACKETS OVER THE NETWORK TO THE WDMS HOST */
            PRO_CAM_CMD_DOWNLOAD_EVENT_LOG_DATA,            /* (225) DOWNLOAD CAM EVENT LOG DATA */
            PRO_CAM_CMD_DOWNLOAD_IMAGES,                           /* (226) DOWNLOAD CLIENT IMAGES THAT ARE BRIEF/UPDATED IMAGES AND GRAYSCALE IMAGES */
            PRO_CAM_CMD_ZAP_STATUS,                                    /* (227) ZAP CAM STATUS */
            PRO_CAM_CMD_ALCOHOL_TEST,                              /* (228) GET CAM TO RUN THRU THE ALC LOOP USING FIRST FOUND FOR SPEEDY TEST. */
            PRO_CAM_CMD_SET_EARLY_RECALL,                     /* (229) SET EARLY RECALL TIME...CLOSE TO A MINUTE */
            PRO_CAM_CMD_SET_DAC_VALUE,                            /* (230) SET CAM WRITABLE DAC VALUES */
            PRO_CAM_CMD_BEGIN_CLST,                                  /* (231) CAM TEST STARTUP TO PASS/FAIL */
            PRO_CAM_CMD_WDMS_SET_PORT,                           /* (232) WDMS UDP PORT TO SEND PACKETS TO */
            PRO_CAM_CMD_CLEAR_EARLY_RECALL,                   /* (233) CLEAR AN EARLY RECALL TIMER CALC ON TEST. */
            PRO_CAM_CMD_READ_ADDON_OPTIONS,                     /* (234) READ ADDON OPTIONS */
            PRO_CAM_CMD_DOWNLOAD_EVENT_LOG_MASTER,      /* (235) DOWNLOAD MASTER EVENT LOG FILE  */
            PRO_CAM_CMD_ZAP_OPTIONS,                               /* (236) ZAP CAM OPTIONS PACKET  */
            PRO_CAM_CMD_READ_OPTIONS_PKT,                     /* (237) READ CAM UNUSED OPTIONS PACKET  */
            PRO_CAM_CMD_CANCEL_DOWNLOAD,                     /* (238) CANCEL DOWNLOAD  */
            PRO_CAM_CMD_CRAM_IMAGES,                            /* (239) CLEAR RAM IMAGES  */
            PRO_CAM_CMD_ACK_PROCESSED_IMAGE_INFO,   /* (240) ACK PACKET AFTER PROCESSING IMAGE INFO  */

            /* (300-399) HMB COMMAND NUMBERS!  */

            PRO_HMB_CMD_NOP = 300,                      /* (300) NO OPERATION! */
            PRO_HMB_CMD_READ_DEVICE_OPTIONS_PKT,    /* (301) READ HMB OPTIONS PACKET   */
            PRO_HMB_CMD_READ_STATUS_PKT,            /* (302) READ HMB STATUS PACKET   */
            PRO_HMB_CMD_READ_DATES_PKT,             /* (303) READ HMB DATES PACKET  */
            PRO_HMB_CMD_READ_CLIENT_OPTIONS_PKT,    /* (304) READ HMB CLIENT OPTIONS PACKET  */
            PRO_HMB_CMD_SET_LED,                    /* (305) HMB COMMAND TO MAKE BLUE LED!  */
            PRO_HMB_CMD_SET_POWER,                  /* (306) HMB COMMAND TO CHANGE POWER STATE  */
            PRO_HMB_CMD_ZAP_CLIENT_OPTIONS_PKT,     /* (307) HMB COMMAND TO ZAP CLIENT OPTIONS  */
            PRO_HMB_CMD_ZAP_FACTORY_PKT,            /* (308) ZAP HMB FACTORY VARS  */
            PRO_HMB_CMD_ZAP_HMB_STATUS_PKT,         /* (309) ZAP HMB STATUS VARS  */
            PRO_HMB_CMD_CLEAR_MEMORY,               /* (310) CLEAR HMB MEMORY  */
            PRO_HMB_CMD_RESET,                      /* (311) RESET HMB WDT COUNTER  */

            /* (400-499) VMS COMMAND NUMBERS!  */

            PRO_VMS_CMD_REQ_PKT = 400,	                        /* (400) VMS COMMAND TO REQUEST PACKET!  */
            PRO_VMS_CMD_CALIBRATION,                      /* (401) VMS COMMAND TO PERFORM CALIBRATION!  */
            PRO_VMS_CMD_CALIBRATION_VERIFICATION_UNUSED,  /* (402) VALUES NOTDEFINED YET!  */
            PRO_VMS_CMD_INSTALL                         /* (403) VMS COMMAND TO PERFORM INSTALLATION!  */
        }


        public enum CameraClst
        {
            UART_LOOPBACK = 26,
            SD_CARD = 27,
            SRAM = 28,
            IMAGE_GRAYSCALE = 29,
        }

        public enum CameraAudioPhrases : ushort
        {
            TIME_UNTIL_VIO_PHRASE = 1,
            BLOW_PHRASE = 2,
            TEST_PASSED_PHRASE = 3,
            TEST_FAILED_PHRASE = 4,
            TEST_ABORTED_PHRASE = 5,
            BRAC_WARNING_PHRASE = 6,
            BATTERY_LIFE_8_HR_PHRASE = 7,
            BATTERY_LIFE_1_HR_PHRASE = 8,
            CELL_SIGNAL_LOW_PHRASE = 9,
            SERVICE_APPOINTMENT_PHRASE = 10,
            VIO_RECORDED_PHRASE = 11,
            NY_AUDIO_ALERT = 12, /* Requested new alert tone. */
        }
        public enum BracDisplayFormat
        {
            OFF = 0,
            G_PER_210L,
            MG_PER_L,
            UG_PER_100ML,
            UG_PER_L
        }

        public partial class IsamConfiguration
        {
            public IsamConfiguration(IsamConfiguration config)
            {
                this.preamble = config.preamble;
                hardBrakeThreshold = config.hardBrakeThreshold;
                hardAccelThreshold = config.hardAccelThreshold;
                overspeedThreshold = config.overspeedThreshold;
                wifiSSID_1 = config.wifiSSID_1;
                wifiPassword_1 = config.wifiPassword_1;
                wifiSSID_2 = config.wifiSSID_2;
                wifiPassword_2 = config.wifiPassword_2;
                wifiSSID_3 = config.wifiSSID_3;
                wifiPassword_3 = config.wifiPassword_3;
                wifiSSID_4 = config.wifiSSID_4;
                wifiPassword_4 = config.wifiPassword_4;
                tripLoggingEnabled = config.tripLoggingEnabled;
            }


            public void ParseBlock(ref GenericPkt pkt)
            {
                int startIndex = 0;
                preamble.Parse(ref pkt.block, ref startIndex);
                hardBrakeThreshold = ParseByte(ref pkt.block, ref startIndex) / 10.0f;
                hardAccelThreshold = ParseByte(ref pkt.block, ref startIndex) / 10.0f;
                this.overspeedThreshold = ParseByte(ref pkt.block, ref startIndex);
                var ssidBuffer = new byte[WIFI_SSID_LEN];
                for (int i = 0; i < WIFI_SSID_LEN; i++)
                {
                    ssidBuffer[i] = ParseByte(ref pkt.block, ref startIndex);
                }
                this.wifiSSID_1 = Encoding.ASCII.GetString(ssidBuffer, 0,
                    Array.IndexOf(ssidBuffer, (byte)0) >= 0 ? Array.IndexOf(ssidBuffer, (byte)0) : ssidBuffer.Length);
                ssidBuffer = new byte[WIFI_SSID_PASSWORD_LEN];
                for (int i = 0; i < WIFI_SSID_PASSWORD_LEN; i++)
                {
                    ssidBuffer[i] = ParseByte(ref pkt.block, ref startIndex);
                }
                this.wifiPassword_1 = Encoding.ASCII.GetString(ssidBuffer, 0,
                    Array.IndexOf(ssidBuffer, (byte)0) >= 0 ? Array.IndexOf(ssidBuffer, (byte)0) : ssidBuffer.Length);
                ssidBuffer = new byte[WIFI_SSID_LEN];
                for (int i = 0; i < WIFI_SSID_LEN; i++)
                {
                    ssidBuffer[i] = ParseByte(ref pkt.block, ref startIndex);
                }
                this.wifiSSID_2 = Encoding.ASCII.GetString(ssidBuffer, 0,
                    Array.IndexOf(ssidBuffer, (byte)0) >= 0 ? Array.IndexOf(ssidBuffer, (byte)0) : ssidBuffer.Length);
                ssidBuffer = new byte[WIFI_SSID_PASSWORD_LEN];
                for (int i = 0; i < WIFI_SSID_PASSWORD_LEN; i++)
                {
                    ssidBuffer[i] = ParseByte(ref pkt.block, ref startIndex);
                }
                this.wifiPassword_2 = Encoding.ASCII.GetString(ssidBuffer, 0,
                    Array.IndexOf(ssidBuffer, (byte)0) >= 0 ? Array.IndexOf(ssidBuffer, (byte)0) : ssidBuffer.Length);
                ssidBuffer = new byte[WIFI_SSID_LEN];
                for (int i = 0; i < WIFI_SSID_LEN; i++)
                {
                    ssidBuffer[i] = ParseByte(ref pkt.block, ref startIndex);
                }
                this.wifiSSID_3 = Encoding.ASCII.GetString(ssidBuffer, 0,
                    Array.IndexOf(ssidBuffer, (byte)0) >= 0 ? Array.IndexOf(ssidBuffer, (byte)0) : ssidBuffer.Length);
                ssidBuffer = new byte[WIFI_SSID_PASSWORD_LEN];
                for (int i = 0; i < WIFI_SSID_PASSWORD_LEN; i++)
                {
                    ssidBuffer[i] = ParseByte(ref pkt.block, ref startIndex);
                }
                this.wifiPassword_3 = Encoding.ASCII.GetString(ssidBuffer, 0,
                    Array.IndexOf(ssidBuffer, (byte)0) >= 0 ? Array.IndexOf(ssidBuffer, (byte)0) : ssidBuffer.Length);
                ssidBuffer = new byte[WIFI_SSID_LEN];
                for (int i = 0; i < WIFI_SSID_LEN; i++)
                {
                    ssidBuffer[i] = ParseByte(ref pkt.block, ref startIndex);
                }
                this.wifiSSID_4 = Encoding.ASCII.GetString(ssidBuffer, 0,
                    Array.IndexOf(ssidBuffer, (byte)0) >= 0 ? Array.IndexOf(ssidBuffer, (byte)0) : ssidBuffer.Length);
                ssidBuffer = new byte[WIFI_SSID_PASSWORD_LEN];
                for (int i = 0; i < WIFI_SSID_PASSWORD_LEN; i++)
                {
                    ssidBuffer[i] = ParseByte(ref pkt.block, ref startIndex);
                }
                this.wifiPassword_4 = Encoding.ASCII.GetString(ssidBuffer, 0,
                    Array.IndexOf(ssidBuffer, (byte)0) >= 0 ? Array.IndexOf(ssidBuffer, (byte)0) : ssidBuffer.Length);
                tripLoggingEnabled = ParseBool(ref pkt.block, ref startIndex);
            }
            public byte[] ToByteArray()
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryWriter bw = new BinaryWriter(ms);

                    bw.Write(preamble.ToByteArray());
                    bw.Write((byte)Math.Min(hardBrakeThreshold * 10.0f, 0xFF));
                    bw.Write((byte)Math.Min(hardAccelThreshold * 10.0f, 0xFF));
                    bw.Write(overspeedThreshold);
                    var ssidBuffer = new byte[WIFI_SSID_LEN];
                    var sourceBuffer = Encoding.ASCII.GetBytes(wifiSSID_1);
                    Array.Copy(sourceBuffer, 0, ssidBuffer, 0, Math.Min(sourceBuffer.Length, 32));
                    ssidBuffer[Math.Min(sourceBuffer.Length, 32)] = 0x00;
                    bw.Write(ssidBuffer);
                    ssidBuffer = new byte[WIFI_SSID_PASSWORD_LEN];
                    sourceBuffer = Encoding.ASCII.GetBytes(wifiPassword_1);
                    Array.Copy(sourceBuffer, 0, ssidBuffer, 0, Math.Min(sourceBuffer.Length, 64));
                    ssidBuffer[Math.Min(sourceBuffer.Length, 64)] = 0x00;
                    bw.Write(ssidBuffer);
                    ssidBuffer = new byte[WIFI_SSID_LEN];
                    sourceBuffer = Encoding.ASCII.GetBytes(wifiSSID_2);
                    Array.Copy(sourceBuffer, 0, ssidBuffer, 0, Math.Min(sourceBuffer.Length, 32));
                    ssidBuffer[Math.Min(sourceBuffer.Length, 32)] = 0x00;
                    bw.Write(ssidBuffer);
                    ssidBuffer = new byte[WIFI_SSID_PASSWORD_LEN];
                    sourceBuffer = Encoding.ASCII.GetBytes(wifiPassword_2);
                    Array.Copy(sourceBuffer, 0, ssidBuffer, 0, Math.Min(sourceBuffer.Length, 64));
                    ssidBuffer[Math.Min(sourceBuffer.Length, 64)] = 0x00;
                    bw.Write(ssidBuffer);
                    ssidBuffer = new byte[WIFI_SSID_LEN];
                    sourceBuffer = Encoding.ASCII.GetBytes(wifiSSID_3);
                    Array.Copy(sourceBuffer, 0, ssidBuffer, 0, Math.Min(sourceBuffer.Length, 32));
                    ssidBuffer[Math.Min(sourceBuffer.Length, 32)] = 0x00;
                    bw.Write(ssidBuffer);
                    ssidBuffer = new byte[WIFI_SSID_PASSWORD_LEN];
                    sourceBuffer = Encoding.ASCII.GetBytes(wifiPassword_3);
                    Array.Copy(sourceBuffer, 0, ssidBuffer, 0, Math.Min(sourceBuffer.Length, 64));
                    ssidBuffer[Math.Min(sourceBuffer.Length, 64)] = 0x00;
                    bw.Write(ssidBuffer);
                    ssidBuffer = new byte[WIFI_SSID_LEN];
                    sourceBuffer = Encoding.ASCII.GetBytes(wifiSSID_4);
                    Array.Copy(sourceBuffer, 0, ssidBuffer, 0, Math.Min(sourceBuffer.Length, 32));
                    ssidBuffer[Math.Min(sourceBuffer.Length, 32)] = 0x00;
                    bw.Write(ssidBuffer);
                    ssidBuffer = new byte[WIFI_SSID_PASSWORD_LEN];
                    sourceBuffer = Encoding.ASCII.GetBytes(wifiPassword_4);
                    Array.Copy(sourceBuffer, 0, ssidBuffer, 0, Math.Min(sourceBuffer.Length, 64));
                    ssidBuffer[Math.Min(sourceBuffer.Length, 64)] = 0x00;
                    bw.Write(ssidBuffer);
                    bw.Write(tripLoggingEnabled);
                    var pad = new byte[100];
                    bw.Write(pad);

                    return ms.ToArray();
                }
            }
            public bool ConfigsMatch(IsamConfiguration other)
            {
                if (other == null)
                    return false;

                if (this == other)
                    return true;

                return preamble.magicNumber == other.preamble.magicNumber &&
                       preamble.layout == other.preamble.layout &&
                       preamble.length == other.preamble.length &&
                       Math.Abs(hardAccelThreshold - other.hardAccelThreshold) < 0.001f &&
                       Math.Abs(hardBrakeThreshold - other.hardBrakeThreshold) < 0.001f &&
                       overspeedThreshold == other.overspeedThreshold &&
                       tripLoggingEnabled == other.tripLoggingEnabled &&
                       NullTerminatedEquals(wifiSSID_1, other.wifiSSID_1) &&
                       NullTerminatedEquals(wifiPassword_1, other.wifiPassword_1) &&
                       NullTerminatedEquals(wifiSSID_2, other.wifiSSID_2) &&
                       NullTerminatedEquals(wifiPassword_2, other.wifiPassword_2) &&
                       NullTerminatedEquals(wifiSSID_3, other.wifiSSID_3) &&
                       NullTerminatedEquals(wifiPassword_3, other.wifiPassword_3) &&
                       NullTerminatedEquals(wifiSSID_4, other.wifiSSID_4) &&
                       NullTerminatedEquals(wifiPassword_4, other.wifiPassword_4);
            }

            private static bool NullTerminatedEquals(string a, string b)
            {
                if (a == null) return b == null || b.Length == 0 || b[0] == '\0';
                if (b == null) return a.Length == 0 || a[0] == '\0';
                int len1 = a.IndexOf('\0');
                int len2 = b.IndexOf('\0');
                if (len1 < 0) len1 = a.Length;
                if (len2 < 0) len2 = b.Length;
                if (len1 != len2) return false;
                return string.Compare(a, 0, b, 0, len1) == 0;
            }

            public override string ToString()
            {
                if (_PropertyInfos == null)
                    _PropertyInfos = this.GetType().GetProperties();

                var sb = new StringBuilder();

                foreach (var info in _PropertyInfos)
                {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());

                    // If value is a collection (e.g. an array or List<>), display all items.
                    if ((value is System.Collections.IEnumerable) && !(value is string))
                    {
                        var collectionItems = value as System.Collections.IEnumerable;
                        int index = 0;

                        foreach (var item in collectionItems)
                        {
                            sb.AppendLine($"{index++}: {item.ToString()}");
                        }

                    }
                }

                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }

        }

        public class IsamUnitInfo
        {
            private const int ISAM_SERIAL_NUM_LEN = 15;
            private const int ISAM_PART_NUM_LEN = 15;
            private const int CELL_IMEI_LEN = 16;
            private const int CELL_ICCID_LEN = 21;
            private const int SW_VERSION_SIZE = 15;
            private const int MAP_VERSION_SIZE = 30;
            
            public BlockPreamble preamble { get; set; }
            public string manufacturingSerialNumber { get; set; }
            public string partNumber { get; set; }
            public string uBootVersion { get; set; }
            public string linuxVersion { get; set; }
            public string mainProcVersion { get; set; }
            public string gnssProcVersion { get; set; }
            public string cellIMEI { get; set; }
            public string cellICCID { get; set; }
            public string mapVersion { get; set; }
            public string plusSerialNumber { get; set; }

            private PropertyInfo[] _PropertyInfos = null;
            public IsamUnitInfo()
            {
                this.preamble = new BlockPreamble();
                this.preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_VMS_UNIT_INFO;
                this.preamble.layout = 0;
                this.preamble.length = 257;
            }

            public IsamUnitInfo(IsamUnitInfo info)
            {
                this.preamble = info.preamble;
                this.manufacturingSerialNumber = info.manufacturingSerialNumber;
                this.partNumber = info.partNumber;
                this.uBootVersion = info.uBootVersion;
                this.linuxVersion = info.linuxVersion;
                this.mainProcVersion = info.mainProcVersion;
                this.gnssProcVersion = info.gnssProcVersion;
                this.mapVersion = info.mapVersion;
                this.cellIMEI = info.cellIMEI;
                this.cellICCID = info.cellICCID;
                this.plusSerialNumber = info.plusSerialNumber;
            }

            public void ParseBlock(ref GenericPkt pkt)
            {
                int startIndex = 0;

                preamble.Parse(ref pkt.block, ref startIndex);
                var tempBuffer = new byte[ISAM_SERIAL_NUM_LEN];
                for (int i = 0; i < ISAM_SERIAL_NUM_LEN; i++)
                {
                    tempBuffer[i] = ParseByte(ref pkt.block, ref startIndex);
                }
                this.manufacturingSerialNumber = ByteArrayToString(tempBuffer);
                tempBuffer = new byte[ISAM_PART_NUM_LEN];
                for (int i = 0; i < ISAM_PART_NUM_LEN; i++)
                {
                    tempBuffer[i] = ParseByte(ref pkt.block, ref startIndex);
                }
                this.partNumber = ByteArrayToString(tempBuffer);
                tempBuffer = new byte[SW_VERSION_SIZE];
                for (int i = 0; i < SW_VERSION_SIZE; i++)
                {
                    tempBuffer[i] = ParseByte(ref pkt.block, ref startIndex);
                }
                this.uBootVersion = Encoding.ASCII.GetString(tempBuffer, 0,
                    Array.IndexOf(tempBuffer, (byte)0) >= 0 ? Array.IndexOf(tempBuffer, (byte)0) : tempBuffer.Length);
                tempBuffer = new byte[SW_VERSION_SIZE];
                for (int i = 0; i < SW_VERSION_SIZE; i++)
                {
                    tempBuffer[i] = ParseByte(ref pkt.block, ref startIndex);
                }
                this.linuxVersion = Encoding.ASCII.GetString(tempBuffer, 0,
                    Array.IndexOf(tempBuffer, (byte)0) >= 0 ? Array.IndexOf(tempBuffer, (byte)0) : tempBuffer.Length);
                tempBuffer = new byte[SW_VERSION_SIZE];
                for (int i = 0; i < SW_VERSION_SIZE; i++)
                {
                    tempBuffer[i] = ParseByte(ref pkt.block, ref startIndex);
                }
                this.mainProcVersion = Encoding.ASCII.GetString(tempBuffer, 0,
                    Array.IndexOf(tempBuffer, (byte)0) >= 0 ? Array.IndexOf(tempBuffer, (byte)0) : tempBuffer.Length);
                tempBuffer = new byte[SW_VERSION_SIZE];
                for (int i = 0; i < SW_VERSION_SIZE; i++)
                {
                    tempBuffer[i] = ParseByte(ref pkt.block, ref startIndex);
                }
                this.gnssProcVersion = Encoding.ASCII.GetString(tempBuffer, 0,
                    Array.IndexOf(tempBuffer, (byte)0) >= 0 ? Array.IndexOf(tempBuffer, (byte)0) : tempBuffer.Length);
                tempBuffer = new byte[CELL_IMEI_LEN];
                for (int i = 0; i < CELL_IMEI_LEN; i++)
                {
                    tempBuffer[i] = ParseByte(ref pkt.block, ref startIndex);
                }
                this.cellIMEI = Encoding.ASCII.GetString(tempBuffer, 0,
                    Array.IndexOf(tempBuffer, (byte)0) >= 0 ? Array.IndexOf(tempBuffer, (byte)0) : tempBuffer.Length);
                tempBuffer = new byte[CELL_ICCID_LEN];
                for (int i = 0; i < CELL_ICCID_LEN; i++)
                {
                    tempBuffer[i] = ParseByte(ref pkt.block, ref startIndex);
                }
                this.cellICCID = Encoding.ASCII.GetString(tempBuffer, 0,
                    Array.IndexOf(tempBuffer, (byte)0) >= 0 ? Array.IndexOf(tempBuffer, (byte)0) : tempBuffer.Length);
                tempBuffer = new byte[MAP_VERSION_SIZE];
                for (int i = 0; i < MAP_VERSION_SIZE; i++)
                {
                    tempBuffer[i] = ParseByte(ref pkt.block, ref startIndex);
                }
                this.mapVersion = Encoding.ASCII.GetString(tempBuffer, 0,
                    Array.IndexOf(tempBuffer, (byte)0) >= 0 ? Array.IndexOf(tempBuffer, (byte)0) : tempBuffer.Length);
                this.plusSerialNumber = ParseUInt32(ref pkt.block, ref startIndex).ToString();
            }
            public override string ToString()
            {
                if (_PropertyInfos == null)
                    _PropertyInfos = this.GetType().GetProperties();

                var sb = new StringBuilder();

                foreach (var info in _PropertyInfos)
                {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());

                    // If value is a collection (e.g. an array or List<>), display all items.
                    if ((value is System.Collections.IEnumerable) && !(value is string))
                    {
                        var collectionItems = value as System.Collections.IEnumerable;
                        int index = 0;

                        foreach (var item in collectionItems)
                        {
                            sb.AppendLine($"{index++}: {item.ToString()}");
                        }

                    }
                }

                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }

    }
}
