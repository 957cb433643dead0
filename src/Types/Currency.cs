/*
 * Holds an amount as whole cents in Amount and as "$"-prefixed text in Display. Setting Display
 * keeps only the digits and dots typed, parses them, and rewrites both.
 */
using System;
using System.Linq;

namespace WelsaTro.Types
{
    public struct Currency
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
                // Input with no digits sets zero cents and a bare "$". A null value throws inside
                // Where.
                if(new String(value.Where(Char.IsDigit).ToArray()).Length < 1)
                {
                    Amount = 0;
                    _Display = @"$";
                }
                else
                {
                    string dotCheck = new String(value.Where(c => c == '.').ToArray());
                    string PreParseStr = new String(value.Where(c => Char.IsDigit(c) || c == '.').ToArray());
                    bool DangleDot = PreParseStr.EndsWith(".") && dotCheck.Length == 1;
                    // Flags input ending in ".0", such as "1.0". That trailing zero is lost in
                    // parsing, so it is added back to give "$1.0".
                    bool Trailing0 = PreParseStr.Length > 1 && PreParseStr.EndsWith("0") && PreParseStr[PreParseStr.Length - 2] == '.';
                    // When parsing fails, as with "1.2.3", neither Amount nor Display changes.
                    if (decimal.TryParse(PreParseStr, out decimal tmpDecimal))
                    {
                        // Values above int.MaxValue cents are clamped to 21474836, whose
                        // 2147483600 cents still fit in an int.
                        if ((tmpDecimal * 100) > int.MaxValue)
                        {
                            tmpDecimal = 21474836M;
                        }
                        Amount = Convert.ToInt32(tmpDecimal * 100);
                        // "12.5" gives 1250 cents and "$12.5". With DangleDot, "12." shows as
                        // "$12." so typing can continue.
                        string NewDisplay = @"$" + (Math.Floor(tmpDecimal * 100)/100).ToString();
                        if (DangleDot)
                        {
                            NewDisplay += ".";
                        }
                        if (Trailing0)
                        {
                            NewDisplay += ".0";
                        }
                        _Display = NewDisplay;
                    }
                }
            }
        }
    }
}
