/*
 * Sends a token-authenticated wash card transfer request through Generic.Create and returns the
 * WashCard parsed from the response, or default(WashCard) on failure.
 */
using WelsaTro.Types;
using Newtonsoft.Json;

namespace WelsaTro.Api
{
    public class TransferWashCardAPI
    {
        public static WashCard Transfer(string cloud_ep, int from_id, int to_id, string AuthToken)
        {
            var requestUrl = cloud_ep + Endpoints.WASHCARD_TRANSFER + "/?from_id=" + from_id + "&to_id=" + to_id;
            
            var response = Generic.Create(requestUrl, "{}", AuthToken);

            if (response.success)
                return JsonConvert.DeserializeObject<WashCard>(response.content);
            else
                return default(WashCard);
        }
    }
}
