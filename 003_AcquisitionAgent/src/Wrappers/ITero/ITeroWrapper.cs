/*
 * OAuth2 client for the iTero third-party API: it pairs this agent with an account, reads practice
 * doctors, submits scan requests, and fetches orders and scan downloads. AuthorizeCode trades an
 * authorization code for tokens. The refresh token is kept in memory and persisted, protected, in
 * AgentSettings, while the access token and its expiry live only in this instance. Each API method
 * first calls RefreshAccessToken, which reuses the access token until fewer than five minutes
 * remain, then sends it as a Bearer header. AccountId is persisted in AgentSettings with -1
 * meaning unpaired; PairAccount sets it, while UnPairAccount and RevokeAuthorization reset it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Net.Http.Headers;
using System.Collections.Generic;

namespace Acquisition_Agent.Wrappers.ITero
{
    public class ITeroWrapper
    {
        private readonly JavaScriptSerializer _jss = new JavaScriptSerializer();
        private readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// Held only in memory; when it is null or empty, RefreshAccessToken must contact the token
        /// endpoint.
        /// </summary>
        private string _accessToken;
        /// <summary>
        /// Local clock time when _accessToken lapses, computed as DateTime.Now plus expires_in.
        /// </summary>
        private DateTime _accessTokenExpiration;
        /// <summary>
        /// Safety margin: a token with less than this much time left is treated as expired.
        /// </summary>
        private readonly TimeSpan _tokenExpirationWindow = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Loaded at construction from the persisted setting through UnprotectString with
        /// LocalMachine scope, the counterpart of the ProtectString calls that save it.
        /// </summary>
        private string _refreshToken = AgentSettings.UnprotectString(AgentSettings.iTeroRefreshToken, DataProtectionScope.LocalMachine);

        /// <summary>
        /// True once a refresh token exists, from AuthorizeCode, PairAccount or an earlier run; it
        /// does not check that the token still works.
        /// </summary>
        public bool IsAuthorized => !string.IsNullOrEmpty(_refreshToken);

        /// <summary>
        /// -1 is the unpaired marker written by RevokeAuthorization and UnPairAccount.
        /// </summary>
        public bool IsPaired => AccountId != -1;

        /// <summary>
        /// Backed by AgentSettings, so the pairing is read from and written to that setting rather
        /// than held in this object.
        /// </summary>
        public int AccountId
        {
            get => AgentSettings.iTeroAccountId;
            private set => AgentSettings.iTeroAccountId = value;
        }

        /// <summary>
        /// Clears all tokens and the pairing locally, including the persisted refresh token; no
        /// request is sent to the server.
        /// </summary>
        public void RevokeAuthorization()
        {
            _accessToken = string.Empty;
            _accessTokenExpiration = DateTime.MinValue;
            _refreshToken = string.Empty;
            AgentSettings.iTeroRefreshToken = string.Empty;
            AccountId = -1;
        }

        /// <summary>
        /// Authorization-code grant: posts the code, client credentials and redirect URI as form
        /// data, sending missing settings as empty strings.
        /// </summary>
        public async Task AuthorizeCode(string authorizationCode, CancellationToken cancellationToken)
        {
            using(var requestMessage = new HttpRequestMessage(HttpMethod.Post, $"{AgentSettings.iTeroOAuthBaseUrl}/oauth2/token"))
            {
                var body = new Dictionary<string, string>
                {
                    { "code", authorizationCode },
                    { "grant_type", "authorization_code" },
                    { "client_id", AgentSettings.iTeroClientId ?? "" },
                    { "client_secret", AgentSettings.iTeroClientSecret ?? "" },
                    { "redirect_uri", AgentSettings.iTeroRedirectUri ?? "" }
                };
                requestMessage.Content = new FormUrlEncodedContent(body);

                using(HttpResponseMessage responseMessage = await _httpClient.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Throws HttpRequestException on a non-success status before any token field
                    // changes, so a failed exchange leaves the previous state intact.
                    responseMessage.EnsureSuccessStatusCode();

                    string responseJSONString = await responseMessage.Content.ReadAsStringAsync();
                    var response = _jss.Deserialize<TokenResponse>(responseJSONString);
                    _accessToken = response.access_token;
                    // E.g. expires_in 3600 received at 10:00 gives an expiry of 11:00.
                    _accessTokenExpiration = DateTime.Now + TimeSpan.FromSeconds(response.expires_in);
                    _refreshToken = response.refresh_token;
                    // Saved in protected form so that a later instance can load it in its
                    // _refreshToken field initializer.
                    AgentSettings.iTeroRefreshToken = AgentSettings.ProtectString(_refreshToken, DataProtectionScope.LocalMachine);
                }
            }
        }

        /// <summary>
        /// Returns the Data array of the related-accounts response, or throws on a non-success
        /// status.
        /// </summary>
        public async Task<RelatedAccount[]> GetRelatedAccounts(CancellationToken cancellationToken)
        {
            await RefreshAccessToken(cancellationToken).ConfigureAwait(false);
            using(var requestMessage = new HttpRequestMessage(HttpMethod.Get, $"{AgentSettings.iTeroBaseUrl}/api/third-party/v1/related-accounts"))
            {
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);

                using(HttpResponseMessage responseMessage = await _httpClient.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    responseMessage.EnsureSuccessStatusCode();

                    string responseJSONString = await responseMessage.Content.ReadAsStringAsync();
                    var result = _jss.Deserialize<RelatedAccountsResponse>(responseJSONString);
                    return result.Data;
                }
            }
        }

        /// <summary>
        /// Pairs with accountId through a PUT with a JSON body that holds it.
        /// </summary>
        public async Task PairAccount(int accountId, CancellationToken cancellationToken)
        {
            await RefreshAccessToken(cancellationToken);
            using(var requestMessage = new HttpRequestMessage(HttpMethod.Put, $"{AgentSettings.iTeroBaseUrl}/api/third-party/v1/pair-account"))
            {
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);

                var request = new PairRequest { AccountId = accountId };
                string json = _jss.Serialize(request);
                requestMessage.Content = new StringContent(json, Encoding.UTF8, "application/json");

                using(HttpResponseMessage responseMessage = await _httpClient.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    responseMessage.EnsureSuccessStatusCode();

                    string responseJSONString = await responseMessage.Content.ReadAsStringAsync();
                    var result = _jss.Deserialize<PairResponse>(responseJSONString);
                    // AccountId is written only after a success status. The response's
                    // OAuthResponse then replaces the access token, expiry and refresh token, and
                    // the new refresh token is persisted.
                    AccountId = accountId;
                    _accessToken = result.Data.OAuthResponse.access_token;
                    _accessTokenExpiration = DateTime.Now + TimeSpan.FromSeconds(result.Data.OAuthResponse.expires_in);
                    _refreshToken = result.Data.OAuthResponse.refresh_token;
                    AgentSettings.iTeroRefreshToken = AgentSettings.ProtectString(_refreshToken, DataProtectionScope.LocalMachine);
                }
            }
        }

        /// <summary>
        /// RefreshAccessToken is called first, so this request uses a current access token.
        /// </summary>
        public async Task UnPairAccount(CancellationToken cancellationToken)
        {
            await RefreshAccessToken(cancellationToken).ConfigureAwait(false);
            // The body carries the current AccountId, read from AgentSettings.
            using(var requestMessage = new HttpRequestMessage(HttpMethod.Delete, $"{AgentSettings.iTeroBaseUrl}/api/third-party/v1/unpair-account"))
            {
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);
                var request = new PairRequest { AccountId = AccountId };
                string json = _jss.Serialize(request);
                requestMessage.Content = new StringContent(json, Encoding.UTF8, "application/json");

                using(HttpResponseMessage responseMessage = await _httpClient.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    responseMessage.EnsureSuccessStatusCode();

                    // On success the pairing and access token are cleared but the refresh token is
                    // kept. IsAuthorized stays true while IsPaired turns false, and the next call
                    // fetches a new access token.
                    AccountId = -1;
                    _accessToken = string.Empty;
                    _accessTokenExpiration = DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Reads the practice configuration and returns only its Data.Doctors array.
        /// </summary>
        public async Task<PracticeDoctor[]> GetDoctorIds(CancellationToken cancellationToken)
        {
            await RefreshAccessToken(cancellationToken).ConfigureAwait(false);
            using(var requestMessage = new HttpRequestMessage(HttpMethod.Get, $"{AgentSettings.iTeroBaseUrl}/api/third-party/v2/practice-configuration"))
            {
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);

                using(HttpResponseMessage responseMessage = await _httpClient.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    responseMessage.EnsureSuccessStatusCode();

                    string responseJSONString = await responseMessage.Content.ReadAsStringAsync();
                    var response = _jss.Deserialize<PracticeConfigurationResponse>(responseJSONString);
                    return response.Data.Doctors;
                }
            }
        }

        /// <summary>
        /// Posts the given ScanRequest serialized as JSON and returns the string Data field of the
        /// response.
        /// </summary>
        public async Task<string> ScanRequest(ScanRequest scanRequest, CancellationToken cancellationToken)
        {
            await RefreshAccessToken(cancellationToken);
            using(var requestMessage = new HttpRequestMessage(HttpMethod.Post, $"{AgentSettings.iTeroBaseUrl}/api/third-party/v2/scan-request"))
            {
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);

                string json = _jss.Serialize(scanRequest);
                requestMessage.Content = new StringContent(json, Encoding.UTF8, "application/json");

                using(HttpResponseMessage responseMessage = await _httpClient.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    responseMessage.EnsureSuccessStatusCode();

                    string responseJSONString = await responseMessage.Content.ReadAsStringAsync();
                    var response = _jss.Deserialize<ScanRequestResponse>(responseJSONString);
                    return response.Data;
                }
            }
        }

        /// <summary>
        /// Unlike most calls here, any status other than 200 OK returns null instead of throwing,
        /// so callers must handle a null result.
        /// </summary>
        public async Task<PracticeOrder> GetOrderData(string rxId, CancellationToken cancellationToken)
        {
            await RefreshAccessToken(cancellationToken);
            using(var orderRequestMessage = new HttpRequestMessage(HttpMethod.Get, $"{AgentSettings.iTeroBaseUrl}/api/third-party/v2/orders/{rxId}"))
            {
                orderRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);

                using(HttpResponseMessage orderResponseMessage = await _httpClient.SendAsync(orderRequestMessage, cancellationToken).ConfigureAwait(false))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if(orderResponseMessage.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        return null;
                    }

                    string orderResponseJSONString = await orderResponseMessage.Content.ReadAsStringAsync();
                    PracticeOrderResponse orderResponse = _jss.Deserialize<PracticeOrderResponse>(orderResponseJSONString);
                    return orderResponse.Data;
                }
            }
        }

        /// <summary>
        /// orderId is formatted with the invariant culture so the path holds plain digits;
        /// assetType goes into the path as given.
        /// </summary>
        public async Task<byte[]> DownloadScan(int orderId, string assetType, CancellationToken cancellationToken)
        {
            await RefreshAccessToken(cancellationToken);
            byte[] responseBytes = Array.Empty<byte>();
            using(var requestMessage = new HttpRequestMessage(HttpMethod.Get, $"{AgentSettings.iTeroBaseUrl}/api/third-party/v2/order/{orderId.ToString(System.Globalization.CultureInfo.InvariantCulture)}/download/{assetType}"))
            {
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);

                using(HttpResponseMessage responseMessage = await _httpClient.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false))
                {
                    // Any status other than 200 OK leaves the empty array and throws nothing, so a
                    // zero-length result marks a failed download. Cancellation is only observed
                    // inside SendAsync here.
                    if(responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        responseBytes = await responseMessage.Content.ReadAsByteArrayAsync();
                    }
                }
            }

            return responseBytes;
        }

        /// <summary>
        /// Returns at once while the access token is non-empty and at least five minutes from
        /// expiry. E.g. with expiry 11:00 it reuses the token through 10:55 and refreshes after
        /// that.
        /// </summary>
        private async Task RefreshAccessToken(CancellationToken cancellationToken)
        {
            if(!string.IsNullOrEmpty(_accessToken) && _accessTokenExpiration - DateTime.Now >= _tokenExpirationWindow) 
                return;
            
            using(var requestMessage = new HttpRequestMessage(HttpMethod.Post, $"{AgentSettings.iTeroOAuthBaseUrl}/oauth2/token"))
            {
                // Refresh-token grant with the client credentials; null settings are sent as empty
                // strings.
                var body = new Dictionary<string, string>
                {
                    { "refresh_token", _refreshToken },
                    { "grant_type", "refresh_token" },
                    { "client_id", AgentSettings.iTeroClientId ?? "" },
                    { "client_secret", AgentSettings.iTeroClientSecret ?? "" }
                };
                requestMessage.Content = new FormUrlEncodedContent(body);

                using(HttpResponseMessage responseMessage = await _httpClient.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    responseMessage.EnsureSuccessStatusCode();

                    string responseJSONString = await responseMessage.Content.ReadAsStringAsync();
                    TokenResponse result = _jss.Deserialize<TokenResponse>(responseJSONString);
                    // Only the access token and its expiry are replaced here; _refreshToken and
                    // the persisted setting are not changed.
                    _accessToken = result.access_token;
                    _accessTokenExpiration = DateTime.Now + TimeSpan.FromSeconds(result.expires_in);
                }
            }
        }

    }
}
