/*
 * Reports a ProgramError to the cloud service by serializing it to JSON and posting it. One path
 * authenticates with a user token header, the other passes a terminal day_pass in the query
 * string. Both return the server's copy of the record, or an empty ProgramError when the post
 * fails.
 */
using Newtonsoft.Json;
using WelsaTro.Types;

namespace WelsaTro.Api
{
    public static class ErrorReportAPI
    {

        /// <summary>
        /// Sends the Authorization header as "Token " plus AuthToken through Generic.Create. A 401
        /// raises ApiEvents.UnauthorizedResponseReceived before the empty result comes back.
        /// </summary>
        public static WelsaTro.Types.ProgramError Create(string cloud_ep, WelsaTro.Types.ProgramError Error, string AuthToken)
        {
            string jsonContent = JsonConvert.SerializeObject(Error);
            NetResponse response = Generic.Create(cloud_ep + "/program-error/", jsonContent, AuthToken);
            if (!response.success) return new WelsaTro.Types.ProgramError();
            WelsaTro.Types.ProgramError NewError = JsonConvert.DeserializeObject<WelsaTro.Types.ProgramError>(response.content);
            return NewError;
        }
        /// <summary>
        /// Posts to the terminal endpoint with no Authorization header. The day_pass in the query
        /// string is the only credential sent.
        /// </summary>
        public static WelsaTro.Types.ProgramError PublicCreate(string cloud_ep, WelsaTro.Types.ProgramError Error, string day_pass)
        {
            string jsonContent = JsonConvert.SerializeObject(Error);
            NetResponse response = Generic.PublicCreate(cloud_ep + "/terminal-program-error/?day_pass=" + day_pass, jsonContent);
            if (!response.success) return new WelsaTro.Types.ProgramError();
            WelsaTro.Types.ProgramError NewError = JsonConvert.DeserializeObject<WelsaTro.Types.ProgramError>(response.content);
            return NewError;
        }

    }
}
