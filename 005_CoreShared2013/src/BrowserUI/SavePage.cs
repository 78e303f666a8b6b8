/*
 * Runs the save dialog: a bridged web page picks a save option, which completes the caller's task,
 * saves the open document locally and uploads it. The companion then answers on the shared socket
 * with OKToSave or FileNameSave. Either answer swaps the open document for the latest path, echoes
 * the payload back as Finish and closes the dialog with OK.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using CoreShared2013.TorbeTix;
using Newtonsoft.Json.Linq;
using Quobject.SocketIoClientDotNet.Client;

namespace CoreShared2013.BrowserUI
{
    public class SavePage : BrowserWindow
    {
        SavePageBridge _SavePageBridge;
        /// <summary>
        /// Created per GetSaveFileOption call and completed once, by SaveFileCallBack with the
        /// chosen option or by OnClosed with null.
        /// </summary>
        TaskCompletionSource<object> _tcs;
        SocketIO _socket;
        IAppIntOperations _appInt;
        public string SaveOption
        {
            get;
            private set;
        }

        public SavePage(string uri, SocketIO socket, IAppIntOperations appInt)
        {
            _appInt = appInt;
            _socket = socket;
            bool bRes = false;
            // Invoke runs the body synchronously on the UI thread, so an exception thrown there
            // reaches the catch below and is only traced.
            bRes = _socket.On("OKToSave", (dynamic data) =>
            {
                try
                {
                    this.Invoke(new Action(() =>
                    {
                        String tempPath = data.tempPath;
                        String currPath = data.latestPath;
                        System.Diagnostics.Trace.WriteLine("--------> TempPath: " + tempPath);
                        System.Diagnostics.Trace.WriteLine("--------> latestPath: " + currPath);
                        String currFilePath = _appInt.GetFilePath();
                        _appInt.CloseFile();
                        // The document is closed before the check, so a copy that was saved under
                        // the temp location can be deleted before the latest path is opened in its
                        // place.
                        if (currFilePath.Contains(tempPath))
                        {
                            File.Delete(currFilePath);
                        }
                        _appInt.OpenFile(currPath);

                        // The companion's payload is sent back unchanged as Finish, with an added
                        // "action" field set to "Save".
                        JObject obj = JObject.Parse(data.ToString());
                        obj.Add("action", "Save");
                        _socket.Emit("Finish", obj);
                    }));
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e.Message);
                }
                // Runs even after a failure, so the dialog always closes with OK once an answer
                // arrives.
                this.BeginInvoke(new Action(() => DialogResult = DialogResult.OK));
            });
            // Follows exactly the same steps as the OKToSave handler.
            bRes = _socket.On("FileNameSave", (dynamic data) =>
            {
                try
                {
                    this.Invoke(new Action(() =>
                    {
                        String tempPath = data.tempPath;
                        String currPath = data.latestPath;
                        System.Diagnostics.Trace.WriteLine("--------> TempPath: " + tempPath);
                        System.Diagnostics.Trace.WriteLine("--------> latestPath: " + currPath);
                        String currFilePath = _appInt.GetFilePath();
                        _appInt.CloseFile();
                        if (currFilePath.Contains(tempPath))
                        {
                            File.Delete(currFilePath);
                        }
                        _appInt.OpenFile(currPath);

                        JObject obj = JObject.Parse(data.ToString());
                        obj.Add("action", "Save");
                        _socket.Emit("Finish", obj);
                    }));
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e.Message);
                }
                this.BeginInvoke(new Action(() => DialogResult = DialogResult.OK));
            });
            Uri = new Uri(uri);
            // OnFailed is handed to the bridge's script callback, and the save option the page
            // reports is routed to SaveFileCallBack.
            _SavePageBridge = new SavePageBridge(Browser, uri, OnFailed);
            AddPageBridge(_SavePageBridge);
            _SavePageBridge.SaveOptionHandler += SaveFileCallBack;


        }

        /// <summary>
        /// ShowDialog blocks until the window closes, so the task's result comes either from the
        /// page's save option or from OnClosed as null.
        /// </summary>
        public Task<object> GetSaveFileOption(string fileName, string ext, string filePath, IWin32Window parentWnd = null)
        {
            _SavePageBridge.CurrentFilePath = filePath;
            _tcs = new TaskCompletionSource<object>();
            ShowDialog(parentWnd);
            return _tcs.Task;
        }

        async void SaveFileCallBack(object saveOption)
        {
            // Clearing the field afterwards stops OnClosed from setting a second result on the
            // same task.
            if (_tcs != null)
                _tcs.SetResult(saveOption);
            _tcs = null;

            // The document is saved (in place, or into the temp folder when it is new) and handed
            // to the companion with the page's save option; the companion then answers OKToSave.
            _appInt.SaveFile(Path.GetTempPath());
            await Core.Instance().UploadFile(_appInt.GetFilePath(), saveOption);
        }


        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Closing without a choice completes a pending task with null so an awaiting caller is
            // not left waiting.
            if (_tcs != null && !_tcs.Task.IsCompleted)
                _tcs.SetResult(null);
        }
    }
}
