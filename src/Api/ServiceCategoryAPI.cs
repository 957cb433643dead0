/*
 * Wraps the /service-category endpoints. The list read is public and filtered by terminal, while
 * create, update and delete send an auth token. JSON goes both ways through Newtonsoft, and a
 * failed request gives an empty array, an empty ServiceCategory or 0.
 */
using WelsaTro.Types;
using Newtonsoft.Json;

namespace WelsaTro.Api
{
    public class ServiceCategoryAPI
    {
        public static ServiceCategory[] Get(string cloud_ep, int terminal_id)
        {
            // The terminal id is sent as the terminal query parameter, so only that terminal's
            // categories are requested; for example, terminal_id 4 yields
            // .../service-category/?terminal=4.
            NetResponse response = Generic.PublicGet(cloud_ep + "/service-category/?terminal=" + terminal_id);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<ServiceCategory[]>(response.content);
                return obj;
            }
            else
            {
                return new ServiceCategory[] { };
            }
        }
        
        public static ServiceCategory Create(string cloud_ep, ServiceCategory NewServiceCategory, string AuthToken)
        {
            string payload = JsonConvert.SerializeObject(NewServiceCategory);
            NetResponse response = Generic.Create(cloud_ep + "/service-category/", payload, AuthToken);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<ServiceCategory>(response.content);
                return obj;
            }
            else
            {
                return new ServiceCategory() { };
            }
        }

        public static ServiceCategory Update(string cloud_ep, ServiceCategory UpdateServiceCategory, string AuthToken)
        {
            string payload = JsonConvert.SerializeObject(UpdateServiceCategory);
            // The id in the path comes from the object being updated, and the path has no trailing
            // slash.
            NetResponse response = Generic.Update(cloud_ep + "/service-category/" + UpdateServiceCategory.id.ToString(), payload, AuthToken);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<ServiceCategory>(response.content);
                return obj;
            }
            else
            {
                return new ServiceCategory() { };
            }
        }
        public static int Delete(string cloud_ep, int id, string AuthToken)
        {
            NetResponse response = Generic.Delete(cloud_ep + "/service-category/" + id, AuthToken);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<ServiceCategory>(response.content);
                // The reply is read back as a ServiceCategory only to return its id; 0 marks
                // failure.
                return obj.id;
            }
            else
            {
                return 0;
            }
        }
    }
}
