/*
 * Looks up the country for an IP address in a MaxMind database file, whose path comes from the
 * GeoLitePath app setting, and reads the result as JSON. GetMacMechanicPrice uses the country's
 * lowercased ISO code to pick a MacMechanics price row and copies that row's prices into oParams.
 * GetCountryCode and GetCCode return only the country code, with "gb" turned into "uk".
 * GetMacMechanicPrice works through the instance fields oProductPriceEntities, oMacMechanic,
 * oParams and oReader, and its finally block clears them after each call.
 */
using System;
using System.Linq;
using System.ServiceModel.Activation;
using MaxMind.Db;
using System.Web;
using System.Configuration;
using Newtonsoft.Json.Linq;
using System.Dynamic;

namespace wcfProductPrice
{
    public partial class ProductPrice : IProductPrice
    {

        public Params GetMacMechanicPrice(string ip)
        {
            string strRecord = string.Empty;
            string strContinent = string.Empty;
            string strCode = string.Empty;
            string strCountry = string.Empty;

            try
            {
                oProductPriceEntities = new ProductPriceEntities();

                oMacMechanic = new MacMechanic();

                // If ip is empty, no lookup runs and the method returns whatever oParams already
                // holds.
                if (!string.IsNullOrEmpty(ip))
                {
                    oParams = new Params();

                    string dbLocation = HttpContext.Current.Server.MapPath(Convert.ToString(ConfigurationManager.AppSettings["GeoLitePath"]));
                    oReader = new MaxMind.Db.Reader(dbLocation);

                    // A null lookup result becomes an empty string here, so the JSON parsing below
                    // is skipped.
                    strRecord = Convert.ToString(oReader.Find(ip));

                    if (!string.IsNullOrEmpty(strRecord))
                    {
                        dynamic dynamicObj = JObject.Parse(strRecord);

                        // The null-conditional reads let a record with no continent or country
                        // leave these values empty instead of throwing.
                        strContinent = Convert.ToString(dynamicObj.continent?.names.en);
                        strCode = Convert.ToString(dynamicObj.country?.iso_code);
                        strCountry = Convert.ToString(dynamicObj.country?.names.en);

                        strCode = strCode?.ToLower();
                        if (!string.IsNullOrEmpty(strCode))
                        {
                            // The price table uses "uk" where the ISO code is "gb", so a "GB"
                            // record is looked up as code "uk".
                            strCode = strCode.Replace("gb", "uk");
                            // If no row matches, the default MacMechanic created earlier is kept,
                            // so oParams is still filled in.
                            oMacMechanic = oProductPriceEntities.MacMechanics.FirstOrDefault(x => x.code == strCode) ?? oMacMechanic;
                        }
                    }


                    oParams.Continet = strContinent;
                    oParams.Country = strCountry;
                    oParams.Currency = oMacMechanic.Currency;
                    oParams.PSP_ActualPrice = Convert.ToDecimal(oMacMechanic.actualprice);
                    oParams.PSP_SalePrice = Convert.ToDecimal(oMacMechanic.saleprice);
                    oParams.PSP_FreeProductPrice = Convert.ToDecimal(oMacMechanic.freeproductprice);
                }

            }
            catch (Exception ex)
            {
                // The exception is rethrown with its stack intact, and the finally block still
                // runs first.
                throw;
            }
            finally
            {
                strRecord = string.Empty;
                strContinent = string.Empty;
                strCode = string.Empty;
                strCountry = string.Empty;
                if (oProductPriceEntities != null)
                {
                    oProductPriceEntities = null;
                }
                if (oReader != null)
                {
                    // The reader holds the database file open, so it is disposed whether or not
                    // the lookup succeeded.
                    oReader.Dispose();
                }

                if (oMacMechanic != null)
                {
                    oMacMechanic = null;
                }
            }

            // This runs after the finally block. oParams is a field, so clearing the other fields
            // does not affect it.
            return oParams;
        }


        public string GetCountryCode()
        {
            Reader reader = null;
            string countryCode = null;
            try
            {
                string ipAddress = cGlobal.GetClientIpAddress();
                if (!string.IsNullOrEmpty(ipAddress))
                {
                    string dbLocation = HttpContext.Current.Server.MapPath(Convert.ToString(ConfigurationManager.AppSettings["GeoLitePath"]));
                    reader = new MaxMind.Db.Reader(dbLocation);

                    var record = Convert.ToString(reader.Find(ipAddress));

                    dynamic dynamicObj = JObject.Parse(record);

                    // A record with no country throws here, and the empty catch turns that into a
                    // null return.
                    countryCode = dynamicObj.country.iso_code;

                    // Only "gb" is mapped, to "uk". Other codes keep their original case, so "US"
                    // is returned as "US".
                    if (!string.IsNullOrEmpty(countryCode) && countryCode.ToLower() == "gb")
                    {
                        countryCode = "uk";
                    }
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                }
            }
            return countryCode;
        }

        public string GetCCode(string ipaddress)
        {
            Reader reader = null;
            string ccode = null;

            try
            {
                // When no address is given, the client's own address is used instead.
                if (string.IsNullOrEmpty(ipaddress))
                    ipaddress = cGlobal.GetClientIpAddress();

                string dbLocation = HttpContext.Current.Server.MapPath(Convert.ToString(ConfigurationManager.AppSettings["GeoLitePath"]));
                reader = new MaxMind.Db.Reader(dbLocation);

                var record = Convert.ToString(reader.Find(ipaddress));

                // An empty or unmatched record makes parsing or the country access throw, so the
                // method returns null.
                dynamic dynamicObj = JObject.Parse(record);

                ccode = dynamicObj.country.iso_code;

                if (!string.IsNullOrEmpty(ccode) && ccode.ToLower() == "gb")
                {
                    ccode = "uk";
                }


            }
            catch (Exception ex)
            {

            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                }
            }

            return ccode;
        }
    }
}
