/*
 * Record of one terminal's cash reconciliation: completion time as text, a reconciled flag,
 * amount_off and a description.
 */
namespace WelsaTro.Types
{
    public struct CashReconciliation
    {
        public int id { get; set; }
        public int terminal { get; set; }
        public string completed_at { get; set; }
        public bool reconciled { get; set; }
        public int amount_off { get; set; }
        public string description { get; set; }
    }
}
