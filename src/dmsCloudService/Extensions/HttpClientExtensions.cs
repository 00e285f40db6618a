/*
 * Extension methods that change an HttpClient's default headers, so every later request through
 * that client carries them; ApiClient calls them before sending.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace dmsCloudService.Extensions
{
    public static class HttpClientExtensions
    {
        public static void SetAuthorizationHeader(this HttpClient client, string accessToken)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            client.DefaultRequestHeaders.Accept.Clear();

            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        }

        public static void AddCustomHeader(this HttpClient client, IDictionary<string, string> headers)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            // A null dictionary throws here; ApiClient only passes non-null, non-empty ones.
            foreach (var headerItem in headers)
            {
                // A header name already present keeps its first value, so a later call cannot
                // change it.
                if (!client.DefaultRequestHeaders.Contains(headerItem.Key))
                {
                    client.DefaultRequestHeaders.Add(headerItem.Key, headerItem.Value);
                }
            }
        }
    }
}
