/*
 * Data contracts for a plan listing. PlanInfo carries currency details, a separator string, a
 * free-product price, a split flag and a list of Plans. Each Plans entry gives its ids, name, key,
 * month count and two decimal prices.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace wcfProductPrice
{
    [DataContract]
    public class PlanInfo
    {
        [DataMember] public string ccode { get; set; }
        [DataMember] public string Symbol { get; set; }
        [DataMember] public string currency { get; set; }
        [DataMember] public string PriceSeprator { get; set; }
        /// <summary>
        /// The list has no initialiser, so it is null until a caller assigns one, and readers must
        /// check for that before iterating.
        /// </summary>
        [DataMember] public List<Plans> plan { get; set; }
        [DataMember] public decimal fpdprice { get; set; }
        [DataMember] public bool issplit { get; set; }
    }

    [DataContract]
    public class Plans
    {
        [DataMember] public int planid { get; set; }
        [DataMember] public int pdplanid { get; set; }
        [DataMember] public string planname { get; set; }
        [DataMember] public string planskey { get; set; }
        [DataMember] public int month { get; set; }
        [DataMember] public decimal mprice { get; set; }
        [DataMember] public decimal tprice { get; set; }
    }
}
