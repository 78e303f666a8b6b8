using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using System.Net;
using System.Threading.Tasks;
using CoreShared2013.TorbeTix;

namespace CoreShared2013.BrowserUI
{
    [ComVisible(true)]
    public class UploadPageCallback : PageCallback
    {
        public UploadPageCallback(Action<object> action) : base(action) { }

        /// <summary>
        /// Returns true when no document with this name exists under the parent, meaning the upload
        /// may proceed; any exception also yields true.
        /// </summary>
        public bool UploadCheck(object parentID,
            object fileName)
        {
            bool bRes = true;

            try
            {
                var task = Core.Instance().DocService.FindDocByNameAsync(parentID as string, fileName as string);

                // Pumps window messages while polling every 10 ms so the UI stays responsive,
                // until the task has completed, faulted or been cancelled.
                while (!task.IsCompleted)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }

                // A faulted or cancelled task throws on Result, which the catch turns into true.
                if (task.Result == HttpStatusCode.NotFound)
                {
                    bRes = true;
                }
                else
                {
                    bRes = false;
                }              
            }
            catch (Exception)
            {
            }

            return bRes;
        }
    }
}
