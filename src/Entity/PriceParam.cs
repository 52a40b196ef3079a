/*
 * Data contract made of public fields describing a product's prices for one country. Strings start
 * empty and prices start at zero on construction.
 */
using System.Runtime.Serialization;


namespace wcfProductPrice
{
    [DataContract]
    public class PriceParam
    {
        [DataMember] public int pid = 0;
        [DataMember] public string ccode = string.Empty;
        [DataMember] public string continet = string.Empty;
        [DataMember] public string country = string.Empty;
        [DataMember] public string currency = string.Empty;
        [DataMember] public decimal actualPrice = 0;
        [DataMember] public decimal salePrice = 0;
        [DataMember] public decimal freeproductprice = 0;
    }
}
