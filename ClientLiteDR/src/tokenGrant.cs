namespace ClientLiteDR
{
    /// <summary>
    /// An access token issued by the auth backend, with the refresh token that renews it.
    /// </summary>
    public class tokenGrant
    {
        public string  AccessToken  { get; set; } = string.Empty;
        /// <summary>Null or empty until the backend issues one.</summary>
        public string? RefreshToken { get; set; }
        /// <summary>Lifetime of the access token in seconds, counted from when it was obtained.</summary>
        public int     ExpiresIn    { get; set; }
    }
}
