/*
 * Wraps the server's one-time purchase endpoints: the reads use unauthenticated GETs, while
 * create, update and delete pass an auth token. Each method builds a URL from the cloud_ep base,
 * sends it through Generic, and on success deserializes the JSON body with Newtonsoft. Nothing
 * here throws on a failed request; callers get an empty object, an empty array or 0 instead.
 */
using WelsaTro.Types;
using Newtonsoft.Json;

namespace WelsaTro.Api
{
    public class OneTimePurchaseAPI
    {

        public static OneTimePurchase GetOne(string cloud_ep, int id)
        {
            NetResponse response = Generic.PublicGet(cloud_ep + "/one-time-purchase/" + id);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<OneTimePurchase>(response.content);
                return obj;
            }
            else
            {
                // Failure yields a new empty object, not null, so a caller can't detect a failed
                // fetch with a null check.
                return new OneTimePurchase() { };
            }
        }

        public static OneTimePurchase[] Get(string cloud_ep)
        {
            NetResponse response = Generic.PublicGet(cloud_ep + "/one-time-purchase");
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<OneTimePurchase[]>(response.content);
                return obj;
            }
            else
            {
                // An empty array lets callers loop over the result without a null check after a
                // failed request.
                return new OneTimePurchase[] { };
            }
        }

        public static OneTimePurchase Create(string cloud_ep, OneTimePurchase NewOneTimePurchase, string AuthToken)
        {
            string payload = JsonConvert.SerializeObject(NewOneTimePurchase);
            NetResponse response = Generic.Create(cloud_ep + "/one-time-purchase/", payload, AuthToken);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<OneTimePurchase>(response.content);
                return obj;
            }
            else
            {
                return new OneTimePurchase() { };
            }
        }

        public static OneTimePurchase Update(string cloud_ep, OneTimePurchase UpdateOneTimePurchase, string AuthToken)
        {
            string payload = JsonConvert.SerializeObject(UpdateOneTimePurchase);
            // The target URL takes the id carried in the object itself, so that object must hold
            // the id of an existing record.
            NetResponse response = Generic.Update(cloud_ep + "/one-time-purchase/" + UpdateOneTimePurchase.id.ToString() + "/", payload, AuthToken);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<OneTimePurchase>(response.content);
                return obj;
            }
            else
            {
                return new OneTimePurchase() { };
            }
        }
        public static int Delete(string cloud_ep, int id, string AuthToken){
            NetResponse response = Generic.Delete(cloud_ep + "/one-time-purchase/" + id, AuthToken);
            if (response.success)
            {
                // The server's delete reply is read as a OneTimePurchase and only its id is
                // returned; 0 stands for failure.
                var obj = JsonConvert.DeserializeObject<OneTimePurchase>(response.content);
                return obj.id;
            }
            else
            {
                return 0;
            }
        }
    }
}
