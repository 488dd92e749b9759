using ClientLiteBusi;
using ClientLiteBusi.Common;
using ClientLiteDevice;
using ClientLiteUtils;
using Microsoft.AspNetCore.SignalR.Client;
using System.Configuration;
using System.Threading;
using System.Windows;

namespace ClientLite;

/// <summary>
/// The program's start: one instance, the logger, the mandatory update check, sign-in,
/// the context and its UI actions, the Connections hub and the USB watcher.
/// </summary>
public partial class App : Application
{
    // The key the LLF is encoded with, as HubConnectionManager configures it
    private const string k_sLLF_KEY = "LLF_ENCODE_KEY_PLACEHOLDER";

    private Mutex? m_oMutex;
    private MainWindow m_oMainWindow;
    private CLiteLogger? m_oLogger;
    private CLContext? m_oContext;
    private volatile bool m_bPollingPaused;

    protected override async void OnStartup( StartupEventArgs e )
    {
        base.OnStartup( e );

        // 1. Single instance: a second start asks the first to show itself
        m_oMutex = new Mutex( true, "ClientLite_SingleInstance", out bool bCreated );
        if( !bCreated )
        {
            SingleInstance.PostMessage( (IntPtr)SingleInstance.HWND_BROADCAST, SingleInstance.WM_SHOWME, IntPtr.Zero, IntPtr.Zero );
            m_oMutex = null;
            Shutdown();
            return;
        }

        m_oMainWindow = new MainWindow();
        MainWindow = m_oMainWindow;
        m_oMainWindow.Show();

        // 2. Logger, with the LLF configured at once (Service's constructor sets the client id on it)
        CLContext oContext = new CLContext();
        m_oContext = oContext;
        m_oLogger = new CLiteLogger( Dispatcher );
        m_oLogger.ConfigureLlf( Utils.BuildLlfFilePath( Setting( "ConfigMode" ) ?? "DefaultEnv" ),
            () => oContext.m_oDevice?.serialNumber, s => Utils.LLFEncode.Encode( s, k_sLLF_KEY ) );
        m_oLogger.LogEvent += ( _, oEntry ) => m_oMainWindow.AddLog( oEntry.ToString() );

        // 3. Mandatory update before anything connects
        bool bUpdating = await new Updater().CheckAndUpdateAsync( m_oLogger, true, () => m_oMainWindow.IsLoaded,
            m_oMainWindow.SetOverlayText, s => m_oLogger.Log( s, LogLevel.Debug ) );
        if( bUpdating )
        {
            Shutdown();
            return;
        }

        // 4. Sign-in: the answer carries the token grant the refresher renews
        SignInWindow oSignIn = new SignInWindow( oContext.AuthHttpClient, Setting( "SignIn_Url" ) ) { Owner = m_oMainWindow };
        if( oSignIn.ShowDialog() != true )
        {
            Shutdown();
            return;
        }
        oContext.m_oCurrentUser = oSignIn.m_oUser;
        oContext.TokenGrantObtainedUtc = DateTime.UtcNow;
        oContext.TokenRefresher = new TokenRefresher( oContext.AuthHttpClient, Setting( "TokenRefresh_Url" ),
            () => (oContext.m_oCurrentUser.TokenGrant!, oContext.TokenGrantObtainedUtc),
            oGrant => oContext.m_oCurrentUser.TokenGrant = oGrant,
            dtUtc => oContext.TokenGrantObtainedUtc = dtUtc,
            oContext );
        m_oLogger.Log( "Signed in, web user " + oContext.m_oCurrentUser.User?.PlusWebUserId, LogLevel.Info );

        // 5. Context
        oContext.m_oLogger = m_oLogger;
        oContext.m_oUnitInstallRecord = new();
        oContext.m_oFirmwareRevisionRepository = ReferenceData.RefreshFirmwareRepository().FirstOrDefault();
        oContext.bDevMode = Flag( "DevMode" );
        oContext.sDevVMSM = Setting( "DevVMSM" ) ?? "";
        oContext.sDevISAM = Setting( "DevISAM" ) ?? "";
        oContext.sDevICCID = Setting( "DevICCID" ) ?? "";
        oContext.bSkipCalibration = Flag( "SkipCalibration" );
        oContext.bSkipStepFailures = Flag( "SkipStepFailures" );

        // 6. UI actions, each on the window's thread
        oContext.UiServiceDetailsUpdate = ( sMessage, bAddToLLF, eLevel ) => OnUi( () =>
        {
            m_oMainWindow.AddServiceDetail( sMessage );
            if( bAddToLLF )
                m_oLogger.Log( sMessage, eLevel );
        } );
        oContext.UiDeviceUpdate = sStatus => OnUi( () => m_oMainWindow.m_oDeviceStatus.Text = sStatus );
        oContext.UiServiceUpdate = sStatus => OnUi( () => m_oMainWindow.m_oServiceStatus.Text = sStatus );
        oContext.PauseDevicePolling = () => OnUi( () => m_bPollingPaused = true );
        oContext.ResumeDevicePolling = () => OnUi( () => m_bPollingPaused = false );
        oContext.SetServiceButtonEnabled = bEnabled => OnUi( () => m_oMainWindow.m_oServiceButton.IsEnabled = bEnabled );
        oContext.DisconnectDeviceUi = () => OnUi( () =>
        {
            oContext.m_oDevice?.Disconnect();
            m_oMainWindow.m_oDeviceStatus.Text = "";
        } );
        m_oMainWindow.m_oServiceButton.Click += async ( _, _ ) =>
        {
            try
            {
                await HubConnectionManager.SendTestConnection( oContext.m_oConnection );
            }
            catch( Exception ex )
            {
                oContext.UpdateServiceDetailsUI( "Test Connection to Connections - not sent: " + ex.Message, true );
            }
        };

        // 7. Connections hub: handlers registered before it starts
        oContext.m_oConnection = new HubConnectionBuilder()
            .WithUrl( Setting( "Hub_Url" ), o => o.AccessTokenProvider = oContext.TokenRefresher.GetAccessTokenAsync )
            .WithAutomaticReconnect()
            .Build();
        HubConnectionManager.RegisterHubMethods( oContext );
        try
        {
            await oContext.m_oConnection.StartAsync();
            m_oLogger.Log( "Connected to Connections.", LogLevel.Info );
        }
        catch( Exception ex )
        {
            m_oLogger.Log( "Could not connect to Connections: " + ex.Message, LogLevel.Error );
        }

        // 8. USB watcher: rescan on each change unless a service has paused polling
        oContext.m_oUSBWatcher = new UsbDeviceWatcher();
        oContext.m_oUSBWatcher.Changed += ( _, _ ) =>
        {
            if( !m_bPollingPaused )
                RescanDevice();
        };
        oContext.m_oUSBWatcher.Start();
    }

    /// <summary>
    /// Checks the context's device after a USB change (on the watcher's thread) and shows its state.
    /// </summary>
    private void RescanDevice()
    {
        VMSManaged? oDevice = m_oContext.m_oDevice;
        if( oDevice == null )
        {
            m_oContext.UpdateDeviceUI( "Not Connected" );
            return;
        }
        if( !oDevice.isConnected )
            oDevice.Connect();
        m_oContext.UpdateDeviceUI( !oDevice.isConnected ? "Not Connected"
            : oDevice.ISAMConnected ? "VMSM + ISAM Connected" : "VMSM Only Connected" );
    }

    protected override void OnExit( ExitEventArgs e )
    {
        m_oContext?.m_oUSBWatcher?.Stop();
        m_oContext?.m_oConnection?.DisposeAsync();
        m_oContext?.m_oDevice?.Disconnect();
        // The logger's thread may be waiting on this dispatcher: don't wait for it for ever
        if( m_oLogger != null )
            Task.Run( m_oLogger.Dispose ).Wait( TimeSpan.FromSeconds( 2 ) );
        m_oMutex?.ReleaseMutex();
        base.OnExit( e );
    }

    private void OnUi( Action action_in )
    {
        Dispatcher.BeginInvoke( action_in );
    }

    private static string? Setting( string sKey_in )
    {
        return ConfigurationManager.AppSettings[sKey_in];
    }

    private static bool Flag( string sKey_in )
    {
        return bool.TryParse( Setting( sKey_in ), out bool bValue ) && bValue;
    }
}
