/*
 * Data holder for one country: id, code, currency name, and nullable actual, sale and free-product
 * prices.
 */
namespace wcfProductPrice
{
    using System;
    
    public class UMM
    {
        public int countryid { get; set; }
        public string code { get; set; }
        public string Currency { get; set; }
        public Nullable<decimal> actualprice { get; set; }
        public Nullable<decimal> saleprice { get; set; }
        public Nullable<decimal> freeproductprice { get; set; }
    }
}
