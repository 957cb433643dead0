namespace WelsaTro.Types
{
    /// <summary>
    /// Plain data record for one coil write, pointing at a special package and addressed by IP,
    /// slave and coil.
    /// </summary>
    public struct AutowashFunction
    {
        public int id { get; set; } // Unique ID
        public int special_package { get; set; } // Reference to SpecialPackage
        public string ip_address { get; set; }
        public int slave { get; set; } // Slave address
        public int coil { get; set; } // Coil address
        public bool active { get; set; }
        public int order { get; set; } // Order of activation
        public int delay { get; set; }
    }
}
