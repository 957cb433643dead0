/*
 * Talks to the server's terminal endpoints. The reads are public: the full list, one terminal by
 * id with a day_pass, and a check that sends a terminal's own day_pass and id to /terminal-check/.
 * Only Update sends an auth token. Each call returns the parsed JSON on success and an empty
 * Terminal or an empty array on failure.
 */
using WelsaTro.Types;
using Newtonsoft.Json;
using System.Linq;

namespace WelsaTro.Api
{
    public class TerminalAPI
    {
        // Get all terminals in DB
        public static Terminal[] GetTerminals(string cloud_ep)
        {
            NetResponse response = Generic.PublicGet(cloud_ep + "/terminal/");
            if (response.success)
                return JsonConvert.DeserializeObject<Terminal[]>(response.content);
            else
                return new Terminal[] { };
        }

        // Get terminal by ID
        public static Terminal GetOne(string cloud_ep, int id, string day_pass)
        {
            NetResponse response = Generic.PublicGet(cloud_ep + "/terminal/" + id + "/?day_pass=" + day_pass);
            if (response.success)
                return JsonConvert.DeserializeObject<Terminal>(response.content);
            else
                return new Terminal() { };
        }

        // Check terminal with day-pass
        public static Terminal TerminalCheck(string cloud_ep, Terminal Terminal)
        {
            // Both query values come from the Terminal argument, so its day_pass and id must be
            // set before the call; the result is the server's view of that terminal.
            NetResponse response = Generic.PublicGet(cloud_ep + "/terminal-check/?day_pass=" + Terminal.day_pass + "&terminal=" + Terminal.id.ToString());
            if (response.success)
                return JsonConvert.DeserializeObject<Terminal>(response.content);
            else
                return new Terminal() { };
        }

        // Update a terminal from direct app user (cashier)
        public static Terminal Update(string cloud_ep, Terminal UpdateTerminal, string AuthToken)
        {
            string payload = JsonConvert.SerializeObject(UpdateTerminal);
            NetResponse response = Generic.Update(cloud_ep + "/terminal/" + UpdateTerminal.id.ToString() + "/?", payload, AuthToken);
            if (response.success)
                return JsonConvert.DeserializeObject<Terminal>(response.content);
            else
                return new Terminal() { };
        }
    }
}
