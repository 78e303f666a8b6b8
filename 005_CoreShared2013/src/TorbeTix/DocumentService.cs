/*
 * Downloads documents from a document server into the temp directory, uploads local files to it as
 * multipart forms, and looks up a file name inside a folder. A download first fetches the
 * document's JSON details through GetDocumentInfo for its name. It then clears any same-named temp
 * file and fetches the contents from a URI that BuildDocUri builds with the session token in the
 * query string. Uploads take a JSON save-option string whose saveFileName, node.node.id and
 * overwriteFlag fields become form parts. PostFileAsync sends the form itself and returns the
 * whole response, while PostAFileAsync collects headers and fields and hands them to
 * PostMultipartFormDataRequest, which returns only a status code. The download path uses the
 * session and config given to the constructor, whereas the upload and lookup methods read the
 * server URL and session from Core.Instance().
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace CoreShared2013.TorbeTix
{
    public class DocumentService
    {
        #region Declarations
        /// <summary>
        /// Selects which of the two URI shapes BuildDocUri produces: Content for the document's
        /// bytes, Info for its JSON details.
        /// </summary>
        public enum DocRequest
        {
            Content = 0,
            Info = 1,
        }

        /// <summary>
        /// Supplies the token for every URI built by BuildDocUri; the upload and lookup methods
        /// ignore it and read Core.Instance().SessionService instead.
        /// </summary>
        private SessionService _sessionService;
        /// <summary>
        /// Read only through GetBaseUri, so it affects the download and info requests but not
        /// uploads or name lookups.
        /// </summary>
        private Config _config;
        /// <summary>
        /// Replacing the session here changes the token used by later download and info URIs only.
        /// </summary>
        public SessionService SessionSvc
        {
            get { return _sessionService; }
            set { _sessionService = value; }
        }

        #endregion Declarations

        #region Constructors
        /// <summary>
        /// Service to access documents
        /// </summary>
        /// <param name="sessionsvc">for current session</param>
        /// <param name="config">containing base uri</param>
        public DocumentService(SessionService sessionsvc, Config config)
        {
            // Neither argument is checked for null; a null config or session shows up as an
            // exception when a document URI is first built.
            this._sessionService = sessionsvc;
            this._config = config;
        }
        #endregion Constructors

        #region GetDocument
        /// <summary>
        /// local function to get base uri from config
        /// </summary>
        /// <returns></returns>
        private string GetBaseUri()
        {
            // BuildDocUri appends the document id directly to this string with no separator added,
            // so a ServerUrl ending in a slash and id 42 give a path ending in .../42/contents.
            return _config.ServerUrl;
        }

        /// <summary>
        /// local function to get token from session
        /// </summary>
        /// <returns></returns>
        private string GetAuthorizationToken()
        {
            // A null token would throw NullReferenceException at StartsWith below.
            string token = _sessionService.GetToken();
            // The query-string form needs the bare token, so "Bearer abc" becomes "abc"; the match
            // is case-sensitive, so "bearer abc" is kept whole, and a token without the prefix
            // passes unchanged.
            if (token.StartsWith("Bearer "))
            {
                token = token.Substring("Bearer ".Length);
            }
            return token;
        }

        /// <summary>
        /// method to build a document request uri
        /// </summary>
        /// <param name="docID">for a document retrieval</param>
        /// <param name="requestType">enumerated request type = content or info for docID</param>
        /// <returns>a request uri for the document based on type requested</returns>
        private Uri BuildDocUri(string docID, DocRequest requestType)
        {
            string uri = string.Empty;
            // Content appends "/contents" after the id and Info uses the bare id; both pass the
            // token as the access_token query parameter.
            if (requestType == DocRequest.Content)
            {
                uri = GetBaseUri() + docID + "/contents?access_token=" + GetAuthorizationToken();
            }
            else if (requestType == DocRequest.Info)
            {
                uri = GetBaseUri() + docID + "?access_token=" + GetAuthorizationToken();
            }

            Uri uriResult;
            try
            {
                // The Uri constructor rejects relative or malformed strings, for example a
                // ServerUrl without a scheme, with UriFormatException, handled below.
                uriResult = new Uri(uri);
            }
            catch (Exception ex)
            {
                // The failure is both logged and shown in a modal message box, and null is
                // returned so GetDocumentInfo and GetDocumentContent stop without sending a
                // request.
                Logger.Error(ex.Message + " Failed to create document query: " + GetBaseUri() + docID);
                System.Windows.Forms.MessageBox.Show(ex.Message, "Failed to create document query: " + uri);
                return null;
            }
            return uriResult;
        }

        /// <summary>
        /// Downloads a document and saves its tempt path
        /// </summary>
        /// <param name="docIDApi">for document to be downloaded</param>
        /// <returns>the tempt path of the downloaded document</returns>
        public async Task<string> GetDocumentContent(string docIDApi)
        {
            string fileName = string.Empty;
            dynamic result = null;
            char[] invalid = null;
            string downloadToPath = null;
            Uri uriDownload;
            WebClient webClient;

            // Document details are fetched first because the saved file name comes from their
            // "name" field; a failed info request, or details without a name, return null and no
            // download is tried.
            result = await GetDocumentInfo(docIDApi);
            fileName = null;
            if (result == null || result.name == null)
            {
                return null;
            }
            if (result.name != null)
            {
                fileName = result.name;
            }

            // remove invalid path characters
            invalid = System.IO.Path.GetInvalidFileNameChars();
            foreach (char invalidChar in invalid)
            {
                // Each invalid character becomes a space, so "a/b.docx" is saved as "a b.docx".
                if (fileName.Contains(invalidChar))
                {
                    fileName = fileName.Replace(invalidChar, ' ');
                }
            }

            //check if file exists at the temp directory
            downloadToPath = System.IO.Path.GetTempPath() + fileName;
            // Documents whose cleaned names match share one temp path, so a later download
            // replaces the earlier file; a file held open elsewhere makes Move throw, and that
            // exception is not caught here and reaches the caller.
            if (File.Exists(downloadToPath))
            {
                string tempPath = System.IO.Path.GetTempPath() + System.IO.Path.GetRandomFileName();
                File.Move(downloadToPath, tempPath);
                File.Delete(tempPath);
            }

            // The content URI is built only after the old temp file is cleared, so a null URI here
            // returns null with any older copy already removed.
            uriDownload = BuildDocUri(docIDApi, DocRequest.Content);
            if (uriDownload == null)
            {
                return null;
            }

            webClient = new WebClient();
            webClient.Headers.Add("User-Agent", "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.2; WOW64; Trident/6.0)");
            try
            {
                // HTTP and network errors, such as a 404 surfacing as WebException, are shown in a
                // message box and the method returns null instead of a path.
                await webClient.DownloadFileTaskAsync(uriDownload, downloadToPath);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Failed to downdload to " + downloadToPath);
                return null;
            }
            return downloadToPath;
        }

        /// <summary>
        /// POST an existing file to the server
        /// </summary>
        /// <param name="filePath">path of file to be post</param>
        /// <param name="saveOption">submission object for name conflict resolution information and parent folder</param>
        /// <returns></returns>
        public async Task<HttpResponseMessage> PostFileAsync(string filePath, string saveOption)
        {
            string uri;

            try
            {
                // The documents endpoint is appended to the server URL from the Core singleton,
                // not from _config, and no progress handler is passed on.
                uri = Core.Instance().Config.ServerUrl + "/api/v1/documents";
                return await PostFileAsync(uri, filePath, saveOption, null);
            }
            catch (Exception ex)
            {
                // A bare throw rethrows with the original stack trace, so callers see the
                // exception unchanged.
                throw;
            }
        }

        /// <summary>
        /// Post a document to server
        /// </summary>
        /// <param name="uri"> of the post location</param>
        /// <param name="filePath">path of the file to be posted</param>
        /// <param name="saveOption">json options for submission</param>
        /// <param name="changedHandler">event handler for upload in progress</param>
        /// <returns name="HttpResponseMessage"></returns>
        public async Task<HttpResponseMessage> PostFileAsync(string uri, string filePath, string saveOption, UploadProgressChangedEventHandler changedHandler)
        {
            SessionService sessionService;
            string token, OTClientId, saveFileName, parentId;
            MultipartFormDataContent content = null;
            HttpClient httpClient = null;
            HttpResponseMessage response;
            bool conflictInfo;

            try
            {
                // Session values come from Core.Instance(), so a session set through SessionSvc
                // has no effect on uploads.
                sessionService = Core.Instance().SessionService;

                httpClient = new HttpClient();

                // A header without a value (no session token) is sent empty rather than refused.
                token = sessionService.GetToken();
                // The stored token is sent as-is, including any "Bearer " prefix, unlike the
                // stripped form GetAuthorizationToken puts into download URIs.
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", token);

                OTClientId = sessionService.GetOTClientID();
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("ot-client", OTClientId);

                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.2; WOW64; Trident/6.0)");

                // The boundary ends in the current tick count in hexadecimal, so it changes from
                // one call to the next.
                content = new MultipartFormDataContent("---------------------------" + DateTime.Now.Ticks.ToString("x"));

                // saveOption must be JSON, and invalid JSON throws before any request; for example
                // {"saveFileName":"a.docx","node":{"node":{"id":"17"}},"overwriteFlag":true} sends
                // parentId 17, a file part named a.docx and collisionStrategy overwrite.
                dynamic submission = JsonConvert.DeserializeObject(saveOption);
                saveFileName = submission.saveFileName;
                parentId = null;
                // Both levels are checked, so a missing node or node.node leaves parentId null and
                // the parentId part is simply omitted instead of throwing.
                if (submission.node != null && submission.node.node != null)
                {
                    parentId = submission.node.node.id;
                }
                if (parentId != null)
                {
                    content.Add(new StringContent(parentId), "parentId");
                }

                // A missing or locked file throws here after the parentId part has been added, and
                // the finally block still disposes the partly built content.
                FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                StreamContent filestreamContent = new StreamContent(fileStream);
                // The part is named "file" and its disposition filename is saveFileName, so the
                // server receives the chosen name, not the local file's name.
                content.Add(filestreamContent, "file", saveFileName);
                filestreamContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                conflictInfo = false;
                // The dynamic value is converted to bool at runtime, so a missing overwriteFlag
                // (null) throws, and false leaves collisionStrategy out of the form.
                conflictInfo = submission.overwriteFlag;
                if (conflictInfo)
                {
                    content.Add(new StringContent("overwrite"), "collisionStrategy");
                }

                //
                // post the file
                httpClient.DefaultRequestHeaders.Referrer = new Uri("http://localhost:51617/portal/");
                // PostAsync buffers the response body by default, so the returned response stays
                // readable after the client is disposed in finally; non-success codes are
                // returned, not thrown.
                response = await httpClient.PostAsync(uri, content);

                return response;
            }
            catch(Exception ex)
            {
                throw;
            }
            finally
            {
                // release the content, with the file it reads, and the client
                if (content != null) content.Dispose();
                if (httpClient != null) httpClient.Dispose();
            }
        }

        /// <summary>
        /// Fetches the document's details with the token in the query string and returns them
        /// parsed by Json.NET as a dynamic object, or null when the URI cannot be built or the
        /// download fails; GetDocumentContent reads its name field.
        /// </summary>
        public async Task<object> GetDocumentInfo(string docIDApi)
        {
            Uri uriDownload;
            WebClient webClient;
            string response = string.Empty;
            string documentInfo = null;

            try
            {
                uriDownload = BuildDocUri(docIDApi, DocRequest.Info);
                if (uriDownload == null)
                {
                    return null;
                }

                webClient = new WebClient();
                webClient.Headers.Add("User-Agent", "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.2; WOW64; Trident/6.0)");

                try
                {
                    response = await webClient.DownloadStringTaskAsync(uriDownload);
                    documentInfo = response;
                }
                catch (Exception ex)
                {
                    // Download errors are logged without being rethrown, leaving documentInfo null
                    // so null is returned; GetLeftPart(UriPartial.Path) drops the query string, so
                    // the logged address carries no token.
                    Logger.Error(ex.Message + " Failed to download from " + uriDownload.GetLeftPart(UriPartial.Path));
                }

                dynamic json = null;

                if (documentInfo != null)
                {
                    // Malformed JSON in a successful response throws here and is rethrown to the
                    // caller, unlike a failed download, which yields null.
                    json = JsonConvert.DeserializeObject(documentInfo);
                }
                return json;
            }
            catch(Exception ex)
            {
                throw;
            }
        }
        #endregion GetDocument

        #region PostDocument

        // Handle addition of web headers and POST data
        public async Task<HttpStatusCode> PostAFileAsync(string filePath, string saveOption)
        {
            string uri;

            try
            {
                // Same endpoint as PostFileAsync, but only the status code comes back, and non-OK
                // answers become exceptions in PostMultipartFormDataRequest.
                uri = Core.Instance().Config.ServerUrl + "/api/v1/documents";
                return await PostAFileAsync(uri, filePath, saveOption);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<HttpStatusCode> PostAFileAsync(string uri, string filePath, string saveOption)
        {
            // The same form fields as PostFileAsync are collected into name/value collections, so
            // PostMultipartFormDataRequest can send them without knowing about sessions or save
            // options.
            NameValueCollection headerData = new NameValueCollection();
            SessionService sessionService;
            string token;
            string OTClientId;
            NameValueCollection formData = new NameValueCollection();
            dynamic submission;
            string saveFileName;
            string parentId;
            bool conflictInfo;
            List<FileDescription> files;
            FileDescription fileDescription;
            HttpStatusCode status = HttpStatusCode.Unused;

            try
            {
                sessionService = Core.Instance().SessionService;

                token = sessionService.GetToken();
                OTClientId = sessionService.GetOTClientID();
                headerData.Add("Authorization", token);
                headerData.Add("ot-client", OTClientId);

                submission = JsonConvert.DeserializeObject(saveOption);
                saveFileName = submission.saveFileName;
                parentId = null;
                if (submission.node != null && submission.node.node != null)
                {
                    parentId = submission.node.node.id;
                }
                if (parentId != null)
                {
                    formData.Add("parentId", parentId);
                }

                conflictInfo = false;
                // As in PostFileAsync, a missing overwriteFlag throws on conversion to bool, and
                // only true adds collisionStrategy.
                conflictInfo = submission.overwriteFlag;
                if (conflictInfo)
                {
                    formData.Add("collisionStrategy", "overwrite");
                }

                // A single file is sent, named at the server by saveFileName and typed as generic
                // binary data.
                files = new List<FileDescription>();
                fileDescription = new FileDescription
                {
                    FilePath = filePath,
                    FileNameAtServer = saveFileName,
                    ContentType = "application/octet-stream"
                };
                files.Add(fileDescription);

                //
                // post the file
                status = await PostMultipartFormDataRequest(uri, files, formData, headerData, CancellationToken.None);

                // This is OK whenever the method returns normally, because any other status makes
                // PostMultipartFormDataRequest throw.
                return status;
            }
            catch(Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends one multipart POST holding every formData field as a text part and every file as a
        /// part named "file", with headerData as request headers; it returns only when the status
        /// is exactly 200 OK, and any other status throws an Exception whose message is the
        /// response body.
        /// </summary>
        public async Task<HttpStatusCode> PostMultipartFormDataRequest(string serverUrl, List<FileDescription> files, NameValueCollection formData, NameValueCollection headerData, CancellationToken cancellationToken)
        {
            Uri url;
            HttpResponseMessage response;
            HttpStatusCode status;
            HttpRequestMessage request;
            HttpClient httpClient = null;
            string responseMessage;

            status = HttpStatusCode.Unused;
            // A malformed serverUrl throws UriFormatException here, before any client or file
            // stream exists.
            url = new Uri(serverUrl);

            string formDataBoundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            MultipartFormDataContent content = new MultipartFormDataContent(formDataBoundary);
            try
            {
                //
                // assign http headers to client
                httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.2; WOW64; Trident/6.0)");
                // Iterating a NameValueCollection yields its keys; a key added twice returns its
                // values joined by commas. A header without a value (no session token) is sent
                // empty rather than refused.
                foreach (var key in headerData)
                {
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation((string)key, headerData[(string)key]);
                }

                //
                // Add form data to content of http
                foreach (var key in formData)
                {
                    // Each value becomes a text part named after its key; with parentId and
                    // collisionStrategy both present, two text parts precede the files.
                    content.Add(new StringContent(formData[(string)key]), (string)key);
                }

                //
                // build multipart/form data
                foreach (FileDescription file in files)
                {
                    // Files are opened while the form is built; if a later file is missing, the
                    // streams already added are closed when content is disposed in finally.
                    FileStream fileStream = new FileStream(file.FilePath, FileMode.Open, FileAccess.Read);
                    StreamContent filestreamContent = new StreamContent(fileStream);
                    // All files share the part name "file" and are told apart only by the filename
                    // in each part's disposition.
                    content.Add(filestreamContent, "file", file.FileNameAtServer);
                    filestreamContent.Headers.ContentType = new MediaTypeHeaderValue(file.ContentType);
                }

                //
                // build request to engine branch
                request = new HttpRequestMessage();
                request.Method = HttpMethod.Post;
                request.RequestUri = url;
                request.Content = content;

                response = null;
                try
                {
                    //
                    // send POST data to engine branch
                    cancellationToken.ThrowIfCancellationRequested();
                    // Timeout is set before the first send because HttpClient rejects changes once
                    // a request has started; a send running past 300 seconds is cancelled with
                    // TaskCanceledException.
                    httpClient.Timeout = TimeSpan.FromSeconds(300);
                    // ConfigureAwait(false) lets the rest of this method run on a pool thread
                    // rather than the caller's context.
                    response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
                    status = response.StatusCode;

                    // Only 200 counts as success: 201 Created or 204 No Content also throw, with
                    // the body read as the message before the response is disposed.
                    if (status != HttpStatusCode.OK)
                    {
                        responseMessage = await response.Content.ReadAsStringAsync().ConfigureAwait(false); ;
                        throw new Exception(responseMessage);
                    }
                }
                finally
                {
                    // The response is disposed whether the status check passed or threw, after any
                    // error body has been read.
                    if (response != null) response.Dispose();
                }
            }
            finally
            {
                // release the content and the client
                if (content != null) content.Dispose();
                if (httpClient != null) httpClient.Dispose();
            }
            return status;
        }
        #endregion PostDocument

        #region FindDocByName

        /// <summary>
        /// Only the file name is URL-escaped and parentId is inserted as given; parentId 17 with
        /// name "a b.docx" yields .../api/v1/folders/17/children?fileName=a%20b.docx.
        /// </summary>
        public async Task<HttpStatusCode> FindDocByNameAsync(string parentId, string fileName)
        {
            string uri;
            HttpStatusCode ret;

            //
            // call ovverride method
            uri = Core.Instance().Config.ServerUrl + "/api/v1/folders/" + parentId + "/children?fileName=" + Uri.EscapeDataString(fileName);
            ret = await FindDocByNameAsync(uri, CancellationToken.None);
            
            return ret;
        }

        /// <summary>
        /// Sends a GET with the session headers and returns only the status; the body of a
        /// successful answer is never read.
        /// </summary>
        public async Task<HttpStatusCode> FindDocByNameAsync(string uri, CancellationToken cancellationToken)
        {
            Uri url;
            string responseMessage;
            HttpResponseMessage response;
            HttpStatusCode status;
            HttpRequestMessage request;
            HttpClient httpClient;
            SessionService sessionService;
            string token;
            string OTClientId;


            status = HttpStatusCode.Unused;

            // A malformed uri throws UriFormatException here, before the client is created.
            url = new Uri(uri);
            // As with uploads, the token and client id come from the Core singleton rather than
            // from _sessionService.
            sessionService = Core.Instance().SessionService;
            token = sessionService.GetToken();
            OTClientId = sessionService.GetOTClientID();

            httpClient = new HttpClient();
            try
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.2; WOW64; Trident/6.0)");
                // A header without a value (no session token) is sent empty rather than refused.
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", token);
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("ot-client", OTClientId );

                //
                // build request to engine branch
                request = new HttpRequestMessage();
                request.Method = HttpMethod.Get;
                request.RequestUri = url;

                response = null;
                try
                {
                    //
                    // send GET request to engine branch
                    cancellationToken.ThrowIfCancellationRequested();
                    httpClient.Timeout = TimeSpan.FromSeconds(300);
                    response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
                    status = response.StatusCode;

                    // NotFound is treated as a normal answer and returned like OK, so a missing
                    // name is distinguishable from a failure; any other status throws with the
                    // response body as its message.
                    if (status != HttpStatusCode.OK && status != HttpStatusCode.NotFound)
                    {
                        responseMessage = await response.Content.ReadAsStringAsync().ConfigureAwait(false); ;
                        throw new Exception(responseMessage);
                    }
                }
                finally
                {
                    if (response != null) response.Dispose();
                }
            }
            finally
            {
                // release the client
                if (httpClient != null) httpClient.Dispose();
            }
            return status;
        }
        #endregion FindDocByName
    }
}
