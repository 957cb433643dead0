/*
 * These tests pin down the rules that live in plain data types and static helpers. Covered are how
 * Purchase merges payments and line items and recomputes totals and discounts, and how products,
 * packages and wash cards become line items with tax. Also covered are how codes map to display
 * labels, how processor responses are read, how time zones are abbreviated, and barcode, array and
 * colour helpers. Each test builds its objects in memory and checks the results as numbers or
 * strings.
 */
using System;
using WelsaTro.Monex;
using WelsaTro.Operations;
using WelsaTro.Types;
using Xunit;

namespace WelsaTro.Tests
{
    // Job 28: purchase arithmetic; job 29: codes, labels and colours.
    public class RuleTests
    {
        /// <summary>
        /// The arrays start empty, not null, so the Add methods start from zero entries.
        /// </summary>
        private static Purchase NewPurchase()
        {
            return new Purchase { payments = new Payment[0], line_items = new LineItem[0] };
        }

        [Fact]
        public void PurchaseAddsTotalsPaymentsAndLineItems()
        {
            Purchase purchase = NewPurchase();
            // AddTotal(2000, 100) sets total and owing to their sum, 2100.
            purchase.AddTotal(2000, 100);
            Assert.Equal(2100, purchase.total);
            Assert.Equal(2100, purchase.owing);

            purchase.AddPayment(new Payment { payment_method = PaymentMethod.CREDIT, card_number = "****1234 VISA", amount = 500 });
            // This second credit payment on the same card merges with the first, 500 + 300 = 800.
            // The cash payment makes a separate second entry.
            purchase.AddPayment(new Payment { payment_method = PaymentMethod.CREDIT, card_number = "****1234 VISA", amount = 300 });
            purchase.AddPayment(new Payment { payment_method = PaymentMethod.CASH, amount = 100 });
            Assert.Equal(2, purchase.payments.Length);
            Assert.Equal(800, purchase.payments[0].amount);
            // The masked card text "****1234 VISA" is expected to come back as just its four
            // digits.
            Assert.Equal("1234", purchase.GetCardNumber);
            // Payment method labels are joined with Environment.NewLine in payment order.
            Assert.Equal("Credit" + Environment.NewLine + "Cash", purchase.GetPaymentMethod);

            purchase.AddLineItem(new LineItem { description = "Wash", amount = 1000, tax = 50, qty = 1 });
            purchase.AddLineItem(new LineItem { description = "Wash", amount = 200, tax = 10, qty = 2 }, false);
            purchase.AddLineItem(new LineItem { description = "Wax", amount = 300 });
            Assert.Equal(2, purchase.line_items.Length);
            Assert.Equal(1200, purchase.GetLineItem("Wash", ItemType.WASH_CARD, "W1").amount);
            Assert.Equal(1, purchase.line_items[0].qty);
            // Adding "Wax" again with the default argument leaves amount 50, not 300 + 50.
            purchase.AddLineItem(new LineItem { description = "Wax", amount = 50 });
            Assert.Equal(50, purchase.line_items[1].amount);
            // An unknown description returns a new zero-amount item that carries the given code.
            // It is not added to line_items, so the length stays 2.
            LineItem missing = purchase.GetLineItem("Vacuum", ItemType.RETAIL, "R9");
            Assert.Equal(0, missing.amount);
            Assert.Equal("R9", missing.code);
            Assert.Equal(2, purchase.line_items.Length);
        }

        [Fact]
        public void PurchaseCardNumbersDatesAndDiscounts()
        {
            Purchase purchase = NewPurchase();
            purchase.payments = new[] { new Payment { payment_method = PaymentMethod.WASH_CARD, card_number = "WC-77" } };
            // A wash card number is returned whole.
            Assert.Equal("WC-77", purchase.GetCardNumber);
            purchase.payments = new[] { new Payment { payment_method = PaymentMethod.DEBIT, card_number = "****" } };
            // A masked number with no digits yields "XXX".
            Assert.Equal("XXX", purchase.GetCardNumber);

            purchase.date_time = "2026-01-05T14:30:00Z";
            DateTime local = TimeZoneInfo.ConvertTimeFromUtc(new DateTime(2026, 1, 5, 14, 30, 0, DateTimeKind.Utc), TimeZoneInfo.Local);
            // DateTimeDisplay converts the UTC string to local time and appends the local zone's
            // abbreviation to the "MMM d, yyyy H:mm " format.
            Assert.Equal(local.ToString("MMM d, yyyy H:mm ") + TimeZoneHelper.GetTimeZoneAbbreviation(TimeZoneInfo.Local), purchase.DateTimeDisplay);
            purchase.date_time = "not a date";
            // Text that cannot be parsed as a date displays as an empty string.
            Assert.Equal("", purchase.DateTimeDisplay);

            purchase.subtotal = 2000;
            purchase.tax = 100;
            purchase.SetFlatDiscount(500);
            // Flat discount: 2000 + 100 - 500 = 1600.
            Assert.Equal(1600, purchase.total);
            purchase.SetPercentDiscount(1000);
            Assert.Equal(1890, purchase.total);
            Assert.Equal(1890, purchase.owing);
            Assert.Equal(0, purchase.flat_discount);
        }

        [Fact]
        public void LineItemsFromProductsPackagesAndWashCards()
        {
            LineItem retail = new RetailProduct { cost = 199, code = "R1", description = "Towel" }.ToLineItem();
            Assert.Equal(9, retail.tax);
            Assert.Equal(ItemType.RETAIL, retail.item_type);

            LineItem package = new SpecialPackage { price = 999, fleet_price = 500, code = "S1", name = "Gold" }.ToLineItem();
            // fleet_price is ignored, so the amount is the regular price.
            Assert.Equal(999, package.amount);
            Assert.Equal(49, package.tax);

            WashCard card = new WashCard { card_number = "W100", point_balance = 250 };
            LineItem load = card.ToLineItem(2000);
            // Loading a wash card carries no tax, and the line item's code is the card number.
            Assert.Equal(0, load.tax);
            Assert.Equal("W100", load.code);
            // A balance of 250 points gives a discount of 2.
            Assert.Equal(2, card.GetLoyaltyDiscount());
            card.AddLoyaltyPoints(95);
            // Adding 95 raises the balance by 9, from 250 to 259, not by 95.
            Assert.Equal(259, card.point_balance);
        }

        [Fact]
        public void CodesMapToTheirLabels()
        {
            Assert.Equal("Autowash", TerminalType.GetDisplay("A"));
            Assert.Equal("Undefined", TerminalType.GetDisplay("Z"));
            Assert.Equal("Presoak", ServiceType.GetDisplay("PR"));
            // The lookups are case-sensitive: "PR" maps to Presoak but "pr" does not. Unknown
            // codes and null give "Undefined".
            Assert.Equal("Undefined", ServiceType.GetDisplay("pr"));
            Assert.Equal("One Time", BarcodeType.GetDisplay("O"));
            Assert.Equal("Special Package", ItemType.GetDisplay("S"));
            Assert.Equal("Code", PaymentMethod.GetDisplay(PaymentMethod.CODE));
            Assert.Equal("Code", new Payment { payment_method = PaymentMethod.CODE }.PaymentMethodDisplay);
            Assert.Equal("Cash", PaymentMethod.GetDisplay("H"));
            Assert.Equal("Undefined", PaymentMethod.GetDisplay(null));

            Assert.Equal(TransactionStatus.Approved, GetTransactionStatus.IsApproved("000"));
            // Only "000" is approved and "010" partially approved among the codes shown; "051" is
            // declined.
            Assert.Equal(TransactionStatus.PartiallyApproved, GetTransactionStatus.IsApproved("010"));
            Assert.Equal(TransactionStatus.Declined, GetTransactionStatus.IsApproved("051"));
            Assert.Equal(1250m, GetTransactionStatus.GetApprovedAmount("1250"));
            // Text that is not a number yields an approved amount of 0.
            Assert.Equal(0m, GetTransactionStatus.GetApprovedAmount("n/a"));
            Assert.Equal(PaymentMethod.CREDIT, GetTransactionStatus.GetPaymentMethod("VISA"));
            Assert.Equal(PaymentMethod.DEBIT, GetTransactionStatus.GetPaymentMethod("Interac"));

            TimeZoneInfo pacific = TimeZoneInfo.CreateCustomTimeZone("Custom/Pacific", TimeSpan.FromHours(-8), "(UTC-08:00) Pacific", "Pacific Standard Time");
            // "PST" is the initials of the standard name "Pacific Standard Time".
            Assert.Equal("PST", TimeZoneHelper.GetTimeZoneAbbreviation(pacific));
            TimeZoneInfo other = TimeZoneInfo.CreateCustomTimeZone("Custom/Other", TimeSpan.FromHours(3), "(UTC+03:00) Arabian Gulf time", "Gulf");
            // The single-word standard name "Gulf" gives no such initials. The expected "AGT"
            // matches the capitalised initials of the display name's words after the offset.
            Assert.Equal("AGT", TimeZoneHelper.GetTimeZoneAbbreviation(other));
        }

        [Fact]
        public void BarcodesArraysAndColours()
        {
            string first = BarcodeOperation.CreateBarcode();
            // A barcode is 15 lowercase hex characters, and two consecutive calls must differ.
            Assert.Matches("^[0-9a-f]{15}$", first);
            Assert.NotEqual(first, BarcodeOperation.CreateBarcode());

            // RemoveAt returns a new array without the given index. The three cases cover the
            // middle, the first and the last position.
            Assert.Equal(new[] { 1, 3 }, new[] { 1, 2, 3 }.RemoveAt(1));
            Assert.Equal(new[] { 2, 3 }, new[] { 1, 2, 3 }.RemoveAt(0));
            Assert.Equal(new[] { 1, 2 }, new[] { 1, 2, 3 }.RemoveAt(2));

            Service service = new Service { button_color = "#102030" };
            Assert.Equal(0x20, service.Color.Color.G);
            service.Active = true;
            // While Active is set, the button colour is replaced, so G changes from 0x20 to 0xdb.
            Assert.Equal(0xdb, service.Color.Color.G);
            service.Active = false;
            service.button_color = null;
            // With no button_color and Active false, reading Color throws.
            Assert.ThrowsAny<Exception>(() => service.Color);

            ServiceCategory category = new ServiceCategory { drop_color = "#80405060" };
            // Color is expected to have red and blue at 255 whatever drop_color holds.
            Assert.Equal(255, category.Color.Color.R);
            Assert.Equal(255, category.Color.Color.B);
            // Of the ARGB value "#80405060", DropColor keeps G as 0x50 but comes back fully opaque
            // (A = 255), not 0x80.
            Assert.Equal(255, category.DropColor.A);
            Assert.Equal(0x50, category.DropColor.G);
        }
    }
}
