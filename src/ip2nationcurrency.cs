/*
 * Entity row that pairs a country code with a currency name and two currency symbol strings.
 */
namespace wcfProductPrice
{
    public class ip2nationcurrency
    {
        public int currencyid { get; set; }
        public string countrycode { get; set; }
        public string currency { get; set; }
        public string currencysymbol { get; set; }
        public string iso_currencysysmbol { get; set; }
    }
}
