/*
 * Script-visible callback for the save page that adds a name check run before upload.
 */
using CoreShared2013.TorbeTix;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using Newtonsoft.Json.Linq;

namespace CoreShared2013.BrowserUI
{
    /// <summary>
    /// ComVisible lets the browser's script call this object as its ObjectForScripting.
    /// </summary>
    [ComVisible(true)]
    public class SavePageCallback : PageCallback
    {


        public SavePageCallback(Action<object> action) : base(action){

        }

        public SavePageCallback(Action<object> action, Action<object> actionFailed) : base(action, actionFailed)
        {

        }

        /// <summary>
        /// Returns true only when the lookup reports NotFound, so no document by that name exists.
        /// Any other status gives false. An exception leaves the default of true. The wait pumps
        /// window messages every 10 ms to keep the UI responsive while it blocks.
        /// </summary>
        public bool UploadCheck(object parentID, object fileName)
        {
            bool retval = true;
            try
            {
                Task<HttpStatusCode> t = Core.Instance().DocService.FindDocByNameAsync(parentID as string, fileName as string);

                while (!t.IsCompleted)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                if (t.Result == HttpStatusCode.NotFound)
                {
                    retval = true;
                }
                else
                {
                    retval = false;
                }
            }
            catch (Exception)
            {

            }
            return retval;
        }

    }
}
