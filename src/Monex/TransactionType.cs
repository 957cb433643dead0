/*
 * Holds the fixed strings that name each terminal request type, plus one response type, and a
 * Transaction value that carries an amount, a tax, a type and a payment id. The constructors
 * differ only in their defaults. The first makes a pre-authorization. The first two generate a
 * fresh GUID string as the payment id, and the third takes the id from the caller.
 */
using System;

namespace WelsaTro.Monex
{
    public static class TransactionType
    {
        public static readonly string SALE = "Sale";
        public static readonly string PRE_AUTH = "Auth";
        public static readonly string INC_AUTH = "IncAuth";
        public static readonly string COMPLETE = "Completion";
        public static readonly string VOID = "Void";
        public static readonly string BARCODE = "ScanBarcode";
        public static readonly string CLEAR = "ClearScreen";
        public static readonly string SHOW = "ShowScreen";
        public static readonly string STATUS = "Status";
        public static readonly string CANCEL = "Cancel";

        public static readonly string INC_AUTH_RESPONSE = "incremental_auth";
    }

    /// <summary>
    /// Because this is a struct, default(Transaction) skips these constructors and has zero amounts
    /// and a null Type and CurrentPaymentId.
    /// </summary>
    public struct Transaction
    {
        /// <summary>
        /// Stored as long, although every constructor accepts only int values.
        /// </summary>
        public long Amount { get; set; }
        public long Tax { get; set; }
        public string Type { get; set; }
        public string CurrentPaymentId { get; set; }
        public Transaction(int amount, int tax)
        {
            Amount = amount;
            Tax = tax;
            CurrentPaymentId = Guid.NewGuid().ToString();
            Type = TransactionType.PRE_AUTH;
        }
        public Transaction(int amount, int tax, string type)
        {
            Amount = amount;
            Tax = tax;
            CurrentPaymentId = Guid.NewGuid().ToString();
            Type = type;
        }
        public Transaction(int amount, int tax, String pay_id, string type)
        {
            Amount = amount;
            Tax = tax;
            CurrentPaymentId = pay_id;
            Type = type;
        }
    }
}
