using CoreShared2013.BrowserUI;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace CoreShared2013.TorbeTix
{
    /*
    SessionService class keeping track of OTUI session(s) 
    */
    public class SessionService : TrayAppServiceBase
    {
        private Core _core;

        /// <summary>
        /// Instantiate SessionService class that manages sessions. 
        /// </summary>
        /// <param name="core"></param>
        public SessionService(Core core)
            : base(core.TrayApp)
        {
            _core = core;
        }

        private dynamic _sessionJson;
        private String _token;
        private string _clientId;

        //Whether the session is stored locally in this box or in the TrayApp.
        private bool _bLocalSessionStorage = false;

        /// <summary>
        /// Updates the initial copy of SessionService object after class is initiated.
        /// </summary>
        /// <returns></returns>
        protected async override Task<bool> OnInitAsyn()
        {
            // The session is read from the tray app only when local storage is on. Otherwise the
            // fields stay null and every getter falls back to its plain field or to null.
            if(_bLocalSessionStorage)
            {
                string sessionString = await base.TrayApp.GetSessionAsync();
                if(sessionString != null)
                {
                    _sessionJson = JsonConvert.DeserializeObject(sessionString);
                    // The stored user arrives as a JSON string nested inside the session JSON, so
                    // it is parsed a second time to make it a dynamic object.
                    _sessionJson.user = JsonConvert.DeserializeObject(_sessionJson.user.ToString());

                    //Update local session data.
                    Session = _sessionJson;
                }
                else
                {
                    Logger.Info("No active session available fron tray app yet.");
                }
            }

            // This method always reports success, whether or not a session was found.
            return true;
        }

        /// <summary>
        /// Using the app server request a login.
        /// Client signature is required to be passed with the request.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> LoginRemoteUI()
        {
            bool bRet = false;
            string domain = (Core.Instance().Config.ServerUrl + "/" + "api" + "/" + "v1" + "/" + "sessionService" + "/" + "login");

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("client", Core.getClientSignature(TrayAppServices.ClientName));

                // HTTP requests may sometimes fail, re-try.
                HttpResponseMessage response = null;
                try
                {
                    // There are at most five attempts. Only a thrown HttpRequestException or a 404
                    // leads to another try, after a 250 ms pause, so waits add up to at most 1250
                    // ms. Any other failure status ends the loop at once and returns false.
                    for (int i = 0; i < 5; i++)
                    {
                        bool isEx = false;
                        try
                        {
                            client.DefaultRequestHeaders.Referrer = new Uri("http://localhost:51617/portal/");
                            // The answer of an earlier attempt is released before it is replaced.
                            if (response != null)
                            {
                                response.Dispose();
                            }
                            response = await client.PostAsync(domain, new StringContent(""));
                        }
                        catch (HttpRequestException e)
                        {
                            Logger.Error(e.Message);
                            isEx = true;
                        }

                        // When isEx is true, response still holds the previous attempt's value or
                        // null, so isEx must be tested first.
                        if (!isEx && response.IsSuccessStatusCode)
                        {
                            bRet = true;
                            break;
                        }
                        else if (isEx || HttpStatusCode.NotFound == response.StatusCode)
                        {
                            // A DNS problem or a missing login service response (404) may happen
                            if (!isEx)
                            {
                                string exp = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                                Logger.Error(exp);
                            }

                            await Task.Delay(250);

                            continue;
                        }
                        else
                        {
                            //Log the exception
                            string exp = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            Logger.Error(exp);

                            break;
                        }
                    }
                }
                finally
                {
                    // The response held after the loop is disposed here; earlier ones were released
                    // as they were replaced.
                    if (response != null)
                    {
                        response.Dispose();
                    }
                }
            }
            return bRet;
        }

        /// <summary>
        /// Communicate with servers to retreive valid sessions.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CheckUpdateSessionAsync()
        {
            bool bRet = false;
            string domain = (Core.Instance().Config.ServerUrl + "/" + "api" + "/" + "v1" + "/" + "sessionService" + "/" + "checkUpdateSession");

            //Update the session.
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("client", Core.getClientSignature(TrayAppServices.ClientName));

                // HTTP requests may sometimes fail, re-try.
                // We're merely checking the OTUI login service so we're not destroying anything.
                HttpResponseMessage response = null;
                try
                {
                    // This loop has the same retry rules as LoginRemoteUI: five tries, with a 250
                    // ms pause only after an exception or a 404.
                    for (int i = 0; i < 5; i++)
                    {
                        bool isEx = false;
                        try
                        {
                            if (response != null)
                            {
                                response.Dispose();
                            }
                            response = await client.GetAsync(domain);
                        }
                        catch (HttpRequestException e)
                        {
                            Logger.Error(e.Message);
                            isEx = true;
                        }

                        if (!isEx && response.IsSuccessStatusCode)
                        {
                            bRet = true;
                            break;
                        }
                        else if (isEx || HttpStatusCode.NotFound == response.StatusCode)
                        {
                            // A DNS problem or a missing session service response (404) may happen
                            if (!isEx)
                            {
                                string exp = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                                Logger.Error(exp);
                            }

                            await Task.Delay(250);

                            continue;
                        }
                        else
                        {
                            //Log the exception
                            string exp = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            Logger.Error(exp);

                            break;
                        }
                    }
                }
                finally
                {
                    if (response != null)
                    {
                        response.Dispose();
                    }
                }
            }
            return bRet;
        
        }

        public dynamic Session
        {
            set
            {
                _sessionJson = value;
                // This expects the value's user member to hold JSON text, as OnInitAsyn prepares
                // it. A missing user member throws at runtime; null clears the session.
                if (_sessionJson != null)
                {
                    var user = JsonConvert.DeserializeObject(_sessionJson.user.ToString());
                    var userId = user.id;
                }
            }
        }

        /// <summary>
        /// Login User. Already logged on users, simply return true.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> Login()
        {
            // Already logged on users, simply return true.
            if (await CheckToken())
            {
                // CheckToken can throw on an unexpected status. In that case the login page is not
                // shown.
                return true;
            }

            //Start login dialog
            LoginPage loginPage = new LoginPage();
            return loginPage.Login() ? true : false;
        }

        /// <summary>
        /// Verify the session token with the server and refresh it.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CheckToken()
        {
            /** 
                Core assures that services are properly initialized otherwise 
                there is no point in verifying whether there is a session or a token. 
            */
            bool valid = await Core.Instance().Init(true);
            // If core initialization fails, no server call is made and false is returned.
            if (!valid)
            {
                return valid;
            }

            // When no session object is held, GetUserId returns null and the URL ends in
            // "/users/".
            string domain = (Core.Instance().Config.ServerUrl + "/" + "api" + "/" + "v1" + "/" + "users" + "/" + this.GetUserId());
            var client = new HttpClient();
            var token = GetToken();
            // The token is checked before any header is added. Without a token, false is returned
            // without contacting the server.
            if (token == null)
            {
                // no valid session i.e. token, logout
                client.Dispose();
                return false;
            }
            client.DefaultRequestHeaders.Add("Authorization", token);

            var OTClientID = GetOTClientID();
            client.DefaultRequestHeaders.Add("ot-client", OTClientID);    

            client.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.2; WOW64; Trident/6.0)");

            using (client)
            using(var response = await client.GetAsync(domain))
            {
                // On 200 the server must send an authorization header, because GetValues throws
                // when the header is absent. Its first value replaces the stored token.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    //Update session
                    IEnumerable<string> jwts = response.Headers.GetValues("authorization");
                    String jwt = jwts.FirstOrDefault();
                    UpdateToken(jwt);

                    valid = true;
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                {
                    // 401 and 403 mean the session is no longer valid. They return false so the
                    // caller can show the login page.
                    valid = false;
                }
                else
                {
                    //Anything else, we need to capture.
                    string exp = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // Any status other than 200, 401 or 403 is raised as an exception carrying the
                    // response body.
                    throw new Exception(exp);
                }
            }
            return valid;
        }

        public String GetToken()
        {
            // When a session object exists, its token always wins over _token, even if it is null.
            if (_sessionJson != null)
            {
                return (String)this._sessionJson.token;
            }

            return _token;
        }

        public void UpdateToken(String token)
        {
            if (_sessionJson != null)
            {
                // The session is rebuilt as a new JSON object with exactly these seven members,
                // which UpdateUser can still set. Any other member of the previous session object
                // is dropped.
                _sessionJson = JObject.FromObject(new
                {
                    rootId = _sessionJson.rootId,
                    clientId = _sessionJson.clientId,
                    token = token,
                    uri = _sessionJson.uri,
                    sessionId = _sessionJson.sessionId,
                    userId = _sessionJson.userId,
                    user = _sessionJson.user,
                });
            }

            // _token is kept in step so that it still holds the latest value if the session object
            // is later cleared.
            _token = token;
        }

        ///Root identifier of the OT Session Server Core that the client is connected to.
        public String GetRootID()
        {
            string rootId = null;
            if (_sessionJson != null)
            {
                // This is null when no session object is held.
                rootId = (String)this._sessionJson.rootId;
            }
            return rootId;
        }

        /// <summary>
        /// Get user deserialized dynamic object as json string.
        /// </summary>
        /// <returns></returns>
        public String GetUser()
        {
            string user = null;
            if (_sessionJson != null)
            {
                // Serializing returns the user as a JSON string, the same form UpdateUser accepts.
                user = JsonConvert.SerializeObject(this._sessionJson.user);
            }
            return user;
        }

        /// <summary>
        /// Get userId
        /// </summary>
        /// <returns></returns>
        public String GetUserId()
        {
            if (_sessionJson != null)
            {
                return (String)_sessionJson.userId;
            }

            return null;
        }

        /// <summary>
        /// Update user json object.
        /// </summary>
        /// <param name="user"></param>
        public void UpdateUser(string user)
        {
            if (_sessionJson != null)
            {
                // Without a session object, the new user is ignored and nothing is stored.
                _sessionJson.user = JsonConvert.DeserializeObject(user);
            }
        }

        public String GetOTClientID()
        {
            if (_sessionJson != null)
            {
                // When a session object exists, its clientId is returned and _clientId is ignored.
                return (String)_sessionJson.clientId;
            }

            return _clientId;
        }

        /// <summary>
        /// Update session with a cliend id.
        /// </summary>
        /// <param name="clientIdNew"></param>
        public void UpdateOTClientID(string clientIdNew)
        {
            if (_sessionJson != null)
            {
                // As in UpdateToken, the session object is replaced by one with the same seven
                // members, carrying only the new clientId.
                _sessionJson = JObject.FromObject(new
                {
                    rootId = _sessionJson.rootId,
                    clientId = clientIdNew,
                    token = _sessionJson.token,
                    uri = _sessionJson.uri,
                    sessionId = _sessionJson.sessionId,
                    userId = _sessionJson.userId,
                    user = _sessionJson.user,
                });
            }

            // The plain field is always set, so the id is kept even when no session object exists.
            _clientId = clientIdNew;
        }
    }
}
