using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace dmsCloudService.ApiClient.Tests
{
    public class AuthApiClientTests : IClassFixture<StubServer>
    {
        private const string ActivatedEmail = "root@example.com";
        /// <summary>
        /// This id must equal the one the shared server gives for ActivatedEmail, or the company
        /// and license tests fail.
        /// </summary>
        private static readonly Guid ActivatedCompanyId = Guid.Parse("3f2504e0-4f89-11d3-9a0c-0305e82c3301");

        private readonly StubServer server;

        public AuthApiClientTests(StubServer server)
        {
            this.server = server;
        }

        [Fact]
        public async Task PingsTheApi()
        {
            Assert.True(await server.Api.PingCloudApi());
        }

        [Fact]
        public async Task GetsAnAccessToken()
        {
            var token = await server.Auth.GetAccessTokenByClientCredentials();

            Assert.True(token.IsSuccessful);
            Assert.False(string.IsNullOrEmpty(token.Item));
        }

        [Fact]
        public async Task GetsTheCompanyIdOfAnActivatedRootUserOnly()
        {
            var known = await server.Auth.GetCompanyIdIfRootUserActivated(ActivatedEmail);
            var unknown = await server.Auth.GetCompanyIdIfRootUserActivated("nobody@example.com");

            Assert.True(known.IsSuccessful);
            Assert.Equal(ActivatedCompanyId, known.Item);
            Assert.False(unknown.IsSuccessful);
            // An unknown email is expected to give IsSuccessful false with Item left at
            // Guid.Empty.
            Assert.Equal(Guid.Empty, unknown.Item);
        }

        [Fact]
        public async Task UploadedLicenseIsListedForTheCompany()
        {
            var auth = server.Auth;
            // The file bytes are a JSON license with licenseId and name; the upload takes no
            // token, while the listing below needs one, so a token is fetched first.
            await auth.UploadLicenseFile(ActivatedEmail, Encoding.UTF8.GetBytes("{\"licenseId\":\"LIC-7\",\"name\":\"Seven\"}"));

            var token = await auth.GetAccessTokenByClientCredentials();
            var licenses = await auth.GetLicensesByCompanyId(ActivatedCompanyId, token.Item, null);

            Assert.Contains(licenses, l => l.LicenseId == "LIC-7" && l.Name == "Seven");
        }

        [Fact]
        public async Task CreatedJobPasswordIsReadBackByJobId()
        {
            var created = await server.Auth.CreateOneJobPassword(42, ActivatedCompanyId);
            var read = await server.Auth.GetOneJobPasswordByJobId(42, null);

            Assert.True(created.IsSuccessful);
            // The read result must contain both the created password and the text of the created
            // id.
            Assert.Contains(created.Item.Password, read);
            Assert.Contains(created.Item.Id.ToString(), read);
        }

        [Fact]
        public async Task JobPasswordForAnUnknownCompanyFailsWithTheServersMessage()
        {
            var created = await server.Auth.CreateOneJobPassword(43, Guid.NewGuid());

            Assert.False(created.IsSuccessful);
            Assert.Equal("Company not found", created.Message);
        }

        [Fact]
        public async Task RefusedTokenRequestCarriesTheBodyAsMessage()
        {
            // The using statement disposes this extra server when the test ends, and the shared
            // fixture is left untouched.
            using var refusing = new StubServer("another secret");

            var token = await refusing.Auth.GetAccessTokenByClientCredentials();

            Assert.False(token.IsSuccessful);
            // The refusal's response body is expected to come through unchanged as Message.
            Assert.Equal("Invalid client credentials", token.Message);
        }
    }
}
