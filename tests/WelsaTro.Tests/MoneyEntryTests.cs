/*
 * Checks how the money entry types turn typed text into whole hundredths. The tests set Display
 * and then read Amount and Display back.
 */
using WelsaTro.Types;
using Xunit;

namespace WelsaTro.Tests
{
    // Job 27: money entry on the screens.
    public class MoneyEntryTests
    {
        [Fact]
        public void CurrencyTurnsTypedTextIntoCents()
        {
            Currency currency = new Currency();
            currency.Display = "$12.5";
            // "$12.5" gives 12.50 × 100 = 1250. A trailing "." or a trailing zero is kept in
            // Display, so the user can go on typing.
            Assert.Equal(1250, currency.Amount);
            Assert.Equal("$12.5", currency.Display);

            currency.Display = "$3.";
            Assert.Equal(300, currency.Amount);
            Assert.Equal("$3.", currency.Display);

            currency.Display = "$1.0";
            Assert.Equal("$1.0", currency.Display);

            currency.Display = "99999999";
            // 99999999 dollars would be 9999999900 cents, so the amount stops at 2147483600. The
            // malformed "1.2.3" leaves that amount as it was.
            Assert.Equal(2147483600, currency.Amount);

            currency.Display = "1.2.3";
            Assert.Equal(2147483600, currency.Amount);

            currency.Display = "$";
            Assert.Equal(0, currency.Amount);
            Assert.Equal("$", currency.Display);
        }

        [Fact]
        public void PercentageTurnsTypedTextIntoHundredths()
        {
            Percentage percentage = new Percentage();
            percentage.Display = "12.5";
            Assert.Equal(1250, percentage.Amount);
            // "12.5" becomes 1250 hundredths, and Display gets a "%" added in front.
            Assert.Equal("%12.5", percentage.Display);

            percentage.Display = "%7.";
            Assert.Equal(700, percentage.Amount);
            Assert.Equal("%7.", percentage.Display);

            percentage.Display = "250";
            // 250 is held at 10000, which is 100%. Text with no digits gives 0 and a bare "%".
            Assert.Equal(10000, percentage.Amount);

            percentage.Display = "abc";
            Assert.Equal(0, percentage.Amount);
            Assert.Equal("%", percentage.Display);
        }
    }
}
