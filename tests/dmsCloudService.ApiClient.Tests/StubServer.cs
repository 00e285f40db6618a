using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using dmsCloudService.ApiClient.Extensions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace dmsCloudService.ApiClient.Tests
{
    /// <summary>
    /// Hosts the stand-in server on a free loopback port and hands out the library's clients as a
    /// caller wires them, with the same address for the API and for auth.
    /// </summary>
    public class StubServer : WebApplicationFactory<Program>
    {
        private readonly string clientSecret;
        private readonly ServiceProvider clients;

        public StubServer() : this(null)
        {
        }

        /// <summary>
        /// A server that accepts another client secret than the one AuthApiClient sends.
        /// </summary>
        internal StubServer(string clientSecret)
        {
            this.clientSecret = clientSecret;
            UseKestrel(options => options.Listen(IPAddress.Loopback, 0));
            StartServer();
            var address = new Uri(Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First() + "/");
            var services = new ServiceCollection();
            services.ConfigureApiClients(address, address);
            clients = services.BuildServiceProvider();
        }

        public IAuthApiClient Auth => clients.GetRequiredService<IAuthApiClient>();

        public IDmsCloudApiClient Api => clients.GetRequiredService<IDmsCloudApiClient>();

        public async Task<string> Token()
        {
            return (await Auth.GetAccessTokenByClientCredentials()).Item;
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            if (clientSecret != null)
            {
                builder.UseSetting("Auth:ClientSecret", clientSecret);
            }
        }
    }
}
