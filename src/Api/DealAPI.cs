/*
 * Wraps the deal endpoints of the cloud service and turns each JSON reply into Deal types. The
 * three deal lookups send their GET through the replaceable PublicGet delegate. The wash-card call
 * builds its own client with a Bearer header instead. On any failure each method returns an empty
 * object or empty array rather than throwing, so callers check the returned fields, not
 * exceptions.
 */
using Newtonsoft.Json;
using WelsaTro.Types;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace WelsaTro.Api
{
    public static class DealAPI
    {

        /// <summary>
        /// Shared by every deal lookup here, and replaceable from within the assembly to change how
        /// the GET is sent; it stays replaced until ResetPublicGet runs.
        /// </summary>
        internal static Func<string, NetResponse> PublicGet = Generic.PublicGet;

        internal static void ResetPublicGet()
        {
            PublicGet = Generic.PublicGet;
        }

        /// <summary>
        /// The known deal id and version are appended only when both are positive. For example,
        /// known_deal_id 5 with known_version 0 sends neither. On a failed request the result is a
        /// default DealCheckResponse.
        /// </summary>
        public static WelsaTro.Types.DealCheckResponse TerminalGetCurrentDealCheck(string cloud_ep, WelsaTro.Types.Terminal terminal, int known_deal_id = 0, int known_version = 0)
        {
            string _url = cloud_ep + "/terminal-deal-check/?day_pass=" + terminal.day_pass + "&terminal=" + terminal.id;

            if (known_deal_id > 0 && known_version > 0)
            {
                _url += "&known_deal_id=" + known_deal_id;
                _url += "&known_version=" + known_version;
            }

            NetResponse response = PublicGet(_url);
            if (!response.success) return new WelsaTro.Types.DealCheckResponse();
            WelsaTro.Types.DealCheckResponse Deal = JsonConvert.DeserializeObject<WelsaTro.Types.DealCheckResponse>(response.content);
            return Deal;
        }
        /// <summary>
        /// Returns an empty Deal on a failed request, and also when the server reports no active
        /// deal or an id or version below 1. For example, id 7 with version 0 is discarded.
        /// </summary>
        public static WelsaTro.Types.Deal TerminalGetCurrentDeal(string cloud_ep, WelsaTro.Types.Terminal terminal)
        {
            string _url = cloud_ep + "/terminal-deal/?day_pass=" + terminal.day_pass + "&terminal=" + terminal.id;
            NetResponse response = PublicGet(_url);
            if (!response.success) return new WelsaTro.Types.Deal();
            WelsaTro.Types.Deal Deal = JsonConvert.DeserializeObject<WelsaTro.Types.Deal>(response.content);
            if (!Deal.has_active_deal || Deal.id < 1 || Deal.version < 1) return new WelsaTro.Types.Deal();
            return Deal;
        }
        /// <summary>
        /// Needs no terminal credentials. It applies the same active, id and version filter as
        /// TerminalGetCurrentDeal.
        /// </summary>
        public static WelsaTro.Types.Deal PublicGetCurrentDeal(string cloud_ep)
        {
            NetResponse response = PublicGet(cloud_ep + "/deal/public-active/");
            if (!response.success) return new WelsaTro.Types.Deal();
            WelsaTro.Types.Deal Deal = JsonConvert.DeserializeObject<WelsaTro.Types.Deal>(response.content);

            if (!Deal.has_active_deal || Deal.id < 1 || Deal.version < 1)
                return new WelsaTro.Types.Deal();

            return Deal;
        }

        // Wash Card Auth — returns deals using a Bearer token instead of a day_pass.
        // Response is an array of Deal objects (same shape as public active deals).
        public static WelsaTro.Types.Deal[] WashCardAuthGetDeals(string cloud_ep, string bearerToken)
        {
            // A blank or whitespace token returns an empty array before any request is made.
            if (string.IsNullOrWhiteSpace(bearerToken))
                return new WelsaTro.Types.Deal[0];

            try
            {
                // Blocks on Result directly rather than going through PublicGet. Because of that,
                // a 401 here does not raise ApiEvents.UnauthorizedResponseReceived.
                using (var http = new HttpClient())
                {
                    http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
                    var response = http.GetAsync(cloud_ep + "/wash-card-auth/deals/").Result;
                    if (!response.IsSuccessStatusCode)
                        return new WelsaTro.Types.Deal[0];

                    var json = response.Content.ReadAsStringAsync().Result;
                    // A JSON body of null deserializes to null, so the coalesce keeps the result
                    // non-null.
                    return JsonConvert.DeserializeObject<WelsaTro.Types.Deal[]>(json) ?? new WelsaTro.Types.Deal[0];
                }
            }
            catch
            {
                return new WelsaTro.Types.Deal[0];
            }
        }
    }
}
