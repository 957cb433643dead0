/*
 * Moves payment records to and from the server in two ways. The plain /payment routes authenticate
 * with a token, and the /terminal-payment routes carry a day_pass in the query string instead.
 * Payloads and replies are JSON handled by Newtonsoft, and a failed request returns an empty
 * Payment or an empty array rather than throwing here.
 */
using WelsaTro.Types;
using Newtonsoft.Json;

namespace WelsaTro.Api
{
    public class PaymentAPI
    {
        public static Payment GetOne(string cloud_ep, int id, string token)
        {
            // GetOne and Get both need a token, unlike the terminal routes below.
            NetResponse response = Generic.Get(cloud_ep + "/payment/" + id, token);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<Payment>(response.content);
                return obj;
            }
            else
            {
                // An empty Payment signals failure; this branch never returns null.
                return new Payment() { };
            }
        }
        
        public static Payment[] Get(string cloud_ep, string token)
        {
            NetResponse response = Generic.Get(cloud_ep + "/payment", token);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<Payment[]>(response.content);
                return obj;
            }
            else
            {
                return new Payment[] { };
            }
        }

        public static Payment Create(string cloud_ep, Payment NewPayment, string AuthToken)
        {
            string payload = JsonConvert.SerializeObject(NewPayment);
            NetResponse response = Generic.Create(cloud_ep + "/payment/", payload, AuthToken);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<Payment>(response.content);
                return obj;
            }
            else
            {
                return new Payment() { };
            }
        }

        // Public POST request of Payment
        public static Payment PublicCreate(string cloud_ep, Payment NewPayment, string day_pass)
        {
            string payload = JsonConvert.SerializeObject(NewPayment);
            // day_pass is appended as given, without escaping, so it must already be safe to place
            // in a URL.
            NetResponse response = Generic.PublicCreate(cloud_ep + "/terminal-payment/?day_pass=" + day_pass, payload);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<Payment>(response.content);
                return obj;
            }
            else
            {
                return new Payment() { };
            }
        }

        public static Payment PublicUpdate(string cloud_ep, Payment Payment, string day_pass)
        {
            string payload = JsonConvert.SerializeObject(Payment);
            // The id in the path comes from the payment passed in, and day_pass follows the id's
            // trailing slash as the only query parameter.
            NetResponse response = Generic.PublicUpdate(cloud_ep + "/terminal-payment/" + Payment.id.ToString() + "/?day_pass=" + day_pass , payload);
            if (response.success)
            {
                var obj = JsonConvert.DeserializeObject<Payment>(response.content);
                return obj;
            }
            else
            {
                return new Payment() { };
            }
        }
    }
}
