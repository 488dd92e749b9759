/*
 * Holds the state shared across one client session in one mutable object: the device and service
 * objects, the signed-in user, the install and firmware records, the hub connection, the logger,
 * the USB watcher, dev-mode and skip flags, token-refresh data, and callbacks into the UI. Other
 * code reads and assigns these members directly. The two helper methods forward messages to the UI
 * callbacks when they are set.
 */
using ClientLiteBusi;
using ClientLiteBusi.Common;
using ClientLiteBusi.Service;
using ClientLiteDevice;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Net.Http;

namespace ClientLite
{
    public class CLContext
    {
        public VMSManaged? m_oDevice { get; set; }
        public ClientLiteBusi.Service.Service? m_oService { get; set; }
        public ClientLiteDR.cAuthenticatedUserDR? m_oCurrentUser { get; set; }
        public ClientLiteDR.cUnitInstallRecordDR? m_oUnitInstallRecord { get; set; }
        public HubConnection? m_oConnection { get; set; }
        public ClientLiteDR.cFirmwareRespositoryDR? m_oFirmwareRevisionRepository { get; set; }
        public CLiteLogger? m_oLogger { get; set; }

        public UsbDeviceWatcher? m_oUSBWatcher { get; set; }

        public bool bDevMode { get; set; } = false;
        public string sDevVMSM = "";
        public string sDevISAM = "";
        public string sDevICCID = "";
        public bool bSkipCalibration { get; set; } = false;
        public bool bSkipStepFailures { get; set; } = false;

        #region Auth  
        public TokenRefresher? TokenRefresher { get; set; }
        /// <summary>
        /// Defaults to the moment this context is constructed, in UTC, so it holds a value before
        /// any token grant is recorded.
        /// </summary>
        public DateTime TokenGrantObtainedUtc { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// One client is created per context and reused until the property is reassigned.
        /// </summary>
        public HttpClient AuthHttpClient { get; set; } = new HttpClient();
        #endregion

        #region Device Configuration UI
        public Action<string, bool, ClientLiteUtils.LogLevel>? UiServiceDetailsUpdate { get; set; }
        public Action<string>? UiDeviceUpdate { get; set; }
        public Action<string>? UiServiceUpdate { get; set; }
        public Action? PauseDevicePolling { get; set; }
        public Action? ResumeDevicePolling { get; set; }
        public Action<bool>? SetServiceButtonEnabled { get; set; }
        public Action? DisconnectDeviceUi { get; set; }

        public Action? _onServiceStartedHandler;
        public Action? _onServiceEndedHandler; 

        /// <summary>
        /// Safely call UiServiceDetailsUpdate if it's set.
        /// </summary>
        public void UpdateServiceDetailsUI(string message, bool addToLLF = false, ClientLiteUtils.LogLevel level = ClientLiteUtils.LogLevel.Info)
        {
            // When a UI callback is set, it receives addToLLF and the level and the logger is not
            // called here. Only without a callback does addToLLF=true send the message to
            // m_oLogger; if the logger is also null, the message is dropped.
            if (UiServiceDetailsUpdate != null)
                UiServiceDetailsUpdate.Invoke(message, addToLLF, level);
            else if (addToLLF)
                m_oLogger?.Log(message, level);
        }

        /// <summary>
        /// Safely call UiDeviceUpdate if it's set.
        /// </summary>
        public void UpdateDeviceUI(string message)
        {
            // Does nothing when no device callback is assigned.
            UiDeviceUpdate?.Invoke(message);
        }
        #endregion
    }

}
