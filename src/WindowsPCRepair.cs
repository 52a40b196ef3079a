/*
 * Data holder for one country: id, code, currency name, and nullable psp-prefixed actual and sale
 * prices plus a free-product price.
 */
namespace wcfProductPrice
{
    using System;
    
    public class WindowsPCRepair
    {
        public int countryid { get; set; }
        public string code { get; set; }
        public string Currency { get; set; }
        public Nullable<decimal> pspactualprice { get; set; }
        public Nullable<decimal> pspsaleprice { get; set; }
        public Nullable<decimal> freeproductprice { get; set; }
    }
}
