/*
 * Record for one wash function of a service: a name, a duration, a network address with slave and
 * coil numbers, and its place in the activation order.
 */
namespace WelsaTro.Types
{
    public struct WashFunction
    {
        public int id { get; set; }
        public int service { get; set; }
        public string name { get; set; }
        public int duration { get; set; }
        public string network_address { get; set; }
        public int slave_id { get; set; }
        public int coil_number { get; set; }
        public int activation_order { get; set; }
        public string LocalId { get; set; }
    }
}
