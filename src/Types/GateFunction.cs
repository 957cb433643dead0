namespace WelsaTro.Types
{
    /// <summary>
    /// Plain data record for one coil write tied to a terminal, addressed by IP, slave and coil.
    /// </summary>
    public struct GateFunction
    {
        public int id { get; set; } // Unique ID
        public int terminal { get; set; } // Reference to Terminal model primary key
        public string ip_address { get; set; }
        public int slave { get; set; } // Slave address
        public int coil { get; set; } // Coil address
        public bool active { get; set; }
        public int order { get; set; } // Order of activation
        public int delay { get; set; }
    }
}
