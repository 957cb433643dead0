/*
 * Reports whether the deal changed, whether one is active, and its version and id.
 */
namespace WelsaTro.Types
{
    public struct DealCheckResponse
    {
        public bool has_change { get; set; }
        public bool has_active_deal { get; set; }
        public int version { get; set; }
        public int deal_id { get; set; }
    }
}
