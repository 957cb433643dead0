/*
 * Pairs an IP address with a data string for one coil log entry.
 */
namespace WelsaTro.Types
{
    public struct CoilLog
    {
        public string ip_address { get; set; }
        public string data { get; set; }
    }
}
