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
    public class TrapAppServiceBase
    {
        public TrayAppServices TrayApp { get; protected set; }

        private bool _bInit = false;
        public TrapAppServiceBase(TrayAppServices trayApp)
        {
            this.TrayApp = trayApp;
        }   
        public async Task<bool>  InitAsyn()
        {
            if(this._bInit)
            {
                return true;
            }
            var bolRet = await OnInitAsyn();
            // Set even when setup returns false, so failed setup is never retried and later calls
            // report true.
            this._bInit = true;
            return bolRet;
        }

        /// <summary>
        /// Default reports failure; derived services override this with their setup.
        /// </summary>
        protected virtual  async Task<bool> OnInitAsyn()
        {
            return false;
        }
    }
}
