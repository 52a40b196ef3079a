/*
 * Resolves a client IP address to a continent, country and ISO country code through a MaxMind
 * database read as JSON, then looks up a price row for that country and copies it into a response
 * object. FetchIPProdPrice takes the IP from the current request and filters by product id, while
 * GetPcpPrice takes the IP as an argument and matches on country code alone. Both work through
 * instance fields rather than locals, so the entity context, reader, price row and result live on
 * the class between calls. The finally block disposes the reader and clears the entity and row
 * fields but not the result field, which is why the result can still be returned after it.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using MaxMind.Db;
using Newtonsoft.Json.Linq;

namespace wcfProductPrice
{
    public partial class ProductPrice : IProductPrice
    {
        #region ProductPrice Entity Fetch
        public PriceParam FetchIPProdPrice(string pid)
        {
            string strCountry = string.Empty;
            string strContinent = string.Empty;
            string ccode = string.Empty;
            string strRecord = string.Empty;
            int productid = 0;
            try
            {
                oProductPriceEntities = new ProductPriceEntities();
                oProdPrice = new ProdPrice();

                var ip = cGlobal.GetClientIpAddress();
                // When either the IP or pid is empty, oPriceParam is not reassigned and whatever
                // the field already held is returned.
                if (!string.IsNullOrEmpty(ip) && !string.IsNullOrEmpty(pid))
                {
                    oPriceParam = new PriceParam();
                    // A non-numeric pid throws here, and the catch block rethrows it unchanged.
                    productid = Convert.ToInt32(pid);

                    var geoLitePath = HttpContext.Current.Server.MapPath(Convert.ToString(ConfigurationManager.AppSettings["GeoLitePath"]));
                    oReader = new Reader(geoLitePath);

                    // The record found for the IP is turned into text so that it can be parsed as
                    // JSON below; an empty result skips the lookup entirely.
                    strRecord = Convert.ToString(oReader.Find(ip));
                    if (!string.IsNullOrEmpty(strRecord))
                    {
                        dynamic json = JObject.Parse(strRecord);
                        // The null-conditional only guards a missing continent or country node, so
                        // absent names still reach Convert.ToString as null.
                        strContinent = Convert.ToString(json.continent?.names.en);
                        strCountry = Convert.ToString(json.country?.names.en);
                        ccode = Convert.ToString(json.country?.iso_code);
                        ccode = ccode?.ToLower();

                        if (!string.IsNullOrEmpty(ccode))
                        {
                            // The code is mapped to the key used in the price table, for example
                            // "GB" becomes "gb" and then "uk"; among two-letter codes only "gb"
                            // itself contains that pair.
                            ccode = ccode.Replace("gb", "uk");
                            // If no row matches, the blank ProdPrice created earlier is kept, so
                            // the result carries that object's default values instead of failing
                            // on null.
                            oProdPrice = oProductPriceEntities.ProdPrices.FirstOrDefault(x => x.code == ccode && x.productid == productid) ?? oProdPrice;
                        }
                    }

                    oPriceParam.pid = Convert.ToInt32(oProdPrice.productid);
                    oPriceParam.continet = strContinent;
                    oPriceParam.country = strCountry;
                    oPriceParam.currency = oProdPrice.currency;
                    oPriceParam.ccode = oProdPrice.code;
                    oPriceParam.actualPrice = Convert.ToDecimal(oProdPrice.actualprice);
                    oPriceParam.salePrice = Convert.ToDecimal(oProdPrice.saleprice);
                    oPriceParam.freeproductprice = Convert.ToDecimal(oProdPrice.freeproductprice);
                }
            }
            catch (Exception ex)
            {
                // Rethrowing with a bare throw keeps the original stack trace for the caller.
                throw;
            }
            finally
            {
                strCountry = string.Empty;
                strContinent = string.Empty;
                ccode = string.Empty;
                strRecord = string.Empty;
                if (oProductPriceEntities != null)
                {
                    oProductPriceEntities = null;
                }
                if (oReader != null)
                {
                    // Disposing the reader releases the database file opened for this call.
                    oReader.Dispose();
                }
                if (oProdPrice != null)
                {
                    oProdPrice = null;
                }
            }
            return oPriceParam;
        }
        #endregion

        #region PCSpeedupPro Price Entity Fetch
        public Params GetPcpPrice(string ip)
        {
            string strCountry = string.Empty;
            string strContinent = string.Empty;
            string ccode = string.Empty;
            string strRecord = string.Empty;
            try
            {
                oProductPriceEntities = new ProductPriceEntities();
                oPCSpeedupPro = new PCSpeedupPro();

                // Unlike FetchIPProdPrice, an empty IP here also leaves oParams as it was.
                if (!string.IsNullOrEmpty(ip))
                {
                    oParams = new Params();

                    var geoLitePath = HttpContext.Current.Server.MapPath(Convert.ToString(ConfigurationManager.AppSettings["GeoLitePath"]));
                    oReader = new Reader(geoLitePath);

                    strRecord = Convert.ToString(oReader.Find(ip));
                    if (!string.IsNullOrEmpty(strRecord))
                    {
                        dynamic json = JObject.Parse(strRecord);
                        strContinent = Convert.ToString(json.continent?.names.en);
                        strCountry = Convert.ToString(json.country?.names.en);
                        ccode = Convert.ToString(json.country?.iso_code);
                        ccode = ccode?.ToLower();

                        if (!string.IsNullOrEmpty(ccode))
                        {
                            ccode = ccode.Replace("gb", "uk");
                            // The match uses the country code only, so the first row for that code
                            // is taken, with no product filter.
                            oPCSpeedupPro = oProductPriceEntities.PCSpeedupProes.FirstOrDefault(x => x.code == ccode) ?? oPCSpeedupPro;
                        }
                    }

                    oParams.Continet = strContinent;
                    oParams.Country = strCountry;
                    // With no match, these values come from the freshly created PCSpeedupPro.
                    oParams.Currency = oPCSpeedupPro.Currency;
                    oParams.PSP_ActualPrice = Convert.ToDecimal(oPCSpeedupPro.pspactualprice);
                    oParams.PSP_SalePrice = Convert.ToDecimal(oPCSpeedupPro.pspsaleprice);
                    oParams.PSP_FreeProductPrice = Convert.ToDecimal(oPCSpeedupPro.freeproductprice);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                strCountry = string.Empty;
                strContinent = string.Empty;
                ccode = string.Empty;
                strRecord = string.Empty;
                if (oProductPriceEntities != null)
                {
                    oProductPriceEntities = null;
                }
                if (oReader != null)
                {
                    oReader.Dispose();
                }
                if (oPCSpeedupPro != null)
                {
                    oPCSpeedupPro = null;
                }
            }
            return oParams;
        }
        #endregion
    }
}
