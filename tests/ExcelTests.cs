/*
 * Runs the Excel add-in end to end against the companion service on localhost. Each test builds an
 * Excel helper, which starts a dedicated UI thread, loads the add-in through AddInLoader and
 * fetches the workbook ribbon. The test then reads ribbon properties or clicks controls on that
 * thread while the test thread polls for the outcome. Document, Post and Cached reach the
 * companion over HTTP to read its store, set flags or answer a page, and to copy a document into
 * the per-user cache folder. Tests that change flags set them back to 1 in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CoreExcel2013;
using CoreShared2013;
using CoreShared2013.BrowserUI;
using Newtonsoft.Json.Linq;
using OfficeStandIn;
using Xunit;

namespace Program.Tests
{
    // The Excel add-in as the stand-in VSTO loader starts it, against the companion stand-in (which must be running).
    public class ExcelTests
    {
        /// <summary>
        /// Base URL for every HTTP helper below, so the companion must already be listening on this
        /// port when the tests run.
        /// </summary>
        const string Companion = "http://localhost:51617";
        static readonly string Home = Environment.GetEnvironmentVariable("HOME");

        /// <summary>
        /// Holds one add-in instance for one test. Dispose shuts the loader down on the UI thread
        /// and then ends that thread, so each test wraps it in a using block.
        /// </summary>
        sealed class Excel : IDisposable
        {
            public UiThread Ui;
            /// <summary>
            /// Created by the field initializer on the test thread, before the constructor body
            /// starts the UI thread.
            /// </summary>
            public readonly ExcelApplication App = new ExcelApplication();
            public AddInLoader Loader;
            public Ribbon Ribbon;

            // Under Mono a form made on a test thread leaves a WinForms context there, and UiThread.Invoke
            // may run inline on the caller; so the UI thread is made from a thread of its own and Run
            // goes through Post. Office asks for the ribbon right after the startup, before the
            // startup's flag check answers.
            public Excel()
            {
                // Join guarantees that Ui is assigned before the first Run posts to it.
                var start = new Thread(() => Ui = new UiThread());
                start.Start();
                start.Join();
                Run(() =>
                {
                    Loader = new AddInLoader(typeof(ThisAddIn), App);
                    Ribbon = Loader.GetRibbon("Microsoft.Excel.Workbook");
                });
            }

            public T Run<T>(Func<T> func)
            {
                // RunContinuationsAsynchronously keeps continuations from running inline on the UI
                // thread inside SetResult.
                var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
                Ui.Post(() =>
                {
                    // Exceptions are stored in the task rather than thrown on the UI thread, and
                    // GetResult rethrows them unwrapped on the test thread.
                    try { result.SetResult(func()); }
                    catch (Exception e) { result.SetException(e); }
                });
                return result.Task.GetAwaiter().GetResult();
            }

            /// <summary>
            /// Wraps the action as a Func returning a dummy 0, so both overloads share the same
            /// Post-and-wait path.
            /// </summary>
            public void Run(Action action) { Run(() => { action(); return 0; }); }

            public object Get(string id, string property) { return Run(() => Ribbon.Get(id, property)); }
            public ExcelWorkbook Open(string path) { return Run(() => (ExcelWorkbook)App.Workbooks.Open(path)); }
            public void New() { Run(() => App.Workbooks.Add()); }
            /// <summary>
            /// Null when no workbook is active, which the tests use as the signal that nothing has
            /// been opened yet.
            /// </summary>
            public string Active { get { return Run(() => App.Active == null ? null : App.Active.FullName); } }
            /// <summary>
            /// Read straight from the test thread without going through Run.
            /// </summary>
            public int Invalidations { get { return Ribbon.UI.Invalidations; } }
            /// <summary>
            /// Posts without waiting, so a callback that shows a modal dialog does not block the
            /// test; the test polls for the result instead.
            /// </summary>
            public void Click(string id) { Ui.Post(() => Ribbon.Click(id)); }

            // A click, then the dialog it shows.
            public async Task<T> Dialog<T>(string id) where T : Form
            {
                Click(id);
                T dialog = null;
                // Each poll looks for a visible form of type T among Application.OpenForms on the
                // UI thread and keeps it in dialog; the failure message names the button id and
                // the form type.
                await Until(() => (dialog = Run(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible))) != null, id + " showed no " + typeof(T).Name);
                return dialog;
            }

            /// <summary>
            /// Unlike Dialog, this counts forms of type T whether visible or not, so a hidden but
            /// still open form makes it false.
            /// </summary>
            public bool NoDialog<T>() { return Run(() => !Application.OpenForms.OfType<T>().Any()); }

            public void Dispose()
            {
                Run(() => Loader.Shutdown());
                Ui.Dispose();
            }
        }

        // Waits for the condition; a page's choice is sent again every 2 s until it is taken.
        static async Task Until(Func<bool> done, string what, string request = null)
        {
            // The 30-second limit is wall-clock time, counted from the first check.
            var deadline = DateTime.Now.AddSeconds(30);
            for (int i = 0; !done(); i++)
            {
                // Checked only while the condition is still false, so a condition that turns true
                // on the last poll still passes.
                Assert.True(DateTime.Now < deadline, what);
                // Each pass waits 100 ms, so i % 20 == 0 resends at i = 0, 20, 40 and so on: once
                // before the first delay, then about every 2 s.
                if (request != null && i % 20 == 0)
                    await Post(request);
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Posts an empty body and parses the reply as a JSON object; a reply that is not a JSON
        /// object makes Parse throw.
        /// </summary>
        static async Task<JObject> Post(string pathAndQuery)
        {
            using (var web = new WebClient())
                return JObject.Parse(await web.UploadStringTaskAsync(Companion + pathAndQuery, ""));
        }

        /// <summary>
        /// First throws when no document has both this name and this parentId; folder 1 is the
        /// default parent.
        /// </summary>
        static async Task<JToken> Document(string name, int folder = 1)
        {
            using (var web = new WebClient())
                return JObject.Parse(await web.DownloadStringTaskAsync(Companion + "/stub/store"))["documents"]
                    .First(d => (string)d["name"] == name && (int)d["parentId"] == folder);
        }

        // Where the companion puts a document's copy, in the form it reports.
        static string CachePath(JToken doc)
        {
            // Tests compare this text with a workbook's FullName, so it must match character for
            // character: HOME joined with "/", then backslash separators.
            return Home + "/.otcoresettings\\1001\\" + doc["id"] + "\\" + doc["name"];
        }

        // The companion's copy of a document, put in place as an Open would.
        static async Task<string> Cached(string name)
        {
            var doc = await Document(name);
            // The file is written with the platform's separators, but the method returns the
            // reported form from CachePath, which is what Open and the assertions use.
            var dir = Path.Combine(Home, ".otcoresettings", "1001", (string)doc["id"]);
            Directory.CreateDirectory(dir);
            using (var web = new WebClient())
                await web.DownloadFileTaskAsync(Companion + "/api/v1/documents/" + doc["id"] + "/contents", Path.Combine(dir, name));
            return CachePath(doc);
        }

        [Fact]
        public void Ribbon_ShowsTheCoreTabAndBackstageFromTheHandlers()
        {
            using (var excel = new Excel())
            {
                var addIn = (ThisAddIn)excel.Loader.AddIn;
                // Selects every control whose XML names a callback, either an attribute starting
                // with "get" or onAction.
                var withCallbacks = excel.Ribbon.Controls.Where(c => c.Attributes().Any(a => a.Name.LocalName.StartsWith("get") || a.Name.LocalName == "onAction"));
                // Each control id with a callback must map to a command handler; the handlers are
                // looked up on the test thread, not through Run.
                Assert.All(withCallbacks, c => Assert.NotNull(addIn.GetCommandHandler(new RibbonControl((string)c.Attribute("id")))));

                Assert.Equal("Open from CORE", excel.Get("OpenFromCore", "label"));
                Assert.Equal("Save the active document to CORE.", excel.Get("SaveToCoreBS", "screenTip"));
                Assert.NotNull(excel.Get("InsertPictureFromCore", "image"));
                Assert.Equal("CORE", excel.Get("CoreTabBS", "title"));
                Assert.Equal("CORE", excel.Get("SaveTask", "label"));
                Assert.NotNull(excel.Get("OpenTask", "image"));
                Assert.Equal("enter metadata", excel.Get("CoreMetaDataGroupBS", "helperText"));
            }
        }

        [Fact]
        public async Task EnableRules_SaveAndPictureFollowExcelDocumentButtonsNeedACoreWorkbook()
        {
            var documentButtons = new[] { "CoreTags", "CoreCollaborators", "CoreComments", "CoreMetaData", "CoreTagsBS", "CoreCollaboratorsBS", "CoreCommentsBS", "CoreMetaDataBS" };
            var cached = await Cached("budget.xlsx");
            using (var excel = new Excel())
            {
                Func<string, bool> enabled = id => (bool)excel.Get(id, "enabled");

                // With no workbook open, no save, picture or document button is enabled.
                Assert.False(enabled("SaveToCore") || enabled("SaveToCoreBS") || enabled("InsertPictureFromCore") || documentButtons.Any(enabled));
                excel.New();
                // A new unsaved workbook enables save and insert-picture, but the document buttons
                // stay off because they need a workbook from the store's cache.
                Assert.True(enabled("SaveToCore") && enabled("SaveToCoreBS") && enabled("InsertPictureFromCore"));
                Assert.False(documentButtons.Any(enabled));
                // Opening the cached copy turns all eight document buttons on.
                excel.Open(cached);
                Assert.True(documentButtons.All(enabled));

                // ids the base does not list are never enabled by it (their XML has no getEnabled)
                var addIn = (ThisAddIn)excel.Loader.AddIn;
                // These ids are checked through their handler directly rather than through Get.
                foreach (var id in new[] { "OpenFromCore", "InsertPictureFromCoreBS", "CoreTabBS", "CoreTagsGroupBS" })
                    Assert.False(excel.Run(() => addIn.GetCommandHandler(new RibbonControl(id)).GetEnabled(new RibbonControl(id))), id);
            }
        }

        [Fact]
        public async Task Flags_CanViewMetadataMustBeTrueNoAnswerKeepsTheLastOneABadOneDenies()
        {
            var id = (string)(await Document("budget.xlsx"))["id"];
            try
            {
                // no id (no call) and an unknown document (404) keep the last answer, false then true;
                // an answer without flags (through the catch) denies, and that is the last answer then
                foreach (var allow in new[] { false, true })
                {
                    await Post("/stub/flags?id=" + id + "&canViewMetadata=" + (allow ? 1 : 0));
                    // The flag for the real document follows the value just set: 0 gives false, 1
                    // gives true.
                    Assert.Equal(allow, await CommandCallbackHandlerExcelBase.TestFileFlagAsync(id, "1001"));
                    foreach (var other in new[] { "", "999999" })
                        Assert.Equal(allow, await CommandCallbackHandlerExcelBase.TestFileFlagAsync(other, "1001"));
                    // An id carrying a relative path and query yields a reply without flags, which
                    // denies.
                    Assert.False(await CommandCallbackHandlerExcelBase.TestFileFlagAsync("../../../portal/testAppFlag?", "1001"));
                    // An empty id keeps the last answer, so after the denial above it returns
                    // false even in the pass where true was set.
                    Assert.False(await CommandCallbackHandlerExcelBase.TestFileFlagAsync("", "1001"));
                }
                // the app flag sets the same answer
                foreach (var allow in new[] { false, true })
                {
                    // The app-wide flag is switched independently of the document flag.
                    await Post("/stub/flags?allowApp=" + (allow ? 1 : 0));
                    Assert.Equal(allow, await CommandCallbackHandlerExcelBase.TestAppFlagAsync());
                    // An empty id now reports the app flag's answer, because that call became the
                    // last answer.
                    Assert.Equal(allow, await CommandCallbackHandlerExcelBase.TestFileFlagAsync("", "1001"));
                }
            }
            finally
            {
                // Restores both flags to 1 even when an assertion fails, so later tests start
                // allowed.
                await Post("/stub/flags?allowApp=1");
                await Post("/stub/flags?id=" + id + "&canViewMetadata=1");
            }
        }

        [Fact]
        public async Task OpenFromCORE_OpensTheChosenDocumentsCopy()
        {
            var doc = await Document("budget.xlsx");
            using (var excel = new Excel())
            {
                // The page must be showing before the choice is sent.
                await excel.Dialog<DownloadPage>("OpenFromCore");
                // The open choice is re-sent every 2 s until the add-in has an active workbook.
                await Until(() => excel.Active != null, "nothing was opened", "/stub/open?id=" + doc["id"]);

                // The active workbook is the companion's cached copy of the chosen document, and
                // the download page has closed.
                Assert.Equal(CachePath(doc), excel.Active);
                Assert.True(excel.NoDialog<DownloadPage>());
            }
        }

        [Fact]
        public async Task SaveToCORE_SavesACoreWorkbookInPlaceAndUploadsOthersThenOpensTheStoredCopy()
        {
            var cached = await Cached("budget.xlsx");
            // The local file sits outside the cache folder under HOME, so saving it must take the
            // upload path.
            var local = Path.Combine(Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("HOME"), "excellocal")).FullName, "local.xlsx");
            File.Copy(cached, local, true);
            using (var excel = new Excel())
            {
                excel.Open(cached);
                // Removing the cached file first means its reappearance proves that a save in
                // place happened, with no save page shown.
                File.Delete(cached);
                excel.Click("SaveToCore");
                await Until(() => File.Exists(cached), "the CORE workbook was not saved in place");
                Assert.True(excel.NoDialog<SavePage>());

                // the page's folder and name (window.external.ResponseSuccess), then the companion's OKToSave
                Func<string, Task> saveThroughPage = async name =>
                {
                    var page = await excel.Dialog<SavePage>("SaveToCore");
                    // The companion's reply for folder 2 with overwrite is handed to the page
                    // bridge as JSON text, as the page's script would pass it.
                    var option = (await Post("/stub/save?name=" + name + "&parentId=2&overwrite=1")).ToString();
                    excel.Run(() => ((PageCallback)page.GetPageBridge<PageBridge>().ObjectForScripting).ResponseSuccess(option));
                    // Waits until the active workbook's name ends with a backslash and the chosen
                    // name, meaning the stored copy was reopened.
                    await Until(() => excel.Active.EndsWith("\\" + name), name + " was not reopened from CORE");
                    // The reopened path is the cache path of the document stored in folder 2.
                    Assert.Equal(CachePath(await Document(name, 2)), excel.Active);
                };
                excel.Open(local);
                await saveThroughPage("local.xlsx");
                // Uploading leaves the local source file in place.
                Assert.True(File.Exists(local));
                // a new workbook goes through a file in the temp folder, which is deleted after
                excel.New();
                await saveThroughPage("new.xlsx");
                // The recent-files entry under the temp folder is the intermediate file the new
                // workbook was written to; it must be gone by now.
                var temp = excel.Run(() => ((RecentList)excel.App.RecentFiles).Files.First(r => r.Path.StartsWith(Path.GetTempPath())).Path);
                Assert.False(File.Exists(temp));
                Assert.Equal(3, excel.Run(() => excel.App.All.Count));
            }
        }

        [Fact]
        public async Task InsertPictureFromCORE_AddsTheChosenPictureToTheActiveSheet()
        {
            var doc = await Document("picture.png");
            using (var excel = new Excel())
            {
                excel.New();
                await excel.Dialog<DownloadPage>("InsertPictureFromCore");
                // Each picture of the active workbook is described as text by the host's picture
                // list.
                Func<List<string>> pictures = () => excel.Run(() => excel.App.Active.Pictures.ToList());
                // The insert choice is re-sent until at least one picture appears.
                await Until(() => pictures().Count > 0, "no picture was inserted", "/stub/insert?ids=" + doc["id"]);

                // Exactly one picture, on Sheet1 at 10,10 and 300x300, from a path ending in
                // picture.png with either separator.
                Assert.Matches(@"^Sheet1: .*[/\\]picture\.png at 10,10 300x300$", pictures().Single());
            }
        }

        [Theory]
        [InlineData("CoreTags", "tags/#/?userID=1001&docID={0}")]
        [InlineData("CoreCollaborators", "share/#/?userID=1001&docID={0}")]
        [InlineData("CoreComments", "comments/#/?userID=1001&docID={0}")]
        [InlineData("CoreMetaData", "/metadata#/?resourceIDs=[\"{0}\"]")]
        public async Task DocumentPages_ShowTheCoreWorkbooksPageAndCloseWhenThePageSaysSo(string id, string page)
        {
            var doc = await Document("budget.xlsx");
            var cached = await Cached("budget.xlsx");
            using (var excel = new Excel())
            {
                excel.Open(cached);
                var host = await excel.Dialog<GenericBrowserHost>(id);

                // For example, CoreTags with document id 7 gives the companion URL plus
                // "/portal/tags/#/?userID=1001&docID=7".
                Assert.Equal(Companion + "/portal/" + string.Format(page, doc["id"]), host.URI.OriginalString);
                // Calls the bridge the way the page's script would, sending "close".
                excel.Run(() => ((PageCallback)host.Browser.ObjectForScripting).ResponseSuccess("close"));
                await Until(excel.NoDialog<GenericBrowserHost>, "the page's close did not close the dialog");
            }
        }

        [Fact]
        public async Task xlEvents_FlagsAndRecentFilesCleanUpFollowCoreWorkbooksButNotEmbeddedOnes()
        {
            var doc = await Document("budget.xlsx");
            var cached = await Cached("budget.xlsx");
            var local = Path.Combine(Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("HOME"), "excellocal")).FullName, "events.xlsx");
            File.Copy(cached, local, true);
            try
            {
                // Starts with the document's metadata denied, so a later change to allowed is
                // observable.
                await Post("/stub/flags?id=" + doc["id"] + "&canViewMetadata=0");
                using (var excel = new Excel())
                {
                    Func<List<string>> recent = () => excel.Run(() => ((RecentList)excel.App.RecentFiles).Files.Select(r => r.Path).ToList());
                    // An empty id keeps the last answer, so this reads whatever the add-in's most
                    // recent flag check returned; it blocks on .Result on the test thread.
                    Func<bool> allowed = () => CommandCallbackHandlerExcelBase.TestFileFlagAsync("", "").Result;
                    // The startup's flag check shows up as at least one ribbon invalidation.
                    await Until(() => excel.Invalidations > 0, "the startup did not check the flags");

                    // open and activate: the flags of that document, then the recent list loses the CORE copy
                    var invalidations = excel.Invalidations;
                    excel.Open(local);
                    var workbook = excel.Open(cached);
                    // Opening the two workbooks must raise at least four more invalidations than
                    // before.
                    await Until(() => excel.Invalidations >= invalidations + 4, "opening did not check the flags");
                    Assert.False(allowed());
                    // The cached copy is dropped from the recent files a little after opening;
                    // only the local file remains.
                    await Until(() => !recent().Contains(cached), "the CORE copy stayed in the recent files");
                    Assert.Equal(new[] { local }, recent());

                    await Post("/stub/flags?id=" + doc["id"] + "&canViewMetadata=1");
                    // Activating the workbook's window re-checks the flags, which now allow.
                    excel.Run(() => excel.App.Activate(workbook));
                    await Until(allowed, "activating its window did not check the flags");

                    // the clean-up runs a second after its event: let the open's run first
                    await Task.Delay(1500);
                    excel.Run(() => workbook.Save());
                    // Saving puts the cached copy back in the recent list at once; the delayed
                    // clean-up removes it later.
                    Assert.Contains(cached, recent());
                    await Until(() => !recent().Contains(cached), "saving did not clean the recent files");

                    invalidations = excel.Invalidations;
                    // Opening in place gets none of this handling: after 2 s the copy is still
                    // listed and no invalidation has happened.
                    excel.Run(() => excel.App.OpenInplace(cached));
                    await Task.Delay(2000);
                    Assert.Contains(cached, recent());
                    Assert.Equal(invalidations, excel.Invalidations);
                }
            }
            finally
            {
                // Sets metadata back to allowed for later tests.
                await Post("/stub/flags?id=" + doc["id"] + "&canViewMetadata=1");
            }
        }
    }
}
