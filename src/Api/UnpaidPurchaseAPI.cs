/*
 * Fetches unpaid purchases together with a count and an unpaid total, either with an auth token
 * or, for a terminal, with a day_pass.
 */
using WelsaTro.Types;
using Newtonsoft.Json;

namespace WelsaTro.Api
{
    public static class UnpaidPurchaseAPI
    {
        public static UnpaidPurchaseResponse Get(string cloud_ep, string token, string request_param = "")
        {
            // A blank request_param leaves no query string, while "page=2" would give
            // .../find-unpaid-purchases/?page=2.
            string queryString = string.IsNullOrWhiteSpace(request_param) ? "" : "?" + request_param;
            NetResponse response = Generic.Get(cloud_ep + "/find-unpaid-purchases/" + queryString, token);

            if (!response.success)
                return new UnpaidPurchaseResponse { count = 0, unpaid_total = 0, purchases = new UnpaidPurchase[] { } };

            var parsed = JsonConvert.DeserializeObject<UnpaidPurchaseResponse>(response.content);
            // A missing purchases list becomes an empty array, matching what a failed request
            // returns.
            if (parsed.purchases == null)
                parsed.purchases = new UnpaidPurchase[] { };
            return parsed;
        }

        public static UnpaidPurchaseResponse TerminalGet(string cloud_ep, string day_pass, string request_param = "")
        {
            // day_pass always comes last, so the joiner depends on request_param: "" gives
            // ?day_pass=X, while "page=2" gives ?page=2&day_pass=X.
            string queryString = string.IsNullOrWhiteSpace(request_param) ? "?" : "?" + request_param + "&";
            NetResponse response = Generic.PublicGet(cloud_ep + "/terminal-find-unpaid-purchases/" + queryString + "day_pass=" + day_pass);

            if (!response.success)
                return new UnpaidPurchaseResponse { count = 0, unpaid_total = 0, purchases = new UnpaidPurchase[] { } };

            var parsed = JsonConvert.DeserializeObject<UnpaidPurchaseResponse>(response.content);
            if (parsed.purchases == null)
                parsed.purchases = new UnpaidPurchase[] { };
            return parsed;
        }
    }
}
