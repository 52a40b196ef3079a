/*
 * Looks up the caller's IP address in a MaxMind database file, whose path comes from the
 * GeoLitePath app setting, and reads the continent, country name and lowercased ISO country code
 * from the record. The country code selects a per-country pricing row, and that row's currency and
 * prices are copied into a Params result. Both methods follow the same steps and differ only in
 * the entity set and price columns they read. The context, reader, pricing entity and result live
 * in instance fields, which each method's finally block clears or disposes after the call.
 */
using MaxMind.Db;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.Linq;
using System.Web;

namespace wcfProductPrice
{
    public partial class ProductPrice : IProductPrice
    {
        #region Methods

        /// <summary>
        /// When ip is null or empty no lookup happens, and the method returns whatever the oParams
        /// field already holds.
        /// </summary>
        public Params GetWPCRPrice(string ip)
        {
            string data = string.Empty;
            string continentName = string.Empty;
            string CountryCode = string.Empty;
            string countryName = string.Empty;
            try
            {
                oProductPriceEntities = new ProductPriceEntities();
                // Built before the lookup so that a blank entity stands in when no row matches the
                // country.
                oWindowsPCRepair = new WindowsPCRepair();
                if (!string.IsNullOrEmpty(ip))
                {
                    oParams = new Params();
                    // MapPath turns the configured virtual path into a physical file path, and a
                    // new Reader is opened on every call.
                    string dbFilePath = HttpContext.Current.Server.MapPath(Convert.ToString(ConfigurationManager.AppSettings["GeoLitePath"]));
                    oReader = new Reader(dbFilePath);
                    // Convert.ToString turns a missing record into an empty string, which skips
                    // JSON parsing entirely.
                    data = Convert.ToString(oReader.Find(ip));
                    if (!string.IsNullOrEmpty(data))
                    {
                        dynamic json = JObject.Parse(data);
                        // The null-conditional operators leave these names null when the record
                        // has no continent or country section, instead of throwing.
                        continentName = json.continent?.names.en;
                        CountryCode = json.country?.iso_code;
                        countryName = json.country?.names.en;
                        CountryCode = CountryCode?.ToLower();
                        if (!string.IsNullOrEmpty(CountryCode))
                        {
                            // For example, "GB" becomes "gb" after ToLower and then "uk", and that
                            // value is matched against the table's code column.
                            CountryCode = CountryCode.Replace("gb", "uk");
                            // FirstOrDefault yields null for an unknown code, and ?? then keeps
                            // the blank entity, so the prices come from its default values.
                            oWindowsPCRepair = oProductPriceEntities.WindowsPCRepairs.FirstOrDefault(x => x.code == CountryCode) ?? oWindowsPCRepair;
                        }
                    }
                    // These are filled even when the lookup found nothing, in which case they stay
                    // empty.
                    oParams.Continet = continentName;
                    oParams.Country = countryName;
                    oParams.Currency = oWindowsPCRepair.Currency;
                    oParams.PSP_ActualPrice = Convert.ToDecimal(oWindowsPCRepair.pspactualprice);
                    oParams.PSP_SalePrice = Convert.ToDecimal(oWindowsPCRepair.pspsaleprice);
                    oParams.PSP_FreeProductPrice = Convert.ToDecimal(oWindowsPCRepair.freeproductprice);
                }
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace, and the finally block still runs
                // first.
                throw;
            }
            finally
            {
                data = string.Empty;
                continentName = string.Empty;
                CountryCode = string.Empty;
                countryName = string.Empty;
                if (oProductPriceEntities != null)
                {
                    oProductPriceEntities = null;
                }
                if (oReader != null)
                {
                    // Disposing releases the database file opened for this call.
                    oReader.Dispose();
                }
                if (oWindowsPCRepair != null)
                {
                    oWindowsPCRepair = null;
                }
            }
            return oParams;
        }

        /// <summary>
        /// Same steps as GetWPCRPrice, but reads USSystemCares and maps usscactualprice and
        /// usscsaleprice into the same PSP_ fields.
        /// </summary>
        public Params GetUSSCPrice(string ip)
        {
            string data = string.Empty;
            string continentName = string.Empty;
            string CountryCode = string.Empty;
            string countryName = string.Empty;
            try
            {
                oProductPriceEntities = new ProductPriceEntities();
                oUSSystemCare = new USSystemCare();
                if (!string.IsNullOrEmpty(ip))
                {
                    oParams = new Params();
                    string dbFilePath = HttpContext.Current.Server.MapPath(Convert.ToString(ConfigurationManager.AppSettings["GeoLitePath"]));
                    oReader = new Reader(dbFilePath);
                    data = Convert.ToString(oReader.Find(ip));
                    if (!string.IsNullOrEmpty(data))
                    {
                        dynamic json = JObject.Parse(data);
                        continentName = json.continent?.names.en;
                        CountryCode = json.country?.iso_code;
                        countryName = json.country?.names.en;
                        CountryCode = CountryCode?.ToLower();
                        if (!string.IsNullOrEmpty(CountryCode))
                        {
                            CountryCode = CountryCode.Replace("gb", "uk");
                            // An unmatched code again leaves the blank USSystemCare in place.
                            oUSSystemCare = oProductPriceEntities.USSystemCares.FirstOrDefault(x => x.code == CountryCode) ?? oUSSystemCare;
                        }
                    }
                    oParams.Continet = continentName;
                    oParams.Country = countryName;
                    oParams.Currency = oUSSystemCare.Currency;
                    oParams.PSP_ActualPrice = Convert.ToDecimal(oUSSystemCare.usscactualprice);
                    oParams.PSP_SalePrice = Convert.ToDecimal(oUSSystemCare.usscsaleprice);
                    oParams.PSP_FreeProductPrice = Convert.ToDecimal(oUSSystemCare.freeproductprice);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                data = string.Empty;
                continentName = string.Empty;
                CountryCode = string.Empty;
                countryName = string.Empty;
                if (oProductPriceEntities != null)
                {
                    oProductPriceEntities = null;
                }
                if (oReader != null)
                {
                    oReader.Dispose();
                }
                if (oUSSystemCare != null)
                {
                    oUSSystemCare = null;
                }
            }
            return oParams;
        }

        #endregion
    }
}
