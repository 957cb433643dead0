/*
 * Reads and changes special packages on the server. The three reads are unauthenticated: one by
 * id, one for the full list, and an overload that adds a day_pass to get a terminal's list.
 * Create, update and delete send an auth token. Payloads and replies are JSON through Newtonsoft,
 * and failures return an empty package, an empty array or 0.
 */
using WelsaTro.Types;
using Newtonsoft.Json;

namespace WelsaTro.Api
{
    public class SpecialPackageAPI
    {

        public static SpecialPackage GetOne(string cloud_ep, int id)
        {
            NetResponse response = Generic.PublicGet(cloud_ep + "/special-package/" + id);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<SpecialPackage>(response.content);
                return obj;
            }
            else
            {
                return new SpecialPackage() { };
            }
        }

        public static SpecialPackage[] Get(string cloud_ep)
        {
            // The list URL ends in a slash, and the overload below adds its query after that
            // slash.
            NetResponse response = Generic.PublicGet(cloud_ep + "/special-package/");
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<SpecialPackage[]>(response.content);
                return obj;
            }
            else
            {
                return new SpecialPackage[] { };
            }
        }

        // Get a terminal-specific list of special packages
        public static SpecialPackage[] Get(string cloud_ep, string day_pass)
        {
            // The day_pass is the only difference from the plain list call; it is appended
            // unescaped, so it must already be URL-safe.
            NetResponse response = Generic.PublicGet(cloud_ep + "/special-package/?day_pass=" + day_pass);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<SpecialPackage[]>(response.content);
                return obj;
            }
            else
            {
                return new SpecialPackage[] { };
            }
        }

        public static SpecialPackage Create(string cloud_ep, SpecialPackage NewSpecialPackage, string AuthToken)
        {
            string payload = JsonConvert.SerializeObject(NewSpecialPackage);
            // Returns the package as the server sends it back, not the object that was passed in.
            NetResponse response = Generic.Create(cloud_ep + "/special-package/", payload, AuthToken);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<SpecialPackage>(response.content);
                return obj;
            }
            else
            {
                return new SpecialPackage() { };
            }
        }

        public static SpecialPackage Update(string cloud_ep, SpecialPackage UpdateSpecialPackage, string AuthToken)
        {
            string payload = JsonConvert.SerializeObject(UpdateSpecialPackage);
            // The id from UpdateSpecialPackage picks the record, and the path ends in "/?" with an
            // empty query.
            NetResponse response = Generic.Update(cloud_ep + "/special-package/" + UpdateSpecialPackage.id.ToString() + "/?", payload, AuthToken);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<SpecialPackage>(response.content);
                return obj;
            }
            else
            {
                return new SpecialPackage() { };
            }
        }
        public static int Delete(string cloud_ep, int id, string AuthToken)
        {
            NetResponse response = Generic.Delete(cloud_ep + "/special-package/" + id, AuthToken);
            if (response.success)
            {
                // Only the id of the returned package is kept; 0 means the request failed.
                var obj = JsonConvert.DeserializeObject<SpecialPackage>(response.content);
                return obj.id;
            }
            else
            {
                return 0;
            }
        }
    }
}
