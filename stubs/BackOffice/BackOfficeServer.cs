// Stand-in for the back office server (the REST API at cloud_ep). It keeps its records in memory,
// loaded from a seed JSON file, and does the work the client in src/Api expects of each route.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelsaTro.Stubs.BackOffice
{
    public class BackOfficeServer : IDisposable
    {
        /// <summary>Routes a terminal reaches with its day pass, and the records they act on.</summary>
        private static readonly Dictionary<string, string> TerminalRoutes = new Dictionary<string, string>
        {
            { "terminal-purchase", "purchase" }, { "terminal-line-item", "line-item" },
            { "terminal-payment", "payment" }, { "terminal-raw-receipt", "raw-receipt" },
            { "terminal-program-error", "program-error" }, { "terminal-wash-card", "wash-card" },
            { "terminal-fleet-driver", "fleet-driver" }, { "terminal-fleet-purchase", "fleet-purchase" },
            { "terminal-barcode-index", "barcode-index" }, { "terminal-find-unpaid-purchases", "find-unpaid-purchases" },
        };

        /// <summary>Collections anyone may read; the other routes need a token or a day pass.</summary>
        private static readonly HashSet<string> PublicReads = new HashSet<string>
        {
            "", "car-wash", "terminal", "service-category", "special-package", "one-time-purchase",
            "retail-product", "barcode-index", "fleet-org", "fleet-driver", "media", "deal",
        };

        /// <summary>Which record a barcode's code_type names, the field that holds it and the field matching the code.</summary>
        private static readonly Dictionary<string, string[]> BarcodeTargets = new Dictionary<string, string[]>
        {
            { "W", new[] { "wash-card", "wash_card", "card_number" } },
            { "R", new[] { "retail-product", "retail_product", "code" } },
            { "O", new[] { "one-time-purchase", "one_time_purchase", "code" } },
            { "Y", new[] { "purchase", "purchase", "code" } },
            { "F", new[] { "fleet-driver", "fleet_account", "code" } },
        };

        /// <summary>Lists the server nests into its answers; a client's copy of them is not stored.</summary>
        private static readonly HashSet<string> NestedLists = new HashSet<string> { "line_items", "payments", "raw_receipts", "services", "drivers" };

        private readonly Dictionary<string, List<JObject>> Data;
        private readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        private readonly object Sync = new object();
        private WebApplication App;

        /// <summary>The base address the client uses as cloud_ep (no trailing slash).</summary>
        public string Address { get; private set; }

        /// <summary>Receipts sent by email, as the text that went out.</summary>
        public List<string> Outbox { get; } = new List<string>();

        public BackOfficeServer(string seedPath)
        {
            Data = JsonConvert.DeserializeObject<Dictionary<string, List<JObject>>>(File.ReadAllText(seedPath));
        }

        /// <summary>Listens on the prefix; a port of 0 takes a free one, shown in Address.</summary>
        public void Start(string prefix)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(prefix.TrimEnd('/'));
            App = builder.Build();
            App.Run(Handle);
            App.StartAsync().GetAwaiter().GetResult();
            Address = App.Urls.First().TrimEnd('/');
        }

        /// <summary>A copy of the stored records of one resource.</summary>
        public JObject[] Records(string resource)
        {
            lock (Sync) return Data[resource].Select(r => (JObject)r.DeepClone()).ToArray();
        }

        /// <summary>Blocks until the web host stops: it takes Ctrl+C and SIGTERM (kill) itself.</summary>
        public void WaitForShutdown()
        {
            App.WaitForShutdown();
        }

        public void Dispose()
        {
            App?.StopAsync().GetAwaiter().GetResult();
        }

        private struct Reply
        {
            public int Status;
            public JToken Json;
            public byte[] Bytes;
        }

        private static Reply Answer(int status, JToken json = null)
        {
            return new Reply { Status = status, Json = json ?? new JObject() };
        }

        private async Task Handle(HttpContext http)
        {
            HttpRequest request = http.Request;
            string body = null;
            IFormCollection form = null;
            if (request.HasFormContentType)
                form = await request.ReadFormAsync();
            else
                body = await new StreamReader(request.Body).ReadToEndAsync();

            Reply reply;
            lock (Sync)
            {
                try
                {
                    reply = Route(request, body, form);
                }
                catch (Exception ex) when (ex is JsonException || ex is FormatException)
                {
                    reply = Answer(400, new JObject { ["detail"] = ex.Message });
                }
            }

            http.Response.StatusCode = reply.Status;
            if (reply.Bytes != null)
            {
                http.Response.ContentType = "application/octet-stream";
                await http.Response.Body.WriteAsync(reply.Bytes);
                return;
            }
            http.Response.ContentType = "application/json";
            await http.Response.WriteAsync(reply.Json.ToString(Formatting.None));
        }

        private Reply Route(HttpRequest request, string body, IFormCollection form)
        {
            string method = request.Method;
            string[] segments = request.Path.Value.Split('/', StringSplitOptions.RemoveEmptyEntries);
            string route = segments.Length > 0 ? segments[0] : "";
            string second = segments.Length > 1 ? segments[1] : null;
            Dictionary<string, string> query = request.Query.ToDictionary(q => q.Key, q => q.Value.ToString());
            string authorization = request.Headers.Authorization.ToString();

            if (route == "wash-card-auth" && second == "deals")
            {
                if (!authorization.StartsWith("Bearer ") || UserByToken(authorization.Substring(7)) == null)
                    return Answer(401, new JObject { ["detail"] = "Invalid token." });
                return Answer(200, new JArray(ActiveDeals(null).Select(ActiveDeal)));
            }

            JObject terminal = null;
            // Error reports are kept even from a terminal whose pass is wrong: that is when they matter.
            bool stalePassReport = false;
            if (query.TryGetValue("day_pass", out string dayPass))
            {
                terminal = Data["terminal"].FirstOrDefault(t => (string)t["day_pass"] == dayPass && dayPass != "");
                stalePassReport = terminal == null && route == "terminal-program-error";
                if (terminal == null && !stalePassReport) return Answer(403, new JObject { ["detail"] = "Invalid day pass." });
            }
            JObject user = null;
            if (authorization.StartsWith("Token "))
            {
                user = UserByToken(authorization.Substring(6));
                if (user == null) return Answer(401, new JObject { ["detail"] = "Invalid token." });
            }
            bool isPublic = (method == "GET" && PublicReads.Contains(route) && !(second == null && (route == "fleet-org" || route == "fleet-driver")))
                || (method == "POST" && (route == "auth" || route == "fleet-auth"));
            if (terminal == null && user == null && !isPublic && !stalePassReport)
                return Answer(401, new JObject { ["detail"] = "Authentication credentials were not provided." });

            JObject input = body == null || body.Trim() == "" ? new JObject() : JObject.Parse(body);
            switch (route)
            {
                case "":
                    return Answer(200, new JObject { ["status"] = "ok" });
                case "auth":
                    return Login(input);
                case "fleet-auth":
                    return FleetLogin(input);
                case "media":
                    return Files.TryGetValue(string.Join("/", segments.Skip(1)), out byte[] bytes) ? new Reply { Status = 200, Bytes = bytes } : Answer(404);
                case "terminal-check":
                    JObject checkedTerminal = Find("terminal", Int(query, "terminal"));
                    return checkedTerminal != null && checkedTerminal == terminal ? Answer(200, Out("terminal", checkedTerminal)) : Answer(403);
                case "terminal-deal":
                    return Answer(200, ActiveDeal(ActiveDeals((int?)terminal?["car_wash"]).FirstOrDefault()));
                case "terminal-deal-check":
                    return DealCheck(terminal, Int(query, "known_deal_id"), Int(query, "known_version"));
                case "terminal-wash-card-lock":
                    return Lock(Find("wash-card", Int(query, "card_id")), method == "POST");
                case "wash-card-transfer":
                    return Transfer(Find("wash-card", Int(query, "from_id")), Find("wash-card", Int(query, "to_id")));
                case "email-receipt":
                    return EmailReceipt(Find("purchase", Int(query, "purchase_id")), query.GetValueOrDefault("email") ?? "");
                case "find-unpaid-purchases":
                case "terminal-find-unpaid-purchases":
                    return Unpaid(query.TryGetValue("terminal", out string terminalId) ? int.Parse(terminalId) : (int?)null);
            }
            if (route == "deal" && second == "public-active")
                return Answer(200, ActiveDeal(ActiveDeals(null).FirstOrDefault()));

            string resource = TerminalRoutes.GetValueOrDefault(route, route);
            if (!Data.ContainsKey(resource)) return NotFound();
            List<JObject> records = Data[resource];

            if (second == null)
            {
                if (method == "GET") return List(resource, records, query, terminal, user, request.Path.Value);
                if (method != "POST") return Answer(405);
                JObject created = form != null ? FromForm(form, resource) : Clean(input);
                created["id"] = records.Select(r => (int)r["id"]).DefaultIfEmpty(0).Max() + 1;
                records.Add(created);
                if (resource == "program-error")
                    Console.WriteLine("[back office] program error reported: " + created.ToString(Formatting.None));
                return Answer(201, Out(resource, created));
            }

            int id = int.Parse(second);
            JObject record = id == 0 && method == "GET" ? FindByQuery(records, query) : Find(resource, id);
            if (record == null) return NotFound();
            if (resource == "terminal" && method == "GET" && record != terminal && user == null) return Answer(403);
            if (query.TryGetValue("card_number", out string cardNumber) && (string)record["card_number"] != cardNumber)
                return NotFound();
            switch (method)
            {
                case "GET":
                    return Answer(200, Out(resource, record));
                case "PATCH":
                    JObject changes = Clean(input);
                    // A terminal read without a token has no day pass; an update carrying none keeps the stored one.
                    if (resource == "terminal" && changes["day_pass"]?.Type == JTokenType.Null) changes.Remove("day_pass");
                    record.Merge(changes, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace, MergeNullValueHandling = MergeNullValueHandling.Merge });
                    record["id"] = id;
                    return Answer(200, Out(resource, record));
                case "DELETE":
                    records.Remove(record);
                    return Answer(200, Out(resource, record));
            }
            return Answer(405);
        }

        private static Reply NotFound()
        {
            return Answer(404, new JObject { ["detail"] = "Not found." });
        }

        private JObject UserByToken(string token)
        {
            return Data["user"].FirstOrDefault(u => (string)u["token"] == token && token != "");
        }

        private JObject Find(string resource, int id)
        {
            return Data[resource].FirstOrDefault(r => (int)r["id"] == id);
        }

        private static int Int(Dictionary<string, string> query, string key)
        {
            return query.TryGetValue(key, out string value) && int.TryParse(value, out int number) ? number : 0;
        }

        /// <summary>A record on the way out, with the records it nests and without secrets.</summary>
        private JObject Out(string resource, JObject record)
        {
            JObject copy = (JObject)record.DeepClone();
            int id = (int)record["id"];
            switch (resource)
            {
                case "user":
                    copy.Remove("password");
                    copy.Remove("pin");
                    break;
                case "purchase":
                    copy["line_items"] = Children("line-item", "purchase", id);
                    copy["payments"] = Children("payment", "purchase", id);
                    copy["raw_receipts"] = Children("raw-receipt", "purchase", id);
                    break;
                case "service-category":
                    copy["services"] = Children("service", "service_category", id);
                    break;
                case "fleet-org":
                    copy["drivers"] = Children("fleet-driver", "fleet", id);
                    break;
                case "barcode-index":
                    if (BarcodeTargets.TryGetValue((string)record["code_type"] ?? "", out string[] target))
                    {
                        JObject named = Data[target[0]].FirstOrDefault(r => (string)r[target[2]] == (string)record["code"]);
                        if (named != null) copy[target[1]] = Out(target[0], named);
                    }
                    break;
            }
            return copy;
        }

        private JArray Children(string resource, string field, int id)
        {
            return new JArray(Data[resource].Where(r => (int?)r[field] == id).Select(r => Out(resource, r)));
        }

        /// <summary>
        /// Keeps the record fields the client sends (snake_case) and drops its display-only
        /// properties (PascalCase), the id and the nested lists and records the server fills itself.
        /// </summary>
        private static JObject Clean(JObject input)
        {
            JObject clean = new JObject();
            foreach (JProperty property in input.Properties())
            {
                if (property.Name.Any(char.IsUpper) || property.Name == "id" || NestedLists.Contains(property.Name) || property.Value.Type == JTokenType.Object) continue;
                clean[property.Name] = property.Value;
            }
            return clean;
        }

        /// <summary>A multipart form as a record: typed fields (a number only when written plainly), and each file stored and named by the address that serves it.</summary>
        private JObject FromForm(IFormCollection form, string resource)
        {
            JObject record = new JObject();
            foreach (var field in form)
            {
                string value = field.Value.ToString();
                record[field.Key] = long.TryParse(value, out long number) && number.ToString() == value ? new JValue(number)
                    : bool.TryParse(value, out bool flag) ? new JValue(flag) : new JValue(value);
            }
            foreach (IFormFile file in form.Files)
            {
                string key = Guid.NewGuid().ToString("N") + "/" + Path.GetFileName(file.FileName);
                using (MemoryStream stream = new MemoryStream())
                {
                    file.CopyTo(stream);
                    Files[key] = stream.ToArray();
                }
                record[file.Name] = Address + "/media/" + key;
            }
            if (resource == "fleet-purchase") record["signed"] = form.Files.Any(f => f.Name == "signature");
            return record;
        }

        /// <summary>A record looked up by the query (id 0): a card number, or a barcode's code.</summary>
        private static JObject FindByQuery(List<JObject> records, Dictionary<string, string> query)
        {
            if (query.TryGetValue("card_number", out string cardNumber))
                return records.FirstOrDefault(r => (string)r["card_number"] == cardNumber);
            if (query.TryGetValue("barcode", out string barcode))
                return records.FirstOrDefault(r => (string)r["code"] == barcode);
            return null;
        }

        /// <summary>
        /// Lists a collection filtered by the query's fields; with page (and page_size) the answer
        /// is a page with the addresses of the next and previous ones.
        /// </summary>
        private Reply List(string resource, List<JObject> records, Dictionary<string, string> query, JObject terminal, JObject user, string path)
        {
            IEnumerable<JObject> rows = records;
            foreach (KeyValuePair<string, string> filter in query)
            {
                string field = resource == "service-category" && filter.Key == "terminal" ? "bay" : filter.Key;
                if (field == "day_pass" || field == "page" || field == "page_size") continue;
                rows = rows.Where(r => r[field] == null || string.Equals(r[field].ToString(), filter.Value, StringComparison.OrdinalIgnoreCase));
            }
            if (resource == "special-package" && terminal != null)
                rows = rows.Where(r => r["terminal"] == null || r["terminal"].Type == JTokenType.Null || (int)r["terminal"] == (int)terminal["id"]);
            List<JObject> result = rows.Select(r => Out(resource, r)).ToList();
            if (resource == "terminal" && user == null)
                result.ForEach(t => t.Remove("day_pass"));
            if (!query.ContainsKey("page"))
                return Answer(200, new JArray(result));

            int page = Math.Max(1, Int(query, "page"));
            int size = Int(query, "page_size") > 0 ? Int(query, "page_size") : 10;
            Func<int, JToken> link = p =>
            {
                Dictionary<string, string> next = new Dictionary<string, string>(query) { ["page"] = p.ToString() };
                return Address + path + "?" + string.Join("&", next.Select(q => q.Key + "=" + Uri.EscapeDataString(q.Value)));
            };
            return Answer(200, new JObject
            {
                ["count"] = result.Count,
                ["next"] = page * size < result.Count ? link(page + 1) : JValue.CreateNull(),
                ["previous"] = page > 1 ? link(page - 1) : JValue.CreateNull(),
                ["results"] = new JArray(result.Skip((page - 1) * size).Take(size)),
            });
        }

        private Reply Login(JObject login)
        {
            string email = (string)login["email"];
            JObject user;
            if (!string.IsNullOrEmpty(email))
                user = Data["user"].FirstOrDefault(u => (string)u["email"] == email && (string)u["password"] == (string)login["password"]);
            else
            {
                user = !HoldsItsTerminalsPass(login) ? null
                    : Data["user"].FirstOrDefault(u => (int?)u["identifier"] == (int?)login["identifier"] && (int?)u["pin"] == (int?)login["pin"]);
            }
            return user == null ? Answer(400, new JObject { ["detail"] = "Unable to log in with provided credentials." }) : Answer(200, Out("user", user));
        }

        private Reply FleetLogin(JObject login)
        {
            JObject driver = Find("fleet-driver", (int?)login["driver_id"] ?? 0);
            bool valid = HoldsItsTerminalsPass(login)
                && driver != null && (bool?)driver["enabled"] == true && (int?)driver["pin"] == (int?)login["pin"];
            return valid ? Answer(200, Out("fleet-driver", driver)) : Answer(400, new JObject { ["detail"] = "Invalid driver or pin." });
        }

        /// <summary>True when the login's terminal_id names a terminal whose pass is the login's day_pass.</summary>
        private bool HoldsItsTerminalsPass(JObject login)
        {
            JObject terminal = Find("terminal", (int?)login["terminal_id"] ?? 0);
            return terminal != null && (string)terminal["day_pass"] == (string)login["day_pass"];
        }

        /// <summary>Deals whose state is active and whose window holds now, of one car wash or of any.</summary>
        private IEnumerable<JObject> ActiveDeals(int? carWash)
        {
            DateTime now = DateTime.UtcNow;
            return Data["deal"].Where(d => (string)d["state"] == "active"
                && (DateTime)d["start_at"] <= now && now <= (DateTime)d["end_at"]
                && (carWash == null || (int)d["car_wash"] == carWash));
        }

        private static JObject ActiveDeal(JObject deal)
        {
            if (deal == null) return new JObject { ["has_active_deal"] = false };
            JObject copy = (JObject)deal.DeepClone();
            copy["has_active_deal"] = true;
            return copy;
        }

        private Reply DealCheck(JObject terminal, int knownDealId, int knownVersion)
        {
            JObject deal = ActiveDeals((int?)terminal?["car_wash"]).FirstOrDefault();
            bool hasChange = deal == null ? knownDealId > 0 : (int)deal["id"] != knownDealId || (int)deal["version"] != knownVersion;
            return Answer(200, new JObject
            {
                ["has_active_deal"] = deal != null,
                ["deal_id"] = (int?)deal?["id"] ?? 0,
                ["version"] = (int?)deal?["version"] ?? 0,
                ["has_change"] = hasChange,
            });
        }

        private Reply Lock(JObject card, bool locking)
        {
            if (card == null) return NotFound();
            if (locking && (bool?)card["in_use"] == true) return Answer(409, new JObject { ["detail"] = "Card is in use." });
            card["in_use"] = locking;
            return Answer(200, Out("wash-card", card));
        }

        private Reply Transfer(JObject from, JObject to)
        {
            if (from == null || to == null || from == to) return Answer(400, new JObject { ["detail"] = "Choose two different cards." });
            to["currency_balance"] = (long)to["currency_balance"] + (long)from["currency_balance"];
            to["point_balance"] = (long)to["point_balance"] + (long)from["point_balance"];
            from["currency_balance"] = 0;
            from["point_balance"] = 0;
            return Answer(200, Out("wash-card", to));
        }

        private Reply EmailReceipt(JObject purchase, string email)
        {
            if (purchase == null || !email.Contains("@")) return Answer(400, new JObject { ["detail"] = "A purchase and an email address are needed." });
            StringBuilder receipt = new StringBuilder("To: " + email + "\nReceipt for purchase " + purchase["code"] + "\n");
            foreach (JObject line in Data["line-item"].Where(l => (int?)l["purchase"] == (int)purchase["id"]))
                receipt.Append(line["qty"] + " x " + line["description"] + "  $" + ((long)line["amount"] / 100m).ToString("0.00") + "\n");
            receipt.Append("Total  $" + ((long)purchase["total"] / 100m).ToString("0.00") + "\n");
            Outbox.Add(receipt.ToString());
            Console.WriteLine("[back office] email receipt:\n" + receipt);
            return Answer(200, new JObject { ["sent"] = true, ["email"] = email });
        }

        private Reply Unpaid(int? terminalId)
        {
            JArray purchases = new JArray();
            foreach (JObject purchase in Data["purchase"].Where(p => (long?)p["owing"] > 0 && (terminalId == null || (int?)p["terminal"] == terminalId)))
            {
                JObject terminal = Find("terminal", (int?)purchase["terminal"] ?? 0);
                JObject payment = Data["payment"].FirstOrDefault(p => (int?)p["purchase"] == (int)purchase["id"]);
                purchases.Add(new JObject
                {
                    ["purchase_id"] = purchase["id"],
                    ["date"] = purchase["date_time"],
                    ["terminal"] = terminal?["name"],
                    ["terminal_id"] = purchase["terminal"]?.ToString(),
                    ["unpaid_total"] = purchase["owing"],
                    ["purchase_total"] = purchase["total"],
                    ["monex_id"] = payment?["monex_id"],
                });
            }
            return Answer(200, new JObject
            {
                ["count"] = purchases.Count,
                ["unpaid_total"] = purchases.Sum(p => (long)p["unpaid_total"]),
                ["purchases"] = purchases,
            });
        }
    }
}
