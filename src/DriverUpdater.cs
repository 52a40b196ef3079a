/*
 * Entity row for the DriverUpdaters set of ProductPriceEntities, holding one country's codes,
 * names, coordinates and currency, plus three optional decimal prices.
 */
namespace wcfProductPrice
{
    using System;
    
    public class DriverUpdater
    {
        public int countryid { get; set; }
        public string code { get; set; }
        public string iso_code_2 { get; set; }
        public string iso_code_3 { get; set; }
        public string iso_country { get; set; }
        public string country { get; set; }
        public string continent { get; set; }
        public double lat { get; set; }
        public double lon { get; set; }
        public string Currency { get; set; }
        /// <summary>
        /// A null price means no value is stored for this country, which is different from a stored
        /// price of zero.
        /// </summary>
        public Nullable<decimal> actualprice { get; set; }
        public Nullable<decimal> saleprice { get; set; }
        public Nullable<decimal> freeproductprice { get; set; }
    }
}
