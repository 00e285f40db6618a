/*
 * Extension methods that set the headers of one request; ApiClient calls them before sending it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace dmsCloudService.Extensions
{
    public static class HttpClientExtensions
    {
        public static void SetAuthorizationHeader(this HttpRequestMessage request, string accessToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            request.Headers.Accept.Clear();

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        }

        public static void AddCustomHeader(this HttpRequestMessage request, IDictionary<string, string> headers)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // A null dictionary throws here; ApiClient only passes non-null, non-empty ones.
            foreach (var headerItem in headers)
            {
                // A header name already present on the request, such as Authorization, keeps its
                // value.
                if (!request.Headers.Contains(headerItem.Key))
                {
                    request.Headers.Add(headerItem.Key, headerItem.Value);
                }
            }
        }
    }
}
