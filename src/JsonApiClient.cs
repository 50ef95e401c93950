using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ALBELOR.Logging;
using System;
using Newtonsoft.Json;
using System.Web;

namespace ALBELOR.API
{
    public abstract class JsonApiClient
    {
        // Shared HttpClient for API requests to reduce overhead of creating a new instance for each request
        private static readonly HttpClient HttpClient = new HttpClient();
        public string BaseUrl { get; }
        private readonly string? apiKey;
        /// <summary>
        /// A null value makes Newtonsoft use its default settings for both serializing and
        /// deserializing.
        /// </summary>
        protected virtual JsonSerializerSettings JsonSerializerSettings { get; } = null;

        protected JsonApiClient(string baseUrl, string? apiKey)
        {
            BaseUrl = baseUrl;

            // The key is kept by this instance and added to each of its requests, as the static
            // client is shared by every instance.
            this.apiKey = apiKey;
        }

        /// <summary>
        /// Sends a request on the shared client with this instance's API key, if it has one.
        /// </summary>
        private Task<HttpResponseMessage> SendAsync(HttpMethod method, string url, HttpContent? content = null)
        {
            var request = new HttpRequestMessage(method, url) { Content = content };
            if (apiKey != null)
                request.Headers.Add(Headers.XApiKey, apiKey);
            return HttpClient.SendAsync(request);
        }

        /// <summary>
        /// Wraps the supplied data in an API message whose type is specific to the particular implementation
        /// </summary>
        protected abstract Message<T> WrapData<T>(T data);

        /// <summary>
        /// If the given message has the expected data, returns the data.
        /// Otherwise, returns null.
        /// </summary>
        private static T? SafeDataAccess<T>(Message<T> message) where T : class
        {
            return IsMessageOK(message) ? message.Data : null;
        }

        /// <summary>
        /// Returns true of the given message is non-null and has a valid version number.
        /// If the message is not OK, it will be reported via Log.Error and then return false.
        /// </summary>
        private static bool IsMessageOK([NotNullWhen(true)] IMessage? message)
        {
            if (message == null)
                return false;

            // A version mismatch is logged and treated like a missing message, so callers get null
            // either way.
            if (message.DoesVersionMatch() == false)
            {
                Log.Error($"Payment server version ({message.Version}) does not match client version ({message.GetCurrentVersion()}).");
                return false;
            }

            return true;
        }

        // -- METHODS --

        protected async Task<TData?> GetDataAsync<TMessage, TData>(
        string endPoint,
        Dictionary<string, string>? parameters) where TMessage : Message<TData> where TData : class
        {
            string? url = null;
            string response;

            try
            {
                // The URL is built inside the try so a failure to build it is logged too. In that
                // case the log shows an empty URL because url is still null.
                url = CombineUrl(parameters, BaseUrl, endPoint);
                using var httpResponse = await SendAsync(HttpMethod.Get, url);
                response = await httpResponse.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"error getting API response from {url}");
                return default;
            }

            TMessage message;

            try
            {
                // Deserialization failures log the raw JSON next to the URL, so the actual
                // response can be inspected.
                message = DeserializeObject<TMessage>(response);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"error deserializing API response from {url}{Environment.NewLine}JSON: {response}");
                return default;
            }

            // Null is returned both for a null message and for a version mismatch.
            return SafeDataAccess<TData>(message);
        }

        protected async Task<string?> PutDataAsync<T>(string endPoint, Dictionary<string, string>? parameters, T data)
        {
            string? url = null;
            string? json = null;

            try
            {
                url = CombineUrl(parameters, BaseUrl, endPoint);

                // Wrap the data object and serialize them both into JSON
                json = SerializeObject(WrapData(data));
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = await SendAsync(HttpMethod.Post, url, content);
                // The body is returned whatever the HTTP status code is. Only a failure to read it
                // gives null, and that failure is logged.
                try
                {
                    return await response.Content.ReadAsStringAsync();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"error reading API response from {url}");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"error posting data to API {url}{Environment.NewLine}JSON: {json}");
                return null;
            }
        }

        public T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, JsonSerializerSettings);
        }

        public string SerializeObject<T>(T obj)
        {
            return JsonConvert.SerializeObject(obj, JsonSerializerSettings);
        }

        /// <summary>
        /// With no parameters the result is a path only, with no query string.
        /// </summary>
        protected string CombineUrl(params string[] pathParts)
        {
            return CombineUrl(null, pathParts);
        }

        protected string CombineUrl(Dictionary<string, string>? parameters, params string[] pathParts)
        {
            var builder = new StringBuilder();

            foreach (var part in pathParts)
            {
                // Null or whitespace parts are skipped, so an empty endpoint adds nothing to the
                // path.
                if (!string.IsNullOrWhiteSpace(part))
                {
                    builder.Append(part);
                    // Each non-blank part ends with exactly one added slash unless it already has
                    // one, so the path "api" plus "items" becomes "api/items/", a trailing slash
                    // included.
                    if (part[part.Length - 1] != '/')
                        builder.Append('/');
                }
            }

            if (parameters is not null)
            {
                int count = 0;
                foreach (var parameter in parameters)
                {
                    // The first parameter opens the query with '?' and later ones join with '&'.
                    // For {a:" 1 ", b:""} the result is "?a=1&b".
                    builder.Append(count == 0 ? '?' : '&');
                    builder.Append(HttpUtility.UrlEncode(parameter.Key.Trim()));

                    // A blank or whitespace value writes the key alone, with no '='.
                    if (!string.IsNullOrWhiteSpace(parameter.Value))
                    {
                        builder.Append('=');
                        builder.Append(HttpUtility.UrlEncode(parameter.Value.Trim()));
                    }

                    count++;
                }
            }

            return builder.ToString();
        }
    }
}
