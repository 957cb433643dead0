/*
 * Serializes an activation log to JSON and sends it through Generic.PublicCreate with the day pass
 * in the query string. On success it returns the record read back from the response, otherwise an
 * empty ActivationLog.
 */
using WelsaTro.Types;
using Newtonsoft.Json;

namespace WelsaTro.Api
{
    class ActivationLogAPI
    {
        public static ActivationLog PublicCreate(string cloud_ep, ActivationLog Log, string day_pass)
        {
            string JsonLog = JsonConvert.SerializeObject(Log);
            NetResponse response = Generic.PublicCreate(cloud_ep + "/activation-log/?day_pass=" + day_pass, JsonLog);

            if (response.success)
                return JsonConvert.DeserializeObject<ActivationLog>(response.content);
            else
                return new ActivationLog();



        }
    }
}
