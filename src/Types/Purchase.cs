/*
 * Represents a purchase with its line items, payments and raw receipts, all money in hundredths.
 * Methods create and update it on the server, reporting any failure as a ProgramError and
 * returning false. Other members format amounts and dates for display and adjust totals in place.
 * AddTotal raises subtotal, tax, total and owing together, while the two discount setters
 * recompute total and owing from subtotal and tax and clear the other discount. Because Purchase
 * is a struct, mutating methods change only the variable they are called on, while its arrays are
 * shared by reference with any copy.
 */
using WelsaTro.Api;
using WelsaTro.Operations;
using WelsaTro.ViewModel;
using System;
using System.Reflection;
using System.Windows;

namespace WelsaTro.Types
{
    public struct Purchase
    {
        public int id { get; set; }
        public int terminal { get; set; }
        public string code { get; set; }
        public string date_time { get; set; }
        public long total { get; set; }
        public int flat_discount { get; set; }
        public int percent_discount { get; set; }
        public long tax { get; set; }
        public long subtotal { get; set; }
        public bool archived { get; set; }
        public bool completed { get; set; }
        public bool voided { get; set; }
        public long owing { get; set; }
        public string terminal_name { get; set; }

        /// <summary>
        /// These arrays may be null. GetPaymentMethod and GetCardNumber check for that, but
        /// AddPayment and AddLineItem read Length directly and need non-null arrays.
        /// </summary>
        public LineItem[] line_items { get; set; }
        public RawReceipt[] raw_receipts { get; set; }
        public Payment[] payments { get; set; }

        /// <summary>
        /// Each pair shows hundredths as dollars, with and without the sign. For example, a total
        /// of 1890 gives "$18.90" and "18.90".
        /// </summary>
        public string TotalDisplay { get => "$" + ((decimal)total / 100).ToString("0.00"); }
        public string TotalNoDollar { get => ((decimal)total / 100).ToString("0.00"); }
        public string TaxDisplay { get => "$" + ((decimal)tax / 100).ToString("0.00"); }
        public string TaxNoDollar { get => ((decimal)tax / 100).ToString("0.00"); }
        public string SubtotalDisplay { get => "$" + ((decimal)subtotal / 100).ToString("0.00"); }
        public string SubtotalNoDollar { get => ((decimal)subtotal / 100).ToString("0.00"); }
        public string OwingDisplay { get => "$" + ((decimal)owing / 100).ToString("0.00"); }
        public string OwingNoDollar { get => ((decimal)owing / 100).ToString("0.00"); }
        /// <summary>
        /// percent_discount is in basis points, so 1500 shows as "15.00%".
        /// </summary>
        public string PercentDiscountDisplay { get => ((decimal)percent_discount / 100).ToString("0.00") + "%"; }
        public string FlatDiscountDisplay { get => "$" + ((decimal)flat_discount / 100).ToString("0.00"); }
        /// <summary>
        /// These return "Visible" or "Collapsed", the names of WPF Visibility values, so a view can
        /// bind to them directly.
        /// </summary>
        public string PercentDiscountVisible { get => percent_discount > 0 ? "Visible" : "Collapsed"; }
        public string FlatDiscountVisible { get => flat_discount > 0 ? "Visible" : "Collapsed"; }

        /// <summary>
        /// Joins "Name: value" for every public instance property; the arrays print as their type
        /// names, not their contents.
        /// </summary>
        public override string ToString()
        {
            string result = string.Empty;
            PropertyInfo[] fields = typeof(Purchase).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo field in fields)
                result += field.Name + ": " + field.GetValue(this);
            return result;
        }

        /// <summary>
        /// Uses PurchaseAPI.CreatePublic and treats a reply id of 0 as "not saved".
        /// </summary>
        public bool TerminalCreate(string Endpoint, Terminal Terminal, string location)
        {
            try
            {
                Purchase t = PurchaseAPI.CreatePublic(Endpoint, this, Terminal.day_pass);
                if(t.id == 0)
                {
                    ProgramError error = new ProgramError()
                    {
                        terminal_type = Terminal.terminal_type,
                        terminal_name = Terminal.name,
                        viewmodel = location,
                        action = "Purchase Create Did Not Save",
                        stacktrace = ToString()
                    };
                    ErrorReportAPI.PublicCreate(Endpoint, error, Terminal.day_pass);
                    return false;
                }

                // The new id is set only on this variable; a Copy made before this call keeps the
                // old id.
                this.id = t.id;

                return true;
            }
            catch (Exception ex)
            {
                ProgramError error = new ProgramError()
                {
                    terminal_type = Terminal.terminal_type,
                    terminal_name = Terminal.name,
                    viewmodel = location,
                    action = "Create Purchase",
                    stacktrace = ToString() + System.Environment.NewLine + ex.ToString()
                };
                ErrorReportAPI.PublicCreate(Endpoint, error, Terminal.day_pass);
                return false;
            }
        }
        /// <summary>
        /// Sends the whole purchase as it stands; nothing from the reply is copied back.
        /// </summary>
        public bool TerminalUpdate(string Endpoint, Terminal Terminal, string location)
        {
            try
            {
                Purchase t = PurchaseAPI.PublicUpdate(Endpoint, this, Terminal.day_pass);
                if(t.id == 0)
                {
                    ProgramError error = new ProgramError()
                    {
                        terminal_type = Terminal.terminal_type,
                        terminal_name = Terminal.name,
                        viewmodel = location,
                        action = "Purchase Update Did Not Save",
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
                    action = "Update Purchase",
                    stacktrace = ToString() + System.Environment.NewLine + ex.ToString()
                };
                ErrorReportAPI.PublicCreate(Endpoint, error, Terminal.day_pass);
                return false;
            }
        }

        /// <summary>
        /// Gives one label per payment, in array order, separated by Environment.NewLine. For
        /// example, a debit payment and a cash payment give "Debit", a line break, then "Cash".
        /// </summary>
        public string GetPaymentMethod
        {
            get
            {
                if (payments == null || payments.Length == 0) return "";
                string result = string.Empty;
                for(int i = 0; i < payments.Length; i++)
                {
                    if (i != 0) result += System.Environment.NewLine;
                    result += payments[i].PaymentMethodDisplay;
                }
                return result;
            }
        }
        /// <summary>
        /// Looks only at the first payment. Wash card and fleet numbers are returned unchanged. Any
        /// other number is reduced to its first run of digits that is followed by a non-digit
        /// character; for example, "****1234 VISA" yields "1234".
        /// </summary>
        public string GetCardNumber
        {
            get
            {
                if (payments == null || payments.Length == 0) return "";
                Payment p = payments[0];
                if(p.payment_method == PaymentMethod.WASH_CARD)
                {
                    return p.card_number;
                }
                else if(p.payment_method == PaymentMethod.FLEET_ACCOUNT)
                {
                    return p.card_number;
                }

                string cn = p.card_number;

                int firstDigit = -1;
                int firstNonDigit = -1;

                for(int i = 0; i < cn.Length; i++)
                {
                    // Stops once both positions are known, so only the first digit run is taken.
                    if(firstDigit >= 0 && firstNonDigit >= 0)
                    {
                        break;
                    }
                    if(firstDigit < 0 && char.IsDigit(cn[i]))
                        firstDigit = i;
                    if(firstDigit >= 0 && !char.IsDigit(cn[i]))
                        firstNonDigit = i;
                }
                // If there are no digits, or the digits run to the end of the string (as in
                // "****1234"), the result is "XXX".
                if (firstNonDigit < 0 || firstDigit < 0) return "XXX";
                return cn.Substring(firstDigit, firstNonDigit - firstDigit);
            }
        }
        /// <summary>
        /// Splits a tax-inclusive amount at 5%, truncating the subtotal. For example, 1050 gives
        /// subtotal 1000 and tax 50, and 1000 gives 952 and 48. owing is left unchanged.
        /// </summary>
        private void IncreaseTotalTaxIncluded(int amount)
        {
            int subtotal = (int)(amount / 1.05);
            int tax = amount - subtotal;
            this.total += amount;
            this.subtotal += subtotal;
            this.tax += tax;
        }
        /// <summary>
        /// archived, completed, voided and terminal_name are not carried over, so they come out
        /// false or null. The three arrays are the same instances as in the source.
        /// </summary>
        public Purchase Copy()
        {
            return new Purchase()
            {
                id = id,
                terminal = terminal,
                code = code,
                date_time = date_time,
                total = total,
                flat_discount = flat_discount,
                percent_discount = percent_discount,
                tax = tax,
                subtotal = subtotal,
                owing = owing,
                payments = payments,
                raw_receipts = raw_receipts,
                line_items = line_items,

            };
        }
        /// <summary>
        /// Adds the pair to all four sums. For example, subtotal 1000 and tax 50 raise total and
        /// owing by 1050 each.
        /// </summary>
        public void AddTotal(int subtotal, int tax)
        {
            this.subtotal += subtotal;
            this.tax += tax;
            this.total += subtotal + tax;
            this.owing += subtotal + tax;
        }
        /// <summary>
        /// A payment whose method and card number both match an existing one is merged by adding
        /// its amount into that array slot, so no new entry is added. For example, cash 500 plus
        /// cash 300 leaves one cash payment of 800. Otherwise the payment is appended in a new
        /// array one longer.
        /// </summary>
        public void AddPayment(Payment Payment)
        {
            Payment[] p = new Payment[payments.Length + 1];
            for (int i = 0; i < payments.Length; i++)
            {
                if (payments[i].payment_method == Payment.payment_method &&
                    payments[i].card_number == Payment.card_number)
                {
                    // This writes into the existing array, which any Copy of this purchase also
                    // sees.
                    payments[i].amount += Payment.amount;
                    return;
                }
                p[i] = payments[i];
            }
            p[p.Length - 1] = Payment;

            payments = p;
        }
        /// <summary>
        /// Matches on description only, so a found item may have a different item_type or code from
        /// the arguments. When nothing matches, it returns a new zero-amount item tied to this
        /// purchase's id without adding it to line_items.
        /// </summary>
        public LineItem GetLineItem(string description, string item_type, string code)
        {
            if(line_items != null && line_items.Length > 0)
            {
                for (int i = 0; i < line_items.Length; i++)
                {
                    if (description == line_items[i].description)
                        return line_items[i];
                }
            }
            return new LineItem()
            {
                purchase = id,
                description = description,
                qty = 1,
                amount = 0,
                tax = 0,
                item_type = item_type,
                code = code
            };
        }
        /// <summary>
        /// Items are matched by description. With replace the matching slot is overwritten whole.
        /// Without it, only amount and tax are added and qty is unchanged; for example, 500/25 plus
        /// 500/25 gives 1000/50. An unmatched item is appended in a new array one longer.
        /// </summary>
        public void AddLineItem(LineItem LineItem, bool replace = true)
        {
            LineItem[] j = new LineItem[line_items.Length + 1];
            for (int i = 0; i < line_items.Length; i++)
            {
                if(line_items[i].description == LineItem.description)
                {
                    // These writes go into the existing array, which any Copy of this purchase
                    // shares.
                    if(replace) line_items[i] = LineItem;
                    else
                    {
                        line_items[i].amount += LineItem.amount;
                        line_items[i].tax += LineItem.tax;
                    }
                    return;
                }
                j[i] = line_items[i];
            }
            j[j.Length - 1] = LineItem;

            line_items = j;
        }


        /// <summary>
        /// Parses date_time with the current culture, reading a string with no offset as UTC.
        /// AssumeUniversal without AdjustToUniversal returns local time, which is formatted and
        /// followed by the local zone abbreviation. An unparsable or null value gives an empty
        /// string.
        /// </summary>
        public string DateTimeDisplay
        {
            get
            {
                DateTime result;
                if(
                        DateTime.TryParse(
                            date_time, 
                            null,
                            System.Globalization.DateTimeStyles.AssumeUniversal, 
                            out result))
                {
                    string abrev = TimeZoneHelper.GetTimeZoneAbbreviation(TimeZoneInfo.Local);
                    return result.ToString("MMM d, yyyy H:mm ") + abrev;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The discount is in basis points and applies to subtotal and tax separately, with each
        /// reduction truncated. For example, subtotal 2000 and tax 100 at 1000 (10%) lose 200 and
        /// 10, giving 1890. owing is reset to the new total regardless of earlier payments.
        /// </summary>
        public void SetPercentDiscount(int discount)
        {
            this.percent_discount = discount;
            this.flat_discount = 0;
            long newTotal = 
                this.subtotal - (long)(this.subtotal * discount / 10000M) + 
                this.tax - this.tax * discount / 10000;
            this.total = newTotal;
            this.owing = newTotal;
        }

        /// <summary>
        /// Only the subtotal is reduced; tax stays as it was. For example, subtotal 2000, tax 100
        /// and discount 500 give 1600. The result is not clamped, so a discount larger than
        /// subtotal plus tax makes total and owing negative, and owing is reset regardless of
        /// earlier payments.
        /// </summary>
        public void SetFlatDiscount(int discount)
        {
            this.flat_discount = discount;
            this.percent_discount = 0;
            long newTotal = 
                this.subtotal - this.flat_discount + 
                this.tax;
            this.total = newTotal;
            this.owing = newTotal;
        }

    }
}
