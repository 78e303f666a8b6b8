using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using CoreShared2013.BrowserUI;
using Newtonsoft.Json.Linq;
using OfficeStandIn;

namespace Program.Tests
{
    /// <summary>
    /// One add-in loaded into its stand-in host on a UI thread, as Office does, with the page's and
    /// the companion's part for the jobs' dialogs. An add-in loads once a process (its Globals are
    /// set once), so a test class shares one session.
    /// </summary>
    public class HostSession : IDisposable
    {
        public const string Companion = "http://localhost:51617";

        public readonly UiThread Ui = new UiThread();
        public readonly AddInLoader Loader;

        public HostSession(Type addInType, object application)
        {
            Loader = Ui.Invoke(() => new AddInLoader(addInType, application));
        }

        /// <summary>
        /// How often the add-ins asked for the ribbon to be drawn again (VerbManager keeps the
        /// last ribbon loaded in the process).
        /// </summary>
        public static int Invalidations
        {
            get { return ((RibbonUI)CoreShared2013.VerbManager.Ribbon).Invalidations; }
        }

        public Ribbon Ribbon(string ribbonId)
        {
            return Ui.Invoke(() => Loader.GetRibbon(ribbonId));
        }

        public object Get(Ribbon ribbon, string id, string property, object context = null)
        {
            return Ui.Invoke(() => ribbon.Get(id, property, context));
        }

        /// <summary>
        /// A click: the callback runs on the UI thread while the test goes on.
        /// </summary>
        public void Click(Ribbon ribbon, string id, object context = null)
        {
            Ui.Post(() => ribbon.Click(id, context));
        }

        public T Run<T>(Func<T> func)
        {
            return Ui.Invoke(func);
        }

        public async Task<T> Dialog<T>() where T : Form
        {
            var deadline = DateTime.Now.AddSeconds(30);
            while (true)
            {
                var dialog = Run(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible));
                if (dialog != null)
                    return dialog;
                if (DateTime.Now > deadline)
                    throw new TimeoutException(typeof(T).Name + " was not shown");
                await Task.Delay(100);
            }
        }

        public async Task Until(Func<bool> condition, string what)
        {
            var deadline = DateTime.Now.AddSeconds(30);
            while (!Run(condition))
            {
                if (DateTime.Now > deadline)
                    throw new TimeoutException(what);
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// The dialog's window.external, which the page's script would call.
        /// </summary>
        public object Page(Form dialog)
        {
            return Run(() => dialog is BrowserWindow
                ? ((BrowserWindow)dialog).GetPageBridge<PageBridge>().ObjectForScripting
                : ((GenericBrowserHost)dialog).Browser.ObjectForScripting);
        }

        /// <summary>
        /// The page's choice, sent to the companion stand-in again until the page <typeparamref name="T"/>
        /// closes: the stand-in sends the page's event to every socket, and the page's own socket may
        /// join after the first one.
        /// </summary>
        public async Task<JObject> Choose<T>(string pathAndQuery, string body = "") where T : Form
        {
            await Dialog<T>();
            var deadline = DateTime.Now.AddSeconds(30);
            while (true)
            {
                var answer = await Request(pathAndQuery, body);
                await Task.Delay(1000);
                if (!Run(() => Application.OpenForms.OfType<T>().Any(f => f.Visible)) || DateTime.Now > deadline)
                    return answer;
            }
        }

        public static async Task<JObject> Request(string pathAndQuery, string body = null)
        {
            using (var web = new WebClient())
            {
                var text = body == null ? await web.DownloadStringTaskAsync(Companion + pathAndQuery)
                    : await web.UploadStringTaskAsync(Companion + pathAndQuery, body);
                return JObject.Parse(text);
            }
        }

        public static async Task<int> DocumentId(string name)
        {
            var store = await Request("/stub/store");
            return (int)store["documents"].Last(d => (string)d["name"] == name)["id"];
        }

        public void Dispose()
        {
            Ui.Invoke(() => Loader.Shutdown());
            Ui.Dispose();
        }
    }
}
