using System.IO;
using System.Linq;
using System.Net.Http;
using WelsaTro.Api;
using WelsaTro.Stubs.BackOffice;
using WelsaTro.Types;
using Xunit;

namespace WelsaTro.Tests
{
    // Jobs 13, 14 and 16 against the back office stand-in.
    public class BackOfficeAccountsTests
    {
        [Fact]
        public void CashReconciliationsAndDrawers()
        {
            using BackOfficeServer office = BackOffice.Start();
            string ep = office.Address;
            // The returned record carries the server's id, which the update and read-back below
            // depend on; a negative amount_off is accepted and kept as given.
            CashReconciliation count = CashReconciliationAPI.Create(ep, new CashReconciliation { terminal = 2, amount_off = -150, description = "Evening" }, BackOffice.Token);
            count.reconciled = true;
            Assert.True(CashReconciliationAPI.Update(ep, count, BackOffice.Token).reconciled);
            Assert.Equal(-150, CashReconciliationAPI.GetOne(ep, count.id, BackOffice.Token).amount_off);
            // Two expected: the one created here plus one from the seed data.
            Assert.Equal(2, CashReconciliationAPI.Get(ep, BackOffice.Token).Length);

            CashDrawer drawer = CashDrawerAPI.GetOne(ep, 1, BackOffice.Token);
            drawer.current_amount = 12500;
            Assert.Equal(12500, CashDrawerAPI.Update(ep, drawer, BackOffice.Token).current_amount);
            Assert.NotEqual(0, CashDrawerAPI.Create(ep, new CashDrawer { terminal = 1 }, BackOffice.Token).id);
            Assert.Equal(2, CashDrawerAPI.Get(ep, BackOffice.Token).Length);
            // A bad token gives an empty array, not an exception.
            Assert.Empty(CashDrawerAPI.Get(ep, "bad-token"));
        }

        [Fact]
        public void FleetOrganisationsDriversAndPurchases()
        {
            using BackOfficeServer office = BackOffice.Start();
            string ep = office.Address;
            // GetOne takes no token, and organisation 1 is expected to come back with its two
            // drivers nested.
            Assert.Equal(2, FleetOrgAPI.GetOne(ep, 1).drivers.Length);
            FleetOrg org = FleetOrgAPI.Create(ep, new FleetOrg { name = "Taxi Co", enabled = true }, BackOffice.Token);
            org.monthly_limit = 5000;
            Assert.Equal(5000, FleetOrgAPI.Update(ep, org, BackOffice.Token).monthly_limit);
            Assert.Equal(2, FleetOrgAPI.Get(ep, BackOffice.Token).Length);

            FleetDriver driver = FleetDriverAPI.Create(ep, new FleetDriver { fleet = org.id, name = "Robin", code = "FD300", enabled = true, pin = 1111 }, BackOffice.Token);
            // The last argument is a query string, so "fleet=<id>" limits the list to the new
            // organisation's drivers.
            Assert.Equal("Robin", Assert.Single(FleetDriverAPI.Get(ep, BackOffice.Token, "fleet=" + org.id)).name);
            driver.unit_number = "T-1";
            Assert.Equal("T-1", FleetDriverAPI.Update(ep, driver, BackOffice.Token).unit_number);
            driver.current_balance = 300;
            // The public update authorises with a terminal's day pass instead of the staff token.
            Assert.Equal(300, FleetDriverAPI.PublicUpdate(ep, driver, "bay1-pass").current_balance);
            driver.current_balance = 600;
            // TerminalUpdate takes the pass from the Terminal given; the last argument is the name
            // a failed save would report as its viewmodel.
            Assert.True(driver.TerminalUpdate(ep, BackOffice.Bay, "Test"));
            // Reading back 600 shows that the terminal update was saved and did not just return
            // true.
            Assert.Equal(600, FleetDriverAPI.GetOne(ep, driver.id).current_balance);
            // Delete returns the id it removed; the driver goes first, then its organisation.
            Assert.Equal(driver.id, FleetDriverAPI.Delete(ep, driver.id, BackOffice.Token));
            Assert.Equal(org.id, FleetOrgAPI.Delete(ep, org.id, BackOffice.Token));

            // A login needs the driver id, pin, terminal id and day pass to agree; it returns the
            // driver's record, here the seeded driver.
            Assert.Equal("Dana Driver", FleetDriverAPI.FleetLogin(ep, new FleetLogin { driver_id = 1, pin = 2468, terminal_id = 1, day_pass = "bay1-pass" }).name);
            // A wrong pin, as in each failing case below, yields a record with id 0 rather than an
            // exception.
            Assert.Equal(0, FleetDriverAPI.FleetLogin(ep, new FleetLogin { driver_id = 1, pin = 1, terminal_id = 1, day_pass = "bay1-pass" }).id);
            Assert.Equal(0, FleetDriverAPI.FleetLogin(ep, new FleetLogin { driver_id = 2, pin = 1357, terminal_id = 1, day_pass = "bay1-pass" }).id);
            // The pass belongs to terminal 1, so claiming terminal 2 with it fails.
            Assert.Equal(0, FleetDriverAPI.FleetLogin(ep, new FleetLogin { driver_id = 1, pin = 2468, terminal_id = 2, day_pass = "bay1-pass" }).id);

            FleetPurchase byToken = FleetPurchaseAPI.Create(ep, new FleetPurchase { purchase = 1, fleet_org = 1, driver = 1 }, BackOffice.Token);
            // This GetOne also takes a query string, left empty here.
            Assert.Equal(1, FleetPurchaseAPI.GetOne(ep, byToken.id, BackOffice.Token, "").driver);
            // The same kind of record can be created with a terminal pass through the public
            // route.
            FleetPurchase byPass = FleetPurchaseAPI.PublicCreate(ep, new FleetPurchase { purchase = 2, fleet_org = 1, driver = 1 }, "front-pass");
            Assert.Equal(2, FleetPurchaseAPI.PublicGetOne(ep, byPass.id, "front-pass").purchase);

            byte[] png = { 137, 80, 78, 71, 13, 10, 26, 10, 1 };
            MemoryStream signature = new MemoryStream();
            signature.Write(png, 0, png.Length);
            // The multipart form carries the record's fields plus the signature stream written
            // above.
            FleetPurchase signed = FleetPurchaseAPI.PublicCreateForm(ep, new FleetPurchase { purchase = 1, fleet_org = 1, driver = 1 }, "bay1-pass", signature);
            Assert.True(signed.signed);
            using (HttpClient http = new HttpClient())
                Assert.Equal(png, http.GetByteArrayAsync(signed.signature).Result);
        }

        [Fact]
        public void CoilAndActivationLogsAreStored()
        {
            using BackOfficeServer office = BackOffice.Start();
            Assert.Equal("127.0.0.2", CoilLogAPI.PublicCreate(office.Address, new CoilLog { ip_address = "127.0.0.2", data = "coil 3 on" }, "bay1-pass").ip_address);
            Assert.Equal(7, ActivationLogAPI.PublicCreate(office.Address, new ActivationLog { purchase = 7, message = "Gold Wash started" }, "bay1-pass").purchase);
            // A stale pass yields an empty record whose ip_address is null.
            Assert.Null(CoilLogAPI.PublicCreate(office.Address, new CoilLog { ip_address = "x" }, "stale").ip_address);
            // Single proves that only the valid entry was stored and the stale one was not.
            Assert.Equal("coil 3 on", (string)office.Records("coil-log").Single()["data"]);
            Assert.Equal("Gold Wash started", (string)office.Records("activation-log").Single()["message"]);
        }
    }
}
