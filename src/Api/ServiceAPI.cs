/*
 * Wraps the /service endpoints, all of which send an auth token, the list read included. Each call
 * serializes or deserializes Service objects as JSON with Newtonsoft, and a failed request returns
 * an empty Service, an empty array or 0.
 */
using WelsaTro.Types;
using Newtonsoft.Json;

namespace WelsaTro.Api
{
    public class ServiceAPI
    {
        public static Service[] Get(string cloud_ep, string AuthToken)
        {
            NetResponse response = Generic.Get(cloud_ep + "/service", AuthToken);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<Service[]>(response.content);
                return obj;
            }
            else
            {
                return new Service[] { };
            }
        }
        
        public static Service Create(string cloud_ep, Service NewService, string AuthToken)
        {
            string payload = JsonConvert.SerializeObject(NewService);
            // Create posts to "/service" with no trailing slash, while Update and Delete add "/"
            // and the id.
            NetResponse response = Generic.Create(cloud_ep + "/service", payload, AuthToken);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<Service>(response.content);
                return obj;
            }
            else
            {
                return new Service() { };
            }
        }

        public static Service Update(string cloud_ep, Service UpdateService, string AuthToken)
        {
            string payload = JsonConvert.SerializeObject(UpdateService);
            // The record to change is picked by the id inside UpdateService, so that id has to be
            // set.
            NetResponse response = Generic.Update(cloud_ep + "/service/" + UpdateService.id.ToString(), payload, AuthToken);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<Service>(response.content);
                return obj;
            }
            else
            {
                return new Service() { };
            }
        }
        public static int Delete(string cloud_ep, int id, string AuthToken)
        {
            NetResponse response = Generic.Delete(cloud_ep + "/service/" + id, AuthToken);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<Service>(response.content);
                // Returns the id from the server's reply; 0 is the failure value.
                return obj.id;
            }
            else
            {
                return 0;
            }
        }
    }
}
