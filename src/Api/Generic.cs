/*
 * Provides the shared HTTP layer for the API classes. Each synchronous helper creates its own
 * HttpClient, adds a "Token" Authorization header and/or a JSON Accept header, and runs the
 * matching async method on the thread pool. It then blocks on the result. The async methods catch
 * every exception and fold status codes into a NetResponse, so callers never see a throw from
 * here. Any 401 raises ApiEvents.UnauthorizedResponseReceived, and that event is the only state
 * shared between calls.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Text;
using System;
using System.Net;

namespace WelsaTro.Api
{
    /// <summary>
    /// Carries the outcome of one call. content holds the body on success, the reason phrase on an
    /// HTTP error, or exception text when the request itself failed.
    /// </summary>
    public struct NetResponse
    {
        public string content;
        public bool success;
        public int response_code;
        /// <summary>
        /// Records 200 for any success, and also for exception failures built with this
        /// constructor. Only FailedResponse stores the real status, so callers should test success
        /// rather than the code.
        /// </summary>
        public NetResponse(string content, bool success)
        {
            this.content = content;
            this.success = success;
            this.response_code = 200;
        }

        public NetResponse(string content, bool success, int response_code)
        {
            this.content = content;
            this.success = success;
            this.response_code = response_code;
        }
    }

    /// <summary>
    /// Lets the rest of the program react to expired or rejected credentials without checking each
    /// call's response code.
    /// </summary>
    public static class ApiEvents
    {
        public static event Action UnauthorizedResponseReceived;
        internal static void RaiseUnauthorizedResponseReceived()
        {
            // The null-conditional makes this a no-op when nobody is subscribed. Handlers run on
            // the thread where the request finished, not the caller's thread.
            UnauthorizedResponseReceived?.Invoke();
        }
    }

    class Generic
    {
        /// <summary>
        /// Returns the reason phrase, for example "Not Found" with 404; the error body is never
        /// read. A 401 raises the shared event first.
        /// </summary>
        private static NetResponse FailedResponse(HttpResponseMessage response)
        {
            int responseStatus = (int)response.StatusCode;
            if (responseStatus == 401)
            {
                ApiEvents.RaiseUnauthorizedResponseReceived();
            }
            return new NetResponse(response.ReasonPhrase, false, responseStatus);
        }
        public static NetResponse PublicGet(string address)
        {
            using HttpClient HttpClient = new HttpClient();
            // Running the async work on the thread pool means its awaits do not resume on the
            // caller's synchronization context, so blocking on Result cannot deadlock a UI thread.
            // Blocking also keeps the client alive until the request ends, because the using
            // disposes it only afterwards.
            Task<NetResponse> task = Task.Run(async () => await GetAsync(HttpClient, address));
            return task.Result;
        }

        public static NetResponse Get(string address, string AuthToken)
        {
            using HttpClient HttpClient = new HttpClient();
            // Adds the auth scheme "Token" followed by the token. An empty or null token still
            // sends the header, just as "Token ".
            HttpClient.DefaultRequestHeaders.Add("Authorization", "Token " + AuthToken);
            Task<NetResponse> task = Task.Run(async () => await GetAsync(HttpClient, address));
            return task.Result;
        }

        /// <summary>
        /// Reads the body only for 2xx statuses. Every exception, including the timeout
        /// cancellation that HttpClient raises after its default 100 seconds, becomes a failed
        /// NetResponse.
        /// </summary>
        public static async Task<NetResponse> GetAsync(HttpClient HttpClient, string address)
        {
            try
            {
                using HttpResponseMessage response = await HttpClient.GetAsync(address);

                bool success = response.IsSuccessStatusCode;
                if (success)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    return new NetResponse(content, true);
                }
                else
                {
                    return FailedResponse(response);
                }
            }
            catch (HttpRequestException e)
            {
                return new NetResponse(e.ToString(), false);
            }
            catch (WebException e)
            {
                return new NetResponse(e.ToString(), false);
            }
            catch (Exception e)
            {
                return new NetResponse(e.ToString(), false);
            }
        }

        /// <summary>
        /// The JSON content type is set on the body and JSON is asked for in Accept. Both the body
        /// and the client are disposed once the blocking call returns.
        /// </summary>
        public static NetResponse Create(string address, string content, string AuthToken)
        {

            using StringContent _StringContent = new StringContent(content);
            _StringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            using HttpClient HttpClient = new HttpClient();

            HttpClient.DefaultRequestHeaders.Add("Authorization", "Token " + AuthToken);
            HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            Task<NetResponse> task = Task.Run(async () => await CreateAsync(HttpClient, address, _StringContent));
            return task.Result;
        }

        /// <summary>
        /// The multipart content belongs to the caller and is not disposed here.
        /// </summary>
        public static NetResponse CreateForm(string address, MultipartFormDataContent content, string AuthToken)
        {
            using HttpClient HttpClient = new HttpClient();

            HttpClient.DefaultRequestHeaders.Add("Authorization", "Token " + AuthToken);
            HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            Task<NetResponse> task = Task.Run(async () => await CreateFormAsync(HttpClient, address, content));
            return task.Result;
        }
        /// <summary>
        /// Same as Create but without an Authorization header. Used where a day_pass in the URL
        /// authorizes the call.
        /// </summary>
        public static NetResponse PublicCreate(string address, string content)
        {
            using StringContent _StringContent = new StringContent(content);
            _StringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            using HttpClient HttpClient = new HttpClient();

            HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            Task<NetResponse> task = Task.Run(async () => await CreateAsync(HttpClient, address, _StringContent));
            return task.Result;
        }
        /// <summary>
        /// Sends the caller-built multipart form with only an Accept header.
        /// </summary>
        public static NetResponse PublicCreateForm(string address, MultipartFormDataContent content)
        {
            using HttpClient HttpClient = new HttpClient();

            HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            Task<NetResponse> task = Task.Run(async () => await CreateFormAsync(HttpClient, address, content));
            return task.Result;
        }
        /// <summary>
        /// POSTs the body. A 2xx returns the response text, and any other status goes to
        /// FailedResponse.
        /// </summary>
        public static async Task<NetResponse> CreateAsync(HttpClient HttpClient, string address, StringContent content)
        {
            try
            {
                using HttpResponseMessage response = await HttpClient.PostAsync(address, content);

                Console.WriteLine("response");
                Console.WriteLine(response.Content);
                bool success = response.IsSuccessStatusCode;
                if (success)
                {
                    string response_content = await response.Content.ReadAsStringAsync();
                    return new NetResponse(response_content, success);
                }
                else
                {
                    return FailedResponse(response);
                }
            }
            catch (HttpRequestException e)
            {
                return new NetResponse(e.ToString(), false);
            }
            catch (WebException e)
            {
                return new NetResponse(e.ToString(), false);
            }
            catch (Exception e)
            {
                return new NetResponse(e.ToString(), false);
            }
        }
        /// <summary>
        /// Behaves like CreateAsync but takes multipart content, so the boundary and content type
        /// come from the form itself.
        /// </summary>
        public static async Task<NetResponse> CreateFormAsync(HttpClient HttpClient, string address, MultipartFormDataContent content)
        {
            try
            {
                using HttpResponseMessage response = await HttpClient.PostAsync(address, content);
                Console.WriteLine(response);
                bool success = response.IsSuccessStatusCode;
                if (success)
                {
                    string response_content = await response.Content.ReadAsStringAsync();
                    
                    return new NetResponse(response_content, success);
                }
                else
                {
                    return FailedResponse(response);
                }
            }
            catch (HttpRequestException e)
            {
                return new NetResponse(e.ToString(), false);
            }
            catch (WebException e)
            {
                return new NetResponse(e.ToString(), false);
            }
            catch (Exception e)
            {
                return new NetResponse(e.ToString(), false);
            }
        }

        /// <summary>
        /// Creates the client first and the body second. Both are disposed when the method returns,
        /// after the request has finished.
        /// </summary>
        public static NetResponse Update(string address, string content, string AuthToken)
        {
            using HttpClient HttpClient = new HttpClient();
            HttpClient.DefaultRequestHeaders.Add("Authorization", "Token " + AuthToken);
            HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            using StringContent _StringContent = new StringContent(content);
            _StringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            Task<NetResponse> task = Task.Run(async () => await UpdateAsync(HttpClient, address, _StringContent));
            return task.Result;
        }

        /// <summary>
        /// Sends the string body through the same PATCH path as Update, labelled with the multipart
        /// content type and Accept header.
        /// </summary>
        public static NetResponse UpdateForm(string address, string content, string AuthToken)
        {
            using StringContent _StringContent = new StringContent(content);
            _StringContent.Headers.ContentType = new MediaTypeHeaderValue("multipart/form-data");
            using HttpClient HttpClient = new HttpClient();

            HttpClient.DefaultRequestHeaders.Add("Authorization", "Token " + AuthToken);
            HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("multipart/form-data"));

            Task<NetResponse> task = Task.Run(async () => await UpdateAsync(HttpClient, address, _StringContent));
            return task.Result;
        }

        /// <summary>
        /// Sends the PATCH without an Authorization header. The address is expected to carry its
        /// own day_pass.
        /// </summary>
        public static NetResponse PublicUpdate(string address, string content)
        {
            using HttpClient HttpClient = new HttpClient();
            HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            using StringContent _StringContent = new StringContent(content);
            _StringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            Task<NetResponse> task = Task.Run(async () => await UpdateAsync(HttpClient, address, _StringContent));
            return task.Result;
        }

        /// <summary>
        /// Builds the PATCH request by hand and sends it with SendAsync. On a 2xx the response body
        /// is returned.
        /// </summary>
        public static async Task<NetResponse> UpdateAsync(HttpClient HttpClient, string address, StringContent content)
        {
            try
            {
                using HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("PATCH"), address) { Content = content };
                using HttpResponseMessage response = await HttpClient.SendAsync(request);

                bool success = response.IsSuccessStatusCode;
                if (success)
                {
                    string response_content = await response.Content.ReadAsStringAsync();
                    return new NetResponse(response_content, true);
                }
                else
                {
                    return FailedResponse(response);
                }
            }
            catch (HttpRequestException e)
            {
                return new NetResponse(e.ToString(), false);
            }
            catch (WebException e)
            {
                return new NetResponse(e.ToString(), false);
            }
            catch (Exception e)
            {
                return new NetResponse(e.ToString(), false);
            }
        }

        /// <summary>
        /// A successful DELETE returns the response body, which callers such as
        /// FleetDriverAPI.Delete then parse for an id.
        /// </summary>
        public static NetResponse Delete(string address, string AuthToken)
        {
            using HttpClient HttpClient = new HttpClient();
            HttpClient.DefaultRequestHeaders.Add("Authorization", "Token " + AuthToken);

            Task<NetResponse> task = Task.Run(async () => await DeleteAsync(HttpClient, address));
            return task.Result;
        }

        /// <summary>
        /// Sends the same DELETE with no Authorization header.
        /// </summary>
        public static NetResponse PublicDelete(string address)
        {
            using HttpClient HttpClient = new HttpClient();

            Task<NetResponse> task = Task.Run(async () => await DeleteAsync(HttpClient, address));
            return task.Result;
        }

        public static async Task<NetResponse> DeleteAsync(HttpClient HttpClient, string address)
        {
            try
            {
                using HttpResponseMessage response = await HttpClient.DeleteAsync(address);

                bool success = response.IsSuccessStatusCode;
                if (success)
                {
                    string response_content = await response.Content.ReadAsStringAsync();
                    return new NetResponse(response_content, true);
                }
                else
                {
                    return FailedResponse(response);
                }
            }
            catch (HttpRequestException e)
            {
                return new NetResponse(e.ToString(), false);
            }
            catch (WebException e)
            {
                return new NetResponse(e.ToString(), false);
            }
            catch (Exception e)
            {
                return new NetResponse(e.ToString(), false);
            }
        }

        /// <summary>
        /// The UTF-8 JSON body is attached with no Authorization or Accept header.
        /// FleetDriverAPI.FleetLogin uses it for unauthenticated logins.
        /// </summary>
        public static NetResponse Post(string address, string content)
        {
            using HttpClient HttpClient = new HttpClient();
            using StringContent _StringContent = new StringContent(content, Encoding.UTF8, "application/json");
            Task<NetResponse> task = Task.Run(async () => await PostAsync(HttpClient, address, _StringContent));
            return task.Result;
        }

        /// <summary>
        /// Sends the POST as an explicit request message, with the same success and failure
        /// handling as the other async helpers.
        /// </summary>
        public static async Task<NetResponse> PostAsync(HttpClient HttpClient, string address, StringContent content)
        {
            try
            {
                using HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("POST"), address) { Content = content };
                using HttpResponseMessage response = await HttpClient.SendAsync(request);

                bool success = response.IsSuccessStatusCode;
                if (success)
                {
                    string response_content = await response.Content.ReadAsStringAsync();
                    return new NetResponse(response_content, true);
                }
                else
                {
                    return FailedResponse(response);
                }
            }
            catch (HttpRequestException e)
            {
                return new NetResponse(e.ToString(), false);
            }
            catch (WebException e)
            {
                return new NetResponse(e.ToString(), false);
            }
            catch (Exception e)
            {
                return new NetResponse(e.ToString(), false);
            }
        }
    }
}
