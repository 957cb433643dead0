/*
 * Record of one terminal's cash drawer: the current amount, with reset and start times kept as
 * strings.
 */
namespace WelsaTro.Types
{
    public struct CashDrawer
    {
        public int id { get; set; }
        public int terminal { get; set; }
        public string reset_at { get; set; }
        public int current_amount { get; set; }
        public string start_time { get; set; }
    }
}
