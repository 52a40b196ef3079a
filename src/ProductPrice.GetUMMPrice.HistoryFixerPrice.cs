/*
 * Resolves a caller's IP address to a continent, a country and a per-country price set. Both
 * methods follow one path: open the GeoLite database named by the GeoLitePath app setting, look up
 * the IP, parse the result as JSON, normalise the ISO country code, then use that code to pick a
 * row from the UMMs or HistoryFixers table. The chosen row's currency and three prices fill a
 * Params object held in a shared instance field, which is returned. Each call recreates the entity
 * context, the reader and the default row, and its finally block disposes the reader and clears
 * those shared references.
 */
using Microsoft.CSharp.RuntimeBinder;
using MaxMind.Db;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace wcfProductPrice
{
    public partial class ProductPrice : IProductPrice
    {
        #region FOR PROD SERIES FUNCTION SERVICES
        /// <summary>
        /// Returns geo and price data from the UMMs table; when ip is null or empty nothing is
        /// looked up and oParams is returned without being reassigned in this call.
        /// </summary>
        public Params GetUMMPrice(string ip)
        {
            string sJsonResponse = string.Empty, sContinet = string.Empty, CountryCode = string.Empty, sCountry = string.Empty, sPhysicalFilePath;
            try
            {
                oProductPriceEntities = new ProductPriceEntities();
                // This default row is kept when no code matches, so Currency and the prices then
                // come from a fresh UMM's default values.
                oUMM = new UMM();

                if (!string.IsNullOrEmpty(ip))
                {
                    oParams = new Params();

                    // MapPath turns the configured virtual path into a disk path, which needs a
                    // live HttpContext request.
                    sPhysicalFilePath = HttpContext.Current.Server.MapPath(Convert.ToString(ConfigurationManager.AppSettings["GeoLitePath"]));

                    oReader = new Reader(sPhysicalFilePath);

                    // The record found for the address is turned to text so it can be parsed as
                    // JSON; an empty result leaves continent and country empty and keeps the
                    // default row.
                    sJsonResponse = Convert.ToString(oReader.Find(ip));

                    if (!string.IsNullOrEmpty(sJsonResponse))
                    {
                        dynamic json = JObject.Parse(sJsonResponse);

                        // The null-conditional yields null instead of throwing when the continent
                        // or country node is absent.
                        sContinet = json.continent?.names.en;
                        CountryCode = json.country?.iso_code;
                        sCountry = json.country?.names.en;

                        CountryCode = CountryCode?.ToLower();

                        if (!string.IsNullOrEmpty(CountryCode))
                        {
                            // Lowercasing first means matching runs on lowercase codes; for
                            // example iso_code GB becomes gb, then uk, which is the code looked
                            // up.
                            CountryCode = CountryCode.Replace("gb", "uk");
                            // FirstOrDefault gives null when no row has this code, and ?? then
                            // keeps the default row.
                            oUMM = oProductPriceEntities.UMMs.FirstOrDefault(x => x.code == CountryCode) ?? oUMM;
                        }
                    }

                    oParams.Continet = sContinet;
                    oParams.Country = sCountry;
                    oParams.Currency = oUMM.Currency;
                    oParams.PSP_ActualPrice = Convert.ToDecimal(oUMM.actualprice);
                    oParams.PSP_SalePrice = Convert.ToDecimal(oUMM.saleprice);
                    oParams.PSP_FreeProductPrice = Convert.ToDecimal(oUMM.freeproductprice);
                }
            }
            
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // These steps run on success and failure alike; the entity context is only
                // dropped, while the reader is disposed to release its resources.
                sJsonResponse = string.Empty;
                sContinet = string.Empty;
                CountryCode = string.Empty;
                sCountry = string.Empty;

                if (oProductPriceEntities != null)
                {
                    oProductPriceEntities = null;
                }

                if (oReader != null)
                {
                    oReader.Dispose();
                }

                if (oUMM != null)
                {
                    oUMM = null;
                }
            }

            return oParams;
        }
        #endregion

        #region FOR HISTORY FIXER Services
        /// <summary>
        /// Same steps as GetUMMPrice, but prices come from the HistoryFixers table and its default
        /// row.
        /// </summary>
        public Params HistoryFixerPrice(string ip)
        {
            string sJsonResponse = string.Empty, sContinet = string.Empty, CountryCode = string.Empty, sCountry = string.Empty, sPhysicalFilePath;
            try
            {
                oProductPriceEntities = new ProductPriceEntities();
                oHistoryFixer = new HistoryFixer();

                if (!string.IsNullOrEmpty(ip))
                {
                    oParams = new Params();

                    sPhysicalFilePath = HttpContext.Current.Server.MapPath(Convert.ToString(ConfigurationManager.AppSettings["GeoLitePath"]));

                    oReader = new Reader(sPhysicalFilePath);

                    sJsonResponse = Convert.ToString(oReader.Find(ip));

                    if (!string.IsNullOrEmpty(sJsonResponse))
                    {
                        dynamic json = JObject.Parse(sJsonResponse);

                        sContinet = json.continent?.names.en;
                        CountryCode = json.country?.iso_code;
                        sCountry = json.country?.names.en;

                        CountryCode = CountryCode?.ToLower();

                        if (!string.IsNullOrEmpty(CountryCode))
                        {
                            CountryCode = CountryCode.Replace("gb", "uk");
                            // An unmatched or missing country code keeps the default HistoryFixer
                            // created above.
                            oHistoryFixer = oProductPriceEntities.HistoryFixers.FirstOrDefault(x => x.code == CountryCode) ?? oHistoryFixer;
                        }
                    }

                    oParams.Continet = sContinet;
                    oParams.Country = sCountry;
                    oParams.Currency = oHistoryFixer.Currency;
                    oParams.PSP_ActualPrice = Convert.ToDecimal(oHistoryFixer.actualprice);
                    oParams.PSP_SalePrice = Convert.ToDecimal(oHistoryFixer.saleprice);
                    oParams.PSP_FreeProductPrice = Convert.ToDecimal(oHistoryFixer.freeproductprice);
                }
            }

            catch (Exception)
            {
                throw;
            }
            finally
            {
                sJsonResponse = string.Empty;
                sContinet = string.Empty;
                CountryCode = string.Empty;
                sCountry = string.Empty;

                if (oProductPriceEntities != null)
                {
                    oProductPriceEntities = null;
                }

                if (oReader != null)
                {
                    oReader.Dispose();
                }

                if (oHistoryFixer != null)
                {
                    oHistoryFixer = null;
                }
            }

            // By now the finally block has cleared the context and row fields, but not oParams.
            return oParams;
        }

        #endregion
    }
}
