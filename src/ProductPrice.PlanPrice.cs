/*
 * Looks up one country's pricing row for a product and turns its four month/price pairs into a
 * PlanInfo of four plans with computed totals. The country code is normalized first, and the query
 * used depends on the product id. Four listed products read the currency symbol from the price row
 * itself; every other product joins a currency table by country code. The result is null for an
 * empty code, and an empty PlanInfo when no row matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Web;
using System.Net.Mail;
using Newtonsoft.Json;
using MaxMind.Db;
using System.Data.Entity;

namespace wcfProductPrice
{
    public partial class ProductPrice : IProductPrice
    {
        /// <summary>
        /// pid is parsed with Convert.ToInt32, so a null pid becomes 0 and a non-numeric pid throws
        /// a FormatException, which the catch rethrows to the caller.
        /// </summary>
        public PlanInfo PlanPrice(string ccode, string pid)
        {
            int productid = 0;
            List<Plans> lstPlans = null;
            dynamic p = null;
            Plans oPlans1 = null;
            Plans oPlans2 = null;
            Plans oPlans3 = null;
            Plans oPlans4 = null;
            PlanInfo oPlanInfo = null;
            ProductPriceEntities oProductPriceEntities = null;
            try
            {
                oProductPriceEntities = new ProductPriceEntities();
                lstPlans = new List<Plans>();
                if (!string.IsNullOrEmpty(ccode))
                {
                    // Rewrites a few alternate codes into the form the query compares against, for
                    // example "ja" becomes "jp" and "gb" becomes "uk". Any other value passes
                    // through unchanged, and the matching is case-sensitive, so "JA" is not
                    // rewritten.
                    if (ccode == "pt-br") { ccode = "pt"; }
                    if (ccode == "ja") { ccode = "jp"; }
                    if (ccode == "gb") { ccode = "uk"; }
                    if (ccode == "da") { ccode = "dk"; }
                    if (ccode == "sv") { ccode = "se"; }
                    oPlanInfo = new PlanInfo();
                    oPlans1 = new Plans();
                    oPlans2 = new Plans();
                    oPlans3 = new Plans();
                    oPlans4 = new Plans();
                    productid = Convert.ToInt32(pid);
                    // Products 41, 48, 52 and 57 skip the currency join. Every other product also
                    // needs a row in ip2nationcurrency for the country, so a country missing there
                    // yields no result even when a price row exists.
                    if (productid != 41 && productid != 48 && productid != 52 && productid != 57)
                    {
                        // SingleOrDefault returns null when nothing matches and throws when more
                        // than one row matches. Duplicate currency rows for one country code would
                        // also multiply the joined rows and trigger that throw.
                        p = (from x in oProductPriceEntities.PlanProdPrices
                             join c in oProductPriceEntities.ip2nationcurrency on x.code equals c.countrycode
                             where x.code == ccode
                              && x.productid == productid
                             select new
                             {
                                 PP_Plan1QUT = x.plan1month,
                                 PP_Plan1Price = x.plan1price,
                                 PP_Plan2QUT = x.plan2month,
                                 PP_Plan2Price = x.plan2price,
                                 PP_Plan3QUT = x.plan3month,
                                 PP_Plan3Price = x.plan3price,
                                 PP_Plan4QUT = x.plan4month,
                                 PP_Plan4Price = x.plan4price,
                                 PP_CountryCode = x.code,
                                 PP_CurrencySymbol = c.currencysymbol,
                                 PP_Seprator = x.Seprator,
                                 PP_FreeProdPrice = x.freeproductprice,
                             }).SingleOrDefault();
                    }
                    else
                    {
                        p = (from x in oProductPriceEntities.PlanProdPrices
                             where x.productid == productid
                              && x.code == ccode
                             select new
                             {
                                 PP_Plan1QUT = x.plan1month,
                                 PP_Plan1Price = x.plan1price,
                                 PP_Plan2QUT = x.plan2month,
                                 PP_Plan2Price = x.plan2price,
                                 PP_Plan3QUT = x.plan3month,
                                 PP_Plan3Price = x.plan3price,
                                 PP_Plan4QUT = x.plan4month,
                                 PP_Plan4Price = x.plan4price,
                                 PP_CountryCode = x.code,
                                 PP_CurrencySymbol = x.currencysymbol,
                                 PP_Seprator = x.Seprator,
                                 PP_FreeProdPrice = x.freeproductprice,
                             }).SingleOrDefault();
                    }
                    // When no row is found, the PlanInfo created above is still returned, with
                    // plan left null and its other fields at their defaults.
                    if (p != null)
                    {
                        // Plans are added in the fixed order Premium, Standard, Basic, Premium +,
                        // with ids 1 to 4 matching the plan1 to plan4 columns.
                        oPlans1.planid = 1;
                        oPlans1.planname = "Premium";
                        oPlans1.month = Convert.ToInt32(p.PP_Plan1QUT);
                        oPlans1.mprice = Convert.ToDecimal(p.PP_Plan1Price);
                        // The total is months times the monthly price, for example 12 months at
                        // 9.99 gives 119.88.
                        oPlans1.tprice = oPlans1.month * oPlans1.mprice;
                        lstPlans.Add(oPlans1);

                        oPlans2.planid = 2;
                        oPlans2.planname = "Standard";
                        oPlans2.month = Convert.ToInt32(p.PP_Plan2QUT);
                        oPlans2.mprice = Convert.ToDecimal(p.PP_Plan2Price);
                        oPlans2.tprice = oPlans2.month * oPlans2.mprice;
                        lstPlans.Add(oPlans2);

                        oPlans3.planid = 3;
                        oPlans3.planname = "Basic";
                        oPlans3.month = Convert.ToInt32(p.PP_Plan3QUT);
                        oPlans3.mprice = Convert.ToDecimal(p.PP_Plan3Price);
                        oPlans3.tprice = oPlans3.month * oPlans3.mprice;
                        lstPlans.Add(oPlans3);

                        oPlans4.planid = 4;
                        oPlans4.planname = "Premium +";
                        oPlans4.month = Convert.ToInt32(p.PP_Plan4QUT);
                        oPlans4.mprice = Convert.ToDecimal(p.PP_Plan4Price);
                        oPlans4.tprice = oPlans4.month * oPlans4.mprice;
                        lstPlans.Add(oPlans4);

                        oPlanInfo.ccode = p.PP_CountryCode;
                        // A null or empty symbol, possible from either query branch, falls back to
                        // "us".
                        if (string.IsNullOrEmpty(p.PP_CurrencySymbol))
                        {
                            oPlanInfo.Symbol = "us";
                        }
                        else
                        {
                            oPlanInfo.Symbol = p.PP_CurrencySymbol;
                        }
                        oPlanInfo.PriceSeprator = p.PP_Seprator;

                        // The list is attached before the finally block nulls the local lstPlans,
                        // so the returned PlanInfo keeps its plans.
                        oPlanInfo.plan = lstPlans;
                        oPlanInfo.fpdprice = Convert.ToDecimal(p.PP_FreeProdPrice);
                    }
                }
            }
            catch (Exception) { throw; }
            finally
            {
                // The finally block only clears the local references; the entities context is not
                // disposed here.
                if (oProductPriceEntities != null)
                    oProductPriceEntities = null;
                if (lstPlans != null)
                    lstPlans = null;
            }
            return oPlanInfo;
        }
    }
}
