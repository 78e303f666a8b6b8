/*
 * Runs two request and reply exchanges over the socket channel: downloading files and getting
 * share links for them. Each async method stores a fresh completion source and emits a request
 * tagged with a new GUID transaction id. The matching reply event, "FilesDownloaded" or
 * "LinksCreated", then completes whichever source is current. The reply's transaction id is read
 * but never compared, and there is only one pending source for each kind, so a new call replaces
 * the previous one. Because Emit waits for the connection, these async methods can block or throw
 * before they return their task.
 */
using System;
using Quobject.SocketIoClientDotNet.Client;
using System.Threading.Tasks;
using Quobject.EngineIoClientDotNet.ComponentEmitter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CoreShared2013.TorbeTix
{
    //////////////////////////////////////////////////////
    // This class is specialized for downloading files from
    // a server.
    public class FilesDownloader
        : SocketIO
    {
        /// <summary>
        /// Task source for the latest DownloadAsync call, replaced on each call.
        /// </summary>
        private TaskCompletionSource<String[]> m_tcs;

        /// <summary>
        /// Task source for the latest GetLinksAsync call; the result maps each share-view URL to a
        /// file name.
        /// </summary>
        private TaskCompletionSource<System.Collections.Generic.Dictionary<String, String>> m_tcsMap;

        public FilesDownloader(String serverUrlString, 
            String channelName)
            : base(serverUrlString, channelName)
        {
            // To subscribe two events on the File Downloader socket.
            On("FilesDownloaded", OnFilesDownLoaded);
            // The handlers are registered after the base constructor has already started the
            // socket.
            On("LinksCreated", OnShareLinksCreated);
        }

        // To generate asynchronous approach, two methods are suggested.
        public Task<String[]> DownloadAsync(String docsInfo)
        {
            // The source is set before sending, so a quick reply finds it. If the request throws,
            // the exception leaves this method and no task is returned.
            m_tcs = new TaskCompletionSource<System.String[]>();
            
            // Request downloading now.
            RequestDownload(docsInfo);

            return m_tcs.Task;
        }

        public Task<System.Collections.Generic.Dictionary<String, String>> GetLinksAsync(String docsInfo)
        {
            m_tcsMap = new TaskCompletionSource<System.Collections.Generic.Dictionary<String, String>>();

            // Request share links now.
            RequestShareLinks(docsInfo);

            return m_tcsMap.Task;
        }

        public void RequestDownload(String docsInfo)
        {

            var id = Guid.NewGuid();
            var idString = id.ToString();
            // docsInfo must be JSON, and it is parsed so it is embedded as structure rather than
            // as an escaped string.
            var dataParsed = JsonConvert.DeserializeObject(docsInfo);

            var prop = new
            {
                transactionId = idString,
                fileInfos = dataParsed
            };

            var ret = JsonConvert.SerializeObject(prop);
            // The round trip turns the anonymous object into a JObject, so the dynamic call below
            // binds at run time to the JObject overload of Emit.
            dynamic jData = JsonConvert.DeserializeObject(ret);

            this.Emit("DoDownload", jData);
        }


        void OnFilesDownLoaded(Object data)
        {
            dynamic dataParsed = JsonConvert.DeserializeObject(data.ToString());
            // Read but not matched against any sent id.
            String transId = dataParsed.transactionId;

            var filePaths = ((JArray)(dataParsed.filePaths)).ToObject<String[]>(); ;

            if (m_tcs != null)
            {
                // A second reply finds the source already completed and is ignored.
                m_tcs.TrySetResult(filePaths);
            }

        }

        public void RequestShareLinks(String docsInfo)
        {
            try
            {
                var id = Guid.NewGuid();
                var idString = id.ToString();
                // docsInfo is expected to be a JSON array of JSON strings, each describing an
                // object with an "id". For example, ["{\"id\":\"a\"}"] becomes fileList
                // {"a":{"id":"a"}}.
                dynamic dataParsed = JsonConvert.DeserializeObject(docsInfo);

                var fileList = new JObject();
                foreach (var d in dataParsed)
                {
                    dynamic jd = JsonConvert.DeserializeObject((String)d);
                    // JObject.Add throws on a repeated id, and the catch below then faults the
                    // links task.
                    fileList.Add((String)jd.id, jd);
                }

                var prop = new
                {
                    transactionId = idString,
                    fileInfos = fileList
                };

                var ret = JsonConvert.SerializeObject(prop);
                dynamic jData = JsonConvert.DeserializeObject(ret);

                this.Emit("DoGetShareLinks", jData);
            }
            catch (Exception e)
            {
                // Nothing was requested, so no reply will complete the links task.
                if (m_tcsMap != null)
                    m_tcsMap.TrySetException(e);
            }
        }

        void OnShareLinksCreated(Object data)
        {
            dynamic dataParsed = JsonConvert.DeserializeObject(data.ToString());
            String transId = dataParsed.transactionId;
            var links = ((JArray)(dataParsed.links)); ;

            // Keyed by URL, so when two links share a URL the first name seen is kept.
            var map = new System.Collections.Generic.Dictionary<String, String>();
            try
            {
                // An exception, such as one from a missing property, ends the loop silently, and
                // the pairs collected so far are still delivered.
                foreach(JObject link in links)
                {
                    var name = link.GetValue("name").ToString();
                    var url = link.GetValue("shareViewLink").ToString();

                    if(!map.ContainsKey(url))
                    {
                        map[url] = name;
                    }
                }
            }
            catch (Exception)
            {

            }

            if (m_tcsMap != null)
            {
                // TrySetResult makes a repeated reply harmless, since the first one wins.
                m_tcsMap.TrySetResult(map);
            }
        }
    }
}
