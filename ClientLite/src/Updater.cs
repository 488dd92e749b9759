/*
 * Compares the running app's version with the version in an XML update feed. When the feed is
 * newer, it downloads the MSI, checks its SHA-256 if the feed gives one, and starts an elevated
 * command script that waits for this process to exit, runs msiexec, then relaunches the app. A
 * missing feed URL, a feed read error, or an equal or older version returns false. Once an update
 * is needed, the result is true even when the download, hash check or launch fails, so the caller
 * must treat true as blocking.
 */
using ClientLiteUtils;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace ClientLite;

public sealed class Updater
{
    /// <summary>
    /// Null when the setting is absent, because of ?.Trim(). Null, empty or whitespace turns the
    /// whole check into a no-op that returns false.
    /// </summary>
    private readonly string _feedUrl;   // e.g., AppSettings["UpdateXML_Url"]      MSI feed
    /// <summary>
    /// Empty when absent. When set, it replaces the default "/norestart REBOOT=ReallySuppress" in
    /// RunMsiUpgrade completely; it is not appended to it.
    /// </summary>
    private readonly string _msiExtraArgs; // e.g., AppSettings["Update_MSIExtraArgs"]

    public Updater()
    {
        _feedUrl = ConfigurationManager.AppSettings["UpdateXML_Url"]?.Trim()!;
        _msiExtraArgs = (ConfigurationManager.AppSettings["Update_MSIExtraArgs"] ?? "").Trim();
    }

    /// <summary>
    /// Adapts an optional logger into a plain delegate that logs every message at Info level. With
    /// a null logger nothing is logged, but the flow is unchanged.
    /// </summary>
    public Task<bool> CheckAndUpdateAsync( CLiteLogger? logger, bool showUiOverlay,
      Func<bool> isWindowLoaded, Action<string, string> setOverlayText, Action<string>? showDebug = null ) =>
      CheckAndUpdateAsync( s => logger?.Log( s, LogLevel.Info ), showUiOverlay, isWindowLoaded, setOverlayText, showDebug );

    /// <summary>
    /// Returns true when an update is required (MSI launched).
    /// Caller should not auto-log-off; update is mandatory.
    /// </summary>
    private async Task<bool> CheckAndUpdateAsync( Action<string>? log, bool showUiOverlay,
      Func<bool> isWindowLoaded, Action<string, string>? setOverlayText, Action<string>? showDebug )
    {
        if( string.IsNullOrWhiteSpace( _feedUrl ) )
        {
            log?.Invoke( "Updater: No UpdateFeedUrl configured." );
            return false; // nothing to do
        }

        FeedInfo feed;
        try
        {
            feed = await FetchFeedAsync( _feedUrl, log );
        }
        catch( Exception ex )
        {
            log?.Invoke( "Updater: feed read failed: " + ex.Message );
            return false; // can't verify; don't block login
        }

        // Decide
        var current = GetCurrentVersionSafe( log );
        var feedV = feed?.Version;

        var curN = NormalizeVersion( current );
        var feedN = NormalizeVersion( feedV );
        // An update happens only when both versions are known and the feed is strictly newer. A
        // null current or feed version means no update.
        var needsUpdate = curN != null && feedN != null && feedN > curN;

        // The debug text is built only on the update path, so its "Needs update" line always reads
        // YES.
        if( needsUpdate )
        {
            var product = Assembly.GetEntryAssembly()?.GetName().Name ?? "App";
            showDebug?.Invoke(
              $"Product: {product}\n" +
              $"Current: {curN?.ToString() ?? "(null)"}\n" +
              $"Server : {feedN?.ToString() ?? "(null)"}\n" +
              $"Needs update: {(needsUpdate ? "YES" : "NO")}" );
        }

        if( !needsUpdate )
        {
            log?.Invoke( $"Updater: current {curN} is up to date (feed {feedN})." );
            return false; // no update
        }

        // ---------------------------
        // MANDATORY UPDATE FROM HERE
        // ---------------------------

        log?.Invoke( $"Updater: mandatory update required {current} → {feed!.Version}" );

        // Show overlay while we download/verify (your UI handles this)
        if( isWindowLoaded() )
            setOverlayText?.Invoke( "Update Found…", "Your application will restart." );

        // Download + verify MSI
        var updatesRoot = Path.Combine( GetUserDataRoot(), "Updates", feed.Version.ToString() );
        string msiPath;
        try
        {
            // Saves to LocalAppData\ClientLite\Updates\<feed version>\, so each version gets its
            // own folder.
            msiPath = await DownloadFileAsync( feed.MsiUrl, updatesRoot, log );
            // The hash check is skipped when the feed's sha256 attribute is missing or blank, and
            // the download is then used unverified.
            if( !string.IsNullOrWhiteSpace( feed.Sha256 ) )
            {
                var ok = await VerifySha256Async( msiPath, feed.Sha256, log );
                if( !ok ) throw new InvalidOperationException( "SHA-256 mismatch on MSI." );
            }
        }
        catch( Exception ex )
        {
            // This update is REQUIRED (security/compliance), so block login,
            // do NOT clear session. Let the caller show an error page.
            log?.Invoke( "Updater: download/verify FAILED for mandatory update: " + ex.Message );
            return true; // "update required" even though we can’t run it now
        }

        // Immediately hand off to MSI and exit (mandatory path)
        try
        {
            // Returns as soon as the script process is started; it does not wait for msiexec to
            // finish.
            RunMsiUpgrade( msiPath, log );
            return true;
        }
        catch( Exception ex )
        {
            log?.Invoke( "Updater: FAILED to launch msiexec for update: " + ex.Message );
            return true; // "update required" even though we can't run it now
        }
    }

    // -------------------------
    // Helpers
    // -------------------------
    private static Version? GetCurrentVersionSafe( Action<string>? log )
    {
        try
        {
            // GetEntryAssembly can be null in some hosts, so this falls back to the assembly
            // containing this code.
            var asm = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var fi = FileVersionInfo.GetVersionInfo( asm.Location ); // MSI-written File Version
            // FileVersion is tried only when ProductVersion is null, not when it fails to parse. A
            // product version like "1.2.3+abc" yields null here, and then no update is offered.
            if( Version.TryParse( fi.ProductVersion ?? fi.FileVersion, out var v )) return v;
        }
        catch( Exception ex ) { log?.Invoke( "Updater: read version failed: " + ex.Message ); }
        return null;
    }

    private static string GetUserDataRoot()
    {
        // CreateDirectory does nothing if the folder already exists, so repeated calls are
        // harmless.
        var root = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ), "ClientLite" );
        Directory.CreateDirectory( root );
        return root;
    }

    // Returns MSI URL+SHA+optional size from the update XML
    private static async Task<FeedInfo> FetchFeedAsync( string url, Action<string>? log )
    {
        using var http = new HttpClient();
        var xml = await http.GetStringAsync( url );

        // Minimal parse (adjust if your feed schema differs)
        var x = XDocument.Parse( xml );
        // Expects root/product/version. A missing element throws a NullReferenceException and
        // unparsable version text throws, and the caller turns either into a false result.
        var prod = x.Root!.Element( "product" )!;
        var v = Version.Parse( prod.Element( "version" )!.Value.Trim() );

        var msi = prod.Element( "msi" ) ?? throw new InvalidOperationException( "Feed missing <msi> element." );
        var msiUrl = msi.Attribute( "url" )?.Value?.Trim();
        if( string.IsNullOrWhiteSpace( msiUrl ) ) throw new InvalidOperationException( "<msi url> missing." );

        var sha = msi.Attribute( "sha256" )?.Value?.Trim() ?? ""; // optional but recommended
        long? size = null;
        // Size stays null when the attribute is absent or not an integer; it is used only for the
        // log line.
        if( long.TryParse( msi.Attribute( "size" )?.Value, out var s ) ) size = s;

        // False when the element is absent or not "true"/"false".
        var mandatory = bool.TryParse( prod.Element( "mandatory" )?.Value, out var m ) && m;

        log?.Invoke( $"Updater: feed {v}, mandatory={mandatory}, size={(size.HasValue ? size.Value.ToString( "N0" ) : "?")} bytes" );

        return new FeedInfo( v, msiUrl, sha, size, mandatory );
    }

    private static async Task<string> DownloadFileAsync( string url, string destDir, Action<string>? log )
    {
        Directory.CreateDirectory( destDir );
        // LocalPath drops the query string and unescapes, so ".../Client%20Lite.msi?t=1" gives
        // "Client Lite.msi", which becomes "Client_Lite.msi" below.
        var fileName = Path.GetFileName( new Uri( url ).LocalPath );
        // The file name ends up in a command script; keep only harmless characters
        fileName = new string( fileName.Select( ch => char.IsLetterOrDigit( ch ) || ch is '.' or '-' or '_' ? ch : '_' ).ToArray() );
        var dest = Path.Combine( destDir, fileName );

        using var http = new HttpClient();
        // ResponseHeadersRead lets the body stream straight to disk instead of being buffered in
        // memory first.
        using var resp = await http.GetAsync( url, HttpCompletionOption.ResponseHeadersRead );
        resp.EnsureSuccessStatusCode();

        // FileMode.Create overwrites an earlier download of the same version in the same folder.
        await using var fs = new FileStream( dest, FileMode.Create, FileAccess.Write, FileShare.None );
        await resp.Content.CopyToAsync( fs );

        log?.Invoke( $"Updater: downloaded {fileName} ({new FileInfo( dest ).Length:N0} bytes)." );
        return dest;
    }

    private static async Task<bool> VerifySha256Async( string path, string expectedHex, Action<string>? log )
    {
        // Spaces are removed so grouped hex like "AB CD ..." still matches. The comparison below
        // ignores case anyway.
        expectedHex = expectedHex.Replace( " ", "" ).ToUpperInvariant();
        await using var fs = new FileStream( path, FileMode.Open, FileAccess.Read, FileShare.Read );
        using var sha = SHA256.Create();
        var hash = await sha.ComputeHashAsync( fs );
        // BitConverter yields "AB-CD-..."; removing the dashes gives the 64-character hex form for
        // comparison.
        var actual = BitConverter.ToString( hash ).Replace( "-", "" );
        var ok = actual.Equals( expectedHex, StringComparison.OrdinalIgnoreCase );
        log?.Invoke( ok ? "Updater: SHA-256 OK." : "Updater: SHA-256 mismatch. expected " + expectedHex + ", got " + actual );
        return ok;
    }

    private void RunMsiUpgrade( string msiPath, Action<string>? log )
    {
        // Build the msiexec arguments
        var msiArgs = "/i \"" + msiPath + "\"";
        var args = string.IsNullOrWhiteSpace( _msiExtraArgs )
          ? "/norestart REBOOT=ReallySuppress"
          : _msiExtraArgs;
        // For example, "/i "C:\...\x.msi" /norestart REBOOT=ReallySuppress". The script adds /l*v
        // with its log path.
        var msiexecArgs = (msiArgs + " " + args).Trim();

        // Capture current process info (do it now, before we exit)
        var currentProc = Process.GetCurrentProcess();
        var appExe = currentProc.MainModule!.FileName!;
        // Each original argument is wrapped in quotes so that arguments with spaces survive the
        // relaunch.
        var appArgs = string.Join( " ", Environment.GetCommandLineArgs().Skip( 1 )
            .Select( a => "\"" + a + "\"" ) ); // preserve original args (e.g., --minimized)
        // The script polls tasklist for this PID to know when the app has exited.
        var myPid = currentProc.Id;

        // Write a temporary CMD script that: waits for this process to exit, then runs msiexec, then relaunches app
        var scriptPath = Path.Combine( Path.GetTempPath(), $"ClientLite_Update_{DateTime.Now:yyyyMMdd_HHmmss}.cmd" );
        var logPath = Path.Combine( Path.GetTempPath(), $"ClientLite_msi_{DateTime.Now:yyyyMMdd_HHmmss}.log" );

        // The loop checks once a second, up to 60 times, and jumps to :install as soon as the PID
        // is gone; after 60 seconds it installs anyway. Exit code 1641 skips the relaunch; any
        // other code relaunches the exe if it still exists.
        var script =
        $@"@echo off
                        setlocal
                        set ""MSIEXEC_ARGS={msiexecArgs}""
                        set ""APP_EXE={appExe}""
                        set ""APP_ARGS={appArgs}""
                        set ""LOG={logPath}""
                        set ""PID={myPid}""

                        REM Wait up to 60s for the current app to exit (avoid 'files in use')
                        for /l %%i in (1,1,60) do (
                          2>nul tasklist /FI ""PID eq %PID%"" | find "" %PID% "" >nul
                          if errorlevel 1 goto :install
                          timeout /t 1 >nul
                        )

                        :install
                        REM Run MSI silently; capture verbose log
                        msiexec %MSIEXEC_ARGS% /l*v ""%LOG%""
                        set CODE=%ERRORLEVEL%

                        REM 1641 = success and reboot initiated -> do not relaunch
                        if ""%CODE%""==""1641"" exit /b 0

                        REM If the app exists, relaunch (okay even if 3010 = reboot required)
                        if exist ""%APP_EXE%"" start """" ""%APP_EXE%"" %APP_ARGS%

                        exit /b 0
                        ";

        File.WriteAllText( scriptPath, script );

        // The runas verb requires UseShellExecute and shows a UAC prompt. If the user cancels,
        // Process.Start throws, and the caller still returns true.
        var psi = new ProcessStartInfo
        {
            FileName = "cmd.exe",
            Arguments = "/c \"\"" + scriptPath + "\"\"", // two layers of quotes handles spaces
            UseShellExecute = true,
            Verb = "runas",            // elevate, since MSI likely per-machine
            WindowStyle = ProcessWindowStyle.Hidden,
            WorkingDirectory = Path.GetDirectoryName( msiPath )!
        };

        log?.Invoke( "Updater: starting elevated script to install and relaunch (msiexec " + msiexecArgs + ")" );
        Process.Start( psi );
    }

    /// <summary>
    /// Keeps Major and Minor and clamps negative Build and Revision to 0, so 1.2 becomes 1.2.0.0.
    /// Null stays null.
    /// </summary>
    internal static Version? NormalizeVersion( Version? v ) =>
      v == null ? null : new Version( v.Major, v.Minor, v.Build < 0 ? 0 : v.Build, v.Revision < 0 ? 0 : v.Revision );

    /// <summary>
    /// Sha256 is empty rather than null when the feed omits it; Size is null when absent or
    /// non-numeric.
    /// </summary>
    public sealed record FeedInfo(
      Version Version,
      string MsiUrl,
      string Sha256,
      long? Size,
      bool Mandatory );
}
