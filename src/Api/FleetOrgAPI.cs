/*
 * Provides CRUD calls for fleet organisations against the cloud service. Each call serializes its
 * input where needed and routes it through a Generic helper, then deserializes the JSON reply.
 * Failed requests return an empty FleetOrg, an empty array or 0 instead of throwing. Only GetOne
 * skips the auth token.
 */
using Newtonsoft.Json;
using WelsaTro.Types;

namespace WelsaTro.Api
{
    public static class FleetOrgAPI
    {

        /// <summary>
        /// Fetches one organisation by id through the unauthenticated GET.
        /// </summary>
        public static WelsaTro.Types.FleetOrg GetOne(string cloud_ep, int id)
        {
            NetResponse response = Generic.PublicGet(cloud_ep + "/fleet-org/" + id + "/");
            if (!response.success) return new WelsaTro.Types.FleetOrg();
            WelsaTro.Types.FleetOrg Instance = JsonConvert.DeserializeObject<WelsaTro.Types.FleetOrg>(response.content);
            return Instance;
        }
        /// <summary>
        /// Lists organisations with the caller's token. On failure the result is an empty array
        /// rather than null.
        /// </summary>
        public static WelsaTro.Types.FleetOrg[] Get(string cloud_ep, string AuthToken)
        {
            NetResponse response = Generic.Get(cloud_ep + "/fleet-org/", AuthToken);
            if (!response.success) return new WelsaTro.Types.FleetOrg[0];
            WelsaTro.Types.FleetOrg[] collection = JsonConvert.DeserializeObject<WelsaTro.Types.FleetOrg[]>(response.content);
            return collection;
        }

        public static WelsaTro.Types.FleetOrg Create(string cloud_ep, WelsaTro.Types.FleetOrg NewFleetOrg, string AuthToken)
        {
            string jsonContent = JsonConvert.SerializeObject(NewFleetOrg);
            NetResponse response = Generic.Create(cloud_ep + "/fleet-org/", jsonContent, AuthToken);
            if (!response.success) return new WelsaTro.Types.FleetOrg();
            WelsaTro.Types.FleetOrg Created = JsonConvert.DeserializeObject<WelsaTro.Types.FleetOrg>(response.content);
            return Created;
        }

        /// <summary>
        /// Generic.Update sends this as a PATCH. The target is chosen by UpdateFleetOrg.id, so that
        /// id must already exist on the server.
        /// </summary>
        public static WelsaTro.Types.FleetOrg Update(string cloud_ep, WelsaTro.Types.FleetOrg UpdateFleetOrg, string AuthToken)
        {
            string jsonContent = JsonConvert.SerializeObject(UpdateFleetOrg);
            NetResponse response = Generic.Update(cloud_ep + "/fleet-org/" + UpdateFleetOrg.id + "/", jsonContent, AuthToken);
            if (!response.success) return new WelsaTro.Types.FleetOrg();
            WelsaTro.Types.FleetOrg Updated = JsonConvert.DeserializeObject<WelsaTro.Types.FleetOrg>(response.content);
            return Updated;
        }
        /// <summary>
        /// Returns the id parsed from the response body, or 0 when the request fails.
        /// </summary>
        public static int Delete(string cloud_ep, int id, string AuthToken)
        {
            NetResponse response = Generic.Delete(cloud_ep + "/fleet-org/" + id + "/", AuthToken);
            if (!response.success) return 0;
            WelsaTro.Types.FleetOrg Instance = JsonConvert.DeserializeObject<WelsaTro.Types.FleetOrg>(response.content);
            return Instance.id;
        }

    }
}
