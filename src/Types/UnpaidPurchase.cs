/*
 * Records for purchases not fully paid. Each has long totals for the purchase, authorizations and
 * completions, with counts, and the response wraps an array of them with an overall count and
 * unpaid total.
 */
namespace WelsaTro.Types
{
    public struct UnpaidPurchase
    {
        public int purchase_id { get; set; }
        public string date { get; set; }
        public string terminal { get; set; }
        public string terminal_id { get; set; }
        public long unpaid_total { get; set; }
        public string monex_id { get; set; }
        public string[] unfinished_monex_ids { get; set; }
        public long purchase_total { get; set; }
        public long auth_total { get; set; }
        public long completion_total { get; set; }
        public int auth_count { get; set; }     
        public int completion_count { get; set; }
    }
    public struct UnpaidPurchaseResponse
    {
        public int count { get; set; }
        public long unpaid_total { get; set; }
        public UnpaidPurchase[] purchases { get; set; }
    }
}
