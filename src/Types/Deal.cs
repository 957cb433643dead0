/*
 * Holds one car wash deal: its name, text, start and end strings, version and state, and a
 * discount in basis points (1000 means 10%) with ready-made percent text.
 */
namespace WelsaTro.Types
{
    public struct Deal
    {
        public bool has_active_deal { get; set; }
        public int id { get; set; }
        public int car_wash { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public int discount_basis_points { get; set; }
        public string discount_percent_display { get; set; }
        public string start_at { get; set; }
        public string end_at { get; set; }
        public int version { get; set; }
        public string state { get; set; }
    }
}
