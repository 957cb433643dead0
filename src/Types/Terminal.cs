/*
 * Gives terminal kind codes with labels, a car wash's contact and receipt details, and a
 * terminal's settings. Terminal carries the day_pass that the server methods of the other types
 * pass to the APIs, and its type and name are copied into their error reports. Quick pay and card
 * load amounts are shown as whole dollars, unlike the hundredths used elsewhere.
 */
using WelsaTro.Operations;

namespace WelsaTro.Types
{
    public static class TerminalType
    {
        public readonly static string AUTOWASH = "A";
        public readonly static string CAR = "C";
        public readonly static string TRUCK = "T";
        public readonly static string SPECIAL = "S";
        public readonly static string FRONT = "F";
        /// <summary>
        /// Cloud uses "L", which leaves "C" for the car terminal.
        /// </summary>
        public readonly static string CLOUD = "L";

        public static string GetDisplay(string value)
        {
            if (value == TerminalType.AUTOWASH) return "Autowash";
            else if (value == TerminalType.CAR) return "Car";
            else if (value == TerminalType.TRUCK) return "Truck";
            else if (value == TerminalType.SPECIAL) return "Special";
            else if (value == TerminalType.FRONT) return "Front";
            else if (value == TerminalType.CLOUD) return "Cloud";
            else return "Undefined";
        }
    }
    
    public struct CarWash
    {
        public int id { get; set; }
        public string address { get; set; }
        public string city { get; set; }
        public string province { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
        public string postal_code { get; set; }
        public string website { get; set; }
        public string receipt_message { get; set; }

        /// <summary>
        /// Returns only the name, so a list of car washes shows their names.
        /// </summary>
        public override string ToString()
        {
            return name;
        }
    }

    public struct Terminal
    {
        public int id { get; set; }
        public int car_wash { get; set; }
        public string terminal_type { get; set; }
        public string name { get; set; }
        public bool initialized { get; set; }
        /// <summary>
        /// This value is passed to every API call made by the server methods of the other types.
        /// </summary>
        public string day_pass { get; set; }
        public int minimum_charge { get; set; }
        public int float_balance { get; set; }
        public int quickpay1 { get; set; }
        public int quickpay2 { get; set; }
        public int quickpay3 { get; set; }
        public int quickpay4 { get; set; }
        public int card_load1 { get; set; }
        public int card_load2 { get; set; }
        public int card_load3 { get; set; }
        public int card_load4 { get; set; }

        /// <summary>
        /// No division by 100 is done here, so a value of 20 shows as "$20" with no cents.
        /// </summary>
        public string QuickPay1Display { get => "$" + quickpay1.ToString(); }
        public string QuickPay2Display { get => "$" + quickpay2.ToString(); }
        public string QuickPay3Display { get => "$" + quickpay3.ToString(); }
        public string QuickPay4Display { get => "$" + quickpay4.ToString(); }

        public string CardLoad1Display { get => "$" + card_load1.ToString(); }
        public string CardLoad2Display { get => "$" + card_load2.ToString(); }
        public string CardLoad3Display { get => "$" + card_load3.ToString(); }
        public string CardLoad4Display { get => "$" + card_load4.ToString(); }

        /// <summary>
        /// For example, an autowash terminal named "Bay 1" shows as "A: Bay 1", using the raw type
        /// code rather than its label.
        /// </summary>
        public override string ToString()
        {
            return terminal_type + ": " + name;
        }
    }
}
