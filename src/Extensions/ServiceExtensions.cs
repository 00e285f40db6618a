/*
 * Registers two typed HTTP clients in the dependency injection container: one for the cloud API at
 * baseUrl and one for the auth API at authUrl. Both get the same pipeline. That pipeline sets a
 * 15-minute timeout, sends a Brotli Accept-Encoding header and uses a primary handler that
 * decompresses Brotli. It also recycles handlers every 10 minutes and applies the retry policy
 * from GetRetryPolicy. That policy retries transient failures (HttpRequestException, 5xx and 408
 * responses) with no attempt limit, two seconds apart, and writes each retry to the console.
 */
using dmsCloudService.ApiClient;
using Microsoft.Extensions.DependencyInjection;
using Polly;
using Polly.Extensions.Http;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace dmsCloudService.ApiClient.Extensions
{
    public static class ServiceExtensions
    {
        public static void ConfigureApiClients(this IServiceCollection services, Uri baseUrl, Uri authUrl)
        {
            services
                .AddHttpClient<IDmsCloudApiClient, DmsCloudApiClient>(client =>
                {
                    client.BaseAddress = baseUrl;
                    // The policy handler runs inside the client's pipeline, so this timeout bounds
                    // the whole call, retries included.
                    client.Timeout = TimeSpan.FromMinutes(15);
                    // Brotli is the only encoding offered, and the handler below decompresses it,
                    // so callers read plain content.
                    client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("br"));
                })
                .ConfigurePrimaryHttpMessageHandler(() =>
                {
                    return new HttpClientHandler()
                    {
                        AutomaticDecompression = DecompressionMethods.Brotli
                    };
                })
                .SetHandlerLifetime(TimeSpan.FromMinutes(10))
                .AddPolicyHandler(GetRetryPolicy());

            services
                .AddHttpClient<IAuthApiClient, AuthApiClient>(client =>
                {
                    client.BaseAddress = authUrl;
                    client.Timeout = TimeSpan.FromMinutes(15);
                    client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("br"));
                })
                .ConfigurePrimaryHttpMessageHandler(() =>
                {
                    return new HttpClientHandler()
                    {
                        AutomaticDecompression = DecompressionMethods.Brotli
                    };
                })
                .SetHandlerLifetime(TimeSpan.FromMinutes(10))
                .AddPolicyHandler(GetRetryPolicy());
        }

        private static IAsyncPolicy<HttpResponseMessage> GetRetryPolicy()
        {
            return HttpPolicyExtensions
                .HandleTransientHttpError()
                .RetryForeverAsync(
                    async (outcome, retryAttempt, context) =>
                    {
                        // The wait is the same two seconds for every attempt, whatever
                        // retryAttempt is, and it is printed as a TimeSpan, e.g. 00:00:02.
                        var secondsToWait = TimeSpan.FromSeconds(2);
                        // The reason is the exception message when the request threw, otherwise
                        // the response status, e.g. ServiceUnavailable.
                        var reason = outcome.Exception?.Message ?? outcome.Result?.StatusCode.ToString();
                        Console.WriteLine($"Retry {retryAttempt} after {secondsToWait} seconds due to: {reason}");
                        // The retry waits for this callback to finish before the next attempt, so
                        // this delay is the only spacing between retries.
                        await System.Threading.Tasks.Task.Delay(secondsToWait);
                    }
                );
        }
    }
}
