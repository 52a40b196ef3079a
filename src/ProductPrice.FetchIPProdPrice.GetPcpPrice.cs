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
        #region ProductPrice Entitiy Fetch
        public PriceParam FetchIPProdPrice(string pid)
        {
            string strdata = string.Empty;
            string straddress = string.Empty;
            string ccode = string.Empty;
            string d = string.Empty;
            int productid = 0;
            try
            {
                oProductPriceEntities = new ProductPriceEntities();
                oProdPrice = new ProdPrice();

                var ip = cGlobal.GetClientIpAddress();
                if (!string.IsNullOrEmpty(ip) && !string.IsNullOrEmpty(pid))
                {
                    oPriceParam = new PriceParam();
                    productid = Convert.ToInt32(pid);

                    var geoLitePath = HttpContext.Current.Server.MapPath(Convert.ToString(ConfigurationManager.AppSettings["GeoLitePath"]));
                    oReader = new Reader(geoLitePath);

                    // Find value version
                    d = Convert.ToString(oReader.Find(ip));
                    if (!string.IsNullOrEmpty(d))
                    {
                        dynamic r = Newtonsoft.Json.Linq.JObject.Parse(d);
                        straddress = Convert.ToString(r.continent?.names.en);
                        strdata = (Convert.ToString(r.country?.names.en));
                        ccode = Convert.ToString(r.country?.iso_code);
                        ccode = ccode?.ToLower();

                        if (!string.IsNullOrEmpty(ccode))
                        {
                            ccode = ccode.Replace("gb", "uk");
                            oProdPrice = oProductPriceEntities.ProdPrices.FirstOrDefault(x => x.code == ccode && x.productid == productid) ?? oProdPrice;
                        }
                    }

                    oPriceParam.pid = Convert.ToInt32(oProdPrice.productid);
                    oPriceParam.continet = straddress;
                    oPriceParam.country = strdata;
                    oPriceParam.currency = oProdPrice.currency;
                    oPriceParam.ccode = oProdPrice.code;
                    oPriceParam.actualPrice = Convert.ToDecimal(oProdPrice.actualprice);
                    oPriceParam.salePrice = Convert.ToDecimal(oProdPrice.saleprice);
                    oPriceParam.freeproductprice = Convert.ToDecimal(oProdPrice.freeproductprice);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                strdata = string.Empty;
                straddress = string.Empty;
                ccode = string.Empty;
                d = string.Empty;
                if (oProductPriceEntities != null)
                {
                    oProductPriceEntities = null;
                }
                if (oReader != null)
                {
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

        #region PCPSpeedi Price Entity Fetch present users IP
        public Params GetPcpPrice(string ip)
        {
            string strdata = string.Empty;
            string straddress = string.Empty;
            string ccode = string.Empty;
            string d = string.Empty;
            try
            {
                oProductPriceEntities = new ProductPriceEntities();
                oPCSpeedupPro = new PCSpeedupPro();

                if (!string.IsNullOrEmpty(ip))
                {
                    oParams = new Params();

                    var geoLitePath = HttpContext.Current.Server.MapPath(Convert.ToString(ConfigurationManager.AppSettings["GeoLitePath"]));
                    oReader = new Reader(geoLitePath);

                    // Find value version
                    d = Convert.ToString(oReader.Find(ip));
                    if (!string.IsNullOrEmpty(d))
                    {
                        dynamic r = Newtonsoft.Json.Linq.JObject.Parse(d);
                        straddress = Convert.ToString(r.continent?.names.en);
                        strdata = (Convert.ToString(r.country?.names.en));
                        ccode = Convert.ToString(r.country?.iso_code);
                        ccode = ccode?.ToLower();

                        if (!string.IsNullOrEmpty(ccode))
                        {
                            ccode = ccode.Replace("gb", "uk");
                            oPCSpeedupPro = oProductPriceEntities.PCSpeedupProes.FirstOrDefault(x => x.code == ccode) ?? oPCSpeedupPro;
                        }
                    }

                    oParams.Continet = straddress;
                    oParams.Country = strdata;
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
                strdata = string.Empty;
                straddress = string.Empty;
                ccode = string.Empty;
                d = string.Empty;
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
