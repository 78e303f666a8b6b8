/*
 * Shows a browser dialog for uploading a list of local files, with the upload itself driven over a
 * socket connection to a local service. When the service emits "OKToUpload" with a parent id and
 * transaction id, the handler builds one JSON entry per file on the UI thread and emits
 * "UploadFiles". When the service emits "UploadComplete", the dialog's DialogResult is set to OK.
 * Separately, the page bridge passes save-option values from the page script to
 * UploadFileCallBack, which completes any pending task source.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;

using System.Threading.Tasks;


namespace CoreShared2013.BrowserUI
{
    public class UploadPage : BrowserWindow
    {

       
        private UploadPageBridge _UploadPageBridge;
        /// <summary>
        /// Pending awaiter for the next save option; null when nothing waits, and cleared after
        /// each completion.
        /// </summary>
        TaskCompletionSource<object> _tcs = null;

        private SocketIO _socket;

        /// <summary>
        /// UploadPage, attach js file 
        /// </summary>
        public UploadPage(string uri, List<string> filePaths)
        {
            bool bRes = false;

            _socket = new SocketIO("http://localhost:51617", "officeService");

            bRes = _socket.On("OKToUpload", (data) => {
                try
                {
                    // Socket events may arrive off the UI thread, and Invoke runs this block on
                    // the form's thread and waits for it, so an exception thrown inside reaches
                    // the catch below.
                    this.Invoke((Action)(() =>
                    {
                        string parentId = ((dynamic)data).parentId;
                        string transactId = ((dynamic)data).transactionId;

                        // now prepear post file
                        JArray filesArray = new JArray();

                        // Example: the path C:\docs\report.docx yields one entry with FileName
                        // "report.docx", Id 0 and MetaData.ParentId set to the received parent id.
                        foreach (var filePath in filePaths)
                        {
                            JObject fileListInfo = new JObject();
                            fileListInfo.Add("FileType", 0);
                            fileListInfo.Add("Id", 0);
                            fileListInfo.Add("FilePath", filePath);
                            fileListInfo.Add("FileName", Path.GetFileName(filePath));
                            fileListInfo.Add("CollisionStrategy", "none");

                            var metaData = new JObject();
                            metaData.Add("ParentId", parentId);
                            fileListInfo.Add("MetaData", metaData);

                            filesArray.Add(fileListInfo);
                        };

                        JObject uploadMessage = new JObject();
                        // FileArray holds the array serialized to a JSON string rather than a
                        // nested array, so the emitted value is text containing JSON.
                        uploadMessage.Add("FileArray", JsonConvert.SerializeObject(filesArray));

                        bRes = _socket.Emit("UploadFiles", uploadMessage, null);
                    }));
                 
                }catch(Exception e)
                {
                    Trace.WriteLine(e.Message);
                }
            });

           bRes = _socket.On("UploadComplete", (results) =>
             {
                 // BeginInvoke queues the change on the UI thread without blocking the socket's
                 // callback.
                 this.BeginInvoke(new Action(() => DialogResult = DialogResult.OK));
             });

           Uri = new System.Uri(uri);

           _UploadPageBridge = new UploadPageBridge(Browser, uri);

           AddPageBridge(_UploadPageBridge);
           // Save options reported by the page script reach UploadFileCallBack through this
           // subscription.
           _UploadPageBridge.SaveOptionHandler += UploadFileCallBack;
        }
       

        private void UploadFileCallBack(object saveOption)
        {
        
            // A task source accepts SetResult only once, so it is cleared afterwards and later
            // callbacks without a new source are ignored.
            if (_tcs != null)
            {
                _tcs.SetResult(saveOption);
            }

            _tcs = null;
        }

        /// <summary>
        /// The socket was opened for this dialog, so it is closed with it.
        /// </summary>
        protected override void Cleanup()
        {
            _socket.Dispose();
        }

    }
}
