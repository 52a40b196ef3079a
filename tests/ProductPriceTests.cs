/*
 * Exercises the running price service end to end through one shared HttpClient. Each test builds a
 * relative path with a query string, optionally sets X-Forwarded-For so the service sees a chosen
 * caller address, and parses the JSON body through Get. The address constants pick which country's
 * rows answer, and the helpers compare fields by the exact JSON key names the service sends. The
 * tests need the service listening at PRODUCTPRICE_URL, or the default address, with its database
 * holding the sample rows.
 */
using System;
using System.Net.Http;
using System.Text.Json.Nodes;
using Xunit;

namespace wcfProductPrice.Tests
{
    // Calls the started service over HTTP, as a shop page's script does, and checks the answers
    // against the sample rows of src/App_Data/ProductPrice.sql.
    public class ProductPriceTests
    {
        #region Fields

        private const string sUK = "81.2.69.160", sUS = "8.8.8.8", sFrance = "80.67.169.12";

        /// <summary>
        /// The appended "/" matters for relative paths. Without it, "GetPcpPrice" would replace the
        /// last segment and resolve to ".../GetPcpPrice". With it, the request goes to
        /// ".../ProductPrice.svc/GetPcpPrice".
        /// </summary>
        private static readonly HttpClient oClient = new HttpClient
        {
            BaseAddress = new Uri((Environment.GetEnvironmentVariable("PRODUCTPRICE_URL") ?? "http://127.0.0.1:8080/ProductPrice.svc") + "/")
        };

        #endregion

        #region Helpers

        /// <summary>
        /// Paths must be relative, with no leading slash. A body of JSON null comes back as a null
        /// JsonNode, which the no-address test relies on.
        /// </summary>
        private static JsonNode Get(string sPath, string sForwardedFor = null)
        {
            var oRequest = new HttpRequestMessage(HttpMethod.Get, sPath);
            if (sForwardedFor != null)
            {
                // FetchIPProdPrice has no address parameter, so this header is the only way these
                // tests choose the caller's country.
                oRequest.Headers.Add("X-Forwarded-For", sForwardedFor);
            }
            var oResponse = oClient.Send(oRequest);
            // Throws on any non-success status, so a service error fails the test here rather than
            // in a later cast. Failure tests therefore bypass this helper.
            oResponse.EnsureSuccessStatusCode();
            return JsonNode.Parse(oResponse.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// The no-price cases pass null and zeros, so the service must send Currency as null and
        /// every price as 0 rather than omitting them.
        /// </summary>
        private static void AssertPrices(JsonNode oParams, string sCurrency, double dActual, double dSale, double dFree)
        {
            Assert.Equal(sCurrency, (string)oParams["Currency"]);
            Assert.Equal(dActual, (double)oParams["PSP_ActualPrice"]);
            Assert.Equal(dSale, (double)oParams["PSP_SalePrice"]);
            Assert.Equal(dFree, (double)oParams["PSP_FreeProductPrice"]);
        }

        /// <summary>
        /// Doubles are compared exactly, so the service must send totals already rounded to cents.
        /// </summary>
        private static void AssertPlan(JsonNode oPlan, int iPlanId, string sName, int iMonths, double dMonthly, double dTotal)
        {
            Assert.Equal(iPlanId, (int)oPlan["planid"]);
            Assert.Equal(sName, (string)oPlan["planname"]);
            Assert.Equal(iMonths, (int)oPlan["month"]);
            Assert.Equal(dMonthly, (double)oPlan["mprice"]);
            Assert.Equal(dTotal, (double)oPlan["tprice"]);
        }

        #endregion

        #region Operations

        /// <summary>
        /// Each row names an operation and the USD prices it must answer for sUS. For example,
        /// GetPcpPrice must give 11.99, 6.49 and 1.15.
        /// </summary>
        [Theory]
        [InlineData("GetPcpPrice", 11.99, 6.49, 1.15)]
        [InlineData("GetWPCRPrice", 21.99, 16.49, 2.15)]
        [InlineData("GetUSSCPrice", 31.99, 26.49, 3.15)]
        [InlineData("GetAPMPrice", 41.99, 36.49, 4.15)]
        [InlineData("GetASCPrice", 51.99, 46.49, 5.15)]
        [InlineData("GetDUPrice", 61.99, 56.49, 6.15)]
        [InlineData("GetPCFPrice", 71.99, 66.49, 7.15)]
        [InlineData("GetUMMPrice", 81.99, 76.49, 8.15)]
        [InlineData("GetMacMechanicPrice", 91.99, 86.49, 9.15)]
        [InlineData("HistoryFixerPrice", 101.99, 96.49, 10.15)]
        public void ProductPriceOperationsAnswerTheirOwnTablesRowForTheVisitorsCountry(string sOperation, double dActual, double dSale, double dFree)
        {
            var oParams = Get(sOperation + "?ip=" + sUS);
            Assert.Equal("North America", (string)oParams["Continet"]);
            Assert.Equal("United States", (string)oParams["Country"]);
            AssertPrices(oParams, "USD", dActual, dSale, dFree);
        }

        [Fact]
        public void FetchProdPriceAnswersTheProductsRowForTheCountryOfTheAddress()
        {
            // This operation answers lower-case keys, unlike the capitalised keys of the Get…Price
            // operations.
            var oPrice = Get("FetchProdPrice?ip=" + sUK + "&pid=8");
            Assert.Equal(8, (int)oPrice["pid"]);
            Assert.Equal("uk", (string)oPrice["ccode"]);
            Assert.Equal("Europe", (string)oPrice["continet"]);
            Assert.Equal("United Kingdom", (string)oPrice["country"]);
            Assert.Equal("GBP", (string)oPrice["currency"]);
            Assert.Equal(59.99, (double)oPrice["actualPrice"]);
            Assert.Equal(49.99, (double)oPrice["salePrice"]);
            Assert.Equal(9.99, (double)oPrice["freeproductprice"]);
        }

        [Fact]
        public void FetchIPProdPriceAnswersForTheCallersForwardedAddress()
        {
            var oPrice = Get("FetchIPProdPrice?pid=7", sUS);
            Assert.Equal(7, (int)oPrice["pid"]);
            Assert.Equal("us", (string)oPrice["ccode"]);
            Assert.Equal("United States", (string)oPrice["country"]);
            Assert.Equal("USD", (string)oPrice["currency"]);
            Assert.Equal(44.99, (double)oPrice["actualPrice"]);
            Assert.Equal(34.99, (double)oPrice["salePrice"]);
        }

        [Fact]
        public void GetCCodeAnswersTheCodeOfTheAddressOrElseOfTheCaller()
        {
            Assert.Equal("US", (string)Get("GetCCode?ipaddress=" + sUS));
            // An empty ipaddress makes the service fall back to the forwarded caller address and
            // answer the same upper-case code.
            Assert.Equal("US", (string)Get("GetCCode?ipaddress=", sUS));
        }

        [Fact]
        public void GetCountryCodeAnswersTheCallersCode()
        {
            Assert.Equal("US", (string)Get("GetCountryCode", sUS));
        }

        [Fact]
        public void PlanPriceAnswersTheFourPlansWithTheCountrysCurrencySymbol()
        {
            // Each tprice is mprice times month: 5.99×12 = 71.88, 6.99×6 = 41.94, 7.99×3 = 23.97
            // and 4.99×24 = 119.76.
            var oInfo = Get("PlanPrice?ccode=us&pid=10");
            Assert.Equal("us", (string)oInfo["ccode"]);
            Assert.Equal("$", (string)oInfo["Symbol"]);
            Assert.Equal(".", (string)oInfo["PriceSeprator"]);
            Assert.Equal(3.5, (double)oInfo["fpdprice"]);
            var oPlans = oInfo["plan"].AsArray();
            Assert.Equal(4, oPlans.Count);
            AssertPlan(oPlans[0], 1, "Premium", 12, 5.99, 71.88);
            AssertPlan(oPlans[1], 2, "Standard", 6, 6.99, 41.94);
            AssertPlan(oPlans[2], 3, "Basic", 3, 7.99, 23.97);
            AssertPlan(oPlans[3], 4, "Premium +", 24, 4.99, 119.76);
        }

        [Fact]
        public void PaddlePlanPriceAnswersTheActiveRowsPlansWithTheirPaddleIdsAndKeys()
        {
            var oInfo = Get("PaddlePlanPrice?ccode=uk&pid=10");
            Assert.Equal("uk", (string)oInfo["ccode"]);
            Assert.Equal("GBP £", (string)oInfo["Symbol"]);
            Assert.Equal("GBP", (string)oInfo["currency"]);
            Assert.True((bool)oInfo["issplit"]);
            var oPlans = oInfo["plan"].AsArray();
            // The plans come in a different order here than from PlanPrice. Only the first and
            // last are checked: 4.99×12 = 59.88 and 3.99×24 = 95.76.
            AssertPlan(oPlans[0], 4, "Premium +", 12, 4.99, 59.88);
            AssertPlan(oPlans[3], 3, "Basic", 24, 3.99, 95.76);
            Assert.Equal(101, (int)oPlans[0]["pdplanid"]);
            Assert.Equal("uk-d", (string)oPlans[3]["planskey"]);
        }

        #endregion

        #region Rules

        [Fact]
        public void GreatBritainIsLookedUpAsUk()
        {
            var oParams = Get("GetAPMPrice?ip=" + sUK);
            Assert.Equal("United Kingdom", (string)oParams["Country"]);
            AssertPrices(oParams, "GBP", 40.99, 35.49, 4.05);
            // For the UK address both code lookups answer lower-case "uk", while the US address
            // gives upper-case "US".
            Assert.Equal("uk", (string)Get("GetCCode?ipaddress=" + sUK));
            Assert.Equal("uk", (string)Get("GetCountryCode", sUK));
            // A requested "gb" is echoed back as "uk", and the currency-table symbol applies.
            var oInfo = Get("PlanPrice?ccode=gb&pid=10");
            Assert.Equal("uk", (string)oInfo["ccode"]);
            Assert.Equal("£", (string)oInfo["Symbol"]);
        }

        [Fact]
        public void SpecialProductsTakeTheRowsOwnSymbolInsteadOfTheCurrencyTables()
        {
            // Product 41 answers the row's own "GBP" instead of "£", and its fourth plan runs 36
            // months: 5.99×36 = 215.64.
            var oInfo = Get("PlanPrice?ccode=gb&pid=41");
            Assert.Equal("GBP", (string)oInfo["Symbol"]);
            AssertPlan(oInfo["plan"][3], 4, "Premium +", 36, 5.99, 215.64);
        }

        [Fact]
        public void PaddlePlanPriceAnswersOnlyActiveRowsAndUsdWhenTheRowHasNoSymbol()
        {
            // For this row Symbol comes back as the country code itself, while currency falls back
            // to "USD".
            var oInfo = Get("PaddlePlanPrice?ccode=us&pid=10");
            Assert.Equal("us", (string)oInfo["Symbol"]);
            Assert.Equal("USD", (string)oInfo["currency"]);
            // The response must still be an object, with plan null; a null body would make this
            // indexer throw.
            Assert.Null(Get("PaddlePlanPrice?ccode=de&pid=10")["plan"]);
        }

        [Fact]
        public void NoAddressNoCountryOrNoRowAnswersNoPrices()
        {
            // An empty ip yields a JSON null body. Every other no-price case yields an object with
            // zeroed prices.
            Assert.Null(Get("GetAPMPrice?ip="));
            AssertPrices(Get("GetAPMPrice?ip=127.0.0.1"), null, 0, 0, 0);
            var oFrance = Get("GetAPMPrice?ip=" + sFrance);
            Assert.Equal("France", (string)oFrance["Country"]);
            AssertPrices(oFrance, null, 0, 0, 0);
            // For this address the continent resolves but no country does, and the prices are
            // still zero.
            var oNoCountry = Get("GetAPMPrice?ip=2.16.8.8");
            Assert.Equal("Europe", (string)oNoCountry["Continet"]);
            AssertPrices(oNoCountry, null, 0, 0, 0);
            var oPrice = Get("FetchProdPrice?ip=" + sFrance + "&pid=8");
            Assert.Equal("France", (string)oPrice["country"]);
            Assert.Equal(0, (double)oPrice["actualPrice"]);
        }

        [Fact]
        public void FailuresAnswerAnErrorInsteadOfAnEmptyPrice()
        {
            // GetAsync is used directly because Get would throw on the error status. A non-numeric
            // pid must give a failure status, not a zeroed price.
            Assert.False(oClient.GetAsync("FetchProdPrice?ip=" + sUK + "&pid=abc").Result.IsSuccessStatusCode);
            Assert.False(oClient.GetAsync("FetchIPProdPrice?pid=abc").Result.IsSuccessStatusCode);
            Assert.False(oClient.GetAsync("PlanPrice?ccode=uk&pid=abc").Result.IsSuccessStatusCode);
            Assert.False(oClient.GetAsync("PaddlePlanPrice?ccode=uk&pid=abc").Result.IsSuccessStatusCode);
        }

        #endregion
    }
}
