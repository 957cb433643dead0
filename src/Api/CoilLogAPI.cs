/*
 * Serializes a coil log to JSON and sends it through Generic.PublicCreate with the day pass in the
 * query. It returns the server's copy on success, otherwise an empty CoilLog.
 */
using WelsaTro.Types;
using Newtonsoft.Json;

namespace WelsaTro.Api
{
    class CoilLogAPI
    {
        public static CoilLog PublicCreate(string cloud_ep, CoilLog Log, string day_pass)
        {
            string JsonLog = JsonConvert.SerializeObject(Log);
            NetResponse response = Generic.PublicCreate(cloud_ep + "/coil-log/?day_pass=" + day_pass, JsonLog);

            if (response.success)
                return JsonConvert.DeserializeObject<CoilLog>(response.content);
            else
                return new CoilLog();


        }
    }
}
