/*
 * Client for the service's auth endpoints, built on the shared ApiClient helpers. Apart from the
 * licence listing, each public method first gets a fresh token through the client-credentials
 * request, then calls its own endpoint with that token, set on that request alone. Responses
 * whose shape has no class here are read as dynamic and their fields are picked out at run time.
 */
using System;
using dmsCloudService.ApiClient.Responses;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace dmsCloudService.ApiClient
{
    public class AuthApiClient : ApiClient, IAuthApiClient
    {
        public const string ClientId = "YOUR_CLIENT_ID";
        public const string ClientSecret = "YOUR_CLIENT_SECRET";


        /// <summary>
        /// Paths are relative to the HttpClient's BaseAddress; {0} is filled by string.Format.
        /// </summary>
        private const string AccessTokensUrl = "auth/tokens";
        private const string GetCompanyIdUrl = "auth/companies/by-email/{0}/v2";
        private const string UploadLicenseUrl = "auth/licenses/{0}";
        private const string JobPasswordMapUrl = "auth/jobpasswords";
        private const string GetOneJobPasswordByJobIdUrl = "auth/jobpasswords/by-jobid/{0}";
        private const string GetLicensesByCompanyIdUrl = "auth/licenses/by-companyid/{0}";

        public AuthApiClient(HttpClient client) : base(client)
        {

        }

        /// <summary>
        /// A new token is requested on every call, and its success flag is not checked before use.
        /// </summary>
        public async Task<ResponseItem<Guid>> GetCompanyIdIfRootUserActivated(string email)
        {
            var tokenResponse = await GetAccessTokenByClientCredentials();
            // The email is inserted into the path as it is, with no escaping.
            var checkEmailResponse = await GetResponseItem<dynamic>(string.Format(GetCompanyIdUrl, email), tokenResponse.Item);
            return new ResponseItem<Guid>
            {
                IsSuccessful = checkEmailResponse.IsSuccessful,
                Item = checkEmailResponse.IsSuccessful ? checkEmailResponse.Item.companyId : Guid.Empty
            };
        }

        public async Task UploadLicenseFile(string email, byte[] fileBytes)
        {
            var tokenResponse = await GetAccessTokenByClientCredentials();
            var form = new MultipartFormDataContent();
            // The file goes as one multipart part named file, with file name license.json.
            var content = new ByteArrayContent(fileBytes);
            form.Add(content, "file", "license.json");
            // The boolean result is discarded, so a failed upload does not show to the caller.
            await Post(string.Format(UploadLicenseUrl, email), form, tokenResponse.Item);
        }

        public async Task<string> GetOneJobPasswordByJobId(int jobId, IDictionary<string, string> headers)
        {
            var tokenResponse = await GetAccessTokenByClientCredentials();
            
            // Returns the raw body, or an empty string on a failed status.
            return await Get(string.Format(GetOneJobPasswordByJobIdUrl, jobId), tokenResponse.Item, headers);
        }

        public async Task<ResponseItem<OneJobPasswordResponse>> CreateOneJobPassword(int jobId, Guid companyId)
        {
            var tokenResponse = await GetAccessTokenByClientCredentials();
            // Newtonsoft keeps the anonymous property names, so jobId 42 is sent as
            // {"jobId":42,"companyId":"<guid>"}.
            var model = new
            {
                jobId,
                companyId
            };
            
            var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
            
            return await Post<OneJobPasswordResponse>(JobPasswordMapUrl, content, tokenResponse.Item);
        }

        /// <summary>
        /// Passes no access token, so the request has no Authorization header.
        /// </summary>
        public async Task<ResponseItem<string>> GetAccessTokenByClientCredentials()
        {
            var form = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("grant_type", "client_credentials"),
                new KeyValuePair<string, string>("client_id", ClientId),
                new KeyValuePair<string, string>("client_secret", ClientSecret),
                new KeyValuePair<string, string>("resource", "api://dms-cloud"),
            });
            var response = await PostFormUrlEncoded<dynamic>(AccessTokensUrl, form).ConfigureAwait(false);
            return new ResponseItem<string>
            {
                IsSuccessful = response.IsSuccessful,
                Item = response.IsSuccessful ? response.Item.access_token : string.Empty,
                Message = response.Message
            };
        }

        /// <summary>
        /// Uses the caller's token rather than fetching one, and returns null on a failed status or
        /// any exception, because Get&lt;T&gt; swallows errors.
        /// </summary>
        public async Task<IEnumerable<LicenseResponse>> GetLicensesByCompanyId(Guid companyId, string accessToken, IDictionary<string, string> headers)
        {
            return await Get<IEnumerable<LicenseResponse>>(string.Format(GetLicensesByCompanyIdUrl, companyId), accessToken, headers);
        }
    }
}
