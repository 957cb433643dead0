/*
 * Checks whether a server is reachable by sending a GET to the given address with a trailing slash
 * added. It returns true only for a 2xx status and prints the body or the error to the console. No
 * auth header is sent, and a 401 does not raise ApiEvents.
 */
using System.Net.Http;
using System.Threading.Tasks;
namespace WelsaTro.Api
{
    public static class NetCheck
    {

        public static bool Start(string address) 
        {
            using HttpClient HttpClient = new HttpClient();
            Task<bool> task = Task.Run(async () => await GetAsync(HttpClient, address + "/"));
            return task.Result;
        }

        /// <summary>
        /// Any non-2xx status, network error or timeout yields false, and the console message
        /// differs by case.
        /// </summary>
        public static async Task<bool> GetAsync(HttpClient HttpClient, string address)
        {
            try
            {
                using HttpResponseMessage response = await HttpClient.GetAsync(address);

                bool success = response.IsSuccessStatusCode;
                if (success)
                {
                    string server_response = await response.Content.ReadAsStringAsync();

                    System.Console.WriteLine(server_response);
                    return true;
                }
                else
                {
                    System.Console.WriteLine("Could Not Connect to Server");
                    return false;
                }
            }
            catch (HttpRequestException ex)
            {
                System.Console.WriteLine("{0}", ex);
                return false;
            }
            catch (System.Net.WebException ex)
            {
                System.Console.WriteLine("{0}", ex);
                return false;
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("{0}", ex);
                return false;
            }
        }
    }
}
