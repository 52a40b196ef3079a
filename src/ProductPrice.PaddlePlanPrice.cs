/*
 * Looks up the active price row for a country code and product id and turns it into a PlanInfo
 * holding four subscription plans, each with a month count, monthly price and total price. One
 * Entity Framework query projects the row into an anonymous object, which is held as dynamic so
 * its columns are read by name at runtime. The method works through instance members (the entities
 * context, the plan list, oPlanInfo and oPlans1 to oPlans4) rather than locals, and resets the
 * context and list members to null in its finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web;
using System.Data;
using Newtonsoft.Json;
using System.Net.Mail;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace wcfProductPrice
{
    public partial class ProductPrice : IProductPrice
    {
        public PlanInfo PaddlePlanPrice(string ccode, string pid)
        {
            dynamic oPlanPrice = null;
            int intProductID = 0;
            try
            {
                oProductPriceEntities = new ProductPriceEntities();
                lstPlans = new List<Plans>();
                if (!string.IsNullOrEmpty(ccode))
                {
                    // Maps incoming language or region codes onto the code values stored in
                    // PlanProdPrices, for example "gb" becomes "uk"; any other code is queried
                    // unchanged.
                    if (ccode == "pt-br") { ccode = "pt"; }
                    if (ccode == "ja") { ccode = "jp"; }
                    if (ccode == "gb") { ccode = "uk"; }
                    if (ccode == "da") { ccode = "dk"; }
                    if (ccode == "sv") { ccode = "se"; }
                    // When ccode is null or empty this block is skipped, and the method returns
                    // oPlanInfo as it stands without resetting it.
                    oPlanInfo = new PlanInfo();
                    oPlans1 = new Plans();
                    oPlans2 = new Plans();
                    oPlans3 = new Plans();
                    oPlans4 = new Plans();
                    // Convert.ToInt32 returns 0 for a null pid and throws FormatException for
                    // non-numeric text, which the catch rethrows.
                    intProductID = Convert.ToInt32(pid);
                    // SingleOrDefault yields null when no active row matches and throws when more
                    // than one active row matches the code and product.
                    oPlanPrice = oProductPriceEntities.PlanProdPrices.Where(p => p.code == ccode && p.productid == intProductID && p.isActive == 1)
                        .Select(p => new
                        {
                            plan1pid=p.plan1pid,
                            plan2pid=p.plan2pid,
                            plan3pid=p.plan3pid,
                            plan4pid=p.plan4pid,
                            plan1sk=p.plan1sk,
                            plan2sk=p.plan2sk,
                            plan3sk=p.plan3sk,
                            plan4sk=p.plan4sk,
                            plan1month=p.plan1month,
                            plan1price=p.plan1price,
                            plan2month=p.plan2month,
                            plan2price=p.plan2price,
                            plan3month=p.plan3month,
                            plan3price=p.plan3price,
                            plan4month=p.plan4month,
                            plan4price=p.plan4price,
                            code=p.code,
                            currencysymbol=p.currencysymbol,
                            currency=p.currency,
                            Seprator=p.Seprator,
                            freeproductprice=p.freeproductprice,
                            issplit=p.issplit

                        }).SingleOrDefault();
                    // With no matching row, the returned PlanInfo is the fresh empty instance
                    // created above, with no plans.
                    if (oPlanPrice != null)
                    {
                        // Column slots do not follow planid order: slot 1 becomes planid 4, and
                        // slots 2 to 4 become planids 1 to 3. The list therefore runs Premium +,
                        // Premium, Standard, Basic.
                        oPlans1.planid = 4;
                        oPlans1.planname = "Premium +";
                        oPlans1.pdplanid = Convert.ToInt32(oPlanPrice.plan1pid);
                        oPlans1.planskey = oPlanPrice.plan1sk;
                        oPlans1.month = Convert.ToInt32(oPlanPrice.plan1month);
                        oPlans1.mprice = Convert.ToDecimal(oPlanPrice.plan1price);
                        // Total price is months times monthly price, so 12 months at 9.99 gives
                        // 119.88.
                        oPlans1.tprice = oPlans1.month * oPlans1.mprice;
                        lstPlans.Add(oPlans1);
                        oPlans2.planid = 1;
                        oPlans2.planname = "Premium";
                        oPlans2.pdplanid = Convert.ToInt32(oPlanPrice.plan2pid);
                        oPlans2.planskey = oPlanPrice.plan2sk;
                        oPlans2.month = Convert.ToInt32(oPlanPrice.plan2month);
                        oPlans2.mprice = Convert.ToDecimal(oPlanPrice.plan2price);
                        oPlans2.tprice = oPlans2.month * oPlans2.mprice;
                        lstPlans.Add(oPlans2);
                        oPlans3.planid = 2;
                        oPlans3.planname = "Standard";
                        oPlans3.pdplanid = Convert.ToInt32(oPlanPrice.plan3pid);
                        oPlans3.planskey = oPlanPrice.plan3sk;
                        oPlans3.month = Convert.ToInt32(oPlanPrice.plan3month);
                        oPlans3.mprice = Convert.ToDecimal(oPlanPrice.plan3price);
                        oPlans3.tprice = oPlans3.month * oPlans3.mprice;
                        lstPlans.Add(oPlans3);
                        oPlans4.planid = 3;
                        oPlans4.planname = "Basic";
                        oPlans4.pdplanid = Convert.ToInt32(oPlanPrice.plan4pid);
                        oPlans4.planskey = oPlanPrice.plan4sk;
                        oPlans4.month = Convert.ToInt32(oPlanPrice.plan4month);
                        oPlans4.mprice = Convert.ToDecimal(oPlanPrice.plan4price);
                        oPlans4.tprice = oPlans4.month * oPlans4.mprice;
                        lstPlans.Add(oPlans4);
                        oPlanInfo.ccode = oPlanPrice.code;
                        // An empty currency symbol selects "us" and "USD", and the row's currency
                        // column is then ignored.
                        if (string.IsNullOrEmpty(oPlanPrice.currencysymbol))
                        {
                            oPlanInfo.Symbol = "us";
                            oPlanInfo.currency = "USD";
                        }
                        else
                        {
                            oPlanInfo.Symbol = oPlanPrice.currencysymbol;
                            oPlanInfo.currency = oPlanPrice.currency;
                        }
                        oPlanInfo.PriceSeprator = oPlanPrice.Seprator;
                        // The returned PlanInfo keeps its own reference to the list, so setting
                        // lstPlans to null in finally does not empty the plans returned.
                        oPlanInfo.plan = lstPlans;
                        oPlanInfo.fpdprice = Convert.ToDecimal(oPlanPrice.freeproductprice);
                        oPlanInfo.issplit = oPlanPrice.issplit;
                    }
                }
            }
            catch (Exception)
            { throw; }
            finally
            {
                // Only the member references are cleared here. The returned oPlanInfo is
                // untouched.
                if (oProductPriceEntities != null)
                {
                    oProductPriceEntities = null;
                }
                if (lstPlans != null)
                {
                    lstPlans = null;
                }
            }

            // Errors from the query or conversions propagate unchanged, because the catch only
            // rethrows.
            return oPlanInfo;
        }
    }
}
