/*
 * Resolves the URLs the add-in needs from a TrayAppServices instance. InitAsyn must complete
 * before the URL properties are useful: it polls the service for the core server URL and, once one
 * arrives, fetches each relative path. The public URL properties then join ServerUrl, taken from
 * the tray app service, with those paths; CoreServerUrl is stored separately and is not used in
 * them.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System;
using System.Diagnostics;

namespace CoreShared2013.TorbeTix
{
    public class Config
    {
        private TrayAppServices _trayAppSvc = null;

        /// <summary>
        /// Null until InitAsyn has stored a service; concatenating null with a path then yields
        /// just the path.
        /// </summary>
        public string ServerUrl
        {
            get 
            {
                if (this._trayAppSvc != null)
                {
                    return this._trayAppSvc.TrayAppServerUrl;
                }
                else
                {
                    return null;
                }
            }
        }


        private string _coreServerUrl = null;
        public string CoreServerUrl
        {
            get 
            {
                // Null is turned into an empty string, so readers never see null, even before
                // initialization.
                if (this._coreServerUrl == null)
                {
                    this._coreServerUrl = "";
                }
                return this._coreServerUrl;
            }
            protected set
            {
                this._coreServerUrl = value;
            }
        }


        private bool _bInit = false;
        public async Task<bool> InitAsyn(TrayAppServices svc)
        {
            // A second call returns true immediately without contacting the service again.
            if (this._bInit == false)
            {
                this._trayAppSvc = svc;
                string serverUrl = null;
                // Polls up to 20 times with 500 ms pauses, giving the core server about ten
                // seconds to report its URL; the paths are fetched only after it does.
                for (int i = 0; i < 20; i++)
                {
                    serverUrl = await svc.GetServerUrlAsync();
                    if (serverUrl != null)
                    {
                        this.CoreServerUrl = serverUrl;
                        this.SigninPath = await svc.GetSigninUrlAsync();
                        this.OpenFilePath = await svc.GetOpenFileUrlAsync();
                        // Assigning SaveFileUrl stores into _saveFilePath, because its setter
                        // takes a path while its getter returns ServerUrl plus that path.
                        this.SaveFileUrl = await svc.GetSaveFileUrlAsync();
                        this.LandingPagePath = await svc.GetOutlookLandingPageUrlAsync();
                        this._bInit = true;
                        break;
                    }
                    else
                    {
                        await Task.Delay(500);
                    }
                }
            }
            else
            {
                return true;
            }
            if (this._bInit == true)
            {
                System.Diagnostics.Trace.WriteLine(">>> Config.InitAsyn completed successfully");
            }
            else
            {
                System.Diagnostics.Trace.WriteLine(">>> Config.InitAsyn failed miserably");
            }
            // Returns true on success and on failure alike; the outcome shows only in the trace
            // output and in whether the paths were set.
            return true;
        }

        private string _signinPath = null;
        protected string SigninPath { get { return this._signinPath; } set { this._signinPath = value; } }

        private string _openFilePath = null;
        protected string OpenFilePath { get { return this._openFilePath; } set { this._openFilePath = value; } }

        private string _saveFilePath = null;
        protected string SaveFilePath { get { return this._saveFilePath; } }

        private string _landingPagePath = null;
        protected string LandingPagePath { 
            get
            {
                Trace.WriteLine("---> LandingPagePath: " + this._landingPagePath);
                return this._landingPagePath;
            }
            set 
            { 
                this._landingPagePath = value; 
            } 
        }


        public string LoginURI { get { 
            string uri = this.ServerUrl + this.SigninPath;
            return (uri);
        } }

        public string OpenFileUrl { get {
            string uri = this.ServerUrl + this.OpenFilePath;
            return (uri);
        } }

        public string SaveFileUrl { 
            get {
                string uri = this.ServerUrl + this.SaveFilePath;
                return (uri);
            }
            set {
                this._saveFilePath = value;
            }
        }

        public string LandingPageUrl { get {
                string uri = this.ServerUrl + this.LandingPagePath;
                Trace.WriteLine("---> LandingPageUrl: " + uri);
                return (uri);
            }
        }

        public string OutlookLandingPageUrl
        {
            get
            {
                string uri = this.LandingPageUrl + "?outlookPlugin=true";
                Trace.WriteLine("---> OutlookLandingPageUrl: " + uri);
                return (uri);
            }
        }
    }
}
