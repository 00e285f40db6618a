/*
 * Base class for REST clients that share one HttpClient and turn its responses into typed results.
 * Each helper follows the same steps: set the bearer token if one is given, add any extra headers,
 * send the request, then read the body and deserialize it as JSON. The token and extra headers are
 * set on that request alone, so calls through the shared client, even concurrent ones, do not see
 * each other's. The helpers differ only in what they return on
 * failure, such as default, an empty string, false or a ResponseItem with a message, and in
 * whether exceptions reach the caller.
 */
using dmsCloudService.ApiClient.Responses;
using dmsCloudService.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace dmsCloudService.ApiClient
{
    public abstract class ApiClient
    {
        /// <summary>
        /// Shared by every helper; its default headers are left as the caller configured them.
        /// </summary>
        protected readonly HttpClient client;

        protected ApiClient(HttpClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// Any exception from sending, reading or deserializing is caught, so callers never see
        /// one; they get default instead.
        /// </summary>
        protected async Task<T> Get<T>(string path, string accessToken = null, IDictionary<string, string> headers = null)
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, path);
                if (accessToken != null)
                {
                    request.SetAuthorizationHeader(accessToken);
                }

                if (headers != null && headers.Any())
                {
                    request.AddCustomHeader(headers);
                }

                var response = await client.SendAsync(request).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                }
            }
            catch (Exception)
            {
            }

            // Reached on a non-success status or after a caught exception, so null for reference
            // types and zero for value types.
            return default;
        }

        /// <summary>
        /// Unlike Get&lt;T&gt;, network and deserialization exceptions reach the caller; status
        /// failures come back as a ResponseItem with IsSuccessful false.
        /// </summary>
        protected async Task<ResponseItem<T>> GetResponseItem<T>(string path, string accessToken = null, IDictionary<string, string> headers = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            if (accessToken != null)
            {
                request.SetAuthorizationHeader(accessToken);
            }

            if (headers != null && headers.Any())
            {
                request.AddCustomHeader(headers);
            }

            var response = await client.SendAsync(request).ConfigureAwait(false);

            return await BuildApiItemResponse<T>(response);
        }

        /// <summary>
        /// Returns the raw body text without deserializing it.
        /// </summary>
        protected async Task<string> Get(string path, string accessToken = null, IDictionary<string, string> headers = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            if (accessToken != null)
            {
                request.SetAuthorizationHeader(accessToken);
            }

            if (headers != null && headers.Any())
            {
                request.AddCustomHeader(headers);
            }

            var response = await client.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }

            // A failed status and an empty successful body both give an empty string, so the
            // caller cannot tell them apart.
            return string.Empty;
        }

        /// <summary>
        /// Only the status is checked; the body is never read.
        /// </summary>
        protected async Task<bool> PingGet(string path, string accessToken = null, IDictionary<string, string> headers = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            if (accessToken != null)
            {
                request.SetAuthorizationHeader(accessToken);
            }

            if (headers != null && headers.Any())
            {
                request.AddCustomHeader(headers);
            }

            var response = await client.SendAsync(request).ConfigureAwait(false);
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Returns just the success flag and discards the body.
        /// </summary>
        protected async Task<bool> Post(string path, HttpContent content, string accessToken = null, IDictionary<string, string> headers = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = content };
            if (accessToken != null)
            {
                request.SetAuthorizationHeader(accessToken);
            }

            if (headers != null && headers.Any())
            {
                request.AddCustomHeader(headers);
            }

            var response = await client.SendAsync(request).ConfigureAwait(false);
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Exceptions while sending or deserializing become a failed ResponseItem whose Message
        /// names the base address, the path and the exception text.
        /// </summary>
        protected async Task<ResponseItem<T>> Post<T>(string path, HttpContent content, string accessToken = null, IDictionary<string, string> headers = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = content };
            if (accessToken != null)
            {
                request.SetAuthorizationHeader(accessToken);
            }

            if (headers != null && headers.Any())
            {
                request.AddCustomHeader(headers);
            }

            try
            {
                var response = await client.SendAsync(request);

                return await BuildApiItemResponse<T>(response);
            }
            catch (Exception exc)
            {
                return new ResponseItem<T>
                {
                    Message = $"Exception occured while calling POST {client.BaseAddress}/{path}: {exc.Message}"
                };
            }
        }

        /// <summary>
        /// Unlike Post&lt;T&gt;, exceptions are not caught, and a failed status gives default with
        /// no reason attached.
        /// </summary>
        protected async Task<T> PostWithResult<T>(string path, HttpContent content, string accessToken = null, IDictionary<string, string> headers = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = content };
            if (accessToken != null)
            {
                request.SetAuthorizationHeader(accessToken);
            }

            if (headers != null && headers.Any())
            {
                request.AddCustomHeader(headers);
            }

            var response = await client.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var responseString = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<T>(responseString);
            }

            return default;
        }

        /// <summary>
        /// The status code is returned in both cases, so a 404 gives (NotFound, default) and
        /// callers can branch on it.
        /// </summary>
        protected async Task<Tuple<HttpStatusCode, T>> PostWithResultAndStatusCode<T>(string path, HttpContent content, string accessToken = null, IDictionary<string, string> headers = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = content };
            if (accessToken != null)
            {
                request.SetAuthorizationHeader(accessToken);
            }

            if (headers != null && headers.Any())
            {
                request.AddCustomHeader(headers);
            }

            var response = await client.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var responseString = await response.Content.ReadAsStringAsync();
                var item = JsonConvert.DeserializeObject<T>(responseString);
                return Tuple.Create(response.StatusCode, item);
            }

            return Tuple.Create(response.StatusCode, default(T));
        }

        /// <summary>
        /// Same steps as Post, returning only whether the status was a success.
        /// </summary>
        protected async Task<bool> Put(string path, HttpContent content, string accessToken = null, IDictionary<string, string> headers = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Put, path) { Content = content };
            if (accessToken != null)
            {
                request.SetAuthorizationHeader(accessToken);
            }

            if (headers != null && headers.Any())
            {
                request.AddCustomHeader(headers);
            }

            var response = await client.SendAsync(request).ConfigureAwait(false);
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Same flow as Post&lt;T&gt;, but typed for form bodies; AuthApiClient uses it to request
        /// tokens.
        /// </summary>
        protected async Task<ResponseItem<T>> PostFormUrlEncoded<T>(string path, FormUrlEncodedContent form, string accessToken = null, IDictionary<string, string> headers = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = form };
            if (accessToken != null)
            {
                request.SetAuthorizationHeader(accessToken);
            }

            if (headers != null && headers.Any())
            {
                request.AddCustomHeader(headers);
            }

            try
            {
                var response = await client.SendAsync(request);

                return await BuildApiItemResponse<T>(response);
            }
            catch (Exception exc)
            {
                return new ResponseItem<T>
                {
                    Message = $"Exception occured while calling POST {client.BaseAddress}/{path}: {exc.Message}"
                };
            }
        }

        /// <summary>
        /// Reads the body before checking the status, because on failure the body becomes the
        /// message.
        /// </summary>
        private async Task<ResponseItem<T>> BuildApiItemResponse<T>(HttpResponseMessage response)
        {
            T item = default;
            var stringContent = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode)
            {
                // Deserialization runs only on success, so a failed response always leaves Item as
                // default.
                item = JsonConvert.DeserializeObject<T>(stringContent);
            }

            // On failure the message is the body with all double quotes removed, for example the
            // body "Not found" in quotes gives Not found; an empty body falls back to the reason
            // phrase.
            return new ResponseItem<T>
            {
                IsSuccessful = response.IsSuccessStatusCode,
                Message = response.IsSuccessStatusCode
                ? string.Empty
                : string.IsNullOrEmpty(stringContent) ? response.ReasonPhrase : stringContent.Replace("\"", ""),
                Item = item
            };
        }
    }
}
