/*
 * Defines short code strings for barcode kinds, item kinds and payment methods. Each code class
 * has a GetDisplay method that compares a value against its fields in turn and falls back to
 * "Undefined". BarcodeIndex bundles one looked-up code with its status and a slot for each kind of
 * record it can resolve to. SpecialPackage turns itself into a LineItem tagged with the special
 * package item type. The codes "W", "F", "R", "Y", "O" and "U" get the same labels in BarcodeType
 * and ItemType, but PaymentMethod reuses some of the same letters with other meanings.
 */
namespace WelsaTro.Types
{
    public static class BarcodeType
    {
        /// <summary>
        /// These are readonly statics rather than constants, so they cannot serve as switch case
        /// labels; that is why GetDisplay uses an if chain.
        /// </summary>
        public readonly static string WASH_CARD = "W";
        public readonly static string FLEET_ACCOUNT = "F";
        public readonly static string RETAIL = "R";
        public readonly static string PURCHASE = "Y";
        public readonly static string OTP = "O";
        public readonly static string UNKNOWN = "U";

        public static string GetDisplay(string value)
        {
            // String == compares by value and is case sensitive, so "w" or null falls through
            // every test and yields "Undefined".
            if (value == BarcodeType.PURCHASE) return "Purchase";
            else if (value == BarcodeType.FLEET_ACCOUNT) return "Fleet";
            else if (value == BarcodeType.RETAIL) return "Retail";
            else if (value == BarcodeType.OTP) return "One Time";
            else if (value == BarcodeType.WASH_CARD) return "Wash Card";
            else if (value == BarcodeType.UNKNOWN) return "Unknown";
            else return "Undefined";
        }
    }

    public static class ItemType
    {
        /// <summary>
        /// The first six codes and their labels match BarcodeType, so a barcode code stored as an
        /// item type still gets a label here.
        /// </summary>
        public readonly static string WASH_CARD = "W";
        public readonly static string FLEET_ACCOUNT = "F";
        public readonly static string RETAIL = "R";
        public readonly static string PURCHASE = "Y";
        public readonly static string OTP = "O";
        public readonly static string SPECIAL_PACKAGE = "S";
        public readonly static string UNKNOWN = "U";
        /// <summary>
        /// The two-letter codes are matched exactly, so "CL" never matches the one-letter "C" of
        /// another table and vice versa.
        /// </summary>
        public readonly static string CLEANER = "CL";
        public readonly static string SEALANT = "SE";
        public readonly static string SHAMPOO = "SH";
        public readonly static string VACCUUM = "VA";
        public readonly static string DRY = "DR";
        public readonly static string WAX = "WA";
        public readonly static string RINSE = "RI";
        public readonly static string BRUSH = "BR";
        public readonly static string SOAP = "SO";
        public readonly static string DEBUG = "DE";
        public readonly static string PRESOAK = "PR";

        public static string GetDisplay(string value)
        {
            // The order of the tests does not matter because every code in this class is distinct.
            if (value == ItemType.PURCHASE) return "Purchase";
            else if (value == ItemType.FLEET_ACCOUNT) return "Fleet";
            else if (value == ItemType.RETAIL) return "Retail";
            else if (value == ItemType.OTP) return "One Time";
            else if (value == ItemType.SPECIAL_PACKAGE) return "Special Package";
            else if (value == ItemType.WASH_CARD) return "Wash Card";
            else if (value == ItemType.UNKNOWN) return "Unknown";
            else if (value == ItemType.CLEANER) return "Cleaner";
            else if (value == ItemType.SEALANT) return "Sealant";
            else if (value == ItemType.SHAMPOO) return "Shampoo";
            else if (value == ItemType.VACCUUM) return "Vaccuum";
            else if (value == ItemType.DRY) return "Dry";
            else if (value == ItemType.WAX) return "Wax";
            else if (value == ItemType.RINSE) return "Rinse";
            else if (value == ItemType.BRUSH) return "Brush";
            else if (value == ItemType.SOAP) return "Soap";
            else if (value == ItemType.DEBUG) return "Debug";
            else if (value == ItemType.PRESOAK) return "Presoak";
            else return "Undefined";
        }
    }

    public static class PaymentMethod
    {
        /// <summary>
        /// The letters overlap with the other code classes but mean different things here: "R" is
        /// Rewards, not Retail, and "O" is shown as "Code", not "One Time". A code must therefore
        /// be read with the class it came from.
        /// </summary>
        public readonly static string CREDIT = "C";
        public readonly static string DEBIT = "D";
        public readonly static string WASH_CARD = "W";
        public readonly static string FLEET_ACCOUNT = "F";
        public readonly static string CODE = "O";
        public readonly static string PACKAGE = "P";
        public readonly static string REWARDS = "R";
        public readonly static string CASH = "H";


        public static string GetDisplay(string value)
        {
            if (value == PaymentMethod.CREDIT) return "Credit";
            else if (value == PaymentMethod.DEBIT) return "Debit";
            else if (value == PaymentMethod.WASH_CARD) return "Wash Card";
            else if (value == PaymentMethod.FLEET_ACCOUNT) return "Fleet";
            else if (value == PaymentMethod.CODE) return "Code";
            else if (value == PaymentMethod.PACKAGE) return "Package";
            else if (value == PaymentMethod.REWARDS) return "Rewards";
            else if (value == PaymentMethod.CASH) return "Cash";
            else return "Undefined";
        }
    }

    /// <summary>
    /// Holds one code with its type, an error text and a numeric response code, plus an optional
    /// member for each kind of record the code can point to.
    /// </summary>
    public struct BarcodeIndex
    {
        public int id { get; set; }
        public string code { get; set; }
        public string code_type { get; set; }
        public string barcode_error { get; set; }
        public int response_code { get; set; }
        public WashCard? wash_card { get; set; }
        public RetailProduct? retail_product { get; set; }
        public OneTimePurchase? one_time_purchase { get; set; }
        public Purchase? purchase { get; set; }
        public FleetDriver? fleet_account { get; set; }
    }

    public struct SpecialPackage
    {
        public int id { get; set; }
        public int? terminal { get; set; }
        public string code { get; set; }
        /// <summary>
        /// This price is copied unchanged into LineItem.amount, which the display properties there
        /// treat as hundredths of a dollar. fleet_price is not used by ToLineItem.
        /// </summary>
        public int price { get; set; }
        public string name { get; set; }
        public string image { get; set; }
        public int fleet_price { get; set; }
        public bool active { get; set; }
        public int position { get; set; }
        public AutowashFunction[] autowash_functions { get; set; }
        public GateFunction[] gate_functions { get; set; }
        

        /// <summary>
        /// Builds a single-quantity item; id and purchase stay 0, so the item is not linked to a
        /// purchase until those are set.
        /// </summary>
        public LineItem ToLineItem()
        {
            return new LineItem()
            {
                description = name,
                qty = 1,
                amount = price,
                tax = (int)(price * 0.05),
                code = code,
                item_type = ItemType.SPECIAL_PACKAGE
            };
        }

    }
}
