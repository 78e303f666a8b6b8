/*
 * Runs a tray-app service's one-time asynchronous setup through an overridable hook, remembering
 * success so later calls skip it.
 */
using System;
using System.Threading.Tasks;
using NLog;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using System.Net.NetworkInformation;

namespace CoreShared2013.TorbeTix
{
    public class TrayAppServiceBase
    {
        public TrayAppServices TrayApp { get; protected set; }

        private bool _bInit = false;
        public TrayAppServiceBase(TrayAppServices trayApp)
        {
            this.TrayApp = trayApp;
        }   
        /// <summary>
        /// Returns true at once after a successful setup; otherwise awaits the hook and returns its
        /// result.
        /// </summary>
        public async Task<bool>  InitAsyn()
        {
            if(this._bInit)
            {
                return true;
            }
            var bolRet = await OnInitAsyn();
            // Set only when setup succeeds, so a failed setup is tried again on the next call.
            this._bInit = bolRet;
            return bolRet;
        }

        /// <summary>
        /// The base hook reports failure, so a subclass that doesn't override it is never counted
        /// as initialized.
        /// </summary>
        protected virtual  async Task<bool> OnInitAsyn()
        {
            return false;
        }
    }
}
