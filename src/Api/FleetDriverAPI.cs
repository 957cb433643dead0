/*
 * Provides CRUD and login calls for fleet drivers against the cloud service. Each call serializes
 * its input with Newtonsoft.Json and hands it to the matching Generic helper (PublicGet, Get,
 * Create, Update, PublicUpdate, Delete or Post). It then deserializes the reply. Failures come
 * back as an empty FleetDriver, an empty array or 0, so callers test the id or length rather than
 * catching exceptions.
 */
using Newtonsoft.Json;
using WelsaTro.Types;

namespace WelsaTro.Api
{
    public static class FleetDriverAPI
    {

        /// <summary>
        /// Fetches one driver without an auth token. The id is appended directly after the path.
        /// </summary>
        public static WelsaTro.Types.FleetDriver GetOne(string cloud_ep, int id)
        {
            NetResponse response = Generic.PublicGet(cloud_ep + "/fleet-driver/" + id);
            if (!response.success) return new WelsaTro.Types.FleetDriver();
            WelsaTro.Types.FleetDriver Instance = JsonConvert.DeserializeObject<WelsaTro.Types.FleetDriver>(response.content);
            return Instance;
        }
        /// <summary>
        /// query_params goes after the "?" unchanged. With the default empty string the URL simply
        /// ends in "?".
        /// </summary>
        public static WelsaTro.Types.FleetDriver[] Get(string cloud_ep, string AuthToken, string query_params = "")
        {
            NetResponse response = Generic.Get(cloud_ep + "/fleet-driver/?" + query_params, AuthToken);
            if (!response.success) return new WelsaTro.Types.FleetDriver[0];
            WelsaTro.Types.FleetDriver[] collection = JsonConvert.DeserializeObject<WelsaTro.Types.FleetDriver[]>(response.content);
            return collection;
        }

        /// <summary>
        /// On success the returned object is the server's version, including any id it assigned.
        /// </summary>
        public static WelsaTro.Types.FleetDriver Create(string cloud_ep, WelsaTro.Types.FleetDriver NewFleetDriver, string AuthToken)
        {
            string jsonContent = JsonConvert.SerializeObject(NewFleetDriver);
            NetResponse response = Generic.Create(cloud_ep + "/fleet-driver/", jsonContent, AuthToken);
            if (!response.success) return new WelsaTro.Types.FleetDriver();
            WelsaTro.Types.FleetDriver Created = JsonConvert.DeserializeObject<WelsaTro.Types.FleetDriver>(response.content);
            return Created;
        }

        /// <summary>
        /// The driver's own id picks the resource, and Generic.Update sends the body as a PATCH. On
        /// failure the result is an empty driver, not the input.
        /// </summary>
        public static WelsaTro.Types.FleetDriver Update(string cloud_ep, WelsaTro.Types.FleetDriver UpdateFleetDriver, string AuthToken)
        {
            string jsonContent = JsonConvert.SerializeObject(UpdateFleetDriver);
            NetResponse response = Generic.Update(cloud_ep + "/fleet-driver/" + UpdateFleetDriver.id + "/", jsonContent, AuthToken);
            if (!response.success) return new WelsaTro.Types.FleetDriver();
            WelsaTro.Types.FleetDriver Updated = JsonConvert.DeserializeObject<WelsaTro.Types.FleetDriver>(response.content);
            return Updated;
        }

        /// <summary>
        /// This is the terminal variant: a PATCH to the terminal path, authorized by day_pass
        /// instead of a token.
        /// </summary>
        public static WelsaTro.Types.FleetDriver PublicUpdate(string cloud_ep, WelsaTro.Types.FleetDriver UpdateFleetDriver, string day_pass)
        {
            string jsonContent = JsonConvert.SerializeObject(UpdateFleetDriver);
            NetResponse response = Generic.PublicUpdate(cloud_ep + "/terminal-fleet-driver/" + UpdateFleetDriver.id + "/?day_pass=" + day_pass, jsonContent);
            if (!response.success) return new WelsaTro.Types.FleetDriver();
            WelsaTro.Types.FleetDriver Updated = JsonConvert.DeserializeObject<WelsaTro.Types.FleetDriver>(response.content);
            return Updated;
        }

        /// <summary>
        /// Returns the id read from the response body, or 0 when the request fails. Callers can
        /// therefore treat 0 as "not deleted".
        /// </summary>
        public static int Delete(string cloud_ep, int id, string AuthToken)
        {
            NetResponse response = Generic.Delete(cloud_ep + "/fleet-driver/" + id + "/", AuthToken);
            if (!response.success) return 0;
            WelsaTro.Types.FleetDriver Instance = JsonConvert.DeserializeObject<WelsaTro.Types.FleetDriver>(response.content);
            return Instance.id;
        }

        /// <summary>
        /// Generic.Post sends the serialized credentials as UTF-8 JSON with no Authorization
        /// header. A rejected login yields an empty FleetDriver.
        /// </summary>
        public static WelsaTro.Types.FleetDriver FleetLogin(string cloud_ep, WelsaTro.Types.FleetLogin FleetLogin)
        {
            string jsonContent = JsonConvert.SerializeObject(FleetLogin);
            NetResponse response = Generic.Post(cloud_ep + "/fleet-auth/", jsonContent);
            if (!response.success) return new WelsaTro.Types.FleetDriver();
            WelsaTro.Types.FleetDriver driver = JsonConvert.DeserializeObject<WelsaTro.Types.FleetDriver>(response.content);
            return driver;
        }

    }
}
