using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using WelsaTro.Api;
using WelsaTro.Stubs.BackOffice;
using WelsaTro.Types;
using Xunit;

namespace WelsaTro.Tests
{
    // Jobs 8-12, 15 and 17 against the back office stand-in.
    public class BackOfficeSalesTests
    {
        [Fact]
        public void WashCardsLookupsLocksAndTransfers()
        {
            using BackOfficeServer office = BackOffice.Start();
            string ep = office.Address;
            // Two wash cards are expected from the seed.
            Assert.Equal(2, WashCardAPI.Get(ep, BackOffice.Token).Length);
            Assert.Equal("WC1001", WashCardAPI.GetOne(ep, 1, BackOffice.Token, "WC1001").card_number);
            // The card-number query must match the card with that id; a mismatch yields a record
            // with id 0.
            Assert.Equal(0, WashCardAPI.GetOne(ep, 1, BackOffice.Token, "WC1002").id);

            // The out parameter is the HTTP status: 200 for a found card here, 404 for an unknown
            // number below.
            WashCard card = WashCardAPI.PublicGetOneByCardNumber(ep, "WC1002", "bay1-pass", out int code);
            Assert.Equal((2, 200), (card.id, code));
            Assert.Equal(0, WashCardAPI.PublicGetOneByCardNumber(ep, "WC9999", "bay1-pass", out code).id);
            Assert.Equal(404, code);

            Assert.True(WashCardAPI.PublicLock(ep, 2, "bay1-pass", out code));
            // A lock is exclusive: a second lock on a locked card fails with 409 until it is
            // unlocked.
            Assert.False(WashCardAPI.PublicLock(ep, 2, "bay1-pass", out code));
            Assert.Equal(409, code);
            Assert.True(WashCardAPI.PublicUnlock(ep, 2, "bay1-pass"));
            Assert.True(WashCardAPI.PublicLock(ep, 2, "bay1-pass", out code));
            // Locking an unknown card id reports 404.
            Assert.False(WashCardAPI.PublicLock(ep, 7, "bay1-pass", out code));
            Assert.Equal(404, code);

            card.currency_balance = 700;
            Assert.Equal(700, WashCardAPI.PublicUpdate(ep, card, "bay1-pass").currency_balance);
            card.AddLoyaltyPoints(100);
            // This overload also hands back the status code and the raw response body; 20 is the
            // balance expected after AddLoyaltyPoints(100).
            Assert.Equal(20, WashCardAPI.PublicUpdate(ep, card, "bay1-pass", out code, out string content).point_balance);
            Assert.Equal(200, code);
            Assert.True(card.TerminalUpdate(ep, BackOffice.Bay, "Test"));
            // A terminal with a stale pass makes the save fail; the failure is then found as a
            // program-error record with its action text.
            Assert.False(card.TerminalUpdate(ep, new Terminal { day_pass = "stale" }, "Test"));
            Assert.Contains(office.Records("program-error"), e => (string)e["action"] == "WashCard Update Did Not Save");

            WashCard moved = TransferWashCardAPI.Transfer(ep, 1, 2, BackOffice.Token);
            // The transfer moves card 1's balances onto card 2 and returns card 2: currency 2500
            // from card 1 plus the 700 set above gives 3200.
            Assert.Equal((3200, 140), (moved.currency_balance, moved.point_balance));
            // The source card is left with a currency balance of 0.
            Assert.Equal(0, WashCardAPI.GetOne(ep, 1, BackOffice.Token).currency_balance);
            // Transferring a card to itself is refused and yields id 0.
            Assert.Equal(0, TransferWashCardAPI.Transfer(ep, 2, 2, BackOffice.Token).id);

            WashCard created = WashCardAPI.Create(ep, new WashCard { card_number = "WC2000", currency_balance = 1000 }, BackOffice.Token);
            created.first_name = "Kim";
            Assert.Equal("Kim", WashCardAPI.Update(ep, created, BackOffice.Token).first_name);
            Assert.Equal(created.id, WashCardAPI.Delete(ep, created.id, BackOffice.Token));
        }

        [Fact]
        public void SalesRecordsFromTheTerminalAndTheOffice()
        {
            using BackOfficeServer office = BackOffice.Start();
            string ep = office.Address;
            // Empty payment and line item arrays are supplied up front rather than left null.
            Purchase purchase = new Purchase { terminal = 1, code = "P0100", payments = new Payment[0], line_items = new LineItem[0] };
            purchase.AddTotal(2000, 100);
            // The create fills purchase.id, which the line item, payment and receipt below then
            // point to.
            Assert.True(purchase.TerminalCreate(ep, BackOffice.Bay, "Test"));
            // The line item is built from a package, so its description comes from the package
            // name that a failure report shows later.
            LineItem line = new SpecialPackage { name = "Gold Wash", price = 2000, code = "GOLD" }.ToLineItem();
            line.purchase = purchase.id;
            Assert.True(line.TerminalCreate(ep, BackOffice.Bay, "Test"));
            line.qty = 2;
            Assert.True(line.TerminalUpdate(ep, BackOffice.Bay, "Test"));
            // The payment is first saved at 2100 and then corrected to 2000, to show that an
            // update replaces the amount.
            Payment payment = new Payment { purchase = purchase.id, payment_method = PaymentMethod.DEBIT, amount = 2100, monex_id = "mx-100" };
            Assert.True(payment.TerminalCreate(ep, BackOffice.Bay, "Test"));
            payment.amount = 2000;
            Assert.True(payment.TerminalUpdate(ep, BackOffice.Bay, "Test"));
            Assert.True(new RawReceipt { purchase = purchase.id, receipt_data = "APPROVED" }.TerminalCreate(ep, BackOffice.Bay, "Test"));
            purchase.owing = 0;
            Assert.True(purchase.TerminalUpdate(ep, BackOffice.Bay, "Test"));

            // The office read returns the purchase with its line items, payments and raw receipts
            // nested; Single shows that the updates changed the existing rows and added none.
            Purchase stored = PurchaseAPI.GetOne(ep, purchase.id, BackOffice.Token);
            Assert.Equal(2, stored.line_items.Single().qty);
            Assert.Equal(2000, stored.payments.Single().amount);
            Assert.Equal("APPROVED", stored.raw_receipts.Single().receipt_data);

            // A terminal with an unknown pass and no id stands in for a terminal whose saves fail.
            Terminal stale = new Terminal { name = "Bay 9", day_pass = "stale" };
            Assert.False(purchase.TerminalCreate(ep, stale, "Checkout"));
            // The last argument of a terminal save is recorded as the error's viewmodel, here
            // "Checkout".
            Assert.Contains(office.Records("program-error"), e => (string)e["action"] == "Purchase Create Did Not Save" && (string)e["viewmodel"] == "Checkout");
            // Failed saves report the record's values.
            Assert.False(line.TerminalUpdate(ep, stale, "Checkout"));
            Assert.False(payment.TerminalUpdate(ep, stale, "Checkout"));
            Assert.False(new RawReceipt { purchase = purchase.id, receipt_data = "DECLINED" }.TerminalCreate(ep, stale, "Checkout"));
            // The stacktrace field of each error record holds the report text, which lists the
            // failed record's fields as "name: value".
            string[] reports = office.Records("program-error").Select(e => (string)e["stacktrace"]).ToArray();
            Assert.Contains(reports, r => r.Contains("code: P0100"));
            Assert.Contains(reports, r => r.Contains("description: Gold Wash"));
            Assert.Contains(reports, r => r.Contains("monex_id: mx-100"));
            Assert.Contains(reports, r => r.Contains("receipt_data: DECLINED"));

            // Three purchases are expected: the one saved above plus two from the seed.
            Assert.Equal(3, PurchaseAPI.Get(ep, BackOffice.Token).Length);
            // page and page_size in the query string limit the plain Get as well.
            Assert.Equal(2, PurchaseAPI.Get(ep, BackOffice.Token, "page=1&page_size=2").Length);
            PurchasePageResponse first = PurchaseAPI.GetPage(ep, BackOffice.Token, "page=1&page_size=2");
            // count is the total over all pages, not just this page's results, and the first page
            // has no previous link.
            Assert.Equal(3, first.count);
            Assert.Null(first.previous);
            // next is a full URL; only its query part, after the '?', is passed back in as the
            // query string.
            PurchasePageResponse second = PurchaseAPI.GetPage(ep, BackOffice.Token, first.next.Substring(first.next.IndexOf('?') + 1));
            Assert.Equal("P0100", second.results.Single().code);
            // With 3 purchases and a page size of 2, page two holds just P0100 and has no next
            // link.
            Assert.Null(second.next);
            Assert.NotNull(second.previous);
            // Without a query, every purchase comes back in one page.
            PurchasePageResponse all = PurchaseAPI.GetPage(ep, BackOffice.Token);
            Assert.Equal((3, 3), (all.count, all.results.Length));

            // Office sales use the staff token for create, update and delete, while terminal sales
            // below use the day pass for the same steps.
            Purchase office_sale = PurchaseAPI.Create(ep, new Purchase { terminal = 2, code = "P0200", total = 500 }, BackOffice.Token);
            office_sale.voided = true;
            Assert.True(PurchaseAPI.Update(ep, office_sale, BackOffice.Token).voided);
            Assert.Equal(office_sale.id, PurchaseAPI.Delete(ep, office_sale.id, BackOffice.Token));
            Purchase terminal_sale = PurchaseAPI.CreatePublic(ep, new Purchase { terminal = 1, code = "P0201" }, "bay1-pass");
            terminal_sale.completed = true;
            Assert.True(PurchaseAPI.PublicUpdate(ep, terminal_sale, "bay1-pass").completed);
            Assert.Equal(terminal_sale.id, PurchaseAPI.PublicDelete(ep, terminal_sale.id, "bay1-pass"));

            // Payment 1 is expected from the seed.
            Assert.Equal("mx-0002", PaymentAPI.GetOne(ep, 1, BackOffice.Token).monex_id);
            Assert.NotEqual(0, PaymentAPI.Create(ep, new Payment { purchase = 1, payment_method = PaymentMethod.CASH, amount = 50 }, BackOffice.Token).id);
            Assert.Equal(3, PaymentAPI.Get(ep, BackOffice.Token).Length);
            Assert.Equal("X", RawReceiptAPI.Create(ep, new RawReceipt { purchase = 1, receipt_data = "X" }, BackOffice.Token).receipt_data);
            // A stale pass yields a receipt with id 0.
            Assert.Equal(0, RawReceiptAPI.PublicCreate(ep, new RawReceipt { purchase = 1 }, "stale").id);
            Assert.Equal(0, BackOffice.OpenConnections(office));
        }

        [Fact]
        public void OneTimePurchasesAndRetailProducts()
        {
            using BackOfficeServer office = BackOffice.Start();
            string ep = office.Address;
            // The list of one-time purchases needs no token, and the seed holds a single entry.
            Assert.Equal("OTP100", Assert.Single(OneTimePurchaseAPI.Get(ep)).code);
            OneTimePurchase otp = OneTimePurchaseAPI.Create(ep, new OneTimePurchase { code = "OTP200", amount = 2500 }, BackOffice.Token);
            otp.amount = 3000;
            Assert.Equal(3000, OneTimePurchaseAPI.Update(ep, otp, BackOffice.Token).amount);
            Assert.Equal(3000, OneTimePurchaseAPI.GetOne(ep, otp.id).amount);
            Assert.Equal(otp.id, OneTimePurchaseAPI.Delete(ep, otp.id, BackOffice.Token));

            // A temporary file gives the product image upload a path to read from.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(file, new byte[] { 137, 80, 78, 71, 9, 9 });
            RetailProduct product = RetailProductAPI.Create(ep, new RetailProduct { code = "0421337", cost = 1250, description = "Wax tin" }, BackOffice.Token, file);
            // Indexing the product's code returns the barcode entry with the matching retail
            // product embedded.
            Assert.Equal(1250, BarcodeIndexAPI.Create(ep, new BarcodeIndex { code = "0421337", code_type = "R" }, BackOffice.Token).retail_product.Value.cost);
            using (HttpClient http = new HttpClient())
                Assert.Equal(new byte[] { 137, 80, 78, 71, 9, 9 }, http.GetByteArrayAsync(product.ImageURI).Result);
            product.archived = true;
            Assert.True(RetailProductAPI.Update(ep, product, BackOffice.Token).archived);
            // Two products are expected, so archiving a product does not drop it from the list.
            Assert.Equal(2, RetailProductAPI.Get(ep).Length);
            Assert.Equal("Wax tin", RetailProductAPI.GetOne(ep, product.id).description);
            Assert.Equal(product.id, RetailProductAPI.Delete(ep, product.id, BackOffice.Token));
        }

        [Fact]
        public void BarcodesNameTheirRecords()
        {
            using BackOfficeServer office = BackOffice.Start();
            string ep = office.Address;
            // A barcode lookup embeds the record of its type: a wash card here, then a retail
            // product, a one-time purchase, a purchase and a fleet account.
            Assert.Equal(2500, BarcodeIndexAPI.GetOne(ep, "WC1001", BackOffice.Token).wash_card.Value.currency_balance);
            Assert.Equal(499, BarcodeIndexAPI.PublicGetOne(ep, "R100", "bay1-pass").retail_product.Value.cost);
            Assert.Equal(1000, BarcodeIndexAPI.PublicGetOne(ep, "OTP100", "bay1-pass").one_time_purchase.Value.amount);
            Assert.Equal(1050, BarcodeIndexAPI.PublicGetOne(ep, "P0001", "bay1-pass").purchase.Value.total);
            Assert.Equal("Dana Driver", BarcodeIndexAPI.PublicGetOne(ep, "FD200", "bay1-pass").fleet_account.Value.name);
            BarcodeIndex unknown = BarcodeIndexAPI.GetOne(ep, "NOPE", BackOffice.Token);
            // An unknown code is not an exception: the office lookup reports 404 and echoes the
            // code.
            Assert.Equal((404, "NOPE"), (unknown.response_code, unknown.code));
            // The public lookup of an unknown code leaves code_type null.
            Assert.Null(BarcodeIndexAPI.PublicGetOne(ep, "NOPE", "bay1-pass").code_type);

            BarcodeIndex created = BarcodeIndexAPI.Create(ep, new BarcodeIndex { code = "WC1002", code_type = "W" }, BackOffice.Token);
            // Six entries are expected: the seeded ones plus the one just created.
            Assert.Equal(6, BarcodeIndexAPI.Get(ep).Length);
            BarcodeIndex read = BarcodeIndexAPI.GetOne(ep, "WC1002", BackOffice.Token);
            Assert.NotNull(read.wash_card);
            (read.code, read.code_type) = ("P0002", "Y");
            Assert.Equal("P0002", BarcodeIndexAPI.Update(ep, read, BackOffice.Token).code);
            BarcodeIndex moved = BarcodeIndexAPI.PublicGetOne(ep, "P0002", "bay1-pass");
            // After the move the entry embeds purchase P0002 and no longer holds a wash card.
            Assert.Equal((2100, false), (moved.purchase.Value.total, moved.wash_card.HasValue));
            Assert.Equal(created.id, BarcodeIndexAPI.Delete(ep, created.id, BackOffice.Token));
        }

        [Fact]
        public void EmailReceipts()
        {
            using BackOfficeServer office = BackOffice.Start();
            Assert.True(EmailReceiptAPI.PublicSend(office.Address, 1, "sam+wash@example.com", "bay1-pass"));
            string receipt = Assert.Single(office.Outbox);
            Assert.StartsWith("To: sam+wash@example.com\n", receipt);
            Assert.Contains("1 x Soap  $10.00", receipt);
            Assert.Contains("Total  $10.50", receipt);
            // An empty address, an address without '@' and an unknown purchase each give false.
            Assert.False(EmailReceiptAPI.PublicSend(office.Address, 1, "", "bay1-pass"));
            Assert.False(EmailReceiptAPI.PublicSend(office.Address, 1, "sam.example.com", "bay1-pass"));
            Assert.False(EmailReceiptAPI.PublicSend(office.Address, 99, "sam@example.com", "bay1-pass"));
            // Still one message, so none of the failed sends queued anything.
            Assert.Single(office.Outbox);
        }

        [Fact]
        public void UnpaidPurchasesAddUpWhatIsOwing()
        {
            using BackOfficeServer office = BackOffice.Start();
            string ep = office.Address;
            // This sale has a total of 900 with 400 owing, and a 500 cash payment is recorded
            // against it.
            Purchase owing = PurchaseAPI.CreatePublic(ep, new Purchase { terminal = 2, code = "P0300", total = 900, owing = 400 }, "front-pass");
            PaymentAPI.PublicCreate(ep, new Payment { purchase = owing.id, payment_method = PaymentMethod.CASH, amount = 500, monex_id = "mx-300" }, "front-pass");

            UnpaidPurchaseResponse all = UnpaidPurchaseAPI.Get(ep, BackOffice.Token);
            // Two unpaid purchases are expected, this one and one from the seed, and their unpaid
            // amounts add up to 1450.
            Assert.Equal(2, all.count);
            Assert.Equal(1450, all.unpaid_total);
            Assert.Equal(all.unpaid_total, all.purchases.Sum(p => p.unpaid_total));
            // The terminal query limits the list to the front desk's purchase.
            UnpaidPurchase front = UnpaidPurchaseAPI.TerminalGet(ep, "front-pass", "terminal=2").purchases.Single();
            // Each unpaid entry shows the terminal's name, its id as text, the purchase total and
            // the payment's monex_id.
            Assert.Equal(("Front Desk", "2", 900L, "mx-300"), (front.terminal, front.terminal_id, front.purchase_total, front.monex_id));
            // A bad token gives a count of 0 rather than an exception.
            Assert.Equal(0, UnpaidPurchaseAPI.Get(ep, "bad-token").count);
        }
    }
}
