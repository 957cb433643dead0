// Stand-in for the few WPF types that src/Types uses (WPF does not run here): a colour, a solid
// brush holding one, and the converter that turns colour text into a brush.
using System;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public class SolidColorBrush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class BrushConverter
    {
        /// <summary>
        /// Parses #rgb, #rrggbb, #aarrggbb or a colour name; throws on null or on text it cannot
        /// parse.
        /// </summary>
        public object ConvertFrom(object value)
        {
            string text = value as string;
            if (text == null)
                throw new NotSupportedException("BrushConverter cannot convert from null.");
            System.Drawing.Color parsed = System.Drawing.ColorTranslator.FromHtml(text.Trim());
            if (parsed.IsEmpty)
                throw new FormatException("Token is not valid: " + text);
            return new SolidColorBrush(Color.FromArgb(parsed.A, parsed.R, parsed.G, parsed.B));
        }
    }
}

namespace System.Windows.Controls
{
    public class TextChangedEventArgs : EventArgs
    {
    }
}
