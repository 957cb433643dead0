/*
 * Maps two-letter service type codes to display names. It also describes a service category whose
 * HTML color strings become WPF brushes and colors.
 */
using System.Drawing;

namespace WelsaTro.Types
{
    public static class ServiceType
    {
        /// <summary>
        /// Compares against each code in turn, with ordinal, case-sensitive string equality; an
        /// unknown, null or lowercase code gives "Undefined".
        /// </summary>
        public static string GetDisplay(string value)
        {
            if(value == CLEANER) return "Cleaner";
            if(value == SEALANT) return "Sealant";
            if(value == SHAMPOO) return "Shampoo";
            if(value == VACCUUM) return "Vaccuum";
            if(value == DRY) return "Dry";
            if(value == WAX) return "Wax";
            if(value == RINSE) return "Rinse";
            if(value == BRUSH) return "Brush";
            if(value == SOAP) return "Soap";
            if(value == DEBUG) return "Debug";
            if(value == PRESOAK) return "Presoak";
            return "Undefined";
        }
        /// <summary>
        /// Adding a code means adding both a field here and a line in GetDisplay; without the line,
        /// the new code shows as "Undefined".
        /// </summary>
        public static readonly string CLEANER = "CL";
        public static readonly string SEALANT = "SE";
        public static readonly string SHAMPOO = "SH";
        public static readonly string VACCUUM = "VA";
        public static readonly string DRY = "DR";
        public static readonly string WAX = "WA";
        public static readonly string RINSE = "RI";
        public static readonly string BRUSH = "BR";
        public static readonly string SOAP = "SO";
        public static readonly string DEBUG = "DE";
        public static readonly string PRESOAK = "PR";
    }
    public struct ServiceCategory
    {
        public int id { get; set; }
        public int bay { get; set; }
        public string name { get; set; }
        public string color { get; set; }
        public string drop_color { get; set; }
        public int position { get; set; }

        public string LocalId { get; set; }
        public Service[] Services { get; set; }
        public System.Windows.Media.Color DropColor
        {
            get
            {
                // ColorTranslator.FromHtml parses drop_color: "#336699" gives R 0x33, G 0x66, B
                // 0x99. Alpha is set to 255, so the WPF color is always opaque, whatever the
                // source alpha.
                Color dropcolor = ColorTranslator.FromHtml(drop_color);
                return System.Windows.Media.Color.FromArgb(255, dropcolor.R, dropcolor.G, dropcolor.B);
            }
        } //Had to make a new variable to define the drop color due to it already being defined above in the json response

        public System.Windows.Media.SolidColorBrush Color
        {
            get
            {
                // Only a null color falls back to white (#ffffff); any other string, empty
                // included, goes to BrushConverter as it stands.
                string _Color = "#ffffff";
                if (color != null) _Color = color;
                System.Windows.Media.BrushConverter bc = new System.Windows.Media.BrushConverter();
                return (System.Windows.Media.SolidColorBrush)bc.ConvertFrom(_Color);
            }
        }
    }
}
