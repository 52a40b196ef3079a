/*
 * Turns a client IP address into regional prices for two products. Each method looks the address
 * up in a MaxMind GeoLite database and reads the continent, country name and ISO country code from
 * the record. It then picks the row with that lower-case code from the APMs or AdvancedSystemCares
 * table and copies its currency and its actual, sale and free-product prices into a Params object.
 * The context, reader, entity and result are class fields rather than locals, and the finally
 * blocks clear or dispose all of them except oParams, which is then returned.
 */
using System;
using System.Linq;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using MaxMind.Db;
using System.Configuration;
using System.Data.Entity;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;

namespace wcfProductPrice
{
    public partial class ProductPrice : IProductPrice
    {
        /// <summary>
        /// Geo-locates ip and returns APM pricing; if no country row matches, the prices are read
        /// from a freshly created APM instead.
        /// </summary>
        public Params GetAPMPrice(string ip)
        {
            string sRecord = string.Empty;
            string Continet = string.Empty;
            string CountryCode = string.Empty;
            string Country = string.Empty;

            try
            {
                // The entity is created before the lookup so it serves as the fallback when the
                // record is empty or has no country code.
                oProductPriceEntities = new ProductPriceEntities();
                oAPM = new APM();
                if (!string.IsNullOrEmpty(ip))
                {
                    oParams = new Params();
                    // The GeoLitePath app setting is resolved against the web application's root,
                    // so this line needs a current HttpContext.
                    var basePath = HttpContext.Current.Server.MapPath(Convert.ToString(ConfigurationManager.AppSettings["GeoLitePath"]));
                    oReader = new Reader(basePath);
                    // The record's string form is parsed as JSON below; an empty result skips both
                    // the field extraction and the table lookup.
                    sRecord = Convert.ToString(oReader.Find(ip));
                    if (!string.IsNullOrEmpty(sRecord))
                    {
                        dynamic json = JToken.Parse(sRecord);
                        // Null-conditional access leaves the name null when the record has no
                        // continent or country section.
                        Continet = json.continent?.names.en;
                        CountryCode = Convert.ToString(json.country?.iso_code);
                        Country = json.country?.names.en;
                        CountryCode = CountryCode?.ToLower();
                        if (!string.IsNullOrEmpty(CountryCode))
                        {
                            // The table codes use "uk" for Britain, so ISO "GB" becomes "gb" after
                            // ToLower and then "uk" here.
                            CountryCode = CountryCode.Replace("gb", "uk");
                            // The ?? keeps the default entity when no row has this code, so the
                            // property reads below never dereference null.
                            oAPM = oProductPriceEntities.APMs.FirstOrDefault(x => x.code == CountryCode) ?? oAPM;
                        }
                    }
                    oParams.Continet = Continet;
                    oParams.Country = Country;
                    oParams.Currency = oAPM.Currency;
                    // Convert.ToDecimal brings the stored price values to the decimal type that
                    // Params expects.
                    oParams.PSP_ActualPrice = Convert.ToDecimal(oAPM.APMactualprice);
                    oParams.PSP_SalePrice = Convert.ToDecimal(oAPM.APMsaleprice);
                    oParams.PSP_FreeProductPrice = Convert.ToDecimal(oAPM.freeproductprice);
                }
            }
            catch (Exception ex)
            {
                // A bare throw rethrows with the original stack trace, and the finally block still
                // runs afterwards.
                throw;
            }
            finally
            {
                sRecord = string.Empty;
                Continet = string.Empty;
                CountryCode = string.Empty;
                Country = string.Empty;
                if (oProductPriceEntities != null)
                {
                    oProductPriceEntities = null;
                }
                if (oReader != null)
                {
                    // Disposing the Reader releases the GeoLite database file it opened.
                    oReader.Dispose();
                }
                if (oAPM != null)
                {
                    oAPM = null;
                }

            }

            // oParams is not cleared in the finally block, so the filled object is still available
            // to return here.
            return oParams;
        }
        /// <summary>
        /// Follows the same flow as GetAPMPrice, but reads the AdvancedSystemCares table and its
        /// actualprice, saleprice and freeproductprice columns.
        /// </summary>
        public Params GetASCPrice(string ip)
        {
            string sRecord = string.Empty;
            string Continet = string.Empty;
            string CountryCode = string.Empty;
            string Country = string.Empty;

            try
            {
                oProductPriceEntities = new ProductPriceEntities();
                oAdvancedSystemCare = new AdvancedSystemCare();
                if (!string.IsNullOrEmpty(ip))
                {
                    oParams = new Params();
                    var basePath = HttpContext.Current.Server.MapPath(Convert.ToString(ConfigurationManager.AppSettings["GeoLitePath"]));
                    oReader = new Reader(basePath);
                    sRecord = Convert.ToString(oReader.Find(ip));
                    if (!string.IsNullOrEmpty(sRecord))
                    {
                        dynamic json = JToken.Parse(sRecord);
                        Continet = json.continent?.names.en;
                        CountryCode = Convert.ToString(json.country?.iso_code);
                        Country = json.country?.names.en;
                        CountryCode = CountryCode?.ToLower();
                        if (!string.IsNullOrEmpty(CountryCode))
                        {
                            CountryCode = CountryCode.Replace("gb", "uk");
                            // Applies the same "gb" to "uk" mapping, and falls back to the new
                            // AdvancedSystemCare when no row matches.
                            oAdvancedSystemCare = oProductPriceEntities.AdvancedSystemCares.FirstOrDefault(x => x.code == CountryCode) ?? oAdvancedSystemCare;
                        }
                    }
                    oParams.Continet = Continet;
                    oParams.Country = Country;
                    oParams.Currency = oAdvancedSystemCare.Currency;
                    oParams.PSP_ActualPrice = Convert.ToDecimal(oAdvancedSystemCare.actualprice);
                    oParams.PSP_SalePrice = Convert.ToDecimal(oAdvancedSystemCare.saleprice);
                    oParams.PSP_FreeProductPrice = Convert.ToDecimal(oAdvancedSystemCare.freeproductprice);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                sRecord = string.Empty;
                Continet = string.Empty;
                CountryCode = string.Empty;
                Country = string.Empty;
                if (oProductPriceEntities != null)
                {
                    oProductPriceEntities = null;
                }
                if (oReader != null)
                {
                    oReader.Dispose();
                }
                if (oAdvancedSystemCare != null)
                {
                    oAdvancedSystemCare = null;
                }

            }

            return oParams;
        }
    }
}
