using System.Windows;
using System.Windows.Interop;

namespace ClientLite;

/// <summary>
/// The window: device and service status, the service details, the log, the one button and the update overlay.
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    // Brings this window to the front when a second start posts WM_SHOWME
    protected override void OnSourceInitialized( EventArgs e )
    {
        base.OnSourceInitialized( e );
        HwndSource.FromHwnd( new WindowInteropHelper( this ).Handle ).AddHook( WndProc );
    }

    private IntPtr WndProc( IntPtr hwnd_in, int iMsg_in, IntPtr wParam_in, IntPtr lParam_in, ref bool bHandled_in )
    {
        if( iMsg_in == SingleInstance.WM_SHOWME )
        {
            if( WindowState == WindowState.Minimized )
                WindowState = WindowState.Normal;
            Activate();
            Topmost = true;
            Topmost = false;
            bHandled_in = true;
        }
        return IntPtr.Zero;
    }

    public void SetOverlayText( string sTitle_in, string sMessage_in )
    {
        m_oOverlay.Text = sTitle_in + "\n" + sMessage_in;
        m_oOverlay.Visibility = Visibility.Visible;
    }

    public void AddServiceDetail( string sMessage_in )
    {
        m_oServiceDetails.Items.Add( sMessage_in );
        m_oServiceDetails.ScrollIntoView( sMessage_in );
    }

    public void AddLog( string sEntry_in )
    {
        m_oLog.Items.Add( sEntry_in );
        m_oLog.ScrollIntoView( sEntry_in );
    }
}
