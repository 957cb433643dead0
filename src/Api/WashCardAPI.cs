/*
 * Wraps the wash card REST calls as static methods that build a URL from the cloud endpoint, an
 * Endpoints path, an optional id and a query string, and send it through the matching Generic
 * helper. Token methods use the WASH_CARD path. Public methods use the terminal paths and
 * authenticate with day_pass in the query. JSON bodies and responses go through Newtonsoft.Json.
 * On failure, single-card calls return default(WashCard), the list call returns an empty array and
 * the bool calls return false.
 */
using System;
using WelsaTro.Types;
using Newtonsoft.Json;

namespace WelsaTro.Api
{
    public class WashCardAPI
    {
        public static WashCard GetOne(string cloud_ep, int id, string token, string card_number = "")
        {
            var requestUrl = cloud_ep + Endpoints.WASH_CARD + "/" + id + "/";
            // The query is added only when card_number is not the empty default, so an ordinary
            // call requests just "/wash-card/{id}/".
            if (card_number != "") requestUrl += "?card_number=" + card_number;
            var response = Generic.Get(requestUrl, token);

            if (response.success)
                return JsonConvert.DeserializeObject<WashCard>(response.content);
            else
                return default(WashCard);
        }

        /// <summary>
        /// On failure this returns an empty array instead of a default value, so callers can loop
        /// over the result without a separate failure check.
        /// </summary>
        public static WashCard[] Get(string cloud_ep, string token)
        {
            var response = Generic.Get(cloud_ep + Endpoints.WASH_CARD + "/", token);

            if (response.success)
                return JsonConvert.DeserializeObject<WashCard[]>(response.content);
            else
                return new WashCard[0];
        }

        public static WashCard Create(string cloud_ep, WashCard NewWashCard, string AuthToken)
        {
            string inputJson = JsonConvert.SerializeObject(NewWashCard);
            var response = Generic.Create(cloud_ep + Endpoints.WASH_CARD + "/", inputJson, AuthToken);

            if (response.success)
                return JsonConvert.DeserializeObject<WashCard>(response.content);
            else
                return default(WashCard);
        }

        public static WashCard Update(string cloud_ep, WashCard UpdateWashCard, string AuthToken)
        {
            string inputJson = JsonConvert.SerializeObject(UpdateWashCard);
            // The id is taken from the card being sent, so the object must already hold the server
            // id of the card to update.
            var response = Generic.Update(cloud_ep + Endpoints.WASH_CARD + "/" + UpdateWashCard.id + "/?", inputJson, AuthToken);

            if (response.success)
                return JsonConvert.DeserializeObject<WashCard>(response.content);
            else
                return default(WashCard);
        }

        public static WashCard PublicUpdate(string cloud_ep, WashCard UpdateWashCard, string day_pass)
        {
            string inputJson = JsonConvert.SerializeObject(UpdateWashCard);
            var response = Generic.PublicUpdate(cloud_ep + Endpoints.TERMINAL_WASH_CARD + "/" + UpdateWashCard.id + "/?day_pass=" + day_pass, inputJson);

            if (response.success)
                return JsonConvert.DeserializeObject<WashCard>(response.content);
            else
                return default(WashCard);
        }

        /// <summary>
        /// Same request as the overload above, but it also hands back the raw status code and body
        /// so the caller can tell why an update failed.
        /// </summary>
        public static WashCard PublicUpdate(string cloud_ep, WashCard UpdateWashCard, string day_pass, out int responseCode, out string responseContent)
        {
            string inputJson = JsonConvert.SerializeObject(UpdateWashCard);
            var response = Generic.PublicUpdate(cloud_ep + Endpoints.TERMINAL_WASH_CARD + "/" + UpdateWashCard.id + "/?day_pass=" + day_pass, inputJson);

            // Both out values are set before the success check, so they reach the caller on
            // failure as well as on success.
            responseCode = response.response_code;
            responseContent = response.content;

            if (response.success)
                return JsonConvert.DeserializeObject<WashCard>(response.content);
            else
                return default(WashCard);
        }

        /// <summary>
        /// Public lookup by card number. Server: GET /terminal-wash-card/0/?card_number=...&day_pass=...
        /// Uses the same endpoint as PublicUpdate with id 0.
        /// </summary>
        public static WashCard PublicGetOneByCardNumber(string cloud_ep, string cardNumber, string day_pass, out int responseCode)
        {
            // Only the card number is escaped, and a null number becomes empty. Example: "AB 12"
            // is sent as "card_number=AB%2012". day_pass is appended as given.
            var requestUrl = cloud_ep + Endpoints.TERMINAL_WASH_CARD + "/0/?card_number=" + Uri.EscapeDataString(cardNumber ?? "") + "&day_pass=" + day_pass;
            var response = Generic.PublicGet(requestUrl);

            responseCode = response.response_code;

            if (response.success)
                return JsonConvert.DeserializeObject<WashCard>(response.content);
            else
                return default(WashCard);
        }

        /// <summary>
        /// Public lock: POST /terminal-wash-card-lock with day_pass and card_id. Returns success and sets responseCode.
        /// </summary>
        public static bool PublicLock(string cloud_ep, int washCardId, string day_pass, out int responseCode)
        {
            // Card id and day_pass go in the query, and the body is an empty JSON object. Example:
            // id 42 gives "/terminal-wash-card-lock/?day_pass=…&card_id=42".
            string requestUrl = cloud_ep + Endpoints.TERMINAL_WASH_CARD_LOCK + "/?day_pass=" + day_pass + "&card_id=" + washCardId;
            var response = Generic.PublicCreate(requestUrl, "{}");

            responseCode = response.response_code;
            return response.success;
        }

        /// <summary>
        /// Public unlock: DELETE /terminal-wash-card-lock with day_pass and card_id.
        /// </summary>
        public static bool PublicUnlock(string cloud_ep, int washCardId, string day_pass)
        {
            // Builds the same URL as PublicLock, so unlocking addresses the lock by the same
            // day_pass and card id.
            string requestUrl = cloud_ep + Endpoints.TERMINAL_WASH_CARD_LOCK + "/?day_pass=" + day_pass + "&card_id=" + washCardId;
            var response = Generic.PublicDelete(requestUrl);
            return response.success;
        }

        public static int Delete(string cloud_ep, int id, string AuthToken)
        {
            // Unlike the other calls, this URL has no trailing slash. On success it returns the id
            // read from the response body, and on failure it returns 0.
            var response = Generic.Delete(cloud_ep + Endpoints.WASH_CARD + "/" + id, AuthToken);

            if (response.success)
                return JsonConvert.DeserializeObject<WashCard>(response.content).id;
            else
                return 0;
        }
    }
}
