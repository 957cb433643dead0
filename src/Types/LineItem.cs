/*
 * Represents a purchase line with amount and tax in hundredths, plus methods that create or update
 * it on the server through LineItemAPI using the terminal's day pass. Either method files a
 * ProgramError and returns false when the reply has id 0 or the call throws, rather than throwing.
 * Because LineItem is a struct, TerminalCreate stores the new id only on the variable it was
 * called on; copies made earlier keep id 0.
 */
using WelsaTro.Api;
using System;
using System.Reflection;

namespace WelsaTro.Types
{
    public struct LineItem
    {
        public int id { get; set; }
        public int purchase { get; set; }
        public string description { get; set; }
        public int qty { get; set; }
        public long amount { get; set; }
        public long tax { get; set; }
        public string item_type { get; set; }
        public string code { get; set; }

        /// <summary>
        /// For example, an amount of 450 shows as "$4.50"; tax is formatted the same way.
        /// </summary>
        public string AmountDisplay { get => "$" + ((decimal)amount / 100).ToString("0.00"); }
        public string TaxDisplay { get => "$" + ((decimal)tax / 100).ToString("0.00"); }
        public string ItemTypeDisplay { get => BarcodeType.GetDisplay(this.item_type); }

        /// <summary>
        /// Joins "Name: value" for every public instance property, display properties included,
        /// with no separator between entries.
        /// </summary>
        public override string ToString()
        {
            string result = "";
            PropertyInfo[] fields = typeof(LineItem).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo field in fields)
                result += field.Name + ": " + field.GetValue(this);
            return result;
        }

        /// <summary>
        /// Copies every stored property; they are numbers or immutable strings, so the copy shares
        /// nothing mutable with the source.
        /// </summary>
        public LineItem Copy()
        {
            return new LineItem()
            {
                id = this.id,
                purchase = this.purchase,
                description = this.description,
                qty = this.qty,
                amount = this.amount,
                tax = this.tax,
                item_type = this.item_type,
                code = this.code,
            };
        }

        /// <summary>
        /// The location text goes into the error's viewmodel field so the report says where the
        /// create was attempted.
        /// </summary>
        public bool TerminalCreate(string Endpoint, Terminal Terminal, string location)
        {
            try
            {
                LineItem t = LineItemAPI.PublicCreate(Endpoint, this, Terminal.day_pass);
                // A reply id of 0 means the server did not save the item; this struct's id stays
                // as it was.
                if (t.id == 0)
                {
                    ProgramError error = new ProgramError()
                    {
                        terminal_type = Terminal.terminal_type,
                        terminal_name = Terminal.name,
                        viewmodel = location,
                        action = "LineItemDid Not Save",
                        stacktrace = ToString()
                    };
                    ErrorReportAPI.PublicCreate(Endpoint, error, Terminal.day_pass);
                    return false;
                }

                // Writing the server id back lets later TerminalUpdate calls on this same variable
                // send a nonzero id.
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
                    action = "Create LineItem",
                    stacktrace = ToString() + System.Environment.NewLine + ex.ToString()
                };
                ErrorReportAPI.PublicCreate(Endpoint, error, Terminal.day_pass);
                return false;
            }
        }
        /// <summary>
        /// Sends the current values as they are; unlike TerminalCreate, it copies nothing back from
        /// the reply.
        /// </summary>
        public bool TerminalUpdate(string Endpoint, Terminal Terminal, string location)
        {
            try
            {
                LineItem t = LineItemAPI.PublicUpdate(Endpoint, this, Terminal.day_pass);
                if (t.id == 0)
                {
                    ProgramError error = new ProgramError()
                    {
                        terminal_type = Terminal.terminal_type,
                        terminal_name = Terminal.name,
                        viewmodel = location,
                        action = "LineItem Update Did Not Save",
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
                    action = "Update LineItem",
                    stacktrace = ToString() + System.Environment.NewLine + ex.ToString()
                };
                ErrorReportAPI.PublicCreate(Endpoint, error, Terminal.day_pass);
                return false;
            }
        }
    }
}
