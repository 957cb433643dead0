/*
 * Posts raw receipts to the server, either with an auth token to /raw-receipt or with a day_pass
 * to /terminal-raw-receipt. Both serialize the receipt to JSON and return the server's copy, or an
 * empty RawReceipt if the request fails.
 */
using WelsaTro.Types;
using Newtonsoft.Json;

namespace WelsaTro.Api
{
    static class RawReceiptAPI
    {
        public static RawReceipt Create(string cloud_ep, RawReceipt NewReceipt, string AuthToken)
        {
            string payload = JsonConvert.SerializeObject(NewReceipt);
            NetResponse response = Generic.Create(cloud_ep + "/raw-receipt/", payload, AuthToken);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<RawReceipt>(response.content);
                return obj;
            }
            else
            {
                return new RawReceipt() { };
            }
        }
        public static RawReceipt PublicCreate(string cloud_ep, RawReceipt NewReceipt, string day_pass)
        {
            string payload = JsonConvert.SerializeObject(NewReceipt);
            // The day_pass goes into the query string unescaped, so it must already be URL-safe.
            NetResponse response = Generic.PublicCreate(cloud_ep + "/terminal-raw-receipt/?day_pass=" + day_pass, payload);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<RawReceipt>(response.content);
                return obj;
            }
            else
            {
                return new RawReceipt() { };
            }
        }
    }
}
