/*
 * Looks up a visitor's IP address in a MaxMind database file and returns the continent, country,
 * currency and three prices for one of two products in a Params object. Both methods follow the
 * same path: resolve the database path from configuration, parse the lookup result as JSON,
 * normalise the country code, then find the matching price row in the entity context. When no row
 * matches, they fall back to a newly constructed default entity. The context, reader, entity and
 * result live in instance fields that each call sets and clears, so concurrent calls on one
 * instance would share them.
 */
using System;
using MaxMind.Db;
using Newtonsoft.Json.Linq;
using System.Data.Entity;
using System.Web;
using System.Configuration;
using System.Linq;


namespace wcfProductPrice
{
    public partial class ProductPrice : IProductPrice
    {

        /// <summary>
        /// Prices come from the DriverUpdaters set, keyed by the lowercased country code.
        /// </summary>
        public Params GetDUPrice(string ip)
        {
            var ipinfo = string.Empty;
            var continent = string.Empty;
            var CountryCode = string.Empty;
            var countryname = string.Empty;

            try
            {
                oProductPriceEntities = new ProductPriceEntities();
                oDriverUpdater = new DriverUpdater();
                if (!string.IsNullOrEmpty(ip))
                {
                    // Params is created only for a non-empty ip; for null or empty input the
                    // method returns whatever oParams already held.
                    oParams = new Params();
                    // The GeoLitePath setting is a virtual path, so MapPath turns it into a file
                    // path on the server and needs a live HttpContext.
                    var path = HttpContext.Current.Server.MapPath(Convert.ToString(ConfigurationManager.AppSettings["GeoLitePath"]));
                    oReader = new Reader(path);
                    // A lookup that finds nothing converts to an empty string, which skips the
                    // country match and leaves the default entity's prices.
                    ipinfo = Convert.ToString(oReader.Find(ip));

                    if (!string.IsNullOrEmpty(ipinfo))
                    {
                        dynamic IPInformation = JObject.Parse(ipinfo);

                        // The null-conditional stops at a missing continent or country node, and
                        // Convert.ToString turns that null into an empty string.
                        continent = Convert.ToString(IPInformation.continent?.names.en);
                        CountryCode = Convert.ToString(IPInformation.country?.iso_code);
                        countryname = Convert.ToString(IPInformation.country?.names.en);

                        CountryCode = CountryCode?.ToLower();

                        if (!string.IsNullOrEmpty(CountryCode))
                        {
                            // ISO codes are two letters, so only "gb" changes, e.g. "GB" becomes
                            // "gb" and then "uk" to match the table's key.
                            CountryCode = CountryCode.Replace("gb", "uk");
                            // FirstOrDefault returns null for an unknown code, and the coalesce
                            // keeps the empty entity built above.
                            oDriverUpdater = oProductPriceEntities.DriverUpdaters.FirstOrDefault(x => x.code == CountryCode) ?? oDriverUpdater;
                        }
                    }

                    oParams.Continet = continent;
                    oParams.Country = countryname;
                    oParams.Currency = oDriverUpdater.Currency;
                    // A null price converts to 0 rather than throwing.
                    oParams.PSP_ActualPrice = Convert.ToDecimal(oDriverUpdater.actualprice);
                    oParams.PSP_SalePrice = Convert.ToDecimal(oDriverUpdater.saleprice);
                    oParams.PSP_FreeProductPrice = Convert.ToDecimal(oDriverUpdater.freeproductprice);
                }
                
            }
            catch (Exception ex)
            {
                // The bare throw keeps the original stack trace, and the finally block still runs
                // first.
                throw;
            }
            finally
            {
                ipinfo = string.Empty;
                continent = string.Empty;
                CountryCode = string.Empty;
                countryname = string.Empty;

                if (oProductPriceEntities != null)
                {
                    oProductPriceEntities = null;
                }

                if (oReader != null)
                {
                  // The reader holds the opened database file, so it is released on success and
                  // failure alike.
                  oReader.Dispose();
                }

               

                if (oDriverUpdater != null)
                {
                    oDriverUpdater = null;
                }
            }

            return oParams;
        }

        /// <summary>
        /// Same steps as GetDUPrice, but prices come from the AdvancedPCFixers set.
        /// </summary>
        public Params GetPCFPrice(string ip)
        {
            var ipinfo = string.Empty;
            var continent = string.Empty;
            var CountryCode = string.Empty;
            var countryname = string.Empty;

            try
            {
                oProductPriceEntities = new ProductPriceEntities();
                oAdvancedPCFixer = new AdvancedPCFixer();
                if (!string.IsNullOrEmpty(ip))
                {
                    oParams = new Params();
                    var path = HttpContext.Current.Server.MapPath(Convert.ToString(ConfigurationManager.AppSettings["GeoLitePath"]));
                    oReader = new Reader(path);
                    ipinfo = Convert.ToString(oReader.Find(ip));

                    if (!string.IsNullOrEmpty(ipinfo))
                    {
                        dynamic IPInformation = JObject.Parse(ipinfo);

                        continent = Convert.ToString(IPInformation.continent?.names.en);
                        CountryCode = Convert.ToString(IPInformation.country?.iso_code);
                        countryname = Convert.ToString(IPInformation.country?.names.en);

                        CountryCode = CountryCode?.ToLower();

                        if (!string.IsNullOrEmpty(CountryCode))
                        {
                            CountryCode = CountryCode.Replace("gb", "uk");
                            // An unmatched code keeps the default AdvancedPCFixer, so its currency
                            // and prices are returned.
                            oAdvancedPCFixer = oProductPriceEntities.AdvancedPCFixers.FirstOrDefault(x => x.code == CountryCode) ?? oAdvancedPCFixer;
                        }
                    }

                    oParams.Continet = continent;
                    oParams.Country = countryname;
                    oParams.Currency = oAdvancedPCFixer.Currency;
                    oParams.PSP_ActualPrice = Convert.ToDecimal(oAdvancedPCFixer.actualprice);
                    oParams.PSP_SalePrice = Convert.ToDecimal(oAdvancedPCFixer.saleprice);
                    oParams.PSP_FreeProductPrice = Convert.ToDecimal(oAdvancedPCFixer.freeproductprice);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                ipinfo = string.Empty;
                continent = string.Empty;
                CountryCode = string.Empty;
                countryname = string.Empty;

                if (oProductPriceEntities != null)
                {
                    oProductPriceEntities = null;
                }

                if (oReader != null)
                {
                    oReader.Dispose();
                }



                if (oAdvancedPCFixer != null)
                {
                    oAdvancedPCFixer = null;
                }
            }

            return oParams;
        }
    }
}
