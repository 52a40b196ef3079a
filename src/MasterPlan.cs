/*
 * Entity row for the MasterPlans set, linking gateway, product and plan ids with a period, key,
 * checkout URL and name.
 */
namespace wcfProductPrice
{
    using System;
    
    public class MasterPlan
    {
        public int pid { get; set; }
        public Nullable<int> gatewayid { get; set; }
        public Nullable<int> productid { get; set; }
        public Nullable<int> planid { get; set; }
        public Nullable<int> period { get; set; }
        public string secretkey { get; set; }
        public string checkouturl { get; set; }
        public string planname { get; set; }
    }
}
