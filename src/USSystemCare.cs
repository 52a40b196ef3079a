/*
 * Data holder for one country: id, code, currency name, and nullable ussc-prefixed actual and sale
 * prices plus a free-product price.
 */
namespace wcfProductPrice
{
    using System;
    
    public class USSystemCare
    {
        public int countryid { get; set; }
        public string code { get; set; }
        public string Currency { get; set; }
        public Nullable<decimal> usscactualprice { get; set; }
        public Nullable<decimal> usscsaleprice { get; set; }
        public Nullable<decimal> freeproductprice { get; set; }
    }
}
