using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using dmsCloudService.Extensions;
using Xunit;

namespace dmsCloudService.ApiClient.Tests
{
    public class HttpClientExtensionsTests
    {
        [Fact]
        public void AddCustomHeaderKeepsTheFirstValue()
        {
            var client = new HttpClient();
            client.AddCustomHeader(new Dictionary<string, string> { ["X-Tenant"] = "first" });
            client.AddCustomHeader(new Dictionary<string, string> { ["X-Tenant"] = "second", ["X-Other"] = "other" });

            Assert.Equal(new[] { "first" }, client.DefaultRequestHeaders.GetValues("X-Tenant").ToArray());
            Assert.Equal(new[] { "other" }, client.DefaultRequestHeaders.GetValues("X-Other").ToArray());
        }

        [Fact]
        public void SetAuthorizationHeaderSetsBearerAndClearsAccept()
        {
            var client = new HttpClient();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            client.SetAuthorizationHeader("token-1");

            Assert.Equal("Bearer token-1", client.DefaultRequestHeaders.Authorization.ToString());
            Assert.Empty(client.DefaultRequestHeaders.Accept);
        }
    }
}
