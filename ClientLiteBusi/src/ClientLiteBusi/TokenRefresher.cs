/*
 * Keeps an access token usable by refreshing it over HTTP shortly before it expires. The grant and
 * the UTC time it was obtained live outside the class: callers supply a getter for both and a
 * setter for each, and every refresh writes both back. GetAccessTokenAsync checks expiry without
 * locking and takes the lock only when the token is near expiry, then re-reads the grant and
 * refreshes if still needed. ForceRefreshAsync refreshes under the same lock whatever the expiry.
 * RefreshAsync posts the current tokens as JSON and turns the response into the new grant.
 */
using ClientLiteDR;
using System.Net;
using System.Text;
using System.Text.Json;

namespace ClientLiteBusi
{
    public sealed class TokenRefresher
    {
        private readonly HttpClient _http;
        private readonly string _refreshUrl;

        /// <summary>
        /// One slot, so at most one refresh runs at a time; both public refresh paths wait on it
        /// asynchronously rather than blocking a thread.
        /// </summary>
        private readonly SemaphoreSlim _refreshLock = new(1, 1);

        /// <summary>
        /// Returns the grant and its obtained time as one tuple, so the pair is read together; each
        /// refresh path reads it once before the lock and again inside it.
        /// </summary>
        private readonly Func<(tokenGrant grant, DateTime obtainedUtc)> _get;
        private readonly Action<tokenGrant> _setGrant;
        private readonly Action<DateTime> _setObtainedUtc;

        /// <summary>
        /// How long before the computed expiry a refresh begins; a null argument gives two minutes.
        /// </summary>
        private readonly TimeSpan _refreshSkew;
        private readonly ClientLite.CLContext m_oContext;
        public TokenRefresher(
            HttpClient http,
            string refreshUrl,
            Func<(tokenGrant grant, DateTime obtainedUtc)> get,
            Action<tokenGrant> setGrant,
            Action<DateTime> setObtainedUtc,
            ClientLite.CLContext contextIn,
            TimeSpan? refreshSkew = null)
        {
            _http = http ?? throw new ArgumentNullException(nameof(http));
            // A null, empty or whitespace URL is rejected at construction rather than failing on
            // the first refresh.
            _refreshUrl = !string.IsNullOrWhiteSpace(refreshUrl) ? refreshUrl : throw new ArgumentException("Refresh URL is required.", nameof(refreshUrl));

            _get = get ?? throw new ArgumentNullException(nameof(get));
            _setGrant = setGrant ?? throw new ArgumentNullException(nameof(setGrant));
            _setObtainedUtc = setObtainedUtc ?? throw new ArgumentNullException(nameof(setObtainedUtc));

            _refreshSkew = refreshSkew ?? TimeSpan.FromMinutes(2);
            m_oContext = contextIn;
        }

        /// <summary>
        /// Prevents: one call triggers refresh and wipes out tokenGrant while another is not in the lock.
        /// Ensures latest grant is used.
        /// </summary>
        public async Task<string> GetAccessTokenAsync()
        {
            // quick check without lock
            var (grant, obtainedUtc) = _get();

            // A missing grant or access token throws, because there is nothing to return or
            // refresh from.
            if (grant == null)
                throw new InvalidOperationException("TokenGrant is null.");

            if (string.IsNullOrWhiteSpace(grant.AccessToken))
                throw new InvalidOperationException("AccessToken is empty.");

            // If we don't have refresh token, we can't refresh - just return token.
            // (This is the "refresh token not issued yet" case.)
            if (string.IsNullOrWhiteSpace(grant.RefreshToken))
                return grant.AccessToken;

            // If we don't have expiry info, just return token.
            if (grant.ExpiresIn <= 0)
                return grant.AccessToken;

            // Not near expiry => no refresh needed, no lock needed.
            if (!IsExpiringSoon(grant, obtainedUtc))
                return grant.AccessToken;

            // Near expiry: serialize refresh and re-check inside lock
            await _refreshLock.WaitAsync().ConfigureAwait(false);
            try
            {
                (grant, obtainedUtc) = _get();

                if (grant == null)
                    throw new InvalidOperationException("TokenGrant is null.");

                if (string.IsNullOrWhiteSpace(grant.AccessToken))
                    throw new InvalidOperationException("AccessToken is empty.");

                if (string.IsNullOrWhiteSpace(grant.RefreshToken))
                    return grant.AccessToken;

                if (grant.ExpiresIn <= 0 || !IsExpiringSoon(grant, obtainedUtc))
                    return grant.AccessToken;

                var refreshed = await RefreshAsync(grant).ConfigureAwait(false);
                _setGrant(refreshed);
                // The obtained time is taken after the response arrives, so the new ExpiresIn
                // counts from when the grant was received.
                _setObtainedUtc(DateTime.UtcNow);

                return refreshed.AccessToken;
            }
            finally
            {
                // Released in finally so a failed refresh does not leave every later caller
                // waiting forever.
                _refreshLock.Release();
            }
        }

        /// <summary>
        /// Optional helper: force a refresh (useful after 401).
        /// Requires RefreshToken to exist.
        /// </summary>
        public async Task ForceRefreshAsync()
        {
            // These checks run before the lock so a grant with no refresh token fails at once.
            var (grant, _) = _get();

            if (grant == null)
                throw new InvalidOperationException("TokenGrant is null.");

            if (string.IsNullOrWhiteSpace(grant.RefreshToken))
                throw new InvalidOperationException(
                    "Refresh token was not issued by backend yet; cannot force refresh.");

            await _refreshLock.WaitAsync().ConfigureAwait(false);
            try
            {
                (grant, _) = _get();
                var refreshed = await RefreshAsync(grant).ConfigureAwait(false);
                _setGrant(refreshed);
                _setObtainedUtc(DateTime.UtcNow);
            }
            finally
            {
                _refreshLock.Release();
            }
        }

        // -------------------- internals --------------------
        private bool IsExpiringSoon(tokenGrant g, DateTime obtainedUtc)
        {
            // Compute absolute expiry from when we received the token.
            // This prevents “expiresIn keeps decreasing / refresh storms” issues.
            var expiresAtUtc = obtainedUtc.AddSeconds(g.ExpiresIn);
            // Example: obtained at time T with ExpiresIn 3600 and the default skew, expiry is T
            // plus 60 minutes and this returns true from T plus 58 minutes on.
            return DateTime.UtcNow >= (expiresAtUtc - _refreshSkew);
        }

        private async Task<tokenGrant> RefreshAsync(tokenGrant currentGrant)
        {
            if (currentGrant == null)
                throw new InvalidOperationException("TokenGrant is null.");

            if (string.IsNullOrWhiteSpace(currentGrant.RefreshToken))
                throw new UnauthorizedAccessException("RefreshToken is empty.");

            if (string.IsNullOrWhiteSpace(currentGrant.AccessToken))
                throw new UnauthorizedAccessException("AccessToken is empty.");

            var portalId = 7;

            // Serialized with the property names exactly as written here: existingToken,
            // refreshToken and PortalID.
            var payload = new
            {
                existingToken = currentGrant.AccessToken,
                refreshToken = currentGrant.RefreshToken,
                PortalID = portalId
            };

            using var req = new HttpRequestMessage(HttpMethod.Post, _refreshUrl)
            {
                Content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json")
            };

            using var resp = await _http.SendAsync(req).ConfigureAwait(false);
            // The body is read before any status check so a rejection message can include it.
            var body = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);

            // 401 and 403 are checked before EnsureSuccessStatusCode so they surface as
            // UnauthorizedAccessException; other failure codes throw HttpRequestException instead.
            if (resp.StatusCode == HttpStatusCode.Unauthorized || resp.StatusCode == HttpStatusCode.Forbidden)
                throw new UnauthorizedAccessException($"Refresh rejected ({resp.StatusCode}): {body}");

            resp.EnsureSuccessStatusCode();

            // Case-insensitive matching lets JSON keys differing only in case from the tokenGrant
            // property names still bind.
            var refreshed = JsonSerializer.Deserialize<tokenGrant>(body, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            // A successful status is not enough on its own; a null result or a blank access token
            // still throws.
            if (refreshed == null || string.IsNullOrWhiteSpace(refreshed.AccessToken))
                throw new InvalidOperationException("Refresh succeeded but response did not contain a valid tokenGrant.");

            // Some backends return RefreshToken=null on refresh; keep previous if missing.
            if (string.IsNullOrWhiteSpace(refreshed.RefreshToken))
                refreshed.RefreshToken = currentGrant.RefreshToken;

            return refreshed;
        }
    }
}
