/*
 * Represents one payment toward a purchase, with its amount in hundredths, the method code and a
 * card number. TerminalCreate and TerminalUpdate send it through PaymentAPI with the terminal's
 * day pass. If the reply has id 0 or the call throws, they file a ProgramError through
 * ErrorReportAPI and return false. A successful create copies the server id into this struct.
 */
using WelsaTro.Api;
using System;
using System.Reflection;

namespace WelsaTro.Types
{
    public struct Payment
    {
        public int id { get; set; }
        public int purchase { get; set; }
        public string payment_method { get; set; }
        public long amount { get; set; }
        public string monex_id { get; set; }
        public string card_number { get; set; }

        /// <summary>
        /// For example, an amount of 2500 shows as "$25.00".
        /// </summary>
        public string AmountDisplay { get => "$" + ((decimal)amount / 100).ToString("0.00"); }

        /// <summary>
        /// Joins "Name: value" for every public instance property, card_number and the display
        /// properties included, with no separator between entries.
        /// </summary>
        public override string ToString()
        {
            string result = string.Empty;
            PropertyInfo[] fields = typeof(Payment).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo field in fields)
                result += field.Name + ": " + field.GetValue(this);
            return result;
        }

        /// <summary>
        /// This differs from PaymentMethod.GetDisplay: the fleet code reads "Fleet Account" rather
        /// than "Fleet", and an unknown code is returned as is (null stays null) rather than
        /// becoming "Undefined".
        /// </summary>
        public string PaymentMethodDisplay
        {
            get
            {
                if (payment_method == PaymentMethod.DEBIT) return "Debit";
                if (payment_method == PaymentMethod.CREDIT) return "Credit";
                if (payment_method == PaymentMethod.FLEET_ACCOUNT) return "Fleet Account";
                if (payment_method == PaymentMethod.PACKAGE) return "Package";
                if (payment_method == PaymentMethod.CODE) return "Code";
                if (payment_method == PaymentMethod.REWARDS) return "Rewards";
                if (payment_method == PaymentMethod.WASH_CARD) return "Wash Card";
                if (payment_method == PaymentMethod.CASH) return "Cash";
                return payment_method;
            }
        }

        /// <summary>
        /// The location text becomes the error's viewmodel field in either failure case.
        /// </summary>
        public bool TerminalCreate(string Endpoint, Terminal Terminal, string location)
        {
            try
            {
                // The server's reply is trusted only for its id; the other fields of this struct
                // are left as they were.
                Payment t = PaymentAPI.PublicCreate(Endpoint, this, Terminal.day_pass);
                if(t.id == 0)
                {
                    ProgramError error = new ProgramError()
                    {
                        terminal_type = Terminal.terminal_type,
                        terminal_name = Terminal.name,
                        viewmodel = location,
                        action = "Payment Did Not Save",
                        stacktrace = ToString()
                    };
                    ErrorReportAPI.PublicCreate(Endpoint, error, Terminal.day_pass);
                    return false;
                }

                // Only this variable gains the id; a Payment already copied into a purchase's
                // payments array keeps its old id.
                this.id = t.id;

                return true;
            }
            catch (Exception ex)
            {
                ProgramError error = new ProgramError()
                {
                    terminal_type = Terminal.terminal_type,
                    terminal_name = Terminal.name,
                    viewmodel = location,
                    action = "Create Payment",
                    stacktrace = ToString() + System.Environment.NewLine + ex.ToString()
                };
                ErrorReportAPI.PublicCreate(Endpoint, error, Terminal.day_pass);
                return false;
            }
        }
        /// <summary>
        /// Sends the current values and reports a reply id of 0 as "not saved"; nothing is written
        /// back into this struct.
        /// </summary>
        public bool TerminalUpdate(string Endpoint, Terminal Terminal, string location)
        {
            try
            {
                Payment t = PaymentAPI.PublicUpdate(Endpoint, this, Terminal.day_pass);
                if (t.id == 0)
                {
                    ProgramError error = new ProgramError()
                    {
                        terminal_type = Terminal.terminal_type,
                        terminal_name = Terminal.name,
                        viewmodel = location,
                        action = "Payment Update Did Not Save",
                        stacktrace = ToString()
                    };
                    ErrorReportAPI.PublicCreate(Endpoint, error, Terminal.day_pass);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ProgramError error = new ProgramError()
                {
                    terminal_type = Terminal.terminal_type,
                    terminal_name = Terminal.name,
                    viewmodel = location,
                    action = "Update Payment",
                    stacktrace = ToString() + System.Environment.NewLine + ex.ToString()
                };
                ErrorReportAPI.PublicCreate(Endpoint, error, Terminal.day_pass);
                return false;
            }
        }
    }
}
