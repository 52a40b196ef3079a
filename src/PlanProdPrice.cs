/*
 * Entity row for the PlanProdPrices set that flattens one country's pricing into a single record.
 * It holds country identity and location, currency and its symbol, up to four numbered plan slots,
 * a free-product price, and split and active flags.
 */
namespace wcfProductPrice
{
    using System;
    
    public class PlanProdPrice
    {
        public int planproductid { get; set; }
        public int countryid { get; set; }
        public string code { get; set; }
        public string iso_code_2 { get; set; }
        public string iso_code_3 { get; set; }
        public string iso_country { get; set; }
        public string country { get; set; }
        public string continent { get; set; }
        public double lat { get; set; }
        public double lon { get; set; }
        public string currency { get; set; }
        /// <summary>
        /// A slot N is spread across planNmonth, planNprice, planNpid and planNsk. Each of these
        /// can be null on its own, so a slot should be treated as present only after checking the
        /// values it needs.
        /// </summary>
        public Nullable<int> plan1month { get; set; }
        public Nullable<int> plan2month { get; set; }
        public Nullable<int> plan3month { get; set; }
        public Nullable<decimal> plan1price { get; set; }
        public Nullable<decimal> plan2price { get; set; }
        public Nullable<decimal> plan3price { get; set; }
        /// <summary>
        /// The spelling Seprator matches PriceSeprator on PlanInfo.
        /// </summary>
        public string Seprator { get; set; }
        public Nullable<int> productid { get; set; }
        public Nullable<int> plan4month { get; set; }
        public Nullable<decimal> plan4price { get; set; }
        public Nullable<decimal> freeproductprice { get; set; }
        public string currencysymbol { get; set; }
        public Nullable<int> plan1pid { get; set; }
        public Nullable<int> plan2pid { get; set; }
        public Nullable<int> plan3pid { get; set; }
        public Nullable<int> plan4pid { get; set; }
        public string plan1sk { get; set; }
        public string plan2sk { get; set; }
        public string plan3sk { get; set; }
        public string plan4sk { get; set; }
        public Nullable<bool> issplit { get; set; }
        /// <summary>
        /// isActive is a nullable int rather than a bool, so comparisons need a number and must
        /// allow for null.
        /// </summary>
        public Nullable<int> isActive { get; set; }
    }
}
