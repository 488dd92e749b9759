/*
 * Takes a user name and password, posts them as JSON to the sign-in URL the caller passed in, and
 * closes the dialog with a true result only when the answer parses into a user with a non-blank
 * access token. Every failure, from the HTTP call to the JSON, is shown in the window's error text
 * and the dialog stays open for another try. The button is disabled while an attempt runs.
 */
using ClientLiteDR;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Windows;

namespace ClientLite;

/// <summary>
/// Posts the user name and password to the sign-in service and keeps its answer:
/// the signed-in user with the token grant the hub connection uses.
/// </summary>
public partial class SignInWindow : Window
{
    private readonly HttpClient m_oHttp;
    private readonly string m_sSignInUrl;

    /// <summary>
    /// Set only on success, just before DialogResult, so it stays null after a cancel; read it only
    /// once ShowDialog has returned true.
    /// </summary>
    public cAuthenticatedUserDR? m_oUser { get; private set; }

    public SignInWindow( HttpClient http_in, string sSignInUrl_in )
    {
        m_oHttp = http_in;
        m_sSignInUrl = sSignInUrl_in;
        InitializeComponent();
    }

    private async void OnSignIn( object sender, RoutedEventArgs e )
    {
        m_oSignIn.IsEnabled = false;
        m_oError.Text = "";
        try
        {
            string sBody = JsonSerializer.Serialize( new { userName = m_oUserName.Text, password = m_oPassword.Password } );
            using HttpResponseMessage oResp = await m_oHttp.PostAsync( m_sSignInUrl, new StringContent( sBody, Encoding.UTF8, "application/json" ) );
            string sAnswer = await oResp.Content.ReadAsStringAsync();
            oResp.EnsureSuccessStatusCode();

            // Case-insensitive matching lets camelCase JSON fields such as accessToken fill the
            // PascalCase properties.
            cAuthenticatedUserDR? oUser = JsonSerializer.Deserialize<cAuthenticatedUserDR>( sAnswer, new JsonSerializerOptions { PropertyNameCaseInsensitive = true } );
            if( string.IsNullOrWhiteSpace( oUser?.TokenGrant?.AccessToken ) )
            {
                m_oError.Text = "The sign-in answer holds no access token.";
                return;
            }
            m_oUser = oUser;
            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }
        catch( Exception ex )
        {
            m_oError.Text = "Sign-in failed: " + ex.Message;
        }
        finally
        {
            // Runs on every path, including the early return and success, so the button is always
            // re-enabled.
            m_oSignIn.IsEnabled = true;
        }
    }
}
