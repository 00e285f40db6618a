/*
 * Checks that per-call tokens and headers stay on their own request when one DmsCloudApiClient
 * reuses a single HttpClient. RecordingHandler captures every request without sending it anywhere,
 * so the test can inspect the headers of each one in order.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace dmsCloudService.ApiClient.Tests
{
    public class HttpClientExtensionsTests
    {
        /// <summary>
        /// Keeps each request and answers it with an empty JSON object.
        /// </summary>
        private class RecordingHandler : HttpMessageHandler
        {
            /// <summary>
            /// Requests are kept in send order, so the indexes in the test match the order of the
            /// calls.
            /// </summary>
            public List<HttpRequestMessage> Requests { get; } = new List<HttpRequestMessage>();

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Requests.Add(request);
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("{}") });
            }
        }

        [Fact]
        public async Task EachRequestCarriesOnlyItsOwnTokenAndHeaders()
        {
            var handler = new RecordingHandler();
            // The base address is never contacted because the handler answers every request
            // itself.
            var api = new DmsCloudApiClient(new HttpClient(handler) { BaseAddress = new Uri("http://localhost/") });

            await api.GetDatabaseInfo("token-a", new Dictionary<string, string> { ["X-Tenant"] = "a" });
            await api.GetDatabaseInfo("token-b", new Dictionary<string, string> { ["X-Tenant"] = "b" });
            await api.PingCloudApi();

            // The second request must carry only token-b and one "b" tenant value; a leftover from
            // the first call would show up as a second value.
            Assert.Equal("Bearer token-b", handler.Requests[1].Headers.Authorization.ToString());
            Assert.Equal(new[] { "b" }, handler.Requests[1].Headers.GetValues("X-Tenant"));
            // A call made without a token must send neither Authorization nor the earlier tenant
            // header.
            Assert.Null(handler.Requests[2].Headers.Authorization);
            Assert.False(handler.Requests[2].Headers.Contains("X-Tenant"));
        }
    }
}
