/*
 * Builds and sends synchronous HTTP requests to one configured server. It joins relative urls to a
 * base, adds Basic authentication and extra headers, and attaches a string body. All instances
 * share one HttpClient, and GetResponseString reads a response body as UTF-8 text.
 */
using System.Net.Http.Headers;
using System.Text;

namespace HttpHelper
{
    /// <summary>HTTP calls to other servers (the proxy, if any, from HTTP_PROXY / NO_PROXY).</summary>
    public class CoreHepler
    {
        /// <summary>
        /// Shared by every instance, so connections are pooled across them.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();
        private readonly string _baseUrl;
        private readonly string _userName;
        private readonly string _password;

        /// <param name="baseUrl">Put before a relative url; empty for none.</param>
        /// <param name="userName">Basic authentication; empty for none.</param>
        public CoreHepler(string baseUrl, string userName, string password)
        {
            _baseUrl = baseUrl;
            _userName = userName;
            _password = password;
        }

        public HttpResponseMessage HttpSend(string url, string method, Dictionary<string, string> headers, string body, string contentType)
        {
            // Exactly one slash joins base and url: a base of "api/" and a url of "/users" give
            // "api/users".
            var request = new HttpRequestMessage(new HttpMethod(method), string.IsNullOrEmpty(_baseUrl) ? url : _baseUrl.TrimEnd('/') + "/" + url.TrimStart('/'));
            if (!string.IsNullOrEmpty(_userName))
            {
                // The header carries user:password in UTF-8, base64-encoded; a null password gives
                // "user:".
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(_userName + ":" + _password)));
            }
            foreach (var header in headers ?? new Dictionary<string, string>())
            {
                // Header values are not parsed. Content headers such as Content-Type are refused
                // on request headers and dropped without error.
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            // A body is attached only when given and when the method is not exactly "GET". The
            // content type defaults to JSON.
            if (body != null && method != "GET")
            {
                request.Content = new StringContent(body, Encoding.UTF8, contentType ?? "application/json");
            }
            return Client.Send(request);
        }

        public static string GetResponseString(HttpResponseMessage response)
        {
            using var reader = new StreamReader(response.Content.ReadAsStream(), Encoding.UTF8);
            return reader.ReadToEnd();
        }
    }
}
