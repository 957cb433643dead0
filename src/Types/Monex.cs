/*
 * Shapes the JSON of payment transactions. MonexRequest is the outgoing request and serializes
 * itself with Newtonsoft.Json. PaymentResponse wraps a reply as a code, a description and untyped
 * JSON data. PaymentData holds the fields of one transaction result, with amounts and status kept
 * as strings.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace WelsaTro.Types
{
    public static class MonexConnectionType
    {
        /// <summary>
        /// These are plain static fields, not readonly, so unlike the code fields in the other
        /// classes they can be reassigned at run time.
        /// </summary>
        public static string USB = "USB";
        public static string TCP = "TCP";
    }

    public struct MonexRequest
    {
        public string transactionType { get; set; }
        public long transactionAmount { get; set; }
        public bool forceDuplicate { get; set; }
        public long taxAmount { get; set; }
        public int merchantFee { get; set; }
        public int tipAmount { get; set; }
        /// <summary>
        /// When paymentId is null it is left out of the serialized JSON entirely, rather than
        /// written as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string paymentId { get; set; }

        /// <summary>
        /// Sets only the transaction type; every amount is 0, forceDuplicate is false and paymentId
        /// is null, so no paymentId key is serialized.
        /// </summary>
        public MonexRequest(string transactionType)
        {
            this.transactionType = transactionType;
            transactionAmount = 0;
            forceDuplicate = false;
            taxAmount = 0;
            merchantFee = 0;
            tipAmount = 0;
            paymentId = null;
        }

        public MonexRequest(
                string transactionType, 
                long transactionAmount, 
                bool forceDuplicate, 
                long taxAmount, 
                int merchantFee, 
                int tipAmount, 
                string paymentId)
        {
            this.transactionType = transactionType;
            this.transactionAmount = transactionAmount;
            this.forceDuplicate = forceDuplicate;
            this.taxAmount = taxAmount;
            this.merchantFee = merchantFee;
            this.tipAmount = tipAmount;
            this.paymentId = paymentId;
        }

        /// <summary>
        /// Returns the JSON form of the request, so a request built with the one-argument
        /// constructor prints its type, zero amounts and false, with no paymentId key.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    public struct PaymentResponse
    {
        public string code { get; set; }
        public string description { get; set; }
        /// <summary>
        /// Kept as a JToken so its shape is not fixed by this struct.
        /// </summary>
        public JToken data { get; set; }
    }

    public struct PaymentData
    {
        public bool isSuccessful { get; set; }
        public string status { get; set; }
        public string statusCode { get; set; }
        public string transactionType { get; set; }
        public string approvedAmount { get; set; }
        public string authCode { get; set; }
        public string transactionId { get; set; }
        public string paymentId { get; set; }
        public string cardType { get; set; }
        public string entryMode { get; set; }
        public string expiryDate { get; set; }
        public string receiptData { get; set; }
    }
}
