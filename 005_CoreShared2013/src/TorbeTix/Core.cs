/*
 * Gives one shared Core that starts the tray app, loads config and starts the session service,
 * then opens browser-hosted modal dialogs for opening, downloading, saving, uploading, linking,
 * tags, sharing, comments, moving and metadata. ConnectToCORE runs Instance().Init and then checks
 * the session, falling back to a remote login UI. Most dialog methods build a URL from
 * Config.LandingPageUrl plus a hash route carrying a mode number and a fresh GUID. They show the
 * page modally, read its result properties and then dispose any local socket they opened. The
 * static _instance and the three init flags are the state shared by every call. The file also
 * builds RSA-encrypted, Base64 client signatures from the caller name, a millisecond timestamp and
 * the desktop user.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

using System.Collections.Generic;
namespace CoreShared2013.TorbeTix
{
    public partial class Core
    {
        /// <summary>
        /// Holds the one Core that Instance() creates on its first call and returns on every later
        /// call.
        /// </summary>
        private static Core _instance;
        /// <summary>
        /// Becomes true only after the tray app, config and session have all started. After that,
        /// Init only re-runs the tray-app start.
        /// </summary>
        private bool _bInit = false;
        /// <summary>
        /// True while the first Init is running, so an overlapping caller gets false instead of
        /// starting everything a second time.
        /// </summary>
        private bool _bIniting = false;
        /// <summary>
        /// Set after the tray app fails to start. Every later Init then returns false at once and
        /// never retries.
        /// </summary>
        private bool _unableToStartTrayApp = false;
        public TrayAppServices TrayApp;

        public bool CoreInitialized
        {
            get { return _bInit; }
        }

        /// <summary>
        /// Returns false if Init fails. If Init succeeds but the session check fails, it returns
        /// whatever the remote login UI returns. Any exception is swallowed and gives false.
        /// </summary>
        public static async Task<bool> ConnectToCORE(bool showSplash = true)
        {
            bool bSucc = false;
            try
            {
                // Async starting the TrayApp
                bSucc = await Instance().Init(showSplash);

                if(bSucc)
                {
                    // Check the current session
                    bSucc = await Instance().SessionService.CheckUpdateSessionAsync();

                    if(!bSucc)
                        bSucc = await Instance().SessionService.LoginRemoteUI();
                }
            }
            catch (Exception) { }

            return bSucc;
        }

        /// <summary>
        /// Connects without a splash screen. Only on success does it subscribe the notification
        /// handler (when a client is given) and hook the tray-app exit event. The callback runs
        /// with the result in both cases, before the method returns.
        /// </summary>
        public static async Task<bool> AttachToCORE(TrayAppNotificationClient notificationClient, Action<Object> notificationHandler, EventHandler exitHandler, Action<bool> callback)
        {
            bool bSucc = false;

            bSucc = await Core.ConnectToCORE(showSplash: false);

            if (bSucc)
            {
                // Notification processing
                if (notificationClient != null)
                    notificationClient.SubscribeNotification(notificationHandler);

                // Subscribe exit
                TrayAppServices.HookTrayAppExitEvent(exitHandler);
            }

            // Connected to CORE
            callback(bSucc);

            return bSucc;
        }

        /// <summary>
        /// Unsubscribes and unhooks on a thread-pool thread. The result is always true unless that
        /// work throws, in which case the exception reaches the awaiting caller.
        /// </summary>
        public static async Task<bool> DetachFromCORE(TrayAppNotificationClient notificationClient, EventHandler exitHandler)
        {
            await Task.Run(() =>
            {
                // Notification processing
                if (notificationClient != null)
                    notificationClient.Unsubscribe();

                TrayAppServices.UnhookTrayAppExitEvent(exitHandler);
            });

            // Disconnected from CORE

            return true;
        }

        #region Encryption
        /// <summary>
        /// Encodes the UTF-8 bytes of the text; for example, "hi" (bytes 0x68 0x69) becomes "aGk=".
        /// </summary>
        public static string Base64Encode(string plainText) {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Null and empty plaintext are both rejected with ArgumentNullException, and so are a null
        /// or zero-length key or IV. AesManaged uses CBC with PKCS7 padding by default, so the
        /// output length is always a whole number of 16-byte blocks.
        /// </summary>
        static byte[] EncryptStringToBytes_Aes(string plainText, byte[] Key, byte[] IV)
        {
            // Check arguments.
            if (plainText == null || plainText.Length <= 0)
                throw new ArgumentNullException("plainText");
            if (Key == null || Key.Length <= 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length <= 0)
                throw new ArgumentNullException("IV");
            byte[] encrypted;

            // Create an System.Security.Cryptography.AesManaged object
            // with the specified key and IV.
            using (System.Security.Cryptography.AesManaged aesAlg = new System.Security.Cryptography.AesManaged())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // Create an encryptor to perform the stream transform.
                System.Security.Cryptography.ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.
                using (System.IO.MemoryStream msEncrypt = new System.IO.MemoryStream())
                {
                    using (System.Security.Cryptography.CryptoStream csEncrypt = new System.Security.Cryptography.CryptoStream(msEncrypt, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                    {
                        using (System.IO.StreamWriter swEncrypt = new System.IO.StreamWriter(csEncrypt))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                        // The bytes are read only after the StreamWriter is disposed, because that
                        // closes the CryptoStream, which writes the final padded block. Reading
                        // the stream inside the writer's block would lose that last block.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }

            // Return the encrypted bytes from the memory stream.
            return encrypted;
        }

        static string EncryptStringToBase64_Aes(string plainText)
        {
            // A fixed key is used because the server needs to be able to decode it.
            //*** Key 256-bit ***
            byte[] Key = new byte[32];

            //declare a 16 byte array
            byte[] IV = new byte[16];

            // With PKCS7 padding, a 5-byte UTF-8 input becomes one 16-byte block, which Base64
            // turns into 24 characters.
            byte[] encryptedBytes = EncryptStringToBytes_Aes(plainText, Key, IV);
            string encryptedText = Convert.ToBase64String(encryptedBytes);
            return encryptedText;
        }

        /// <summary>
        /// The whole UTF-8 payload is encrypted in a single Encrypt call with the imported public
        /// key. Passing true selects OAEP padding, which is randomised, so the same text encrypts
        /// to different bytes each time.
        /// </summary>
        static byte[] EncryptStringToBytes_RSA(string plainText)
        {
            byte[] encryptedBytes;

            UTF8Encoding ByteConverter = new UTF8Encoding();
            byte[] plainTextBytes = ByteConverter.GetBytes(plainText);

            var rsa = RSAKeys.ImportPublicKey(GetRSAPublicKey());
            encryptedBytes = rsa.Encrypt(plainTextBytes, true);

            return encryptedBytes;
        }

        static string EncryptStringToBase64_RSA(string plainText)
        {
            byte[] encryptedBytes = EncryptStringToBytes_RSA(plainText);
            string encryptedText = System.Convert.ToBase64String(encryptedBytes);

            return encryptedText;
        }

        /// <summary>
        /// Returns the PEM public key text that EncryptStringToBytes_RSA imports. The string must
        /// keep its BEGIN and END lines and newlines as they are.
        /// </summary>
        static string GetRSAPublicKey()
        {
            string result =
                "-----BEGIN PUBLIC KEY-----\n" +
                    "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA20wuNJR6pNzoRl1ARgMb" +
                    "rdKNHOKgO46PAwVyYOyjxj+oeZ56QqXfLkHeH4KCtJrpZMR27R03/1Ue0gX6/A6z" +
                    "koLjWL9EPgcOiYNWCefKOcr6BgZkIoJTUwzjilg9L18MignqA4DqYoljHBARpdHD" +
                    "fcQYoxbBm+f5OhAbigiuy6He2EE2l7RqPtIvRGWNncixonhV6vDyHGAagqhbqEYP" +
                    "HKtcEF+mRHrACMrmSAqtgKYcV6qpqk4X6Kp5pxEpUw5c3TosiH4+Zp0HGveM3sZt" +
                    "3y3Aqe8ISpKNxGftBI9CBn7zZ6aYnWIAzMZZh8fzgLbXj66gpPQMCZKPckIvhqp2" +
                    "0wIDAQAB\n" +
                "-----END PUBLIC KEY-----\n";

            return result;
        }
        #endregion

        /// <summary>
        /// Splits the Windows identity name on backslash and keeps the second part. For example,
        /// "DOMAIN\jdoe" gives "jdoe", while a name with no backslash gives an empty string.
        /// </summary>
        public static string GetCurrentDesktopUser()
        {
            string[] username;
            string CurUserName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;

            //Remove domain
            username = CurUserName.Split('\\');
            if (username.Length > 1)
                return username[1];

            return "";
        }

        /// <summary>
        /// The stamp is milliseconds since 1970-01-01 in UTC; 1.5 seconds after that instant would
        /// give 1500. The name, stamp and desktop user go into a dynamic object, which is
        /// serialised to JSON, RSA-encrypted and returned as Base64.
        /// </summary>
        public static string getClientSignature(string clientName)
        {
            TimeSpan span = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0);

            dynamic packet = new System.Dynamic.ExpandoObject();
            var clientStamp = (long)(span.TotalSeconds * 1000);
            packet.name = clientName;
            packet.stamp = clientStamp;
            packet.currentDesktopUser = GetCurrentDesktopUser();

            string jsonPacket = Newtonsoft.Json.JsonConvert.SerializeObject(packet);
            return Core.EncryptStringToBase64_RSA(jsonPacket);
        }
    }

    public partial class Core
    {
        /// <summary>
        /// SessionService is still null when DocumentService is built here, because it is assigned
        /// on the last line. Init therefore fills DocService.SessionSvc later, and reordering these
        /// lines changes that hand-off.
        /// </summary>
        public Core()
        {
            Config = new Config();
            DocService = new DocumentService(SessionService, Config);
            TrayApp = new TrayAppServices();
            SessionService = new SessionService(this);
        }

        public SessionService SessionService { get; private set;}

        public Config Config { get; private set; }

        public DocumentService DocService { get; private set; }

    /// <summary>
    /// The first successful run starts the tray app, then config, then the session service,
    /// stopping at the first failure. A tray-app failure sets the permanent failure latch, while a
    /// config or session failure leaves the next call free to retry from the start.
    /// </summary>
    public async Task<bool> Init(bool showSplash = true)
        {
            bool bSucc = false;

            if(this._unableToStartTrayApp)
            {
                return false;
            }

            //1 Load and start TrayApp
            if (!this._bInit)
            {
                // A call that arrives while initialisation is still awaiting returns false at once
                // instead of waiting for the result.
                if (this._bIniting)
                    return false;

                this._bIniting = true;

                bSucc = await this.TrayApp.StartTrayAppAsync(showSplash);

                if (!bSucc)
                {
                    this._bIniting = false;
                    this._unableToStartTrayApp = true;
                    return false;
                }

                // Config is loaded from the tray app that was just started, so it can only run
                // after StartTrayAppAsync succeeds.
                bSucc = await this.Config.InitAsyn(this.TrayApp); // load server IP

                if (bSucc)
                    bSucc = await this.SessionService.InitAsyn(); //load and start SessionService in app.js node instance

                if (bSucc)
                {
                    // Get node info from node instance, and set the document service
                    if (this.DocService.SessionSvc == null)
                        this.DocService.SessionSvc = this.SessionService;

                    //Inited
                    this._bInit = true;
                }

                // Cleared on both success and failure, so after a config or session failure the
                // next call runs the whole sequence again.
                this._bIniting = false;
            }
            else
                bSucc = await this.TrayApp.StartTrayAppAsync(showSplash);

            return bSucc;
        }

        static Core()
        {
        }
        /// <summary>
        /// Creates the shared Core lazily on the first call. The check and the assignment are not
        /// locked.
        /// </summary>
        public static Core Instance()
        {
            if (_instance == null)
            {
                _instance = new Core();
            }
            return _instance;
        }
    }

    public partial class Core
    {
        /// <summary>
        /// The method contains no await, so it runs to completion on the caller's thread, where the
        /// dialog is shown modally. A local socket for the page is opened first and disposed in
        /// finally, even when an error is only logged. On failure the result keeps an empty
        /// FilePath.
        /// </summary>
        public async Task<OpenFileInfo> OpenFile(IWin32Window parentWnd)
        {
            OpenFileInfo openFileInfo = new OpenFileInfo(); openFileInfo.FilePath = string.Empty;
                        
            Logger.Info("TorbeTix> OpenFile: Start");
            SocketIO officeService = null;
            try
            {
                // Open inner , open file downloader window, UI thread
                officeService = new SocketIO("http://localhost:51617", "officeService");
                var loadPath = Core.Instance().Config.LandingPageUrl;
                var transactionID = Guid.NewGuid();
                var transactionIDStr = transactionID.ToString();
                Logger.Info("TRANSACTIONID: " + transactionIDStr);
                // Mode 0 selects the single-file open view, so the URL reads like
                // "<landing>#/files?display=1&mode=0&id=<guid>".
                loadPath = loadPath + "#/files?display=1&mode=0&id=" + transactionIDStr;

                var downloadPage = new CoreShared2013.BrowserUI.DownloadPage(loadPath, officeService, true);
                downloadPage.StartPosition = FormStartPosition.CenterParent;
                var dr = downloadPage.ShowDialog(parentWnd);
                if (dr == DialogResult.OK)
                {
                    Logger.Info("TorbeTix> OpenFile File to download: " + downloadPage.Path.ToString());
                }
                else
                {
                    Logger.Info("TorbeTix> OpenFile: User Cancelled Open");
                }

                // Path and Flags are read whatever the dialog returned, so after a cancel they
                // hold whatever the page left in them.
                openFileInfo.FilePath = downloadPage.Path;
                openFileInfo.Flags = downloadPage.Flags;
                
                Logger.Info("TorbeTix> OpenFile: Closing window");

                downloadPage.Close();
            }
            catch (Exception e)
            {
                Logger.Info("TorbeTix> OpenFile, ERROR: " + e.Message);
            }
            finally
            {
                if (officeService != null)
                {
                    Logger.Info("Dispose OpenFile officeService socket");
                    officeService.Dispose();
                }
            }

            return openFileInfo;
        }

        /// <summary>
        /// Same flow as OpenFile, but with mode 2 and false for the page's third argument. It
        /// returns the page's PathList, or an empty list if an error is thrown before that
        /// assignment.
        /// </summary>
        public async Task<List<string>> DownloadFiles(IWin32Window parentWnd)
        {
            List<string> listPaths = new List<string>();

            Logger.Info("TorbeTix> DownloadFiles: Start");
            SocketIO officeService = null;
            try
            {
                // Open inner , open file downloader window, UI thread
                officeService = new SocketIO("http://localhost:51617", "officeService");
                var loadPath = Core.Instance().Config.LandingPageUrl;
                var transactionID = Guid.NewGuid();
                var transactionIDStr = transactionID.ToString();
                Logger.Info("TRANSACTIONID: " + transactionIDStr);
                loadPath = loadPath + "#/files?display=1&mode=2&id=" + transactionIDStr;

                var downloadPage = new CoreShared2013.BrowserUI.DownloadPage(loadPath, officeService, false);
                downloadPage.StartPosition = FormStartPosition.CenterParent;
                downloadPage.ShowDialog(parentWnd);

                listPaths = downloadPage.PathList;

                Logger.Info("TorbeTix> DownloadFiles: Closing window");
                downloadPage.Close();
            }
            catch (Exception e)
            {
                Logger.Info("TorbeTix> DownloadFiles ERROR: " + e.Message);
            }
            finally
            {
                if (officeService != null)
                {
                    Logger.Info("Dispose officeService socket");
                    officeService.Dispose();
                }
            }

            return listPaths;
        }

        /// <summary>
        /// Uses mode 6 and an InsertLinkPage. It returns the page's URLMap, or an empty dictionary
        /// if an error happens before it is read.
        /// </summary>
        public async Task<Dictionary<string, string> > InsertLink(IWin32Window parentWnd)
        {
            Dictionary<string, string> listPaths = new Dictionary<string, string>();

            Logger.Info("TorbeTix> InsertLink: Start");
            SocketIO officeService = null;
            try
            {
                // Open inner , open file downloader window, UI thread
                officeService = new SocketIO("http://localhost:51617", "officeService");
                var loadPath = Core.Instance().Config.LandingPageUrl;
                var transactionID = Guid.NewGuid();
                var transactionIDStr = transactionID.ToString();
                Logger.Info("TRANSACTIONID: " + transactionIDStr);
                loadPath = loadPath + "#/files?display=1&mode=6&id=" + transactionIDStr;

                var insertLinkPage = new CoreShared2013.BrowserUI.InsertLinkPage(loadPath, officeService);
                insertLinkPage.StartPosition = FormStartPosition.CenterParent;
                insertLinkPage.ShowDialog(parentWnd);

                listPaths = insertLinkPage.URLMap;

                Logger.Info("TorbeTix> InsertLink: Closing window");
                insertLinkPage.Close();
            }
            catch (Exception e)
            {
                Logger.Info("TorbeTix> InsertLink ERROR: " + e.Message);
            }
            finally
            {
                if (officeService != null)
                {
                    Logger.Info("Dispose officeService socket");
                    officeService.Dispose();
                }
            }

            return listPaths;
        }

        /// <summary>
        /// A null input returns null without starting a download. The downloader is disposed even
        /// when DownloadAsync throws, and that exception goes on to the caller.
        /// </summary>
        public async Task<string[]> DownloadFilesAsync(string docInfoList)
        {
            string[] pathList = null;

            if (docInfoList == null)
                return pathList;

            var fileDownloader = new TrayAppFilesDownloader();
            try
            {
                pathList = await fileDownloader.DownloadAsync(docInfoList);
            }
            finally
            {
                fileDownloader.Dispose();
            }

            return pathList;
        }

        /// <summary>
        /// A null input returns null. The empty dictionary is replaced by the downloader's result.
        /// If GetLinksAsync throws, the downloader is still disposed and the exception reaches the
        /// caller, so no dictionary is returned.
        /// </summary>
        public async Task<Dictionary<string, string> > GetLinkURLsAsync(string docInfoList)
        {
            Dictionary<string, string>  pathList = null;

            if (docInfoList == null)
                return pathList;

            pathList = new Dictionary<string, string>();
            var fileDownloader = new TrayAppFilesDownloader();
            try
            {
                pathList = await fileDownloader.GetLinksAsync(docInfoList);
            }
            finally
            {
                fileDownloader.Dispose();
            }

            return pathList;
        }

        /// <summary>
        /// True when the dialog closes with OK; false when it is cancelled or fails.
        /// </summary>
        public async Task<bool> SaveFile(IAppIntOperations appInt, string displayFileName, string fileExt, IWin32Window parentWnd = null, Object metaData = null)
        {
            // Only a DialogResult.OK from the save page sets this to true. Cancel and logged
            // exceptions leave it false.
            var bSucc = false;

            Logger.Info("TorbeTix> SaveFile: Start");
            SocketIO officeService = null;
            try
            {
                // Open inner , save file downloader window, UI thread
                officeService = new SocketIO("http://localhost:51617", "officeService");
                var uploadLoadPath = Core.Instance().Config.LandingPageUrl;

                var transactionID = Guid.NewGuid();
                var transactionIDStr = transactionID.ToString();

                // The display name is escaped as a query value. fileExt is appended exactly as
                // given.
                uploadLoadPath = uploadLoadPath + "#/files?display=1&mode=1&id=" + transactionIDStr
                    + "&fileName=" + Uri.EscapeDataString(displayFileName) + "&fileExtension=" + fileExt;

                var uploadPage = new CoreShared2013.BrowserUI.SavePage(uploadLoadPath, officeService, appInt);
                uploadPage.StartPosition = FormStartPosition.CenterParent;
                var dr = uploadPage.ShowDialog(parentWnd);

                if (dr == DialogResult.OK)
                {
                    bSucc = true;
                    Logger.Info("TorbeTix> SaveFile OK");
                }
                else
                {
                    Logger.Info("TorbeTix> SaveFile: User Cancelled Open");
                }
            }
            catch (Exception e)
            {
                Logger.Info("TorbeTix> SaveFile, ERROR: " + e.Message);
            }
            finally
            {
                if (officeService != null)
                {
                    Logger.Info("Dispose SaveFile officeService socket");
                    officeService.Dispose();
                }
            }

            return bSucc;
        }

		/// <summary>
		/// Shows the mode 3 upload page without opening a local socket. The result is false on
		/// every path, and exceptions are swallowed.
		/// </summary>
		public async Task<bool> UploadFiles(List<string> filePaths, IWin32Window parentWnd = null, Object metaData = null)
        {
            try
            {
                var uploadLoadPath = Core.Instance().Config.LandingPageUrl;
                var transactionID = Guid.NewGuid();
                var transactionIDStr = transactionID.ToString();
                uploadLoadPath = uploadLoadPath + "#/files?display=1&mode=3&id=" + transactionIDStr;

                var uploadPage = new CoreShared2013.BrowserUI.UploadPage(uploadLoadPath, filePaths);
                uploadPage.StartPosition = FormStartPosition.CenterParent;
                uploadPage.ShowDialog(parentWnd);
            }
            catch (Exception e)
            {
            }

            return false;
        }

		/// <summary>
		/// Same as UploadFiles but with the selector-and-progress page. It likewise returns false
		/// on every path.
		/// </summary>
		public async Task<bool> UploadFilesWithUI(List<SimpleFileInfo> fileInfoList, IWin32Window parentWnd = null, Object metaData = null)
        {
            try
            {
                var uploadLoadPath = Core.Instance().Config.LandingPageUrl;
                var transactionID = Guid.NewGuid();
                var transactionIDStr = transactionID.ToString();
                uploadLoadPath = uploadLoadPath + "#/files?display=1&mode=3&id=" + transactionIDStr;

                var uploadPage = new CoreShared2013.BrowserUI.UploadSelectorAndProgressPage(uploadLoadPath, fileInfoList);
                uploadPage.StartPosition = FormStartPosition.CenterParent;
                uploadPage.ShowDialog(parentWnd);
            }
            catch (Exception e)
            {
            }

            return false;
        }

		/// <summary>
		/// Mode 7 upload-and-link page with a local socket, which is disposed in finally. It
		/// returns the page's URLMap, or an empty dictionary if an error happens before it is read.
		/// </summary>
		public async Task<Dictionary<string, string> > UploadAttachmentsWithUI(List<SimpleFileInfo> fileInfoList, IWin32Window parentWnd = null, Object metaData = null)
        {
            Dictionary<string, string> listPaths = new Dictionary<string, string>();

            Logger.Info("TorbeTix> UploadAttachmentsWithUI: Start");
            SocketIO officeService = null;
            try
            {
                officeService = new SocketIO("http://localhost:51617", "officeService");
                var uploadLoadPath = Core.Instance().Config.LandingPageUrl;

                var transactionID = Guid.NewGuid();
                var transactionIDStr = transactionID.ToString();

                uploadLoadPath = uploadLoadPath + "#/files?display=1&mode=7&id=" + transactionIDStr;
                var uploadPage = new CoreShared2013.BrowserUI.UploadAndLinkPage(uploadLoadPath, fileInfoList, officeService);
                uploadPage.StartPosition = FormStartPosition.CenterParent;
                uploadPage.ShowDialog(parentWnd);
                listPaths = uploadPage.URLMap;

                Logger.Info("TorbeTix> UploadAttachmentsWithUI: Closing window");
                uploadPage.Close();
            }
            catch(Exception e)
            {
                Logger.Info("TorbeTix> UploadAttachmentsWithUI ERROR: " + e.Message);
            }
            finally
            {
                if (officeService != null)
                {
                    Logger.Info("Dispose officeService socket");
                    officeService.Dispose();
                }
            }

            return listPaths;
        }

        /// <summary>
        /// An empty or null path, or null metadata, returns false without posting anything. If the
        /// post throws, a message box shows the error and the status stays Unused. Only 200 OK
        /// returns true, so a 201 Created, for example, returns false.
        /// </summary>
        public async Task<bool> UploadFile(string fileLocationPath, dynamic metaData)
        {
            if (string.IsNullOrEmpty(fileLocationPath) || metaData == null)
            {
                return false;
            }

            HttpStatusCode status = HttpStatusCode.Unused;

            try
            {
                status = await this.DocService.PostAFileAsync(fileLocationPath, metaData);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Failed to updload");
            }

            if (status == HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Acts only on paths that contain the settings marker. It shows the dialog directly with
        /// ShowDialog, and result stays false whatever the dialog returns.
        /// </summary>
        public async Task<bool> EditTags(IWin32Window parentWnd, string path)
        {
            bool result = false;

            try
            {
                if (IsCorePath(path))
                {
                    string userID = "";
                    string docID = "";

                    var loadPath = Core.Instance().Config.LandingPageUrl;
                    var transactionID = Guid.NewGuid();
                    var transactionIDStr = transactionID.ToString();

                    GetUserIDDocID(path, ref userID, ref docID);
                    // With IDs "12" and "345" the URL becomes
                    // "<landing>tags/#/?userID=12&docID=345". If an ID was not found it is sent as
                    // an empty value.
                    loadPath = loadPath + "tags/#/?userID=" + userID + "&docID=" + docID;

                    CoreShared2013.BrowserUI.GenericBrowserHost getTagsBrowserHost = new
                        CoreShared2013.BrowserUI.GenericBrowserHost(loadPath, path, 300, 400, 0, 0);
                    getTagsBrowserHost.StartPosition = FormStartPosition.CenterParent;
                    var dr = getTagsBrowserHost.ShowDialog(parentWnd);
                }
            }
            catch (Exception e) { }

            return result;
        }

        /// <summary>
        /// The userID query value is always empty here; the userID parameter is not placed in the
        /// URL. The result comes from ShowModalAsync, so it is false when parentWnd is null.
        /// </summary>
        public async Task<bool> EditTags(IWin32Window parentWnd, string docID, string userID = "")
        {
            bool result = false;

            try
            {
                string loadPath = Core.Instance().Config.LandingPageUrl;

                loadPath = loadPath + "Tags/#/?userID=" + "" + "&docID=" + docID;

                CoreShared2013.BrowserUI.GenericBrowserHost getTagsBrowserHost = new
                    CoreShared2013.BrowserUI.GenericBrowserHost(loadPath, null, 300, 400, 0, 0);
                getTagsBrowserHost.StartPosition = FormStartPosition.CenterParent;
                result = await ShowModalAsync(parentWnd, getTagsBrowserHost);
            }
            catch (Exception e) { }

            return result;
        }

        /// <summary>
        /// Same flow as the path-based EditTags, with the share route and a 900 by 600 host. It
        /// also returns false in every case.
        /// </summary>
        public async Task<bool> EditCollaborators(IWin32Window parentWnd, string path)
        {
            bool result = false;

            try
            {
                if (IsCorePath(path))
                {
                    string userID = "";
                    string docID = "";

                    var loadPath = Core.Instance().Config.LandingPageUrl;
                    var transactionID = Guid.NewGuid();
                    var transactionIDStr = transactionID.ToString();

                    GetUserIDDocID(path, ref userID, ref docID);
                    loadPath = loadPath + "share/#/?userID=" + userID + "&docID=" + docID;

                    CoreShared2013.BrowserUI.GenericBrowserHost getCollaboratorsBrowserHost = new
                        CoreShared2013.BrowserUI.GenericBrowserHost(loadPath, path, 900, 600, 0, 0);
                    getCollaboratorsBrowserHost.StartPosition = FormStartPosition.CenterParent;
                    var dr = getCollaboratorsBrowserHost.ShowDialog(parentWnd);
                }
            }
            catch (Exception e) { }

            return result;
        }

        /// <summary>
        /// Shares by document ID with an empty userID in the URL. The result follows
        /// ShowModalAsync.
        /// </summary>
        public async Task<bool> EditCollaborators(IWin32Window parentWnd, string docID, string userID = "")
        {
            bool result = false;

            try
            {
                string loadPath = Core.Instance().Config.LandingPageUrl;

                loadPath = loadPath + "share/#/?userID=" + "" + "&docID=" + docID;

                CoreShared2013.BrowserUI.GenericBrowserHost  getCollaboratorsCommentsBrowserHost = new
                    CoreShared2013.BrowserUI.GenericBrowserHost(loadPath, null, 900, 600, 0, 0);
                getCollaboratorsCommentsBrowserHost.StartPosition = FormStartPosition.CenterParent;

                result = await ShowModalAsync(parentWnd, getCollaboratorsCommentsBrowserHost);
            }
            catch (Exception e) { }

            return result;
        }

        /// <summary>
        /// Same path-based flow with the comments route, and the result stays false.
        /// </summary>
        public async Task<bool> EditComments(IWin32Window parentWnd, string path)
        {
            bool result = false;

            try
            {
                if (IsCorePath(path))
                {
                    string userID = "";
                    string docID = "";

                    var loadPath = Core.Instance().Config.LandingPageUrl;
                    var transactionID = Guid.NewGuid();
                    var transactionIDStr = transactionID.ToString();

                    GetUserIDDocID(path, ref userID, ref docID);
                    loadPath = loadPath + "comments/#/?userID=" + userID + "&docID=" + docID;

                    CoreShared2013.BrowserUI.GenericBrowserHost getCommentsBrowserHost = new
                        CoreShared2013.BrowserUI.GenericBrowserHost(loadPath, path, 900, 600, 0, 0);
                    getCommentsBrowserHost.StartPosition = FormStartPosition.CenterParent;
                    var dr = getCommentsBrowserHost.ShowDialog(parentWnd);
                }
            }
            catch (Exception e) { }

            return result;
        }

        /// <summary>
        /// Unlike the other ID-based editors, this one passes userID into the URL and has no try
        /// block, so exceptions reach the caller.
        /// </summary>
        public async Task<bool> EditComments(IWin32Window parentWnd, string docID, string userID = "")
        {
            bool result = false;

            string loadPath = Core.Instance().Config.LandingPageUrl;

            loadPath = loadPath + "comments/#/?userID=" + userID + "&docID=" + docID;

            CoreShared2013.BrowserUI.GenericBrowserHost getCommentsBrowserHost = new
                CoreShared2013.BrowserUI.GenericBrowserHost(loadPath, null, 900, 600, 0, 0);
            getCommentsBrowserHost.StartPosition = FormStartPosition.CenterParent;

            result = await ShowModalAsync(parentWnd, getCommentsBrowserHost);

            return result;
        }

        /// <summary>
        /// Opens the mode 4 page with display=0. The URL carries neither idList nor userID, and the
        /// result follows ShowModalAsync.
        /// </summary>
        public async Task<bool> MoveOrCopy(IWin32Window parentWnd, List<string> idList, string userID = "")
        {
            bool result = false;

            string loadPath = Core.Instance().Config.LandingPageUrl;

            // Open URL
            loadPath = loadPath + "#/files?display=0&mode=4";

            CoreShared2013.BrowserUI.MoveCopyPage moveOrCopyBrowserHost = new
                CoreShared2013.BrowserUI.MoveCopyPage(loadPath, null);
            moveOrCopyBrowserHost.StartPosition = FormStartPosition.CenterParent;

            result = await ShowModalAsync(parentWnd, moveOrCopyBrowserHost);

            return result;
        }

        /// <summary>
        /// Returns false without a dialog when the path has no marker or no docID can be found.
        /// Otherwise the document ID is sent as a one-item JSON array, so docID 345 gives
        /// resourceIDs=["345"].
        /// </summary>
        public async Task<bool> EditMetaData(IWin32Window parentWnd, string path)
        {
            bool result = false;

            try
            {
                if (IsCorePath(path))
                {
                    string userID = "";
                    string docID = "";
                    var loadPath = Core.Instance().Config.LandingPageUrl;
                    var transactionID = Guid.NewGuid();
                    var transactionIDStr = transactionID.ToString();

                    GetUserIDDocID(path, ref userID, ref docID);

                    if (string.IsNullOrEmpty(docID))
                        return result;

                    loadPath = loadPath + "/metadata#/?resourceIDs=[\"" + docID + "\"]";

                    CoreShared2013.BrowserUI.GenericBrowserHost getBrowserHost = new
                        CoreShared2013.BrowserUI.GenericBrowserHost(loadPath, path, 1016, 600, 1016, 0);
                    getBrowserHost.StartPosition = FormStartPosition.CenterParent;
                    result = await ShowModalAsync(parentWnd, getBrowserHost);
                }
            }
            catch (Exception e) { }

            return result;
        }

        /// <summary>
        /// Serialises the list as JSON and appends it to the URL without escaping. For example,
        /// ["a","b"] gives "metadata/#/?resourceIDs=["a","b"]".
        /// </summary>
        public async Task<bool> EditMetaData(IWin32Window parentWnd, List<string> resourceIDs)
        {
            bool result = false;

            try
            {
                string resourceIDsStr = Newtonsoft.Json.JsonConvert.SerializeObject(resourceIDs);
                string loadPath = Core.Instance().Config.LandingPageUrl;

                loadPath = loadPath + "metadata/#/?resourceIDs=" + resourceIDsStr;

                CoreShared2013.BrowserUI.GenericBrowserHost getMetaDataBrowserHost = new
                    CoreShared2013.BrowserUI.GenericBrowserHost(loadPath, null, 1016, 600, 1016, 0);
                getMetaDataBrowserHost.StartPosition = FormStartPosition.CenterParent;
                result = await ShowModalAsync(parentWnd, getMetaDataBrowserHost);
            }
            catch (Exception e) { }

            return result;
        }

        /// <summary>
        /// With a null parent it returns false and never shows the dialog. If the handle maps to a
        /// WinForms control, ShowDialog is posted to that control's thread with BeginInvoke, and
        /// the method awaits its completion. Otherwise the dialog is shown directly. The result is
        /// true whenever a parent was given, whatever the DialogResult was.
        /// </summary>
        private async Task<bool> ShowModalAsync(IWin32Window parentWnd, Form dialog)
        {
            var bSucc = false;
            if (parentWnd != null)
            {
                var rawParent = Control.FromHandle(parentWnd.Handle);
                if (rawParent != null)
                {
                    var completion = new TaskCompletionSource<DialogResult>();
                    rawParent.BeginInvoke(new Action(() => completion.SetResult(dialog.ShowDialog(parentWnd))));
                    await completion.Task;
                }
                else
                {
                    dialog.ShowDialog(parentWnd);
                }
                bSucc = true;
            }

            return bSucc;
        }
    }
}
