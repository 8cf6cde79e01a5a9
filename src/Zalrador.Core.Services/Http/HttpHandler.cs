/*
 * Keeps one process-wide HttpClient, built once in the static constructor, that uses no proxy,
 * does not follow redirects and decompresses gzip or deflate replies. GetAsync returns a URL's
 * body as a string, and any failure becomes an empty string instead of an exception.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Net;

namespace Zalrador.Core.Services.Http
{
    public class HttpHandler
    {
        static HttpHandler()
        {
            // A redirect comes back as a 3xx response, which GetStringAsync treats as a failure,
            // so GetAsync returns an empty string for it.
            var handler = new HttpClientHandler()
            {
                AllowAutoRedirect=false,
                Proxy=null,
                UseProxy=false,
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };
            var client=new HttpClient(handler);
            client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("deflate"));

            HttpClient = client;
        }

        private static readonly HttpClient HttpClient;

        public static async Task<string> GetAsync(string url)
        {
            try
            {
                return await HttpClient.GetStringAsync(url);
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
