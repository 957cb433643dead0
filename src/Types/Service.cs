/*
 * Wash service record with prices, an image and a button color. For a WPF view it adds a full
 * name, a brush that switches to a fixed highlight while Active, descriptor visibility text and an
 * image URI.
 */
namespace WelsaTro.Types
{
    public struct Service
    {
        public int id { get; set; }
        public int service_category { get; set; }
        public string service_type { get; set; }
        public string name { get; set; }
        public string descriptor { get; set; }
        public int price { get; set; }
        public int fleet_price { get; set; }
        public string image { get; set; }
        public int position { get; set; }
        public string button_color { get; set; }

        public string FullName 
        { 
            get 
            { 
                // A null or empty descriptor leaves just the name, because Trim drops the leading
                // space.
                return (descriptor + " " + name).Trim(); 
            }
        }

        public System.Windows.Media.SolidColorBrush Color
        {
            get 
            {
                string _Color;
                // While Active the brush is always #efdb4b. Otherwise button_color must be text
                // that BrushConverter accepts, such as "#RRGGBB" or a color name.
                if (Active)
                    _Color = "#efdb4b";
                else
                    _Color = button_color;
                
                System.Windows.Media.BrushConverter bc = new System.Windows.Media.BrushConverter();
                return (System.Windows.Media.SolidColorBrush)bc.ConvertFrom(_Color); 
            }
        }

        public bool Active { get; set; }
        public string LocalId { get; set; }

        public WashFunction[] Wash_Functions { get; set; }

        public string DescriptorVisibility 
        { 
            get 
            { 
                // Only an exact empty string returns "Collapsed"; a null descriptor returns
                // "Visible".
                if (descriptor == "")
                {
                    return "Collapsed";
                }
                return "Visible";
            }
        
        }

        public System.Uri ImagePath 
        { 
            get 
            { 
                // A null image maps to about:blank; any other string must be an absolute URI, or
                // the constructor throws.
                if(image is null)
                {
                    return new System.Uri(@"about:blank");
                }
                else
                {
                    return new System.Uri(image);
                }
            }
        }
    }
}
