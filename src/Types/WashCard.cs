/*
 * Wash card account with a balance in cents and loyalty points. It provides display strings, a
 * balance line item, loyalty arithmetic, and a self-update through WashCardAPI that reports
 * failures through ErrorReportAPI.
 */
using WelsaTro.Api;
using System;
using System.Reflection;

namespace WelsaTro.Types
{
    public struct WashCard
    {
        public int id { get; set; }
        public string date_of_issue { get; set; }
        public long currency_balance { get; set; }
        public int point_balance { get; set; }
        public string card_number { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string phone_number { get; set; }
        public string email { get; set; }
        public bool is_loyalty { get; set; }
        public bool in_use { get; set; }

        public string CurrencyDescription
        {
            // currency_balance is in cents, so 2550 shows as "Balance: $25.50".
            get { return "Balance: $" + ((decimal)currency_balance / 100).ToString("0.00"); }
        }
        public string PointDescription
        {
            get { return "Points: " + point_balance.ToString(); }
        }
        public string CardNumberDescription
        {
            get
            {
                // A null card number gives an empty string rather than a bare label.
                if (card_number == null)
                {
                    return "";
                }
                return "Card Number: " + card_number.ToString();
            }
        }
        public string DateOfIssueDescription
        {
            get
            {
                if (date_of_issue == null)
                {
                    return "";
                }
                return "Date of Issue: " + date_of_issue.ToString();
            }
        }

        public override string ToString()
        {
            // Pairs are joined with no separator. The computed description properties are public
            // instance properties too, so they appear in the output alongside the stored fields.
            string _ToString = string.Empty;
            PropertyInfo[] fieldInfos = typeof(WashCard).GetProperties(
                BindingFlags.Public | BindingFlags.Instance);
            foreach (var fi in fieldInfos)
                _ToString += fi.Name + ": " + fi.GetValue(this)?.ToString();
            return _ToString;
        }

        /// <summary>
        /// The line item uses the amount the caller passes, not the card's balance, with zero tax
        /// and the card number as its code.
        /// </summary>
        public LineItem ToLineItem(int amount)
        {
            LineItem lineItem = new LineItem();
            lineItem.description = "Wash Card Balance";
            lineItem.qty = 1;
            lineItem.amount = amount;
            lineItem.tax = 0;
            lineItem.code = card_number;
            lineItem.item_type = ItemType.WASH_CARD;
            return lineItem;
        }

        public int GetLoyaltyDiscount()
        {
            // Integer division: 250 points give 2, and 99 give 0.
            return point_balance / 100;
        }

        public void AddLoyaltyPoints(int amount)
        {
            // Adds one point per 10 of amount, truncated: 255 adds 25, and 9 adds nothing. As a
            // struct method, it changes only the variable it is called on.
            point_balance += amount / 10;
        }

        public bool TerminalUpdate(string Endpoint, Terminal Terminal, string location)
        {
            try
            {
                // Success needs a non-zero id in the returned card. None of the returned card's
                // fields are copied back into this one.
                WashCard Updated = WashCardAPI.PublicUpdate(Endpoint, this, Terminal.day_pass);
                if (Updated.id == 0)
                {
                    ProgramError error = new ProgramError() { terminal_type = Terminal.terminal_type, terminal_name = Terminal.name, viewmodel = location, action = "WashCard Update Did Not Save", stacktrace = ToString() };
                    ErrorReportAPI.PublicCreate(Endpoint, error, Terminal.day_pass);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // An exception from the report call inside this catch is not caught and leaves the
                // method.
                ProgramError error = new ProgramError() { terminal_type = Terminal.terminal_type, terminal_name = Terminal.name, viewmodel = location, action = "Update WashCard", stacktrace = ToString() + Environment.NewLine + ex.ToString() };
                ErrorReportAPI.PublicCreate(Endpoint, error, Terminal.day_pass);
                return false;
            }
        }
    }
}
