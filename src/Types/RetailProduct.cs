/*
 * Retail product record whose cost is in cents. It gives a formatted price, an image URI, and a
 * one-unit retail line item.
 */
using System;
using System.Drawing;

namespace WelsaTro.Types
{
    public struct RetailProduct
    {
        public int id { get; set; }
        public string code { get; set; }
        public int cost { get; set; }
        public string description { get; set; }

        public bool archived { get; set; }
        public string image { get; set; }
        public Image ImageData { get; set; }
        public string AmountDisplay
        { 
            // A cost of 1250 shows as "$12.50".
            get { return "$" + ((decimal)cost/100).ToString("0.00"); } 
        }
        public LineItem ToLineItem()
        {
            LineItem lineItem = new LineItem();
            lineItem.description = description;
            lineItem.qty = 1;
            // Tax is 5% of cost, truncated toward zero: 1250 cents gives 62.
            lineItem.tax = (int)(cost * 0.05);
            lineItem.amount = cost;
            lineItem.code = code;
            lineItem.item_type = ItemType.RETAIL;
            return lineItem;
        }
        public Uri ImageURI
        {
            get
            {
                // A null image maps to about:blank. Any other string must be an absolute URI, or
                // the Uri constructor throws.
                if(image == null)
                {
                    return new Uri(@"about:blank");
                }
                else
                {
                    return new Uri(image);
                }
            }
        }
    }
}
