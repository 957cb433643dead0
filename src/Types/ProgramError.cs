/*
 * Represents an error report sent to the server. TerminalCreate posts it through ErrorReportAPI
 * with the terminal's day pass. It cannot report its own failure the way the other types do, so it
 * writes to the console and returns false instead. On success it copies the server id into this
 * struct.
 */
using WelsaTro.Api;
using System;
using System.Reflection;

namespace WelsaTro.Types
{
    public struct ProgramError
    {
        public int id { get; set; }
        public string terminal_type { get; set; }
        public string reported_at { get; set; }
        public string terminal_name { get; set; }
        public string viewmodel { get; set; }
        public string action { get; set; }
        public string stacktrace { get; set; }

        /// <summary>
        /// Lists the type's public instance properties by reflection.
        /// </summary>
        public override string ToString()
        {
            // Names and values run together with no separator, and a null value such as an unset
            // reported_at prints as nothing after the colon.
            string result = string.Empty;
            PropertyInfo[] fields = typeof(ProgramError).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo field in fields)
                result += field.Name + ": " + field.GetValue(this);
            return result;
        }

        /// <summary>
        /// Only the terminal's day_pass is used here; its type and name are expected to be set on
        /// the report already.
        /// </summary>
        public bool TerminalCreate(string Endpoint, Terminal Terminal)
        {
            try
            {
                ProgramError e = ErrorReportAPI.PublicCreate(Endpoint, this, Terminal.day_pass);
                if (e.id == 0)
                {
                    Console.WriteLine("Id was 0");
                    return false;
                }

                this.id = e.id;

                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the API call ends here, so a failed report never throws to
                // the caller.
                Console.WriteLine(ex.ToString());
                return false;
            }
        }
    }
}
