/*
 * Records one loading step of a terminal: its type and name, an action, a report time, a stack
 * trace and whether an error occurred.
 */
namespace WelsaTro.Types
{
    public struct LoadingLog
    {
        public string terminal_type { get; set; }
        public string reported_at { get; set; }
        public string terminal_name { get; set; }
        public string action { get; set; }
        public string stacktrace { get; set; }
        public bool has_error { get; set; }
    }
}
