/*
 * Holds a percentage as hundredths in Amount and as "%"-prefixed text in Display. Setting Display
 * keeps only the digits and dots typed, parses them, caps the value at 100, and rewrites both.
 */
using System;
using System.Linq;

namespace WelsaTro.Types
{
    public struct Percentage
    {
        private int _iAmount;
        public int Amount
        {
            get { return _iAmount; }
            set { _iAmount = value; }
        }

        private string _Display;
        //Currency Digit will always have 2 trailing decimals
        public string Display
        {
            get { return _Display; }
            set
            {
                if (new String(value.Where(Char.IsDigit).ToArray()).Length < 1)
                {
                    Amount = 0;
                    _Display = @"%";
                }
                else
                {
                    // Like Currency, it keeps a single trailing dot, so "12." shows as "%12.".
                    // When parsing fails, as with "1.2.3", nothing changes.
                    string dotCheck = new String(value.Where(c => c == '.').ToArray());
                    string PreParseStr = new String(value.Where(c => Char.IsDigit(c) || c == '.').ToArray());
                    bool DangleDot = PreParseStr.EndsWith(".") && dotCheck.Length == 1;
                    if (decimal.TryParse(PreParseStr, out decimal tmpDecimal))
                    {
                        // Values over 100 are clamped, so "150" gives Amount 10000 and Display
                        // "%100.00".
                        if (tmpDecimal > 100)
                        {
                            tmpDecimal = 100.00M;
                        }
                        Amount = (Convert.ToInt32(tmpDecimal * 100));
                        // "12.5" gives Amount 1250 and Display "%12.5".
                        string NewDisplay = @"%" + Math.Round(tmpDecimal, 2).ToString();
                        if (DangleDot)
                        {
                            NewDisplay += ".";
                        }
                        _Display = NewDisplay;
                    }
                }
            }
        }
    }
}
