/*
 * Looks up a product's price for the caller's country. The IP is resolved through a MaxMind
 * database reader, the lookup result is parsed as JSON for continent, country and ISO code, and
 * the price table is then searched by that code and the product id. When no country resolves or no
 * row matches, an empty price record fills the result, and the continent and country names still
 * come from the lookup. Per-call instancing gives each request fresh instance fields, so the
 * returned object starts as null.
 */
using MaxMind.Db;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Runtime.Serialization.Json;
using System.Web;

namespace wcfProductPrice
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public partial class ProductPrice : IProductPrice
    {
        ProductPriceEntities oProductPriceEntities;
        ProdPrice oProdPrice;
        PriceParam oPriceParam;
        List<Plans> lstPlans;
        PlanInfo oPlanInfo;
        Plans oPlans1;
        Plans oPlans2;
        Plans oPlans3;
        Plans oPlans4;
        Reader oReader;
        Params oParams;
        PCSpeedupPro oPCSpeedupPro;
        WindowsPCRepair oWindowsPCRepair;
        USSystemCare oUSSystemCare;
        AdvancedSystemCare oAdvancedSystemCare;
        DriverUpdater oDriverUpdater;
        AdvancedPCFixer oAdvancedPCFixer;
        MacMechanic oMacMechanic;
        HistoryFixer oHistoryFixer;
        UMM oUMM;
        APM oAPM;

        public PriceParam FetchProdPrice(string ip, string pid)
        {
            string response = string.Empty;
            string continent = string.Empty;
            string ccode = string.Empty;
            string country = string.Empty;
            int productid = 0;
            try
            {
                oProductPriceEntities = new ProductPriceEntities();
                oProdPrice = new ProdPrice();
                // With an empty ip or pid nothing is looked up and null is returned.
                if (!string.IsNullOrEmpty(ip) && !string.IsNullOrEmpty(pid))
                {
                    oPriceParam = new PriceParam();
                    // A non-numeric pid throws here, and the catch below rethrows it.
                    productid = Convert.ToInt32(pid);
                    // The configured database path is resolved against the web application root,
                    // which needs a current HTTP context.
                    string path = HttpContext.Current.Server.MapPath(Convert.ToString(System.Configuration.ConfigurationManager.AppSettings["GeoLitePath"]));

                    oReader = new Reader(path);

                    response = Convert.ToString(oReader.Find(ip));
                    if (!string.IsNullOrEmpty(response))
                    {

                        // The null-conditional reads leave a value null when the lookup result has
                        // no continent or country object.
                        dynamic details = JObject.Parse(response);
                        continent = details.continent?.names.en;
                        ccode = details.country?.iso_code;
                        country = details.country?.names.en;
                        ccode = ccode?.ToLower();
                        if (!string.IsNullOrEmpty(ccode))
                        {
                            // The ISO code "gb" is rewritten as "uk" before matching, so "GB"
                            // becomes "gb" and then "uk".
                            ccode = ccode.Replace("gb", "uk");
                            // The ?? keeps the empty record created above when no row has this
                            // code and product id.
                            oProdPrice = oProductPriceEntities.ProdPrices.FirstOrDefault(
                                   x => x.code == ccode && x.productid == productid) ?? oProdPrice;
                        }
                    }
                    oPriceParam.pid = Convert.ToInt32(oProdPrice.productid);
                    oPriceParam.continet = continent;
                    oPriceParam.country = country;
                    oPriceParam.currency = oProdPrice.currency;
                    oPriceParam.ccode = oProdPrice.code;
                    oPriceParam.actualPrice = Convert.ToDecimal(oProdPrice.actualprice);
                    oPriceParam.salePrice = Convert.ToDecimal(oProdPrice.saleprice);
                    oPriceParam.freeproductprice = Convert.ToDecimal(oProdPrice.freeproductprice);
                }

            }
            catch (Exception) { throw; }
            finally
            {
                response = string.Empty;
                continent = string.Empty;
                ccode = string.Empty;
                country = string.Empty;

                if (oProductPriceEntities != null)
                {
                    oProductPriceEntities = null;
                }
                if (oReader != null)
                {
                    // The reader is disposed here even when an earlier step threw.
                    oReader.Dispose();
                }
                if (oProdPrice != null)
                {
                    oProdPrice = null;
                }
            }

            return oPriceParam;
        }
    }
}
