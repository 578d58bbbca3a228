/*
 * Sends REST requests to the API through one shared RestSharp client and turns non-success
 * responses into ApiError exceptions. GetHttpClient creates the client on first use and points it
 * at BaseAddress on every call, so BaseAddress must be set before any request. The three
 * ExecuteHttpRequest variants differ only in what they return: the deserialized data, the raw body
 * text, or the whole response. Each treats 200, 201 and 204 as success and sends anything else to
 * ProcessHTTPResponseFailure, which throws on every branch.
 */
namespace NorvoNor.UiApi
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using RestSharp;
    using System.Net;
    using System.Linq;

    #endregion

    /// <summary>
    /// A collection of common API utilities
    /// </summary>
    public class Utilities
    {

        /// <summary>
        /// Created once and then reused by every request; it is static and shared.
        /// </summary>
        private static RestClient httpClient = null;

        public static string BaseAddress = string.Empty;

        /// <summary>
        /// Gets a REST http client.
        /// </summary>
        /// <returns>The HTTP client.</returns>
        public static RestClient GetHttpClient()
        {
            // A null, empty or whitespace BaseAddress fails here, before any client is created.
            if (NorvoNor.UiApi.Utilities.BaseAddress == null || NorvoNor.UiApi.Utilities.BaseAddress.Trim() == string.Empty)
            {
                throw new ApiError("Invalid Api base address");
            }

            if (httpClient == null)
            {

                httpClient = new RestClient();

                httpClient.AddHandler("application/json", new CustomJsonDeSerializer());

                // The culture is read only when the client is first built, so it stays the culture
                // of the thread that made the first request.
                httpClient.AddDefaultHeader("Accept-Language", Thread.CurrentThread.CurrentCulture.Name);
            }

            // This is set on every call, so a change to BaseAddress takes effect on the next
            // request.
            httpClient.BaseUrl = new Uri(NorvoNor.UiApi.Utilities.BaseAddress);

            return httpClient;
        }

        /// <summary>
        /// Execute a HTTP request to an API
        /// </summary>
        /// <returns>The HTTP request.</returns>
        /// <param name="request">Request.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static T ExecuteHttpRequest<T>(RestRequest request) where T : new()
        {
            var client = GetHttpClient();

            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Accept", "application/json");

            IRestResponse<T> response = client.Execute<T>(request);

            if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created || response.StatusCode == HttpStatusCode.NoContent)
            {
                return response.Data;
            }
            else
            {
                ProcessHTTPResponseFailure(response);
            }

            // This line is reached only if ProcessHTTPResponseFailure returns, but each of its
            // branches throws.
            return default(T);
        }

        /// <summary>
        /// Executes the http request.
        /// </summary>
        /// <returns>The http request.</returns>
        /// <param name="request">Request.</param>
        public static string ExecuteHttpRequest(RestRequest request)
        {
            var client = GetHttpClient();

            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Accept", "application/json");
            IRestResponse response = client.Execute(request);

            if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created || response.StatusCode == HttpStatusCode.NoContent)
            {
                return response.Content;
            }
            else
            {
                ProcessHTTPResponseFailure(response);
            }

            return "";
        }

        /// <summary>
        /// Executes the http request.
        /// </summary>
        /// <returns>The http request raw.</returns>
        /// <param name="request">Request.</param>
        public static IRestResponse ExecuteHttpRequestRaw(RestRequest request)
        {
            var client = GetHttpClient();

            // A file upload keeps the multipart content type RestSharp writes with its boundary.
            if (request.Files.Count == 0)
                request.AddHeader ("Content-Type", "application/json");
            request.AddHeader ("Accept", "application/json");

            // The timeout is in milliseconds, so 3600000 is one hour.
            request.Timeout = 3600000;
            IRestResponse response = client.Execute (request);

            if(response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created || response.StatusCode == HttpStatusCode.NoContent)
            {
                return response;
            }
            else
            {
                ProcessHTTPResponseFailure(response);
            }

            return null;
        }

        private static void ProcessHTTPResponseFailure(IRestResponse response)
        {
            // For these three codes, the body is expected to be a JSON array of message strings.
            // For example, a body of ["Name required","Bad date"] becomes an ApiError carrying two
            // messages.
            if (response.StatusCode == HttpStatusCode.PreconditionFailed ||
                response.StatusCode == HttpStatusCode.BadRequest ||
                response.StatusCode == HttpStatusCode.InternalServerError)
            {
                try
                {
                    var converter = new StringEnumConverter();

                    var result = JsonConvert.DeserializeObject<IEnumerable<string>>(response.Content, converter);

                    // An empty body or a literal null deserializes to null, so only the status
                    // description is reported.
                    if (result == null)
                    {
                        throw new ApiError(response.StatusDescription);
                    }

                    throw new ApiError(response.StatusDescription, result.ToList());

                }
                catch (JsonException)
                {
                    // A body that is not a string array, such as plain text or a JSON object, is
                    // kept whole as the single message.
                    throw new ApiError(response.StatusDescription, new List<string> { response.Content });
                }
            }
            else if ((int)response.StatusCode == 0)
            {
                // A status of 0 means no HTTP response came back, so RestSharp's transport error
                // message is used instead of a status description.
                throw new ApiError(response.ErrorMessage);
            }
            else if (string.IsNullOrEmpty(response.Content))
            {
                throw new ApiError(response.StatusDescription);
            }
            else
            {
                throw new ApiError(response.StatusDescription, new List<string> { response.Content });
            }
        }
    }
}
