/*
 * Two records: a one-time purchase with a code, date text and a long amount, and an activation log
 * message tied to a purchase id.
 */
namespace WelsaTro.Types
{
    public struct OneTimePurchase
    {
        public int id { get; set; }
        public string code { get; set; }
        public string date { get; set; }
        public long amount { get; set; }
    }
    public struct ActivationLog
    {
        public int purchase { get; set; }
        public string message { get; set; }
    }
}
