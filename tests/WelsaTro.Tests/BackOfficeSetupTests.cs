/*
 * Checks each back office client API against a local back office server that each test starts and
 * disposes with a using block, so every test begins from the same seeded records. The calls go
 * through the client classes in WelsaTro.Api, and the results are compared with the seeded values:
 * bay terminal 1, front terminal 2, one car wash, two service categories on bay 1, one deal and
 * one special package. Failed lookups and bad tokens are expected to return empty arrays or
 * objects with id 0 rather than throw. The last test reads the stored records straight from the
 * server and listens on the shared unauthorized event.
 */
using System.Linq;
using WelsaTro.Api;
using WelsaTro.Stubs.BackOffice;
using WelsaTro.Types;
using Xunit;

namespace WelsaTro.Tests
{
    // Jobs 1-7 against the back office stand-in.
    public class BackOfficeSetupTests
    {
        [Fact]
        public void NetCheckReachesTheBackOffice()
        {
            using (BackOfficeServer office = BackOffice.Start())
            {
                // The second assert checks that the reachability check leaves no connection open
                // on the server.
                Assert.True(NetCheck.Start(office.Address));
                Assert.Equal(0, BackOffice.OpenConnections(office));
            }
            // Once the server is disposed, a loopback address on port 1 gets no answer, so the
            // same check has to return false rather than throw.
            Assert.False(NetCheck.Start("http://127.0.0.1:1"));
        }

        [Fact]
        public void StaffAndTerminalLogins()
        {
            using BackOfficeServer office = BackOffice.Start();
            User staff = Authentication.Login(office.Address, "staff@example.com", "wash-staff");
            Assert.Equal("staff-token", staff.token);
            Assert.True(staff.is_staff);
            // A wrong password gives back an empty user whose id is 0, and no exception.
            Assert.Equal(0, Authentication.Login(office.Address, "staff@example.com", "wrong").id);

            Assert.Equal(1, Authentication.TerminalLogin(office.Address, 1001, 4321, 1, "bay1-pass").id);
            Assert.Null(Authentication.TerminalLogin(office.Address, 1001, 4321, 1, "front-pass").token);
            Assert.Null(Authentication.TerminalLogin(office.Address, 1001, 1111, 1, "bay1-pass").token);
        }

        [Fact]
        public void CarWashesAndTerminals()
        {
            using BackOfficeServer office = BackOffice.Start();
            Assert.Equal("Sample Car Wash", Assert.Single(CarWashesAPI.GetCarWashes(office.Address)).name);
            Assert.Equal("Springfield", CarWashesAPI.GetOne(office.Address, 1).city);
            // An unknown car wash id gives an object with id 0 instead of null.
            Assert.Equal(0, CarWashesAPI.GetOne(office.Address, 9).id);

            Assert.Equal(2, TerminalAPI.GetTerminals(office.Address).Length);
            Assert.Equal("Bay 1", TerminalAPI.GetOne(office.Address, 1, "bay1-pass").name);
            // The pass has to belong to the terminal that is asked for, so terminal 1 with the
            // front pass gives id 0.
            Assert.Equal(0, TerminalAPI.GetOne(office.Address, 1, "front-pass").id);
            Assert.Equal(10000, TerminalAPI.TerminalCheck(office.Address, BackOffice.Front).float_balance);
            // The check fails when the id and the pass belong to different terminals.
            Assert.Equal(0, TerminalAPI.TerminalCheck(office.Address, new Terminal { id = 2, day_pass = "bay1-pass" }).id);

            Terminal bay = TerminalAPI.GetOne(office.Address, 1, "bay1-pass");
            bay.name = "Bay One";
            // The update is saved on the server, not only returned: the terminal check that
            // follows reads the new name back.
            Assert.Equal("Bay One", TerminalAPI.Update(office.Address, bay, BackOffice.Token).name);
            Assert.Equal("Bay One", TerminalAPI.TerminalCheck(office.Address, BackOffice.Bay).name);
            // The front terminal is taken from the list so it can be renamed, and BackOffice.Front
            // must then resolve to it, terminal 2.
            Terminal front = TerminalAPI.GetTerminals(office.Address).Single(t => t.id == 2);
            front.name = "Front";
            Assert.Equal("Front", TerminalAPI.Update(office.Address, front, BackOffice.Token).name);
            Assert.Equal("Front", TerminalAPI.TerminalCheck(office.Address, BackOffice.Front).name);
        }

        [Fact]
        public void ServiceMenuForATerminal()
        {
            using BackOfficeServer office = BackOffice.Start();
            // The menu for bay 1 keeps the category order, nests the services in each category and
            // nests the wash functions in each service.
            ServiceCategory[] menu = ServiceCategoryAPI.Get(office.Address, 1);
            Assert.Equal(new[] { "Wash", "Extras" }, menu.Select(c => c.name));
            Assert.Equal(new[] { "Soap", "Rinse" }, menu[0].Services.Select(s => s.name));
            Assert.Equal("127.0.0.2", menu[0].Services[0].Wash_Functions[1].network_address);
            Assert.Empty(ServiceCategoryAPI.Get(office.Address, 2));

            ServiceCategory created = ServiceCategoryAPI.Create(office.Address, new ServiceCategory { bay = 2, name = "Vacuum", color = "#ffffff" }, BackOffice.Token);
            // Two categories are seeded, so the first one created gets id 3.
            Assert.Equal(3, created.id);
            created.name = "Vacuums";
            Assert.Equal("Vacuums", ServiceCategoryAPI.Update(office.Address, created, BackOffice.Token).name);

            Service service = ServiceAPI.Create(office.Address, new Service { service_category = 3, name = "Vac", price = 100, button_color = "#000000" }, BackOffice.Token);
            // A service created in category 3 shows up in the menu for bay 2, because that
            // category was created with bay = 2.
            Assert.Equal("Vac", Assert.Single(Assert.Single(ServiceCategoryAPI.Get(office.Address, 2)).Services).name);
            service.price = 150;
            Assert.Equal(150, ServiceAPI.Update(office.Address, service, BackOffice.Token).price);
            Assert.Equal(4, ServiceAPI.Get(office.Address, BackOffice.Token).Length);
            // Delete returns the id it removed. After the category is deleted, bay 2 is empty
            // again.
            Assert.Equal(service.id, ServiceAPI.Delete(office.Address, service.id, BackOffice.Token));
            Assert.Equal(3, ServiceCategoryAPI.Delete(office.Address, 3, BackOffice.Token));
            Assert.Empty(ServiceCategoryAPI.Get(office.Address, 2));
            // With a bad token the list comes back empty rather than failing.
            Assert.Empty(ServiceAPI.Get(office.Address, "bad-token"));
        }

        [Fact]
        public void DealsForTerminalsAndWashCardApps()
        {
            using BackOfficeServer office = BackOffice.Start();
            DealCheckResponse check = DealAPI.TerminalGetCurrentDealCheck(office.Address, BackOffice.Bay);
            Assert.True(check.has_active_deal);
            Assert.True(check.has_change);
            // Sending back the deal id and version the terminal already has reports no change. An
            // older version, 1, reports a change, so the terminal would fetch the deal again.
            Assert.False(DealAPI.TerminalGetCurrentDealCheck(office.Address, BackOffice.Bay, check.deal_id, check.version).has_change);
            Assert.True(DealAPI.TerminalGetCurrentDealCheck(office.Address, BackOffice.Bay, check.deal_id, 1).has_change);

            // 1000 basis points is a 10% discount.
            Assert.Equal(1000, DealAPI.TerminalGetCurrentDeal(office.Address, BackOffice.Bay).discount_basis_points);
            // A terminal with the wrong day pass gets an empty deal with id 0.
            Assert.Equal(0, DealAPI.TerminalGetCurrentDeal(office.Address, new Terminal { id = 1, day_pass = "nope" }).id);
            Assert.Equal("Winter Special", DealAPI.PublicGetCurrentDeal(office.Address).name);
            // The wash card route needs the staff token. The seeded deal is at version 2, which is
            // why version 1 counted as stale above.
            Assert.Equal(2, Assert.Single(DealAPI.WashCardAuthGetDeals(office.Address, BackOffice.Token)).version);
            Assert.Empty(DealAPI.WashCardAuthGetDeals(office.Address, "bad-token"));
        }

        [Fact]
        public void SpecialPackages()
        {
            using BackOfficeServer office = BackOffice.Start();
            SpecialPackage gold = Assert.Single(SpecialPackageAPI.Get(office.Address));
            Assert.Equal(2, SpecialPackageAPI.GetOne(office.Address, gold.id).gate_functions.Length);
            // Packages can be filtered by a terminal's day pass: the seeded gold package is listed
            // for bay 1 and not for the front terminal.
            Assert.Single(SpecialPackageAPI.Get(office.Address, "bay1-pass"));
            Assert.Empty(SpecialPackageAPI.Get(office.Address, "front-pass"));

            SpecialPackage basic = SpecialPackageAPI.Create(office.Address, new SpecialPackage { code = "BASIC", name = "Basic", price = 800 }, BackOffice.Token);
            // The new BASIC package becomes the only package listed for the front terminal.
            Assert.Equal("BASIC", Assert.Single(SpecialPackageAPI.Get(office.Address, "front-pass")).code);
            basic.price = 900;
            Assert.Equal(900, SpecialPackageAPI.Update(office.Address, basic, BackOffice.Token).price);
            Assert.Equal(basic.id, SpecialPackageAPI.Delete(office.Address, basic.id, BackOffice.Token));
            // A create with a bad token saves nothing and gives back id 0.
            Assert.Equal(0, SpecialPackageAPI.Create(office.Address, basic, "bad-token").id);
        }

        [Fact]
        public void ErrorReportsAreStoredAndBadTokensRaiseUnauthorized()
        {
            using BackOfficeServer office = BackOffice.Start();
            // Reports can come in three ways: the staff token, a terminal's day pass, and a report
            // object sending itself for a terminal.
            Assert.NotEqual(0, ErrorReportAPI.Create(office.Address, new ProgramError { action = "Staff report" }, BackOffice.Token).id);
            Assert.NotEqual(0, ErrorReportAPI.PublicCreate(office.Address, new ProgramError { action = "Bay report" }, "bay1-pass").id);
            ProgramError error = new ProgramError { terminal_name = "Bay 1", action = "Terminal report" };
            Assert.True(error.TerminalCreate(office.Address, BackOffice.Bay));
            // The server keeps the reports in the order they arrived.
            Assert.Equal(new[] { "Staff report", "Bay report", "Terminal report" }, office.Records("program-error").Select(e => (string)e["action"]));

            int unauthorized = 0;
            System.Action count = () => unauthorized++;
            // ApiEvents.UnauthorizedResponseReceived is static, so the handler is removed in
            // finally and cannot go on counting events from other tests.
            ApiEvents.UnauthorizedResponseReceived += count;
            try
            {
                Assert.Equal(0, ErrorReportAPI.Create(office.Address, error, "bad-token").id);
            }
            finally
            {
                ApiEvents.UnauthorizedResponseReceived -= count;
            }
            // The test checks for at least one event rather than exactly one, so it still passes
            // if the event fires more than once for this call.
            Assert.True(unauthorized >= 1);
        }
    }
}
