namespace ClientLiteDR
{
    /// <summary>
    /// The web user signed in to ClientLite.
    /// </summary>
    public class cAuthenticatedUserDR
    {
        /// <summary>
        /// Starts as an empty user, so reading its ID gives null rather than throwing.
        /// </summary>
        public cWebUserDR User { get; set; } = new();

        /// <summary>
        /// The token grant the sign-in answered with; TokenRefresher reads and renews it.
        /// </summary>
        public tokenGrant? TokenGrant { get; set; }
    }

    /// <summary>
    /// The user record inside cAuthenticatedUserDR.
    /// </summary>
    public class cWebUserDR
    {
        public int? PlusWebUserId { get; set; }
    }
}
