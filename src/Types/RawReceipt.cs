/*
 * Receipt record that saves itself through RawReceiptAPI and reports failures through
 * ErrorReportAPI. ToString lists every public property as "Name: value" for those reports.
 */
using WelsaTro.Api;
using System;
using System.Reflection;

namespace WelsaTro.Types
{
    public struct RawReceipt
    {

        public int id { get; set; }
        public int purchase { get; set; }
        public string date_time { get; set; }
        public string receipt_data { get; set; }

        public override string ToString()
        {
            // Pairs are joined with no separator between them, and a null value leaves nothing
            // after its colon.
            string _ToString = string.Empty;
            PropertyInfo[] fieldInfos = typeof(RawReceipt).GetProperties(
                BindingFlags.Public | BindingFlags.Instance);
            foreach (var fi in fieldInfos)
                _ToString += fi.Name + ": "+ fi.GetValue(this)?.ToString();
            return _ToString;
        }
        //salvages raw receipt data in edge case situations
        public bool TerminalCreate(string Endpoint, Terminal Terminal, string location)
        {
            try
            {
                RawReceipt NewRaw = RawReceiptAPI.PublicCreate(Endpoint, this, Terminal.day_pass);
                if (NewRaw.id == 0)
                {
                    ProgramError error = new ProgramError() { terminal_type = Terminal.terminal_type, terminal_name = Terminal.name, viewmodel = location, action = "RawReceipt Did Not Save", stacktrace = ToString() };
                    ErrorReportAPI.PublicCreate(Endpoint, error, Terminal.day_pass);
                    return false;

                }
                else
                {
                    id = NewRaw.id;
                    return true;
                }
            }
            catch (Exception ex)
            {
                // The report holds the receipt's properties followed by the exception text. An
                // exception from the report call itself is not caught and leaves this method.
                ProgramError error = new ProgramError() { terminal_type = Terminal.terminal_type, terminal_name = Terminal.name, viewmodel = location, action = "Create RawReceipt", stacktrace = ToString() + Environment.NewLine + ex.ToString() };

                //Fire and Forget
                ErrorReportAPI.PublicCreate(Endpoint, error, Terminal.day_pass);
                return false;
            }
        }
    }
}
