namespace PlusDomain
{
    public enum FileArea
    {
        Unknown = 0,
        FileDownloadList = 1,   // Opaque file download
        UploadClientDiagnostics = 2,    // client has ability to look at logs
        WebFileDownload = 3,    // opaque file available off the website
        WebFileUpload = 4,      // duplicated copy that is not zip yet
        Documents = 5,          // fc250bin files placed manually via sftp for the client to use in the future
        UploadEventLogs = 6,    // data from the MMU upon complete mission
        UploadEventLogsOrphan = 7,      // data from the MMU when an orphan log is found
        UploadErrorLog = 8,     // server internal log
        ClientPhotos = 9,
        ClientPhotos2 = 10,
        UploadFailedData = 11,
        UploadOptions = 12,
        UploadLLF = 13,         // data from the MMU upon error that was screwed up and it dumps the llf
        UploadManifests = 14,
        NOT_USED_PlaceHolder = 15,
        FirmwareFiles = 16,             // sftp is used for this in proper run we need to lock this area
        MMURefPhotos = 17,             // place to stick the photo file when being transfered over.
    }//end of enum

    public enum FileReuploadQueueArea
    {
        ARCHIVE_MANIFESTS = 1,      // /**< Manifest folder area> */
        ARCHIVE_DATFILES = 2        // /**< Data stored in the Log folders> */
    }//end of enum FileReuploadQueueArea

    public enum InstallStatusID
    {       
        Unknown = 0,
        Installed = 1,
        NeedToReceiveDevice = 2,
        DeviceInDifferentVehicle = 3,
        DoesNotMatchDeviceInVehicle = 4,
        VehicleAndDeviceAvailable = 5,
        MMU_HS_INSTALLED = 6,                // a handset is in the cradle
        MMU_BASE_INSTALLED = 7,
        MMU_BOTH_INSTALLED = 8,
        MMU_Available = 9, // dock + hs not installed
        MMU_NO_HANDSET = 10, // dock
        MMU_NO_BASE = 11, // handset
        QS_AVAILABLEFORINSTALLS = 12, // quickservice device available for service
        QS_INSTALLED = 13, // quickservice installed
        QS_DEVICEINDIFFERENTVEHICLE = 14,
        QS_VEHICLEHASDIFFERENTDEVICE = 15, // QS

        // Build 3117 — new device types 
        PAMV3_NO_SAMPLER = 16,
        PAMV3_SAMPLER_INSTALLED = 17,
    }//end of enum

    /// <summary>
    /// 1 means the user selected something generic if in the INTERLOCK unit so the system will try to determine which device it might be
    /// if in the flexField, then this is a workorder device only request otherwise it may be either.
    /// </summary>
    public enum ClientSelectionType
    {
        INTERLOCK,  // any interlock device
        MMU,        // either a workorder or manpowerer that is just a straight/native/pure mmu session - not a pamv2
        INTERLOCK_QUICKSERVICE,     // owned aboard the interlock company vehicle
        INTERLOCK_FLEETSERVICE      // used in a company device system interlock's side
    }

    public enum Fc250HumID
    {
        [System.ComponentModel.Description("Discontinuous")]
        Discontinuous = 0,

        [System.ComponentModel.Description("On")]
        On = 1,

        [System.ComponentModel.Description("Off")]
        Off = 2,
    }//end of enum

    public enum ErrorLogSourceID
    {
        [System.ComponentModel.Description("Log from Client You done messed Up")]
        CLIENT = 1,

        [System.ComponentModel.Description("Log from Web You done messed Up")]
        WEB = 2,

        [System.ComponentModel.Description("Log from WebService You done messed Up")]
        WEBService = 3,

        [System.ComponentModel.Description("Log from LSWebService You done messed Up")]
        LSWebService = 4
    }//end of enum

    public enum EngineRunTypeID
    {
        [System.ComponentModel.Description("Voltage")]
        Voltage = 0,        // Generally used for diesel

        [System.ComponentModel.Description("Tachometer")]
        Tachometer = 1,     // Generally used for gas vehicles

        [System.ComponentModel.Description("Alternator")]
        Alternator = 2,     // Anecdotally superior to Voltage and is used for diesel

        [System.ComponentModel.Description("VoltageRise")]
        VoltageRise = 3     // There are cases where Voltage jumps higher when the vehicle is actually on if off
    }//end of enum

    public enum HornSettingID
    {
        [System.ComponentModel.Description("Discontinuous")]
        DiscontinuousHum = 0,

        [System.ComponentModel.Description("Continuous")]
        ContinuousHum = 1,

        [System.ComponentModel.Description("Off")]
        HumOff = 2
    }//end of enum

    public enum HumID
    {
        [System.ComponentModel.Description("Off")]
        Off = 0,

        [System.ComponentModel.Description("On")]
        On = 1,

        [System.ComponentModel.Description("Discontinuous")]
        Discontinuous = 2
    }//end of enum
}//end of namespace
