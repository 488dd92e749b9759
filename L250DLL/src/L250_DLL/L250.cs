/*
 * Holds the state of an FTDI-based packet link: an info record for each device, receive and
 * transmit plumbing, fields for firmware, photo and log transfers, and one cached object for each
 * kind of status or settings packet. The constructor builds every cached object and the packet
 * monitor. It wires the monitor's DesiredPacketRx event to an AutoResetEvent, so waiting code can
 * block until a packet type arrives. The status getters share one flow: with forceNew they wait
 * for an unprompted packet, fall back to GetCommandedPacket when none comes, and return a new
 * object built from the cache only if the monitor reports that type as received. The Handset*
 * queries read the cached handset status, or the PAM V3 sampler status when
 * pamV3SamplerInfo.isConnected is true, and map its state enums to yes-or-no answers.
 */
using FTD2XX_NET;
using Newtonsoft.Json;
using static L250_DLL.Protocol;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using static FTD2XX_NET.FTDI;
using static L250_DLL.L250;
using static L250_DLL.Protocol.HandsetStatus;
using Timer = System.Timers.Timer;

namespace L250_DLL
{
    //Public class, Externals

    public partial class L250
    {
        public string version;
        /// <summary>
        /// Taken from the assembly file's last write time in local time, so it changes if the file
        /// is copied or touched, not only when it is built.
        /// </summary>
        public DateTime buildDate;
        /// <summary>
        /// Copied from Protocol.TARGET_PROTOCOL_VERSION in the constructor; it is a string, unlike
        /// the ushort version thresholds below.
        /// </summary>
        public string targetProtocolVersion;
        public DeviceInfo handsetInfo;
        public DeviceInfo relayInfo;
        public DeviceInfo cameraInfo;
        /// <summary>
        /// The isConnected flag on this record decides, in HandsetIsTesting and the other Handset*
        /// queries, whether the sampler status replaces the handset status as the source of state
        /// and timer values.
        /// </summary>
        public DeviceInfo pamV3SamplerInfo;
        public DeviceInfo pamV3ControllerInfo;
        public DeviceInfo cellAppInfo;
        public DeviceInfo vmsInfo;
        public DeviceInfo isamInfo;
        /// <summary>
        /// Created empty in the constructor.
        /// </summary>
        public PacketStats packetStats;

        //Threads
        private Thread m_thrdReadData;      
        private Thread m_thrdPcMaster;
        // event
        private EventWaitHandle ftdiRxEvent;
        //Timers
        private System.Timers.Timer connectingTimer, holdOffMastering, disconnectCheck, keepAliveTimer;

        //FTDI Byte read buffer

        private FTDI m_ftdiDevice;
        private bool m_ftdiConnected;
        private const int DATA_BUFFER_SIZE = 10000;
        private bool m_forceShutdown;

        private bool m_continueProcessing;
        private bool m_deviceDetected;
        private bool m_continueMaster;
        private bool m_holdOffMastering;

        //Packet queue
        private Queue<GenericPkt> m_outBoundPackets;
        /// <summary>
        /// The constructor subscribes DesiredPacketRxHandler to this monitor's DesiredPacketRx
        /// event, and the status getters ask it whether a packet type has been received.
        /// </summary>
        private RecievePacketMonitor m_pktMonitor;
        /// <summary>
        /// Both events start unsignalled. An AutoResetEvent releases a single waiting thread per
        /// Set and then resets itself, so two threads cannot both consume one packet arrival.
        /// </summary>
        private AutoResetEvent m_desiredPktRx, m_vmsPacketQueuedEvent;

        //FW background worker light bar
        private BackgroundWorker bwFwUpdate;
        private DeviceType m_fwUpdateDevice;
        private byte[] m_binaryImage;
        private uint m_binaryStartAddress;
        private int m_fwUpdateProgress;

        //boot background worker light bar
        private BackgroundWorker bwBootUpdate;
        private DeviceType m_bootUpdateDevice;
        private byte[] m_bootBinaryImage;
        private uint m_bootBinaryStartAddress;
        private int m_bootUpdateProgress;

        //Camera remote image update
        private BackgroundWorker bwRemoteFwUpload;
        private DeviceType m_remoteFwUploadDevice;
        private byte[] m_remoteBinaryImage;
        private uint m_remoteBinaryStartAddress;
        private int m_RemotefwUploadProgress;

        //wave file update
        private BackgroundWorker bwWaveFileUpload;     
        private byte[] m_waveFile;
        private int m_waveFileUploadProgress;
        private string m_waveFileName;


        //Photo log download
        private const ushort MIN_HS_VERSION_NO_IMAGE_ACK = 1056;
        /// <summary>
        /// Starts as an empty list in the constructor, as does m_eventList.
        /// </summary>
        private List<Image250> m_imageList;
        private int m_tempImageIndex;
        private Image250 m_tempImage;
        private int m_numImageRx;
        private int m_numImagesRequested;
        private bool m_cancelPhotoDownload;
        private bool m_streamClientImage, m_downloadingClientImage;
        private bool m_ackEachPacket;
        private DeviceType m_lastPhotoDevice;
        private bool m_downloadingPhotoLog;
        private int m_imagePktCount;
        private ushort m_photoStartIndex;

        //Event log download
        private BackgroundWorker bwLogDownloadMonitor;
        private List<Event> m_eventList;
        private int m_numEventsRx;
        private int m_numEventsRequested;
        private bool m_downloadingEventLog;
        private DeviceType m_logTargetDevice;

        //Data memebers
        private GenericPkt m_rxPkt, m_buildPkt, m_comparePkt;
        /// <summary>
        /// Each cached status object is created in the constructor and is never null at start, so
        /// the Handset* queries can read its fields before any packet has arrived; those fields
        /// then hold whatever the default constructor gives.
        /// </summary>
        private HandsetStatus m_HandsetStatus;
        private RelayStatus m_RelayStatus;
        private CameraStatus m_CameraStatus;
        private PamV3ControllerStatus m_PamV3ControllerStatus;
        private PamV3SamplerStatus m_PamV3SamplerStatus;
        private CellAppStatus m_CellAppStatus;
        private HandsetOptions m_HsOptions;
        private CameraOptions m_CamOptions;
        private MmuOptions m_PamV2Options;
        private PamV3Options m_PamV3Options;
        private BinaryImage m_BinaryImage;
        private Dates m_Dates;
        private FcAnalysis m_FcAnalysis;
        private Blow m_Blow;
        private Calibration m_Calibration;
        private FlexField m_FlexField;
        private Engineering m_Engineering;
        private ServiceProvider m_ServiceProvider;
        private User m_UserInfo;
        private BootStatus m_RelayBootStatus;
        private BootStatus m_HandsetBootStatus;
        private BootStatus m_CameraBootStatus;
        private BootStatus m_PamV3ControllerBootStatus;
        private BootStatus m_PamV3SamplerBootStatus;
        private ImageData m_ImageData;
        private CommandPacket m_CommandIn;
        private AppDescriptor m_AppDescriptor;

        // VMS Data Members
        private VmsHello m_VmsHello;
        private VmsStatus m_VmsStatus;
        private VmsUnitInfo m_VmsUnitInfo;
        private IsamUnitInfo m_IsamUnitInfo;
        private VmsOverrideLimits m_VmsOverrideLimits;
        private VmsConfiguration m_VmsConfiguration;
        private VmsCalibrationStatus m_VmsCalibrationStatus;
        private IsamStatus m_IsamStatus;
        private IsamConfiguration m_IsamConfig;

        /// <summary>
        /// m_PreServiceHsOptions and m_PreServiceEngineering start null, with m_ServiceVarsSet
        /// false, so nothing counts as saved before a service step records it.
        /// </summary>
        private Thread m_thrdCalibration;
        private AlcoholType m_alcTypeCurrentTest;
        private TestType m_testTypeCurrentTest;
        private bool m_ServiceVarsSet;
        private HandsetOptions m_PreServiceHsOptions;
        private Engineering m_PreServiceEngineering;
        private PamV3Options m_PreServicePAMV3Options;
        /// <summary>
        /// Set to LogLevel.DEBUG by the constructor.
        /// </summary>
        private LogLevel m_logLevel;

        //some minimum protocol versions to adjust to version differences
        private const ushort MIN_HS_VERSION_MMU_SUPPORT = 1070;
        private const ushort MIN_VER_ACK_COMMANDS = 1070;
        private const ushort MIN_HS_VER_COMMAND_GAS = 1070;
        private const ushort MIN_HS_VER_REMOTE_FW = 1070;
        private const ushort MIN_VER_BOOT_ACK_COMMANDS = 2000;
        private const ushort MIN_VER_BOOT_1070_SUPPORT = 2000;
        private const ushort MIN_VER_CAM_WAVE_UPLOAD = 1100;
        private const ushort MIN_VER_HS_WARMUP_COMMAND = 1110;
        private const ushort MIN_VER_HS_SERVICE_GRACE_PROTECT = 1115;
        private const ushort MIN_VER_V3SAMP_SERVICE_GRACE_PROTECT = 1000;

        //Some device memory locations
        private const uint HANDSET_START_APPLICATION = 0x00010000;

        /// <summary>
        /// Application slot A for each device. Relay A starts right after its 64 KiB bootloader.
        /// Camera A at 0x08020000 lies above a bootloader ending at 0x08007FFF. MMU A at 0x08008000
        /// lies above a bootloader ending at 0x08003FFF.
        /// </summary>
        private const uint RELAY_START_APPLICATION_A = 0x00010000;
        private const uint CAMERA_START_APPLICATION_A = 0x08020000;
        private const uint MMU_START_APPLICATION_A = 0x08008000;

        /// <summary>
        /// Slot B sits above slot A by a fixed offset per device: relay 0x00040000 - 0x00010000 =
        /// 0x30000, camera 0x08080000 - 0x08020000 = 0x60000, MMU 0x08040000 - 0x08008000 =
        /// 0x38000.
        /// </summary>
        private const uint RELAY_START_APPLICATION_B = 0x00040000;
        private const uint CAMERA_START_APPLICATION_B = 0x08080000;
        private const uint MMU_START_APPLICATION_B = 0x08040000;

        private const uint HANDSET_START_BOOTLOADER = 0x00000000;
        private const uint HANDSET_END_BOOTLOADER = 0x0000FFFF;

        private const uint RELAY_START_BOOTLOADER = 0x00000000;
        private const uint RELAY_END_BOOTLOADER = 0x0000FFFF;

        /// <summary>
        /// The camera bootloader spans 0x08000000 to 0x08007FFF, that is 0x8000 bytes (32 KiB); the
        /// MMU one below spans 0x4000 bytes (16 KiB) from the same base.
        /// </summary>
        private const uint CAMERA_START_BOOTLOADER = 0x08000000;
        private const uint CAMERA_END_BOOTLOADER = 0x08007FFF;

        private const uint MMU_START_BOOTLOADER = 0x08000000;
        private const uint MMU_END_BOOTLOADER = 0x08003FFF;
        
        private const uint FTDI_VID = 0x0403; //#define HANDSET_USB_VID 0x0403
        private const uint FTDI_FT2232D_PID = 0x6010;//#define HANDSET_USB_PID 0x6010
        private const uint FTDI_FT232R_PID = 0x6001; //#define CAMSTAT_USB_PID 0x6001

        /// <summary>
        /// Each combined ID is the vendor ID in the upper 16 bits and the product ID in the lower
        /// 16: (0x0403 &lt;&lt; 16) | 0x6010 = 0x04036010, and (0x0403 &lt;&lt; 16) | 0x6001 =
        /// 0x04036001.
        /// </summary>
        private const uint FTDI_FT2232D_ID = 0x04036010; //FT2232D vid + pid
        private const uint FTDI_FT232R_ID = 0x04036001; //FT232R vid + pid

        /// <summary>
		/// Events when a string event arrives from the device as a result of RawDataEnabled - Returns a byte array and a length that indicates the number of bytes received
		/// from the FTDI chip as one array.
		/// Resolution of data arrivals will be defined by the package send rate.
		/// </summary>
		public event RawDataReceivedHandler RawDataReceived;
        /// <summary>
        /// Off by default; the summary above ties RawDataReceived events to this flag being turned
        /// on.
        /// </summary>
        public bool RawDataEnabled { get; set; } = false;
        /// <summary>
        /// Passes the byte array, the count of valid bytes in it and the rx direction flag through
        /// to subscribers, with this instance as sender; with no subscriber the call does nothing.
        /// </summary>
        protected void OnRawDataReceived(byte[] data, int length, bool rx)
        {
            if (RawDataReceived != null)
                RawDataReceived(this, data, length, rx);
        }


        public event WriteLLFHandler WriteLLF;
        protected void OnWriteLLF(WriteLLFArgs e)
        {
            // The prefix is written into the caller's args object, even when no handler is
            // attached. Passing the same args object twice therefore yields "L250_DLL - L250_DLL -
            // ..." in sMessage.
            e.sMessage = "L250_DLL - " + e.sMessage;
            if (WriteLLF != null)
                WriteLLF(this, e);
        }

        /// <summary>
        /// This and the On* raisers that follow all use the same pattern: invoke the event with
        /// this instance as sender only when at least one handler is attached, otherwise return
        /// silently.
        /// </summary>
        public event LogDownloadResultHandler LogDownloadResult;
        protected void OnLogDownloadResult(LogDownloadArgs e)
        {
            if (LogDownloadResult != null)
                LogDownloadResult(this, e);
        }

        public event ClientImageReadyHandler ClientImageReady;
        protected void OnClientImageReady(EventArgs e)
        {
            if (ClientImageReady != null)
                ClientImageReady(this, e);
        }

        public event FwUploadResultHandler FwUploadResult;
        protected void OnFwUploadResult(FwUploadArgs e)
        {
            if (FwUploadResult != null)
                FwUploadResult(this, e);
        }
        public event BootUploadResultHandler BootUploadResult;
        protected void OnBootUploadResult(BootUploadArgs e)
        {
            if (BootUploadResult != null)
                BootUploadResult(this, e);
        }
        public event RemoteFwUploadResultHandler RemoteFwUploadResult;
        protected void OnRemoteFwUploadResult(FwUploadArgs e)
        {
            if (RemoteFwUploadResult != null)
                RemoteFwUploadResult(this, e);
        }

        public event WaveFileUploadResultHandler WaveFileUploadResult;
        protected void OnWaveFileUploadResult(WaveFileUploadArgs e)
        {
            if (WaveFileUploadResult != null)
                WaveFileUploadResult(this, e);
        }


        public event CalBlowGasHandler CalBlowGas;
        protected void OnCalBlowGas(CalBlowDryGasArgs e)
        {
            if (CalBlowGas != null)
                CalBlowGas(this, e);
        }

        public event CalBlowCompleteHandler CalBlowComplete;
        protected void OnCalBlowComplete(CalBlowCompleteArgs e)
        {
            if (CalBlowComplete != null)
                CalBlowComplete(this, e);
        }

        public event CalibrationCompleteHandler CalibrationComplete;
        protected void OnCalibrationComplete(CalibrationCompleteArgs e)
        {
            if (CalibrationComplete != null)
                CalibrationComplete(this, e);
        }

        public event CalTimeUntilTestHandler CalTimeUntilTest;
        protected void OnCalTimeUntilTest(CalTimeUntilTestArgs e)
        {
            if (CalTimeUntilTest != null)
                CalTimeUntilTest(this, e);
        }

        public event LogDownloadProgressUpdate LogDownloadProgress;
        /// <summary>
        /// The (object, ProgressChangedEventArgs) signature matches a BackgroundWorker
        /// ProgressChanged handler. The incoming sender is dropped and this instance is passed
        /// instead, so subscribers always see the L250 object as sender.
        /// </summary>
        protected void OnLogDownloadProgress(object sender, ProgressChangedEventArgs e)
        {
            if (LogDownloadProgress != null)
                LogDownloadProgress(this, e);
        }

        public event BootUpdateProgressUpdate BootUpdateProgress;
        protected void OnBootUpdateProgress(object sender, ProgressChangedEventArgs e)
        {
            if (BootUpdateProgress != null)
                BootUpdateProgress(this, e);
        }

        public event FwUpdateProgressUpdate FwUpdateProgress;
        protected void OnFwUpdateProgress(object sender, ProgressChangedEventArgs e)
        {
            if (FwUpdateProgress != null)
                FwUpdateProgress(this, e);
        }

        public event RemoteFwUploadProgressUpdate RemoteFwUploadProgress;
        protected void OnRemoteFwUploadProgress(object sender, ProgressChangedEventArgs e)
        {
            if (RemoteFwUploadProgress != null)
                RemoteFwUploadProgress(this, e);
        }

        public event WaveFileUploadProgressUpdate WaveFileUploadProgress;
        protected void OnWaveFileUploadProgress(object sender, ProgressChangedEventArgs e)
        {
            if (WaveFileUploadProgress != null)
                WaveFileUploadProgress(this, e);
        }

        /// <summary>
        /// Signals that the packet the packet monitor was waiting for has been received.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DesiredPacketRxHandler(object sender, RecievePacketMonitor.PacketRxArgs e)
        {
            // If no thread is waiting, the AutoResetEvent stays signalled, so the next wait on
            // m_desiredPktRx returns at once; a second Set before that wait has no extra effect.
            m_desiredPktRx.Set();
        }

        private readonly object _writeLock = new object();
        /// <summary>
        /// The receive parser state starts at PRO_EXPECTING_STX, and the running CRC, byte count,
        /// value, block index and packet number fields below all start at zero.
        /// </summary>
        private ProtocolState m_protocolState = ProtocolState.PRO_EXPECTING_STX;
        private ushort calculatedCrc = 0;
        private uint expectedBytes = 0;
        private uint value = 0;
        private uint blockIndex = 0;
        private byte pktNum = 0;



        /// <summary>
        /// Builds every cached data object, the packet queue, the monitor and its events up front.
        /// Threads, timers and background workers are left null, and the FTDI object is created but
        /// nothing is called on it.
        /// </summary>
        public L250() {

            version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            buildDate = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).LastWriteTime;
            targetProtocolVersion = Protocol.TARGET_PROTOCOL_VERSION;
            handsetInfo = new DeviceInfo();
            relayInfo = new DeviceInfo();
            cameraInfo = new DeviceInfo();
            pamV3SamplerInfo = new DeviceInfo();
            pamV3ControllerInfo = new DeviceInfo();
            cellAppInfo = new DeviceInfo();
            vmsInfo = new DeviceInfo();
            isamInfo = new DeviceInfo();

            packetStats = new PacketStats();

            // packet monitor
            m_pktMonitor = new RecievePacketMonitor();
            // The event must exist before the handler is subscribed on the next line, because
            // DesiredPacketRxHandler calls Set on it as soon as the monitor raises
            // DesiredPacketRx.
            m_desiredPktRx = new AutoResetEvent(false);
            m_pktMonitor.DesiredPacketRx += DesiredPacketRxHandler;
            m_ftdiDevice = new FTDI();

            //Used for the timing command and debug information returns
            m_logLevel = LogLevel.DEBUG;

            //Device connection
            m_deviceDetected = false;
            m_continueMaster = false;
            // Outbound packets start in an empty first-in, first-out queue.
            m_outBoundPackets = new Queue<GenericPkt>();

            //Data memebers
            m_rxPkt = new GenericPkt();
            // m_rxPkt, m_buildPkt and m_comparePkt are three separate GenericPkt instances, not
            // shared references.
            m_buildPkt = new GenericPkt();
            m_comparePkt = new GenericPkt();
            m_HandsetStatus = new HandsetStatus();
            m_RelayStatus = new RelayStatus();
            m_CameraStatus = new CameraStatus();
            m_PamV3ControllerStatus = new PamV3ControllerStatus();
            m_PamV3SamplerStatus = new PamV3SamplerStatus();
            m_CellAppStatus = new CellAppStatus();
            m_HsOptions = new HandsetOptions();
            m_CamOptions = new CameraOptions();
            m_PamV2Options = new MmuOptions();
            m_PamV3Options = new PamV3Options();
            m_BinaryImage = new BinaryImage();
            m_Dates = new Dates();
            m_FcAnalysis = new FcAnalysis();
            m_Blow = new Blow();
            m_Calibration = new Calibration();
            m_FlexField = new FlexField();
            m_Engineering = new Engineering();
            m_ServiceProvider = new ServiceProvider();
            m_UserInfo = new User();
            m_RelayBootStatus = new BootStatus();
            m_HandsetBootStatus = new BootStatus();
            m_CameraBootStatus = new BootStatus();
            m_PamV3ControllerBootStatus = new BootStatus();
            m_PamV3SamplerBootStatus = new BootStatus();
            m_CommandIn = new CommandPacket();
            m_AppDescriptor = new AppDescriptor();

            //photos and logs
            m_imageList = new List<Image250>();
            m_eventList = new List<Event>();

            //preservice state
            m_PreServiceHsOptions = null;
            // Together with m_ServiceVarsSet = false, this marks that no pre-service snapshot has
            // been taken.
            m_PreServiceEngineering = null;
            m_ServiceVarsSet = false;

            //control flags
            m_forceShutdown = false;


            // VMS Data Members
            m_VmsCalibrationStatus = new VmsCalibrationStatus();
            // The VMS and ISAM cached objects are built here in the same way as the device objects
            // above, so they are non-null from the start.
            m_VmsConfiguration = new VmsConfiguration();
            m_VmsHello = new VmsHello();
            m_VmsStatus = new VmsStatus();
            m_VmsOverrideLimits = new VmsOverrideLimits();
            m_VmsUnitInfo = new VmsUnitInfo();
            m_IsamUnitInfo = new IsamUnitInfo();
            m_IsamStatus  = new IsamStatus();
            m_IsamConfig = new IsamConfiguration();

            // VMS
            m_vmsPacketQueuedEvent = new AutoResetEvent(false);
        }


        /// <summary>
        /// This function will return the handset status block if available.There is a waitTime out in case the device regularly updates its status.
        /// If forceNew is true, device is reqeusted to send a new status block.
        /// If forceNew is false, the current status block is reported.On connect, the last known
        /// status block upon first connect is reported.
        /// </summary>
        /// <param name="forceNew">True forces a new status block from the device. False will return the last known status, it not NULL.</param>
        /// <param name="waitTime">Wait time in ms between a status request and when it is returned. A timeout is possible.</param>
        /// <returns>Returns HandsetStatus object or NULL is unavailable. HandsetStatus provides all fields reported by the handset.</returns>
        public HandsetStatus GetHandsetStatus(bool forceNew = false, int waitTime = 1800)
        {
            // With forceNew false, no wait or request is made: the method returns a new object
            // from the cache if the monitor has ever recorded this packet type, otherwise null.
            if (forceNew)
            {
                // This first gives the handset up to waitTime ms (default 1800) to send a status
                // packet on its own. Only when WaitForRxPacket returns false does the code request
                // one with GetCommandedPacket.
                if (!WaitForRxPacket(PacketType.PRO_PKT_TYPE_HANDSET_STATUS, DeviceType.PRO_NULL_DEVICE, waitTime))
                {
                    // A GetCommandedPacket result of zero or less ends the call with null. A
                    // positive result falls through to the monitor check, which can still return
                    // null if the monitor does not report the packet.
                    if (0 >= GetCommandedPacket(DeviceType.PRO_FC250_HANDSET_DEVICE, Commands.PRO_CMD_READ_HANDSET_STATUS_PKT,
                                                                   PacketType.PRO_PKT_TYPE_HANDSET_STATUS, 0, 0, 0))
                        return null;
                }
            }

            //We have started to receive the requested packet
            //IF that packet is complete, then we return the packet
            if (m_pktMonitor.DesiredPacketRecieved(PacketType.PRO_PKT_TYPE_HANDSET_STATUS, DeviceType.PRO_NULL_DEVICE))
            {
                    // Returns a new HandsetStatus constructed from the cached one, not the cached
                    // instance itself, which later incoming packets update.
                    return new HandsetStatus(m_HandsetStatus);
            }

            //if the packet is not available, return null
            return null;
        }


        /// <summary>
        /// Same flow as GetHandsetStatus, keyed on the relay status packet, with the fallback
        /// request addressed to the relay device.
        /// </summary>
        public RelayStatus GetRelayStatus(bool forceNew = false, int waitTime = 1800)
        {
            if (forceNew)
            {
                if (!WaitForRxPacket(PacketType.PRO_PKT_TYPE_RELAY_STATUS, DeviceType.PRO_NULL_DEVICE, waitTime))
                {
                    if (0 >= GetCommandedPacket(DeviceType.PRO_FC250_RELAY_DEVICE, Commands.PRO_REL_CMD_READ_RELAY_STATUS_PKT,
                                                                   PacketType.PRO_PKT_TYPE_RELAY_STATUS, 0, 0, 0))
                        return null;
                }
            }

            //We have started to receive the requested packet
            //IF that packet is complete, then we return the packet
            if (m_pktMonitor.DesiredPacketRecieved(PacketType.PRO_PKT_TYPE_RELAY_STATUS, DeviceType.PRO_NULL_DEVICE))
            {
                return new RelayStatus(m_RelayStatus);
            }

            //if the packet is not available, return null
            return null;
        }


        /// <summary>
        /// Same flow as GetHandsetStatus, keyed on the camera status packet, with the fallback
        /// request addressed to the camera device.
        /// </summary>
        public CameraStatus GetCameraStatus(bool forceNew = false, int waitTime = 1800)
        {
            if (forceNew)
            {
                if (!WaitForRxPacket(PacketType.PRO_PKT_TYPE_CAMERA_250_STATUS, DeviceType.PRO_NULL_DEVICE, waitTime))
                {
                    if (0 >= GetCommandedPacket(DeviceType.PRO_FC250_CAMERA_DEVICE, Commands.PRO_CAM_CMD_READ_CAMERA_STATUS_PKT,
                                                                   PacketType.PRO_PKT_TYPE_CAMERA_250_STATUS, 0, 0, 0))
                        return null;
                }
            }

            //We have started to receive the requested packet
            //IF that packet is complete, then we return the packet
            if (m_pktMonitor.DesiredPacketRecieved(PacketType.PRO_PKT_TYPE_CAMERA_250_STATUS, DeviceType.PRO_NULL_DEVICE))
            {
                return new CameraStatus(m_CameraStatus);
            }

            //if the packet is not available, return null
            return null;
        }


        /// <summary>
        /// Same flow as GetHandsetStatus, keyed on the MMU status packet type, with the fallback
        /// request addressed to PRO_MMU_BASE_DEVICE; the result is built from
        /// m_PamV3ControllerStatus.
        /// </summary>
        public PamV3ControllerStatus GetPamv3ControllerStatus(bool forceNew = false, int waitTime = 1800)
        {
            if (forceNew)
            {
                if (!WaitForRxPacket(PacketType.PRO_PKT_TYPE_MMU_STATUS, DeviceType.PRO_NULL_DEVICE, waitTime))
                {
                    if (0 >= GetCommandedPacket(DeviceType.PRO_MMU_BASE_DEVICE, Commands.PRO_CMD_READ_HANDSET_STATUS_PKT,
                                                                   PacketType.PRO_PKT_TYPE_MMU_STATUS, 0, 0, 0))
                        return null;
                }
            }

            //We have started to receive the requested packet
            //IF that packet is complete, then we return the packet
            if (m_pktMonitor.DesiredPacketRecieved(PacketType.PRO_PKT_TYPE_MMU_STATUS, DeviceType.PRO_NULL_DEVICE))
            {
                    return new PamV3ControllerStatus(m_PamV3ControllerStatus);
            }

            //if the packet is not available, return null
            return null;
        }


        /// <summary>
        /// Same flow as GetHandsetStatus, keyed on the PAM V3 sampler status packet, with the
        /// fallback request addressed to the sampler device.
        /// </summary>
        public PamV3SamplerStatus GetPamv3SamplerStatus(bool forceNew = false, int waitTime = 1800)
        {
            if (forceNew)
            {
                if (!WaitForRxPacket(PacketType.PRO_PKT_TYPE_PAMV3_SAMPLER_STATUS, DeviceType.PRO_NULL_DEVICE, waitTime))
                {
                    if (0 >= GetCommandedPacket(DeviceType.PRO_PAMV3_SAMPLER_DEVICE, Commands.PRO_HMB_CMD_READ_STATUS_PKT,
                                                                   PacketType.PRO_PKT_TYPE_PAMV3_SAMPLER_STATUS, 0, 0, 0))
                        return null;
                }
            }

            //We have started to receive the requested packet
            //IF that packet is complete, then we return the packet
            if (m_pktMonitor.DesiredPacketRecieved(PacketType.PRO_PKT_TYPE_PAMV3_SAMPLER_STATUS, DeviceType.PRO_NULL_DEVICE))
            {
                    return new PamV3SamplerStatus(m_PamV3SamplerStatus);
            }

            //if the packet is not available, return null
            return null;
        }


        /// <summary>
        /// Unlike the other getters, there is no request fallback: with forceNew, if no cell app
        /// status packet arrives within waitTime (default 7000 ms), the method returns null at
        /// once.
        /// </summary>
        public CellAppStatus GetCellAppStatus(bool forceNew = false, int waitTime = 7000)
        {
            if (forceNew)
            {
                if (!WaitForRxPacket(PacketType.PRO_PKT_TYPE_CELL_APP_STATUS, DeviceType.PRO_NULL_DEVICE, waitTime))
                {
                    return null;
                }
            }

            //We have started to receive the requested packet
            //IF that packet is complete, then we return the packet
            if (m_pktMonitor.DesiredPacketRecieved(PacketType.PRO_PKT_TYPE_CELL_APP_STATUS, DeviceType.PRO_NULL_DEVICE))
            {
                return new CellAppStatus(m_CellAppStatus);
            }

            //if the packet is not available, return null
            return null;
        }

        /// <summary>
        /// Returns true only when the basic state is one of the six active states listed and the
        /// detailed state is neither LSA_ALCOHOL_TEST_RESULTS nor SERVICE_NO_BLOW_POSSIBLE. For
        /// example, basic state BLOWING with state LSA_ALCOHOL_TEST_RESULTS yields false.
        /// </summary>
        public bool HandsetIsTesting()
        {


            HandsetBasicState checkstate = m_HandsetStatus.basicState;
            HandsetState state = m_HandsetStatus.state;

            // Both the basic state and the detailed state switch together to the sampler's values,
            // so the two are never mixed from different devices.
            if (pamV3SamplerInfo.isConnected)
            {
                checkstate = m_PamV3SamplerStatus.basicState;
                state = m_PamV3SamplerStatus.state;
            }


            switch (checkstate)
            {
              
                case HandsetBasicState.CLEARING:
                case HandsetBasicState.BLOWING:
                case HandsetBasicState.WAIT_FOR_BLOW:
                case HandsetBasicState.WAIT_FOR_PUFF:
                case HandsetBasicState.ANALYZING:
                case HandsetBasicState.ABORT:
                    if ((HandsetState.LSA_ALCOHOL_TEST_RESULTS != state) &&
                        (HandsetState.SERVICE_NO_BLOW_POSSIBLE != state))
                    {
                        return true;
                    }
                    // Reached only for an active basic state whose detailed state is one of the
                    // two excluded states; control then falls to the final return false.
                    break;
                default:
                    return false;
            }

            return false;
        }

        /// <summary>
        /// Unlike HandsetIsTesting, this looks only at the detailed state. It returns false for the
        /// calibration, test and PBT progress states listed, and true for every other value,
        /// including any state not named here.
        /// </summary>
        public bool HandsetDoneTesting()
        {

            HandsetState state = m_HandsetStatus.state;

            if (pamV3SamplerInfo.isConnected)
            {
                state = m_PamV3SamplerStatus.state;
            }

            switch (state)
            {
                case HandsetState.WAIT_FOR_CALIBRATION_WARMUP:
                case HandsetState.WAIT_FOR_TEST_INTERVAL_CAL:
                case HandsetState.B4_CALIBRATION_BLOW_LOW_EMI:
                case HandsetState.WAIT_FOR_CALIBRATION_BLOW:
                case HandsetState.BLOWING_CALIBRATION:
                case HandsetState.WAIT_FOR_SOLENOID_CAL:
                case HandsetState.WAIT_FOR_CAL_PEAK:
                case HandsetState.WAIT_FOR_CAL_RESULTS:
                case HandsetState.FIGURE_CAL_RESULTS:
                case HandsetState.INIT_BLOW:
                case HandsetState.INIT_TEST_CHECK_FAILS:
                case HandsetState.INIT_TEST:
                case HandsetState.WAIT_FOR_WARMUP:
                case HandsetState.WAIT_FOR_BLOW:
                case HandsetState.WAIT_FOR_TARGET_DETECT:
                case HandsetState.BLOWING:
                case HandsetState.WAIT_FOR_SOLENOID:
                case HandsetState.WAIT_FOR_PEAK:
                case HandsetState.WAIT_FOR_RESULTS:
                case HandsetState.WAIT_FOR_SOLENOID_RELEASE:
                case HandsetState.PBT_INIT_TEST_CHECK_FAILS:
                case HandsetState.PBT_INIT_TEST:
                case HandsetState.PBT_WAIT_FOR_WARMUP:
                case HandsetState.PBT_B4_BLOW_LOW_EMI:
                case HandsetState.PBT_WAIT_FOR_BLOW:
                case HandsetState.PBT_BLOWING:
                case HandsetState.PBT_WAIT_FOR_SOLENOID:
                case HandsetState.PBT_WAIT_FOR_PEAK:
                case HandsetState.PBT_WAIT_FOR_RESULTS:
                case HandsetState.PBT_WAIT_FOR_SOLENOID_RELEASE:
                    return false;                    
                default:
                    return true;
            }
        }

        /// <summary>
        /// True only for the three blowing states: normal test, calibration and PBT. Every other
        /// state, including waiting for a blow, gives false.
        /// </summary>
        public bool HandsetIsBlowing()
        {

            HandsetState state = m_HandsetStatus.state;

            if (pamV3SamplerInfo.isConnected)
            {
                state = m_PamV3SamplerStatus.state;
            }

            switch (state)
            {
                case HandsetState.BLOWING:
                case HandsetState.BLOWING_CALIBRATION:
                case HandsetState.PBT_BLOWING:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Reads acsmTimer from the handset, or from the sampler when it is connected. The
        /// uint-to-int cast keeps values up to 2147483647 unchanged; in an unchecked context a
        /// larger value such as 4294967295 comes out as -1.
        /// </summary>
        public int HandsetTimeUntilBlow()
        {
            uint acsmTimer = m_HandsetStatus.acsmTimer;
            if (pamV3SamplerInfo.isConnected)
            {
                acsmTimer = m_PamV3SamplerStatus.acsmTimer;
            }
            return (int)(acsmTimer);
        }

        /// <summary>
        /// True for the three waiting-for-blow states (calibration, normal test and PBT) and false
        /// for all others, including states where blowing has already begun.
        /// </summary>
        public bool HandsetWaitingForBlow()
        {

            HandsetState state = m_HandsetStatus.state;

            if (pamV3SamplerInfo.isConnected)
            {
                state = m_PamV3SamplerStatus.state;
            }

            switch (state)
            {
                case HandsetState.WAIT_FOR_CALIBRATION_BLOW:
                case HandsetState.WAIT_FOR_BLOW:
                case HandsetState.PBT_WAIT_FOR_BLOW:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only ABORT_BLOWING_CAL and ABORT_DISP_WAIT count as aborted. Other states give false,
        /// even though HandsetIsTesting treats basic state ABORT as active.
        /// </summary>
        public bool HandsetAborted()
        {

            HandsetState state = m_HandsetStatus.state;

            if (pamV3SamplerInfo.isConnected)
            {
                state = m_PamV3SamplerStatus.state;
            }

            if (HandsetState.ABORT_BLOWING_CAL==state ||
                HandsetState.ABORT_DISP_WAIT == state) return true;
            else return false;
            
        }
    }
}
