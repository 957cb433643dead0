/*
 * Holds a fleet driver and sends updates of it to the server, along with the records for a fleet
 * purchase and a driver login. TerminalUpdate passes the terminal's day pass to FleetDriverAPI. If
 * the reply has id 0 or the call throws, it files a ProgramError through ErrorReportAPI and
 * returns false. Balances are integer hundredths shown as dollars.
 */
using WelsaTro.Api;
using System;
using System.Reflection;

namespace WelsaTro.Types
{
    public struct FleetDriver
    {
        public int id { get; set; }
        public int fleet { get; set; }
        public string fleet_name { get; set; }
        public int fleet_discount { get; set; }
        public string name { get; set; }
        public int current_balance { get; set; }
        public int monthly_allowance { get; set; }
        public string code { get; set; }
        public bool enabled { get; set; }
        public string unit_number { get; set; }
        public string license_plate { get; set; }
        public int pin { get; set; }

        /// <summary>
        /// Writes each public instance property, the computed display ones and pin included, as
        /// "Name: value" with no separator between entries. A null value prints as nothing after
        /// the colon.
        /// </summary>
        public override string ToString()
        {
            string result = string.Empty;
            PropertyInfo[] fields = typeof(FleetDriver).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo field in fields)
                result += field.Name + ": " + field.GetValue(this);
            return result;
        }

        /// <summary>
        /// Divides by 100 as decimal before formatting. For example, 1250 shows as "$12.50", and
        /// -350 shows as "$-3.50".
        /// </summary>
        public string CurrentBalanceDisplay { get => "$" + ((decimal)current_balance / 100).ToString("0.00"); }
        public string MonthlyAllowanceDisplay { get => "$" + ((decimal)monthly_allowance / 100).ToString("0.00"); }

        /// <summary>
        /// The location text becomes the error's viewmodel field. The struct itself is not changed,
        /// whatever the server returns.
        /// </summary>
        public bool TerminalUpdate(string Endpoint, Terminal Terminal, string location)
        {
            try
            {
                FleetDriver t = FleetDriverAPI.PublicUpdate(Endpoint, this, Terminal.day_pass);
                // A reply id of 0 is treated as "not saved". The error's stacktrace then holds
                // only this driver's property dump.
                if (t.id == 0)
                {
                    ProgramError error = new ProgramError()
                    {
                        terminal_type = Terminal.terminal_type,
                        terminal_name = Terminal.name,
                        viewmodel = location,
                        action = "FleetDriver Update Did Not Save",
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
                    action = "Update FleetDriver",
                    stacktrace = ToString() + System.Environment.NewLine + ex.ToString()
                };
                // An exception thrown by this report call inside the catch block is not handled
                // here and leaves the method.
                ErrorReportAPI.PublicCreate(Endpoint, error, Terminal.day_pass);
                return false;
            }
        }
    }

    /// <summary>
    /// Links a purchase id with a fleet organization, a driver and a signature status.
    /// </summary>
    public struct FleetPurchase
    {
        public int id { get; set; }
        public int purchase { get; set; }
        public int fleet_org { get; set; }
        public int driver { get; set; }
        public string signature { get; set; }
        public bool signed { get; set; }
        public string fleet_name { get; set; }
        public string driver_name { get; set; }
        public string driver_id { get; set; }
        public string driver_unit_number { get; set; }
    }

    /// <summary>
    /// Carries a driver id, terminal id, day pass and pin as one login request.
    /// </summary>
    public struct FleetLogin
    {
        public int driver_id { get; set; }
        public int terminal_id { get; set; }
        public string day_pass { get; set; }
        public int pin { get; set; }
    }
}
