/*
 * Wraps a remote market, betting and account service behind async methods. Each method builds a
 * request URL from the base address fixed in the constructor and sends a GET, POST or PUT, with
 * any payload serialized to JSON by Newtonsoft.Json. It then deserializes the JSON reply into an
 * entity type. getApiUrl decides whether a route sits under the "MainJson.svc/" service segment or
 * directly under the root used by the "api/..." routes. createClient makes a new HttpClient for
 * each call and attaches globals.user.PrivateKey as an X-Authentication header, so the
 * authenticated calls rely on globals.user having been filled after a login. Many methods set
 * globals.user to null when the server answers with a "SESSION_INVALID" message, which removes the
 * header from every client created afterwards.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using DataTypes;
using System.Net;
using DataTypes.Entities;
using Xamarin.Forms;
using ObdeRix.Classes;

namespace ObdeRix
{
    /// <summary>
    /// Its only per-instance state is the base url and debugMode, both set in the constructor.
    /// Request state lives in locals, and the session lives in the shared globals.user, so separate
    /// instances share one login.
    /// </summary>
    public class BookApi
    {

        // DEBUG STATE
        public bool debugMode = false;

        /// <summary>
        /// Resolves the exchange id to a base address once and appends "/" so route names can be
        /// concatenated directly. globals.IsDubai and the debug flag are read only here, so
        /// changing either later does not move an existing instance to another address.
        /// </summary>
        public BookApi(string exchangeId, bool DebugMode = false)
        {
            // This assignment must come before the lookup on the next line, because that lookup
            // reads the debugMode field rather than the DebugMode parameter.
            this.debugMode = DebugMode;
            this.url = ObdeRix.Classes.ExchangeSelector.GetExchangeUrl(exchangeId, debugMode, globals.IsDubai) + "/";
        }

        /// <summary>
        /// Returns a new client for a single request, with the session header attached when a user
        /// is logged in. Every method except UserLogin gets its client here.
        /// </summary>
        private HttpClient createClient()
        {
            String proxyHost = "";
            int proxyPort = 0;
            HttpClient client;
            if (String.IsNullOrEmpty(proxyHost))
            {
                client = new HttpClient();
            }
            else
            {
                client = new HttpClient(new HttpClientHandler
                {
                    Proxy = new WebProxy(new Uri(string.Format("http://{0}:{1}", proxyHost, proxyPort))),
                    UseProxy = true
                });
            }

            // The header is added only while globals.user is set. A client created before
            // globals.user is cleared keeps the old header, but clients created after the clearing
            // go out without it.
            if (globals.user != null)
                client.DefaultRequestHeaders.Add("X-Authentication", globals.user.PrivateKey);

            return client;
        }

        /// <summary>
        /// Read only by GetClientExchange, which places it as a path segment of the clientexchange
        /// route.
        /// </summary>
        public string userApiKey = "YOUR_API_KEY";
        /// <summary>
        /// Base address ending in "/", set once by the constructor. GetClientExchange declares a
        /// local with the same name, but getApiUrl always reads this field.
        /// </summary>
        private string url = "";
        /// <summary>
        /// Service segment placed between the base address and the route name for routes such as
        /// "getSports" or "UserLogin".
        /// </summary>
        private string urlExtension = "MainJson.svc/";

        /// <summary>
        /// With url "base/", passing true gives "base/MainJson.svc/" and passing false gives
        /// "base/". Callers then append a route name with no leading slash.
        /// </summary>
        private string getApiUrl(bool withExtension)
        {
            if (withExtension)
            {
                return url + urlExtension;
            }
            else
            {
                return url;
            }
        }

        /// <summary>
        /// Posts the report range as a JSON body to the GetCompleteLedger route and returns the
        /// ledger items. The result stays null on an error status, on a reply that cannot be
        /// parsed, or on a transport exception, because the catch block discards them all.
        /// </summary>
        public async System.Threading.Tasks.Task<List<LedgerItem>> GetCompleteLedger(ReportRange range)
        {
            List<LedgerItem> ledger = null;
            var client = createClient();            
            var path = String.Format("{0}{1}", getApiUrl(true), "GetCompleteLedger");

            var content = new StringContent(JsonConvert.SerializeObject(range), System.Text.Encoding.UTF8, "application/json");            
            try
            {
                var response = await client.PostAsync(path, content);

                if (response.IsSuccessStatusCode)
                {
                    // The body is read with .Result after the status check. Any exception raised
                    // while reading or parsing falls into the catch below, and the method then
                    // returns null.
                    var result = response.Content.ReadAsStringAsync().Result;
                    ledger = JsonConvert.DeserializeObject<List<LedgerItem>>(result);

                }
                else
                {
                    // An error reply is parsed as an ApiException. If the body cannot be parsed,
                    // the resulting exception is also swallowed by the outer catch, so the caller
                    // only ever sees null.
                    ApiException exception = JsonConvert.DeserializeObject<ApiException>(response.Content.ReadAsStringAsync().Result);
                    if (exception?.message == "SESSION_INVALID")
                    {
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return ledger;
        }

        /// <summary>
        /// The market id is appended as the last path segment, so id "42" requests
        /// "MainJson.svc/GetClientBets/42". Any failure, including an exception, leaves the result
        /// null.
        /// </summary>
        public async System.Threading.Tasks.Task<List<ClientBet>> GetClientBets(string marketId)
        {
            List<ClientBet> clientBets = null;
            var client = createClient();
            var path = String.Format("{0}{1}/{2}", getApiUrl(true), "GetClientBets", marketId);

            try
            {
                var response = await client.GetAsync(path);

                if (response.IsSuccessStatusCode)
                {
                    var result = response.Content.ReadAsStringAsync().Result;
                    clientBets = JsonConvert.DeserializeObject<List<ClientBet>>(result);
                }
                else
                {
                    ApiException exception = JsonConvert.DeserializeObject<ApiException>(response.Content.ReadAsStringAsync().Result);
                    if (exception?.message == "SESSION_INVALID")
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                
            }
            return clientBets;

        }

        /// <summary>
        /// Asks the service which exchange a username belongs to. It uses the bare root, so no
        /// service segment is added, and the answer is a single JSON string.
        /// </summary>
        public async Task<string> GetClientExchange(string username)
        {
            var exchangeId = "";
            var client = createClient();

            // The API key goes in the path and the username, escaped, in the query string.
            string path = String.Format("api/users/clientexchange/{0}?username={1}", userApiKey, Uri.EscapeDataString(username));

            // This local url shadows the field of the same name. The route is built from
            // getApiUrl(false), so it lands directly under the base address.
            var url = String.Format("{0}{1}", getApiUrl(false), path);

            // The request body is empty but still labelled as JSON. Everything the server needs
            // travels in the path and the query string.
            var content = new StringContent("", System.Text.Encoding.UTF8, "application/json");
            try
            {
                var response = await client.PostAsync(url, content);

                if (response.IsSuccessStatusCode)
                {
                    var result = response.Content.ReadAsStringAsync().Result;
                    // The reply is a JSON-encoded string, so a body of "\"3\"" decodes to 3.
                    exchangeId = JsonConvert.DeserializeObject<string>(result);
                }
            }
            catch (Exception ex)
            {
            }


            // Falls back to exchange "1" whenever the answer is null or empty. This covers an
            // error status, a transport exception and a parse failure, since all three leave
            // exchangeId as "".
            if (string.IsNullOrEmpty(exchangeId)) exchangeId = "1";
            return exchangeId;
        }

        /// <summary>
        /// Sends the credentials and device details and returns the parsed BetterInfo, or null when
        /// the status is not success, the body cannot be parsed, or the request throws.
        /// </summary>
        public async System.Threading.Tasks.Task<BetterInfo> UserLogin(String username, string password)
        {
            BetterInfo better = null;

            // Uses a plain client instead of createClient, so no X-Authentication header is sent,
            // even if globals.user still holds an earlier session.
            HttpClient client = new HttpClient();

            // timezone
            var timezone = new DateTimeOffset(DateTime.Now);
            // timezone ended

            var obj = new UserLoginObject();
            obj.Username = username;
            obj.Password = password;
            obj.SoftwareId = globals.clientApp;
            obj.DeviceId = globals.DeviceID;
            // TotalHours is fractional and taken from the device clock at call time. UTC+5:30
            // gives 5.5 and UTC-3 gives -3.
            obj.TimezoneOffset = timezone.Offset.TotalHours;

            var path = String.Format("{0}{1}", getApiUrl(true), "UserLogin");

            var content = new StringContent(JsonConvert.SerializeObject(obj), System.Text.Encoding.UTF8, "application/json");
            try
            {
                var response = await client.PostAsync(path, content);

                if (response.IsSuccessStatusCode)
                {
                    // The inner try keeps a parse failure from reaching the outer catch. Both
                    // paths end with better still null.
                    try
                    {
                        var result = response.Content.ReadAsStringAsync().Result;
                        better = JsonConvert.DeserializeObject<BetterInfo>(result);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return better;
        }

        #region Wallet
        /// <summary>
        /// To Get User Client Balance
        /// </summary>
        /// <param name="marketId"></param>
        /// <returns></returns>
        public async Task<WalletInfo> GetWallet(string marketId)
        {
            // Starts from a new WalletInfo, so an error status or an exception returns an empty
            // wallet rather than null. Only a successful reply replaces it.
            WalletInfo wallet = new WalletInfo();
            HttpClient client = createClient();

            // The market id is appended after "GetWallet/" with no escaping, so it must already be
            // safe to use as a path segment.
            var clientRequest = getApiUrl(true) + "GetWallet/" + marketId;
            try
            {
                var response = await client.GetAsync(clientRequest);
                if (response.IsSuccessStatusCode)
                {
                    var resultString = response.Content.ReadAsStringAsync().Result;
                    wallet = JsonConvert.DeserializeObject<WalletInfo>(resultString);
                }
            }
            catch(Exception ex)
            {
                
            }
            return wallet;
        }
        #endregion

        #region Navigation Service

        public async System.Threading.Tasks.Task<Announcement> GetNews()
        {
            // Starts from an empty Announcement, so an error status or any exception, which the
            // bare catch swallows, still returns a non-null object.
            Announcement news = new Announcement();
            HttpClient client = createClient();

            var clientRequest = getApiUrl(true) + "getAnnouncement" ;

            try
            {
                var response = await client.GetAsync(clientRequest);
                if (response.IsSuccessStatusCode)
                {
                    var resultString = response.Content.ReadAsStringAsync().Result;
                    news = JsonConvert.DeserializeObject<Announcement>(resultString);
                }
            }
            catch
            {

            }
            return news;
        }

        /// <summary>
        /// Lists the top-level navigation entries. The GET is awaited outside any try, so a
        /// transport exception reaches the caller, while a parse failure is handled below.
        /// </summary>
        public async System.Threading.Tasks.Task<List<NavigationEntry>> GetSports()
        {
            var items = new List<NavigationEntry>();
            HttpClient client = createClient();
            var clientRequest = getApiUrl(true) + "getSports";

            var response = await client.GetAsync(clientRequest);
            if (response.IsSuccessStatusCode)
            {
                // Declared outside the try so that the catch can reuse the same text as an error
                // reply.
                var resultString = string.Empty;
                try
                {
                    resultString = response.Content.ReadAsStringAsync().Result;
                    items = JsonConvert.DeserializeObject<List<NavigationEntry>>(resultString);
                }
                catch (Exception)
                {
                    // When the body does not parse as a list, it is tried as an ApiException. A
                    // SESSION_INVALID message logs the user out by clearing globals.user. If this
                    // second parse also fails, that exception leaves the catch and reaches the
                    // caller. An error status skips all of this and returns an empty list.
                    ApiException exception = JsonConvert.DeserializeObject<ApiException>(resultString);
                    if (exception?.message == "SESSION_INVALID")
                    {
                        globals.user = null;
                    }
                }

            }
            return items;
        }

        /// <summary>
        /// Lists the entries below one sport entry, identified by navEntry.id. The device's current
        /// UTC offset is sent as a further path segment.
        /// </summary>
        public async System.Threading.Tasks.Task<List<NavigationEntry>> GetSport(NavigationEntry navEntry)
        {

            // timezone
            var timezone = new DateTimeOffset(DateTime.Now);
            // timezone ended

            var items = new List<NavigationEntry>();
            HttpClient client = createClient();
            // e.g. id 4 at UTC+5:30 gives "getSport/4/5.5". The double is formatted with the
            // invariant culture.
            var clientRequest = getApiUrl(true) + "getSport/" + navEntry.id + "/" + timezone.Offset.TotalHours.ToString(System.Globalization.CultureInfo.InvariantCulture);

            // A transport exception from this call reaches the caller. An error status or a parse
            // failure instead returns the empty list created above.
            var response = await client.GetAsync(clientRequest);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    var resultString = response.Content.ReadAsStringAsync().Result;
                    items = JsonConvert.DeserializeObject<List<NavigationEntry>>(resultString);
                }
                catch (Exception ex)
                {
                    //error
                }
            }
            return items;

        }
        /// <summary>
        /// Lists the entries below an event, using the same pattern as GetSport but without the
        /// offset segment. The result is empty, not null, when the status is not success or the
        /// body cannot be parsed.
        /// </summary>
        public async System.Threading.Tasks.Task<List<NavigationEntry>> GetEvent(NavigationEntry navEntry)
        {
            var items = new List<NavigationEntry>();
            HttpClient client = createClient();
            var clientRequest = getApiUrl(true) + "getEvent/" + navEntry.id;
            var response = await client.GetAsync(clientRequest);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    var resultString = response.Content.ReadAsStringAsync().Result;
                    items = JsonConvert.DeserializeObject<List<NavigationEntry>>(resultString);
                }
                catch (Exception ex)
                {
                    //error
                }
            }
            return items;
        }
        /// <summary>
        /// Lists the entries below a group. navEntry.id is appended as is, and an error status or a
        /// parse failure returns an empty list.
        /// </summary>
        public async System.Threading.Tasks.Task<List<NavigationEntry>> GetGroup(NavigationEntry navEntry)
        {
            var items = new List<NavigationEntry>();
            HttpClient client = createClient();
            var clientRequest = getApiUrl(true) + "getGroup/" + navEntry.id;
            var response = await client.GetAsync(clientRequest);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    var resultString = response.Content.ReadAsStringAsync().Result;
                    items = JsonConvert.DeserializeObject<List<NavigationEntry>>(resultString);
                }
                catch (Exception ex)
                {
                    //error
                }
            }
            return items;
        }
        /// <summary>
        /// Lists the entries below a race. The failure handling matches GetEvent and GetGroup: the
        /// list is empty on error, and transport exceptions propagate.
        /// </summary>
        public async System.Threading.Tasks.Task<List<NavigationEntry>> GetRace(NavigationEntry navEntry)
        {
            var items = new List<NavigationEntry>();
            HttpClient client = createClient();

            var clientRequest = getApiUrl(true) + "getRace/" + navEntry.id;

            var response = await client.GetAsync(clientRequest);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    var resultString = response.Content.ReadAsStringAsync().Result;
                    items = JsonConvert.DeserializeObject<List<NavigationEntry>>(resultString);
                }
                catch (Exception ex)
                {
                    //error
                }
            }
            return items;
        }

        /// <summary>
        /// Fetches one market catalogue. MenuPath is concatenated without escaping, so any "/"
        /// inside it becomes extra path segments. The result is null on any failure.
        /// </summary>
        public async Task<MarketCatalogueL> GetMarket(string MarketId, string MenuPath)
        {
            MarketCatalogueL marketCatalog = null;
            HttpClient client = createClient();
            var clientRequest = getApiUrl(true) + "getMarket/" + MarketId + "/" + MenuPath;
            try
            {
                var response = await client.GetAsync(clientRequest);
                if (response.IsSuccessStatusCode)
                {
                    var resultString = response.Content.ReadAsStringAsync().Result;
                    marketCatalog = JsonConvert.DeserializeObject<MarketCatalogueL>(resultString);
                }
            }
            catch (Exception ex)
            {

            }

            return marketCatalog;
        }

        /// <summary>
        /// Fetches the prices and state for one market id. The reply is decoded twice, and on an
        /// error reply SESSION_INVALID logs the user out.
        /// </summary>
        public async Task<List<MarketBook>> GetMarketBook(string MarketId)
        {
            List<MarketBook> marketBooks = null;
            HttpClient client = createClient();

            var clientRequest = getApiUrl(true) + "getMarketBook/" + MarketId;
            try
            {
                var response = await client.GetAsync(clientRequest);

                if (response.IsSuccessStatusCode)
                {

                    // The body is a JSON string whose content is itself JSON. For example,
                    // "\"[{...}]\"" first unwraps to "[{...}]" and only then parses as the list. A
                    // single decode here would fail.
                    var resultMain = response.Content.ReadAsStringAsync().Result;
                    var resultString = JsonConvert.DeserializeObject<string>(resultMain);
                    marketBooks = JsonConvert.DeserializeObject<List<MarketBook>>(resultString);
                }
                else
                {
                    ApiException exception = JsonConvert.DeserializeObject<ApiException>(response.Content.ReadAsStringAsync().Result);
                    if (exception?.message == "SESSION_INVALID")
                    {
                        // Clearing the shared user ends the session for the whole app. Every later
                        // createClient call omits the header until a new login sets globals.user
                        // again.
                        globals.user = null;
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return marketBooks;
        }

        /// <summary>
        /// Posts a MarketBookRequest and decodes the reply once, straight into
        /// MarketBookResponseExt. The overload taking a list of ids instead calls a different route
        /// and unwraps its reply twice.
        /// </summary>
        public async System.Threading.Tasks.Task<ObdeRix.Classes.MarketBookResponseExt> ListMarketBooks(MarketBookRequest marketRequest)
        {
            ObdeRix.Classes.MarketBookResponseExt marketBooks = null;
            var client = createClient();

            var path = String.Format("{0}{1}", getApiUrl(true), "listMarketBooks");

            var content = new StringContent(JsonConvert.SerializeObject(marketRequest), System.Text.Encoding.UTF8, "application/json");
            try
            {
                var response = await client.PostAsync(path, content);

                if (response.IsSuccessStatusCode)
                {
                    var resultMain = response.Content.ReadAsStringAsync().Result;
                    marketBooks = JsonConvert.DeserializeObject<ObdeRix.Classes.MarketBookResponseExt>(resultMain);

                }
                else
                {
                    ApiException exception = JsonConvert.DeserializeObject<ApiException>(response.Content.ReadAsStringAsync().Result);
                    if (exception?.message == "SESSION_INVALID")
                    {
                        globals.user = null;
                    }
                }
            }
            catch (Exception ex)
            {
                
            }

            return marketBooks;
        }

        /// <summary>
        /// Posts a JSON array of market ids, such as ["1","2"], to "api/markets/list" under the
        /// bare root. Like GetMarketBook, it unwraps a JSON string before parsing the catalogue
        /// list.
        /// </summary>
        public async System.Threading.Tasks.Task<List<MarketCatalogue>> ListMarkets(List<string> marketIds)
        {
            List<MarketCatalogue> markets = null;
            var client = createClient();

            var path = String.Format("{0}{1}", getApiUrl(false), "api/markets/list");
            var content = new StringContent(JsonConvert.SerializeObject(marketIds), System.Text.Encoding.UTF8, "application/json");
            try
            {
                var response = await client.PostAsync(path, content);

                if (response.IsSuccessStatusCode)
                {
                    var resultMain = response.Content.ReadAsStringAsync().Result;
                    resultMain = JsonConvert.DeserializeObject<string>(resultMain);
                    markets = JsonConvert.DeserializeObject<List<MarketCatalogue>>(resultMain);

                }
                else
                {
                    ApiException exception = JsonConvert.DeserializeObject<ApiException>(response.Content.ReadAsStringAsync().Result);
                    if (exception?.message == "SESSION_INVALID")
                    {
                        globals.user = null;
                    }
                }
            }
            catch (Exception ex)
            {
                
            }

            return markets;
        }
        #endregion

        #region Trade

        /// <summary>
        /// Places one order and, unlike most calls here, reports failure by throwing rather than
        /// returning null. A successful reply is returned as the parsed PlaceInstructionReport.
        /// </summary>
        public async Task<PlaceInstructionReport> PlaceOrder(ExchangePlaceInstruction betInstruction)
        {
            PlaceInstructionReport report = null;

            var client = createClient();
            var path = String.Format("{0}{1}", getApiUrl(true), "NGPlaceSingleOrder");

            var content = new StringContent(JsonConvert.SerializeObject(betInstruction), System.Text.Encoding.UTF8, "application/json");
            try
            {
                var response = await client.PostAsync(path, content);

                if (response.IsSuccessStatusCode)
                {
                    var result = response.Content.ReadAsStringAsync().Result;                    
                    report = JsonConvert.DeserializeObject<PlaceInstructionReport>(result);
                }
                else
                {    
                    // The error body's message becomes the exception text. That exception is
                    // caught just below and wrapped again like any other failure.
                    ApiException exception = JsonConvert.DeserializeObject<ApiException>(response.Content.ReadAsStringAsync().Result);
                    throw new Exception(exception.message);
                }
            }
            catch (Exception ex1)
            {
                // Every failure, whether an error reply, a transport error or a parse error,
                // reaches the caller as a plain Exception that carries only the message text, not
                // the original type or stack.
                throw new Exception(ex1.Message);
            }

            return report;
        }

        /// <summary>
        /// Returns the matched and unmatched bets for one market, with the id as a path segment.
        /// Any failure returns null.
        /// </summary>
        public async Task<MatchUnMatchBets> GetMarketBets(string marketId)
        {
            MatchUnMatchBets bets = null;
            var client = createClient();
            var path = String.Format("{0}{1}/{2}", getApiUrl(true), "GetMatchUnMatchBets", marketId);

            try
            {
                var response = await client.GetAsync(path);

                if (response.IsSuccessStatusCode)
                {
                    var resultString = response.Content.ReadAsStringAsync().Result;
                    bets = JsonConvert.DeserializeObject<MatchUnMatchBets>(resultString);
                }
            }
            catch (Exception exp)
            {
               
            }
            return bets;
        }

        /// <summary>
        /// Takes integer ids, unlike the string ids used elsewhere, and posts them as a JSON array
        /// such as [1,2]. The reply is decoded once, and null is returned on any failure.
        /// </summary>
        public async Task<MatchUnMatchBets> listMarketBets(List<int> marketIds)
        {
            MatchUnMatchBets bets = null;
            var client = createClient();
            var path = String.Format("{0}{1}", getApiUrl(true), "ListMatchUnMatchBets");
            var content = new StringContent(JsonConvert.SerializeObject(marketIds), System.Text.Encoding.UTF8, "application/json");
            try
            {
                var response = await client.PostAsync(path, content);

                if (response.IsSuccessStatusCode)
                {
                    var resultString = response.Content.ReadAsStringAsync().Result;
                    bets = JsonConvert.DeserializeObject<MatchUnMatchBets>(resultString);
                }
            }
            catch (Exception exp)
            {
                
            }
            return bets;
        }

        /// <summary>
        /// Cancels orders in one market. The market id goes in the path and the cancel instructions
        /// go in the JSON body as an array. The report is null when the status is not success or
        /// when anything throws.
        /// </summary>
        public async Task<CancelExecutionReport> CancelOrders(string marketId, List<CancelInstruction> cancelInstruction)
        {

            CancelExecutionReport report = null;
            var client = createClient();
            var path = String.Format("{0}{1}/{2}", getApiUrl(true), "NGCancelBets", marketId);

            var content = new StringContent(JsonConvert.SerializeObject(cancelInstruction), System.Text.Encoding.UTF8, "application/json");
            try
            {
                var response = await client.PostAsync(path, content);

                if (response.IsSuccessStatusCode)
                {
                    var resultString = response.Content.ReadAsStringAsync().Result;                    
                    report = JsonConvert.DeserializeObject<CancelExecutionReport>(resultString);
                }
            }
            catch(Exception exp)
            {
                
            }
            return report;
        }

        #endregion

        #region Positions

        /// <summary>
        /// Returns liabilities grouped by market. The list is empty rather than null on failure,
        /// and a transport exception reaches the caller.
        /// </summary>
        public async System.Threading.Tasks.Task<List<MarketWiseLiabilities>> GetAllBets()
        {
            var items = new List<MarketWiseLiabilities>();
            HttpClient client = createClient();
            var clientRequest = getApiUrl(true) + "GetMarketWiseLiabilities";

            var response = await client.GetAsync(clientRequest);
            if (response.IsSuccessStatusCode)
            {
                // On success, a body that cannot be parsed is swallowed here and leaves the empty
                // list in place.
                var resultString = string.Empty;
                try
                {
                    resultString = response.Content.ReadAsStringAsync().Result;
                    items = JsonConvert.DeserializeObject<List<MarketWiseLiabilities>>(resultString);
                }
                catch (Exception)
                {

                }

            }
           else
            {
                // This error parse sits outside any try, so an error body that is not valid JSON
                // throws to the caller. A SESSION_INVALID message clears globals.user.
                ApiException exception = JsonConvert.DeserializeObject<ApiException>(response.Content.ReadAsStringAsync().Result);
                if (exception?.message == "SESSION_INVALID")
                {
                    globals.user = null;
                }
            }
            return items;
        }

        #endregion

        #region Risk Management

        /// <summary>
        /// Returns the server's bool only for a successful, parseable reply. An error status or a
        /// bad body gives false, while a transport exception propagates.
        /// </summary>
        public async Task<bool> HasMarketPermission(string marketId)
        {
            var client = createClient();
            var clientRequest = getApiUrl(true) + "HasMarketPermission/" + marketId;

            var response = await client.GetAsync(clientRequest);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    return JsonConvert.DeserializeObject<bool>(response.Content.ReadAsStringAsync().Result);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Posts market ids to "api/markets/line/position" under the bare root. The reply is
        /// decoded once, and any failure returns null.
        /// </summary>
        public async System.Threading.Tasks.Task<List<MarketScoreLine>> lineMarketsPosition(List<string> marketIds)
        {
            List<MarketScoreLine> markets = null;
            var client = createClient();

            var path = String.Format("{0}{1}", getApiUrl(false), "api/markets/line/position");
            var content = new StringContent(JsonConvert.SerializeObject(marketIds), System.Text.Encoding.UTF8, "application/json");
            try
            {
                var response = await client.PostAsync(path, content);

                if (response.IsSuccessStatusCode)
                {
                    var resultMain = response.Content.ReadAsStringAsync().Result;
                    markets = JsonConvert.DeserializeObject<List<MarketScoreLine>>(resultMain);

                }
                else
                {
                    ApiException exception = JsonConvert.DeserializeObject<ApiException>(response.Content.ReadAsStringAsync().Result);
                    if (exception?.message == "SESSION_INVALID")
                    {
                        globals.user = null;
                    }
                }
            }
            catch (Exception ex)
            {
                
            }

            return markets;
        }

        #endregion

        #region RCP

        /// <summary>
        /// Returns true only when a successful reply parses to true. The false default stands for
        /// an error status, and a parse failure is checked for SESSION_INVALID.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> RCPEnabledForSystem(string systemId)
        {
            var enabled = false;
            HttpClient client = createClient();
            var clientRequest = getApiUrl(true) + "isRcpEnabledForSystem/" + systemId;

            var response = await client.GetAsync(clientRequest);
            if (response.IsSuccessStatusCode)
            {
                var resultString = string.Empty;
                try
                {
                    resultString = response.Content.ReadAsStringAsync().Result;
                    enabled = JsonConvert.DeserializeObject<bool>(resultString);
                }
                catch (Exception)
                {
                    ApiException exception = JsonConvert.DeserializeObject<ApiException>(resultString);
                    if (exception?.message == "SESSION_INVALID")
                    {
                        globals.user = null;
                    }
                }

            }
            return enabled;
        }

        /// <summary>
        /// Sends the same login object that UserLogin builds, but through createClient, so the
        /// session header is included when present. The target is the bare-root route
        /// "api/rcp/tabs".
        /// </summary>
        public async System.Threading.Tasks.Task<List<ShareHolderTabViewRights>> RCPViewTabs(String username, string password)
        {
            // timezone
            var timezone = new DateTimeOffset(DateTime.Now);
            var obj = new UserLoginObject();
            obj.Username = username;
            obj.Password = password;
            obj.SoftwareId = globals.clientApp;
            obj.DeviceId = globals.DeviceID;
            // Fractional hours from the local clock at call time, for example 5.5 for UTC+5:30.
            obj.TimezoneOffset = timezone.Offset.TotalHours;

            List<ShareHolderTabViewRights> tabs = null;
            
            var client = createClient();
            var path = String.Format("{0}{1}", getApiUrl(false), "api/rcp/tabs");

            var content = new StringContent(JsonConvert.SerializeObject(obj), System.Text.Encoding.UTF8, "application/json");
            try
            {
                var response = await client.PostAsync(path, content);
                if (response.IsSuccessStatusCode)
                {
                    var result = response.Content.ReadAsStringAsync().Result;
                    tabs = JsonConvert.DeserializeObject<List<ShareHolderTabViewRights>>(result);
                }
                else
                {
                    ApiException exception = JsonConvert.DeserializeObject<ApiException>(response.Content.ReadAsStringAsync().Result);
                    if (exception?.message == "SESSION_INVALID")
                    {
                        globals.user = null;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return tabs;

        }

        /// <summary>
        /// Lists users from "api/rcp/users". The list stays empty when the status is not success or
        /// the body is an error reply.
        /// </summary>
        public async System.Threading.Tasks.Task<List<SHUsersList>> RCPUsers()
        {
            var items = new List<SHUsersList>();
            HttpClient client = createClient();
            var clientRequest = getApiUrl(false) + "api/rcp/users";

            var response = await client.GetAsync(clientRequest);
            if (response.IsSuccessStatusCode)
            {
                var resultString = string.Empty;
                try
                {
                    resultString = response.Content.ReadAsStringAsync().Result;
                    items = JsonConvert.DeserializeObject<List<SHUsersList>>(resultString);
                }
                catch (Exception)
                {
                    ApiException exception = JsonConvert.DeserializeObject<ApiException>(resultString);
                    if (exception?.message == "SESSION_INVALID")
                    {
                        globals.user = null;
                    }
                }

            }
            return items;
        }

        /// <summary>
        /// Fetches one profile by user id. It starts from a new UserProfile, so failure returns an
        /// empty profile rather than null.
        /// </summary>
        public async System.Threading.Tasks.Task<UserProfile> RcpGetUser(string userId)
        {
            var profile = new UserProfile();
            HttpClient client = createClient();
            var clientRequest = getApiUrl(false) + "api/rcp/users/" + userId;

            var response = await client.GetAsync(clientRequest);
            if (response.IsSuccessStatusCode)
            {
                var resultString = string.Empty;
                try
                {
                    resultString = response.Content.ReadAsStringAsync().Result;
                    profile = JsonConvert.DeserializeObject<UserProfile>(resultString);
                }
                catch (Exception)
                {
                    ApiException exception = JsonConvert.DeserializeObject<ApiException>(resultString);
                    if (exception?.message == "SESSION_INVALID")
                    {
                        globals.user = null;
                    }
                }

            }
            return profile;
        }
        /// <summary>
        /// Returns the balance figures for a user as nullable doubles, in the order the server
        /// sends them. The list is empty on failure.
        /// </summary>
        public async System.Threading.Tasks.Task<List<double?>> RcpUserBalance(string userId)
        {
            var items = new List<double?>();
            HttpClient client = createClient();

            var clientRequest = getApiUrl(false) + "api/rcp/users/balance/" + userId;

            var response = await client.GetAsync(clientRequest);
            if (response.IsSuccessStatusCode)
            {
                var resultString = string.Empty;
                try
                {
                    resultString = response.Content.ReadAsStringAsync().Result;
                    items = JsonConvert.DeserializeObject<List<double?>>(resultString);
                }
                catch (Exception)
                {
                    ApiException exception = JsonConvert.DeserializeObject<ApiException>(resultString);
                    if (exception?.message == "SESSION_INVALID")
                    {
                        globals.user = null;
                    }
                }

            }
            return items;
        }
        /// <summary>
        /// Starts at 0, so an error status returns 0. A successful body of null yields null, which
        /// lets callers tell "no balance" apart from a failed call.
        /// </summary>
        public async System.Threading.Tasks.Task<double?> RcpDebitAccountBalance(string masterId)
        {
            double? balance = 0;
            HttpClient client = createClient();

            var clientRequest = getApiUrl(false) + "api/rcp/balance/" + masterId;

            var response = await client.GetAsync(clientRequest);
            if (response.IsSuccessStatusCode)
            {
                var resultString = string.Empty;
                try
                {
                    resultString = response.Content.ReadAsStringAsync().Result;
                    balance = JsonConvert.DeserializeObject<double?>(resultString);
                }
                catch (Exception ex)
                {
                    ApiException exception = JsonConvert.DeserializeObject<ApiException>(resultString);
                    if (exception?.message == "SESSION_INVALID")
                    {
                        globals.user = null;
                    }
                }

            }
            return balance;
        }

        /// <summary>
        /// Sends the profile with PUT to the user's route and parses the reply as a list of
        /// nullable doubles. The list is empty when the status is not success.
        /// </summary>
        public async System.Threading.Tasks.Task<List<double?>> RcpUpdateUser(string userId, UserProfile user)
        {
            var items = new List<double?>();
            HttpClient client = createClient();
            var content = new StringContent(JsonConvert.SerializeObject(user), System.Text.Encoding.UTF8, "application/json");

            var clientRequest = getApiUrl(false) + "api/rcp/users/" + userId;

            // PutAsync is awaited outside any try, so a transport failure reaches the caller
            // instead of returning the empty list.
            var response = await client.PutAsync(clientRequest, content);
            if (response.IsSuccessStatusCode)
            {
                var resultString = string.Empty;
                try
                {
                    resultString = response.Content.ReadAsStringAsync().Result;
                    items = JsonConvert.DeserializeObject<List<double?>>(resultString);
                }
                catch (Exception)
                {
                    ApiException exception = JsonConvert.DeserializeObject<ApiException>(resultString);
                    if (exception?.message == "SESSION_INVALID")
                    {
                        globals.user = null;
                    }
                }

            }
            return items;
        }

        /// <summary>
        /// Posts the instruction to the deposit route. The result is true only when the server
        /// replies with a JSON true, and false on an error status or an unparseable body.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> RcpHawalaPlus(HawalaInstruction hawalaInstruction)
        {
            var result = false;
            HttpClient client = createClient();

            var content = new StringContent(JsonConvert.SerializeObject(hawalaInstruction), System.Text.Encoding.UTF8, "application/json");

            var clientRequest = getApiUrl(false) + "api/rcp/balance/deposit";

            var response = await client.PostAsync(clientRequest, content);
            if (response.IsSuccessStatusCode)
            {
                var resultString = string.Empty;
                try
                {
                    resultString = response.Content.ReadAsStringAsync().Result;
                    result = JsonConvert.DeserializeObject<bool>(resultString);
                }
                catch (Exception)
                {
                    ApiException exception = JsonConvert.DeserializeObject<ApiException>(resultString);
                    if (exception?.message == "SESSION_INVALID")
                    {
                        globals.user = null;
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// Mirror of RcpHawalaPlus that targets the withdraw route. It has the same
        /// true-only-on-explicit-true result and the same SESSION_INVALID handling.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> RcpHawalaMinus(HawalaInstruction hawalaInstruction)
        {
            var result = false;
            HttpClient client = createClient();

            var content = new StringContent(JsonConvert.SerializeObject(hawalaInstruction), System.Text.Encoding.UTF8, "application/json");

            var clientRequest = getApiUrl(false) + "api/rcp/balance/withdraw";

            var response = await client.PostAsync(clientRequest, content);
            if (response.IsSuccessStatusCode)
            {
                var resultString = string.Empty;
                try
                {
                    resultString = response.Content.ReadAsStringAsync().Result;
                    result = JsonConvert.DeserializeObject<bool>(resultString);
                }
                catch (Exception)
                {
                    ApiException exception = JsonConvert.DeserializeObject<ApiException>(resultString);
                    if (exception?.message == "SESSION_INVALID")
                    {
                        globals.user = null;
                    }
                }

            }
            return result;
        }

        #endregion

        #region Flashview
        /// <summary>
        /// Fetches the highlighted markets, each as a MarketCatalogueL. The reply is decoded once,
        /// and null is returned on any failure.
        /// </summary>
        public async System.Threading.Tasks.Task<List<MarketCatalogueL>> ListHighlights()
        {
            List<MarketCatalogueL> markets = null;
            var client = createClient();
            var path = String.Format("{0}{1}", getApiUrl(true), "getSportHighlightMarkets");

            try
            {
                var response = await client.GetAsync(path);

                if (response.IsSuccessStatusCode)
                {
                    var resultMain = response.Content.ReadAsStringAsync().Result;
                    markets = JsonConvert.DeserializeObject<List<MarketCatalogueL>>(resultMain);

                }
                else
                {
                    ApiException exception = JsonConvert.DeserializeObject<ApiException>(response.Content.ReadAsStringAsync().Result);
                    if (exception?.message == "SESSION_INVALID")
                    {
                        globals.user = null;
                    }
                }
            }
            catch(Exception ex)
            {
                
            }

            return markets;
        }
        /// <summary>
        /// Overload of ListMarketBooks chosen by its list-of-ids parameter. It posts the ids to
        /// getMarketPrices and, like GetMarketBook, unwraps a JSON string before parsing the list.
        /// </summary>
        public async System.Threading.Tasks.Task<List<MarketBook>> ListMarketBooks(List<string> marketIds)
        {
            List<MarketBook> books = null;
            var client = createClient();
            var path = String.Format("{0}{1}", getApiUrl(true), "getMarketPrices");
            var content = new StringContent(JsonConvert.SerializeObject(marketIds), System.Text.Encoding.UTF8, "application/json");
            try
            {
                var response = await client.PostAsync(path, content);

                if (response.IsSuccessStatusCode)
                {
                    var resultMain = response.Content.ReadAsStringAsync().Result;
                    // The first decode turns the quoted JSON text into plain JSON. For example,
                    // "\"[]\"" becomes "[]", which then parses as an empty list.
                    resultMain = JsonConvert.DeserializeObject<string>(resultMain);
                    books = JsonConvert.DeserializeObject<List<MarketBook>>(resultMain);

                }
                else
                {
                    ApiException exception = JsonConvert.DeserializeObject<ApiException>(response.Content.ReadAsStringAsync().Result);
                    if (exception?.message == "SESSION_INVALID")
                    {
                        globals.user = null;
                    }
                }
            }
            catch (Exception ex)
            {
                
            }

            return books;
        }
        #endregion
    }
}
