/*
 * Holds a fleet organization with its drivers, balance, monthly limit and state. ToString returns
 * only the name. The display properties show hundredths as dollars, so a current_balance of 50000
 * reads "$500.00".
 */
using WelsaTro.Api;
using Newtonsoft.Json;

namespace WelsaTro.Types
{
    public struct FleetOrg
    {
        public int id { get; set; }
        public string name { get; set; }
        public int current_balance { get; set; }
        public int monthly_limit { get; set; }
        public bool enabled { get; set; }
        public bool archived { get; set; }
        public string email { get; set; }
        public string last_invoice_date { get; set; }
        public FleetDriver[] drivers { get; set; }

        public override string ToString()
        {
            return name;
        }

        public string CurrentBalanceDisplay { get => "$" + ((decimal)current_balance / 100).ToString("0.00"); }
        public string MonthlyLimitDisplay { get => "$" + ((decimal)monthly_limit / 100).ToString("0.00"); }
    }
}
