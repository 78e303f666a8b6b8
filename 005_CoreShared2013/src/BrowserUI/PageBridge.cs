/*
 * Links one WebBrowser to one page. When the browser reaches a URL under PageURI, SetUpBridge sets
 * the control's scripting object, injects the script named by JSEmbeddedSource and runs the
 * OnSetUpBridge hook. A flag stops this from repeating. IsRightTarget clears the flag whenever it
 * checks a non-matching URL, so a return to the page sets it up again.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Reflection;

namespace CoreShared2013.BrowserUI
{
    public class PageBridge
    {
        bool _bridgeInPlace = false;
        protected WebBrowser _browser;

        /// <summary>
        /// Returns the hosting form only when the control sits directly on a BrowserWindow, and
        /// null otherwise.
        /// </summary>
        protected BrowserWindow BrowserWindow
        { 
            get 
            {
                if (_browser.Parent is BrowserWindow)
                {
                    return _browser.Parent as BrowserWindow;
                }
                else
                {
                    return null;
                }
            }
        }

        public string PageURI { get; set; }
        public Object ObjectForScripting { get; set; }

        public PageBridge(WebBrowser browserWindow)
        {
            _browser = browserWindow;
        }

        public bool HasBridge()
        {
            return _bridgeInPlace;
        }

        public bool IsRightTarget(string forTargetUri)
        {
            Boolean result = false;
            // about:blank never matches, and nothing matches while PageURI is unset.
            if (!forTargetUri.Equals("about:blank", StringComparison.OrdinalIgnoreCase) && (PageURI != null && IsUnderPageUri(forTargetUri)))
                result = true;
            else
                _bridgeInPlace = false;

            return result;
        }

        /// <summary>
        /// Compares scheme and host ignoring case, then requires the target's full URI to begin
        /// with the page's. If PageURI ends in /app, then /app/list on the same host matches and
        /// /other does not. Either string failing to parse as an absolute URI gives false.
        /// </summary>
        private bool IsUnderPageUri(string targetUri)
        {
            Uri page;
            Uri target;
            if (!Uri.TryCreate(PageURI, UriKind.Absolute, out page) || !Uri.TryCreate(targetUri, UriKind.Absolute, out target))
                return false;
            if (Uri.Compare(page, target, UriComponents.SchemeAndServer, UriFormat.UriEscaped, StringComparison.OrdinalIgnoreCase) != 0)
                return false;
            return target.AbsoluteUri.StartsWith(page.AbsoluteUri, StringComparison.Ordinal);
        }

        public void SetUpBridge(string forTargetUri)
        {
            if (HasBridge())
                return;
            if (!IsRightTarget(forTargetUri))
                return;

            // The scripting object is set before the injection so the page can reach it through
            // window.external. OnSetUpBridge runs after the injection, so subclasses can call
            // functions the script defines.
            _browser.ObjectForScripting = this.ObjectForScripting;
            string script = GetEmbeddedTextFileResource(JSEmbeddedSource);
            if(script != null && script.Length > 0)
                InjectJavascriptHelper(_browser, script);

            OnSetUpBridge();
            _bridgeInPlace = true;
        }

        protected virtual void OnSetUpBridge()
        {
        }

        public string JSEmbeddedSource { get; set; }

        public static void InjectJavascriptHelper(WebBrowser webBrowser, string javascriptString)
        {
            // Appends a new script element to the document's first head element, so the page must
            // already have one.
            HtmlElement headElement = webBrowser.Document.GetElementsByTagName("head")[0];
            HtmlElement scriptElement = webBrowser.Document.CreateElement("script");
            scriptElement.SetAttribute("text", javascriptString);

            headElement.AppendChild(scriptElement);
        }

        /// <summary>
        /// Gets an embedded text file resource as a string.
        /// </summary>
        /// <param name="resourceName">Name of the script resource.</param>
        /// <returns>Returns a string representation of the resource if successful otherwise it is null.</returns>
        public static string GetEmbeddedTextFileResource(string resourceName)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string[] allResourceNames = assembly.GetManifestResourceNames();

            for (int index = 0; index < allResourceNames.Length; ++index)
            {
                // Names are matched ignoring case, and null is returned when no resource matches.
                if (String.Compare(resourceName, allResourceNames[index], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (Stream scriptStream = assembly.GetManifestResourceStream(allResourceNames[index]))
                    {
                        if (scriptStream != null)
                        {
                            // Reads ten bytes at a time, and the ten spare bytes let the last read
                            // ask for ten even when fewer remain. For a 25-byte resource the reads
                            // return 10, 10 and 5, so offset ends at 25 inside a 35-byte buffer,
                            // and those bytes are then decoded as UTF-8.
                            byte[] buffer = new byte[scriptStream.Length + 10];
                            int length = (int)scriptStream.Length;
                            int offset = 0;
                            int chunkSize;

                            do
                            {
                                chunkSize = scriptStream.Read(buffer, offset, 10);
                                offset += chunkSize;
                                length -= chunkSize;
                            } while (length > 0);
                            scriptStream.Close();

                            string txtResource = System.Text.Encoding.UTF8.GetString(buffer, 0, offset);
                            return txtResource;
                        }
                    }
                }
            }

            return null;
        }
    }
}
