/*
 * Maps raw fields from a payment response to the app's types: a status code to approved, partially
 * approved or declined, an amount string to a decimal, and a card type to a payment method.
 */
using WelsaTro.Types;
using System;

namespace WelsaTro.Monex
{
    public static class GetTransactionStatus
    {
        public static TransactionStatus IsApproved(string StatusCode)
        {
            // Only "000" and "010" are recognised. Any other code, null included, counts as
            // declined.
            switch (StatusCode)
            {
                case "000":
                    return TransactionStatus.Approved;
                case "010":
                    return TransactionStatus.PartiallyApproved;
                default:
                    return TransactionStatus.Declined;
            }
        }
        public static decimal GetApprovedAmount(string amount)
        {
            // Parses with the current culture. Null or text that fails to parse gives 0, so
            // "12.50" yields 12.50 and "abc" yields 0.
            if (decimal.TryParse(amount, out decimal convertedAmount))
            {
                return convertedAmount;
            }
            return 0;
        }
        public static string GetPaymentMethod(string cardType)
        {
            // The comparison ignores case, so "VISA" is credit and every other card type is debit.
            // A null cardType throws at ToLower.
            switch (cardType.ToLower())
            {
                case "visa":
                    return PaymentMethod.CREDIT;
                default:
                    return PaymentMethod.DEBIT;
            }
        }
    }
}
