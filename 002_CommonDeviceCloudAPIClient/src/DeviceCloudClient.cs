/*
 * Wraps one HttpClient bound to a base address and exposes a Refit-generated IDataAPI over it,
 * with JSON handled by Newtonsoft. The static factories differ only in the fixed base address they
 * pass to the constructor. A nested delegating handler buffers request and response bodies around
 * each send and times it. Disposing the wrapper disposes the shared HttpClient.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Diagnostics;

using Newtonsoft.Json;
using System.IO;

using Refit;

namespace Common.DeviceCloud.APIClient
{
    public class DeviceCloudClient : IDisposable
    {
        readonly HttpClient _client;

        public static DeviceCloudClient CreateAndroidLocalhost() => new DeviceCloudClient("http://10.0.2.2:54292");

        public static DeviceCloudClient CreateLocalhost() => new DeviceCloudClient("http://localhost:54292");

        public static DeviceCloudClient CreateDev() => new DeviceCloudClient("https://api-dev.service.example");
        public static DeviceCloudClient CreateQc() => new DeviceCloudClient("https://api-qc.service.example"); 
        public static DeviceCloudClient CreateUat() => new DeviceCloudClient("https://api-uat.service.example"); 
        public static DeviceCloudClient CreateProd() => new DeviceCloudClient("https://api-prod.service.example"); 

        public static DeviceCloudClient CreateJalnorixProd() => new DeviceCloudClient("https://api-partner-prod.service.example");

        public IDataAPI Api { get; }

        public Uri BaseAddress => _client.BaseAddress;

        /// <summary>
        /// The uri must be absolute, or the Uri constructor throws before any client exists.
        /// </summary>
        public DeviceCloudClient(string uri)
        {
            HttpClientHandler handler = new HttpClientHandler();

            _client = new HttpClient( handler ) { BaseAddress = new Uri(uri) };
            // Api sends through _client, so its calls fail once Dispose has run.
            Api = RestService.For<IDataAPI>(_client, new RefitSettings(new NewtonsoftJsonContentSerializer()));
        }        

        public void Dispose() => _client?.Dispose();

        class DebugHttpClientHandler : DelegatingHandler
        {

            public DebugHttpClientHandler() : base(new HttpClientHandler()) { }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
            {
                // Buffering the request body before sending lets it be read here and still be
                // sent.
                var requestContent = await GetContent(request.Content);

                var stopwatch = new Stopwatch();
                stopwatch.Start();
                string responseContent = null;
                try
                {
                    var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

                    responseContent = await GetContent(response.Content);

                    return response;
                }
                finally
                {
                    // Runs in finally so timing stops even when the send throws.
                    stopwatch.Stop();
                }
            }

            static async Task<string> GetContent(HttpContent content)
            {
                if (content == null)
                    return null;

                // Buffering lets the body be read more than once, so later readers still receive
                // it.
                await content.LoadIntoBufferAsync();
                var json = await content.ReadAsStringAsync();

                var stream = await content.ReadAsStreamAsync();
                // Rewinds the buffered stream so the next reader starts at the first byte.
                stream.Seek(0, SeekOrigin.Begin);

                return json;
            }
        }
    }

}
