/*
 * Drives the add-in's task pane in explorer windows and the calls its page makes into the add-in.
 * The tests find each window's pane and the page's scripting object through private fields by
 * reflection, and call that object on the host's thread through HostSession.Run. Whether a pane is
 * attached is read from the companion's notify answer, which counts the listening sockets.
 * Registry state under PaneKey is written and then deleted around the tests that touch it. The
 * static _window is opened on first use and reused by every later test that needs the page, so its
 * pane normally stays shown between tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CoreOutlook;
using CoreShared2013;
using CoreShared2013.BrowserUI;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OfficeStandIn;
using Xunit;
using MailItem = OfficeStandIn.MailItem;

namespace Program.Tests
{
    // The Outlook add-in's CORE pane and what its page asks of Outlook (window.external, which Mono's
    // WebBrowser never gives the page: the tests call the pane's LandingPageCallback as the page would).
    [Collection("Outlook")]
    public class OutlookPaneTests : IDisposable
    {
        /// <summary>
        /// The current user's registry key where the add-in stores the pane state; the fixture
        /// clears the stored value before any test runs.
        /// </summary>
        const string PaneKey = OutlookHostFixture.PaneKey;
        /// <summary>
        /// The property name read through each attachment's PropertyAccessor to get the content id
        /// that the mail body references as cid:.
        /// </summary>
        const string ContentId = "http://schemas.microsoft.com/mapi/proptag/0x3712001E";
        // An explorer window the user opened, whose pane holds the page of these tests (the main
        // explorer's pane stays hidden, as the other tests see it).
        static OutlookExplorer _window;
        readonly OutlookApplication _app;
        readonly HostSession _host;
        readonly Ribbon _ribbon;

        public OutlookPaneTests(OutlookHostFixture fixture)
        {
            _app = fixture.Application;
            _host = fixture.Session;
            // One ribbon serves every explorer: clicks and property reads on it take the window as
            // their context.
            _ribbon = _host.Ribbon("Microsoft.Outlook.Explorer");
        }

        public void Dispose()
        {
            // Runs after each test. It works on a copy of OpenInspectors because closing windows
            // during the loop may change that collection, and it activates the main explorer
            // again. Run takes a function, so the lambda returns a dummy 0.
            _host.Run(() => { foreach (var i in _app.OpenInspectors.ToList()) i.CloseWindow(); _app.Explorer.SetActive(); return 0; });
        }

        static string Doc(string id, string name, bool isEmail = false, bool isFolder = false)
        {
            // The anonymous type's property names become the JSON keys. For example, Doc("2",
            // "Projects", isFolder: true) gives
            // {"id":"2","name":"Projects","isEmail":false,"isFolder":true}.
            return JsonConvert.SerializeObject(new { id, name, isEmail, isFolder });
        }

        // The page's selection: a JSON array of JSON strings.
        static string Selection(params string[] docs)
        {
            // Each doc is already JSON text, so serializing the array escapes it a second time.
            // Selection(Doc("4","a")) gives ["{\"id\":\"4\",...}"], and Selection() gives [].
            return JsonConvert.SerializeObject(docs);
        }

        static async Task<T> Within<T>(Task<T> task)
        {
            // WhenAny returns the delay task if the task is still running after 30 seconds, which
            // makes Assert.Same fail. The second await then gives the result or rethrows the
            // task's exception.
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(30000)));
            return await task;
        }

        // A notification from the companion; gives the number of panes listening.
        static async Task<int> Notify(string type)
        {
            // Posts an empty body to the companion's notify endpoint and reads the sockets count
            // from its JSON answer.
            return (int)(await HostSession.Request("/stub/notify?type=" + type, ""))["sockets"];
        }

        static async Task Listening(int panes)
        {
            var deadline = DateTime.Now.AddSeconds(30);
            // Waits for an exact match, so both too many and too few sockets keep it polling. Each
            // poll is itself a trayApp.other notification, which the notification test shows
            // leaves a shown pane visible.
            while (await Notify("trayApp.other") != panes)
            {
                if (DateTime.Now > deadline)
                    throw new TimeoutException("not " + panes + " panes listening");
                await Task.Delay(200);
            }
        }

        TaskPane Pane(OutlookExplorer window)
        {
            // Single throws if the window has no pane or more than one.
            var panes = (TaskPanes)typeof(ThisAddIn).GetField("CustomTaskPanes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_host.Loader.AddIn);
            return panes.Cast<TaskPane>().Single(p => p.Window == window);
        }

        void Toggle(OutlookExplorer window)
        {
            _host.Click(_ribbon, "toggleButtonTaskPane", window);
        }

        object Toggle(OutlookExplorer window, string property)
        {
            // Reads a ribbon callback property of the toggle button for that window. The tests
            // expect Show and false while the pane is hidden, and Hide and true while it is shown.
            return _host.Get(_ribbon, "toggleButtonTaskPane", property, window);
        }

        // The page in the shown pane of _window (attached: Core is set up).
        async Task<LandingPageCallback> LandingPage()
        {
            _window = _window ?? _host.Run(() => _app.OpenExplorer());
            // Only a hidden pane is toggled, because clicking a shown pane's toggle hides and
            // detaches it.
            if (!Pane(_window).Visible)
                Toggle(_window);
            await _host.Until(() => CoreShared2013.TorbeTix.Core.Instance().CoreInitialized, "the pane did not attach");
            // The private bridge of the pane's control holds the object the page sees as
            // window.external; the cast takes it as a LandingPageCallback.
            var bridge = typeof(TaskPaneUserControl).GetField("_coreLandingPageBridge", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Pane(_window).Control);
            return (LandingPageCallback)((PageBridge)bridge).ObjectForScripting;
        }

        // window.external.DoVerb(verb, selection, callback): what the callback gets.
        async Task<Task<object>> DoVerb(string verb, string selection)
        {
            var page = await LandingPage();
            // Verbs answer through a callback instead of a return value, so a TaskCompletionSource
            // turns that callback into a task. The outer task finishes once the page is ready. The
            // inner task finishes only when the verb calls back, and some verbs never do, which
            // the SelectedObjs test checks with IsCompleted.
            var called = new TaskCompletionSource<object>();
            _host.Run(() => { page.DoVerb(verb, selection, new Action<object>(called.SetResult)); return 0; });
            return called.Task;
        }

        MailItem Shown()
        {
            // Takes the last inspector's item; the verb tests read it as the mail the last verb
            // opened.
            return _host.Run(() => _app.OpenInspectors.Last().Item);
        }

        string Describe(MailItem mail)
        {
            // Gives one line per mail: "read" or "compose" by Sent, then the subject, the HTML
            // body and the attachment names in brackets. A reply with no attachments gives
            // "compose RE: Quarterly <hr/><p>Q3</p> []".
            return _host.Run(() => (mail.Sent ? "read " : "compose ") + mail.Subject + " " + mail.HTMLBody + " [" + string.Join(", ", mail.Attachments.Items.Select(a => a.FileName)) + "]");
        }

        [Fact]
        public async Task Toggle_ShowsThePaneAttachedToTheCompanionUntilItsSessionEnds()
        {
            // A window of this test's own, apart from _window; the test closes it further down.
            var explorer = _host.Run(() => _app.OpenExplorer());
            var pane = Pane(explorer);
            // no pane of any window listens after a session end
            await Notify("trayApp.session.end");
            await Listening(0);
            Assert.Equal("Show", Toggle(explorer, "label"));
            Assert.Equal(false, Toggle(explorer, "pressed"));
            try
            {
                // Turns the companion's allowApp flag off before the pane attaches, so the check
                // the pane makes on attaching sees it off.
                await HostSession.Request("/stub/flags?allowApp=0", "");
                Toggle(explorer);
                await Listening(1);
                Assert.True(pane.Visible);
                Assert.Equal("Hide", Toggle(explorer, "label"));
                Assert.Equal(true, Toggle(explorer, "pressed"));
                // the attached pane asks the companion whether the add-in may work
                var handler = (CommandCallbackHandlerOutlookBase)_host.Run(() => ((IAppInt)_host.Loader.AddIn).GetCommandHandler(new RibbonControl("toggleButtonTaskPane", explorer)));
                await _host.Until(() => !handler.AllowApp, "AllowApp stayed true");
            }
            finally
            {
                // Restores the flag and makes the add-in read it again whatever failed above, so
                // the other tests that share the add-in find it allowed.
                await HostSession.Request("/stub/flags?allowApp=1", "");
                await ThisAddIn.CheckAppFlagAsync();
            }

            await Notify("trayApp.session.end");
            // A session end hides a shown pane and turns its toggle back to Show.
            await _host.Until(() => !pane.Visible, "the session end did not hide the pane");
            Assert.Equal("Show", Toggle(explorer, "label"));
            await Listening(0);
            // hidden with the toggle, it detaches too
            Toggle(explorer);
            await Listening(1);
            Toggle(explorer);
            await Listening(0);
            Assert.False(pane.Visible);

            // closing the window stores whether its pane was shown, unless the setting is "Stateless"
            Toggle(explorer);
            await Listening(1);
            try
            {
                _host.Run(() => { explorer.CloseWindow(); return 0; });
                // Closing the explorer while its pane is shown writes Show.
                Assert.Equal("Show", Registry.CurrentUser.OpenSubKey(PaneKey).GetValue("COREPaneState"));
                // With the value set to Stateless, closing another window leaves the value as it
                // is.
                using (var key = Registry.CurrentUser.CreateSubKey(PaneKey))
                    key.SetValue("COREPaneState", "Stateless");
                _host.Run(() => { _app.OpenExplorer().CloseWindow(); return 0; });
                Assert.Equal("Stateless", Registry.CurrentUser.OpenSubKey(PaneKey).GetValue("COREPaneState"));
            }
            finally
            {
                // With false, no exception is thrown if the key is missing. Deleting the key keeps
                // this state from reaching the explorers of later tests.
                Registry.CurrentUser.DeleteSubKeyTree(PaneKey, false);
            }
        }

        [Fact]
        public async Task NewExplorer_ShowsThePaneWhenItWasShownAtTheLastClose()
        {
            // Ends the session first so no pane listens; Listening(1) below then counts only the
            // new window's pane.
            await Notify("trayApp.session.end");
            await Listening(0);
            try
            {
                // A new explorer reads the stored state when it opens. Show opens it with its pane
                // shown and attached, and Hide opens it with the pane hidden.
                using (var key = Registry.CurrentUser.CreateSubKey(PaneKey))
                    key.SetValue("COREPaneState", "Show");
                var shown = _host.Run(() => _app.OpenExplorer());
                Assert.True(Pane(shown).Visible);
                Assert.Equal("Hide", Toggle(shown, "label"));
                Assert.Equal(true, Toggle(shown, "pressed"));
                await Listening(1);

                using (var key = Registry.CurrentUser.CreateSubKey(PaneKey))
                    key.SetValue("COREPaneState", "Hide");
                var hidden = _host.Run(() => _app.OpenExplorer());
                Assert.False(Pane(hidden).Visible);
                Assert.Equal("Show", Toggle(hidden, "label"));
                // Closing these windows writes the state again, and the finally deletes it.
                _host.Run(() => { hidden.CloseWindow(); shown.CloseWindow(); return 0; });
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(PaneKey, false);
            }
        }

        [Fact]
        public async Task GetVerbs_OffersTheVerbsOfTheSelectedKindsThatTheFlagsAllow()
        {
            var page = await LandingPage();
            // A flag may be true or 1. MoveOrCopy is offered when canMove or canCopy allows it, so
            // canMove false with canCopy 1 still offers it, while the last flags below, with
            // canMove 0 and no canCopy, drop it.
            const string flags = "{\"canViewMetadata\":true,\"canMove\":false,\"canCopy\":1}";
            // Keeps the ID of each offered verb, in the order the page gets them.
            Func<string, string, string[]> verbs = (selection, f) => JArray.Parse(page.GetVerbs(selection, f)).Select(v => (string)v["ID"]).ToArray();
            string mail = Doc("5", "mail.msg", isEmail: true), document = Doc("4", "deck.pptx"), folder = Doc("2", "Projects", isFolder: true);

            // A mail gets the five verbs for any item, the two new-mail verbs and, for mails
            // alone, reply and forward.
            Assert.Equal(new[] { "Metadata", "MoveOrCopy", "Tags", "Share", "Comments", "Attach_To_New_Email", "Link_In_New_Email", "Reply_To_This_Email", "Forward_This_Email" }, verbs(Selection(mail), flags));
            Assert.Equal(new[] { "Metadata", "MoveOrCopy", "Tags", "Share", "Comments", "Attach_To_New_Email", "Link_In_New_Email" }, verbs(Selection(document), flags));
            // A .eml marked isEmail gets only the document verbs, so isEmail alone does not bring
            // reply and forward; the shown difference from mail.msg is the extension.
            Assert.Equal(verbs(Selection(document), flags), verbs(Selection(Doc("9", "notes.eml", isEmail: true)), flags));
            // Folders get only the five verbs common to every kind.
            Assert.Equal(new[] { "Metadata", "MoveOrCopy", "Tags", "Share", "Comments" }, verbs(Selection(folder), flags));
            // for several items, the verbs allowing many that serve every item's kind
            Assert.Equal(new[] { "Metadata", "MoveOrCopy", "Attach_To_New_Email", "Link_In_New_Email" }, verbs(Selection(mail, document), flags));
            Assert.Equal(new[] { "Metadata", "MoveOrCopy" }, verbs(Selection(document, folder), flags));
            Assert.Equal(new[] { "Tags", "Share", "Comments", "Attach_To_New_Email", "Link_In_New_Email" }, verbs(Selection(document), "{\"canViewMetadata\":false,\"canMove\":0}"));
            // Display names follow the same order as the IDs.
            Assert.Equal(new[] { "Metadata", "Move to/Copy to..", "Attach to New Email", "Link in New Email" },
                JArray.Parse(page.GetVerbs(Selection(mail, document), flags)).Select(v => (string)v["DisplayName"]));

            // Open_This_Email has no name, so it is never offered, but is found by its id
            Assert.Equal("{\"DisplayName\":\"\",\"ID\":\"Open_This_Email\",\"DocTypes\":[0],\"AllowMultiple\":false,\"Flags\":null}", page.GetVerb("Open_This_Email"));
            // An unknown ID gives an empty string.
            Assert.Equal("", page.GetVerb("Open"));
        }

        [Fact]
        public async Task DoVerb_AttachesOrLinksTheDocumentsInANewMail()
        {
            // Looks up the ids the companion gave these documents, so the selection names
            // documents that are really stored.
            int deck = await HostSession.DocumentId("deck.pptx"), report = await HostSession.DocumentId("report.docx");
            var selection = Selection(Doc(deck.ToString(), "deck.pptx"), Doc(report.ToString(), "report.docx"));
            // Records the temp download folders already present, so only folders the verb creates
            // are checked afterwards.
            var temp = Directory.GetDirectories(Path.GetTempPath(), "trayapp-*");

            // The first await readies the page and starts the verb; Within waits for the
            // callback's true.
            Assert.Equal(true, await Within(await DoVerb("Attach_To_New_Email", selection)));
            var attached = Shown();
            Assert.False(attached.Sent);
            // Attachments keep the order of the selection and are embedded by value.
            Assert.Equal(new[] { "deck.pptx", "report.docx" }, attached.Attachments.Items.Select(a => a.FileName));
            Assert.All(attached.Attachments.Items, a => Assert.Equal(Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue, a.Type));
            // the downloaded copies are deleted once attached
            Assert.Empty(Directory.GetDirectories(Path.GetTempPath(), "trayapp-*").Except(temp).SelectMany(Directory.GetFiles));

            Assert.Equal(true, await Within(await DoVerb("Link_In_New_Email", selection)));
            var linked = Shown();
            // Each verb opens a new compose window.
            Assert.NotSame(attached, linked);
            Assert.StartsWith("<div", linked.HTMLBody);
            // The link points at the companion's share view for the document id.
            Assert.Contains("<a class=\"coreLink\" href=\"" + HostSession.Companion + "/share/view/" + report + "\">report.docx</a>", linked.HTMLBody);
            // the block shows the two logos attached with content ids
            Assert.Equal(new[] { "header logo", "core logo" }, linked.Attachments.Items.Select(a => a.DisplayName));
            // Each logo's content id, read through ContentId, appears as a cid: reference in the
            // body.
            Assert.All(linked.Attachments.Items, a => Assert.Contains("cid:" + a.PropertyAccessor.GetProperty(ContentId), linked.HTMLBody));
        }

        [Fact]
        public async Task DoVerb_RepliesToForwardsOrOpensAMailStoredInCore()
        {
            // Builds a .msg with one attachment in a fixed temp folder. It uploads the file to
            // folder 2 with overwrite on, so reruns replace it, and selects it as an email by the
            // id the upload returns.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "outlookpanetests")).FullName;
            var file = Path.Combine(folder, "Quarterly.msg");
            File.WriteAllText(Path.Combine(folder, "figures.txt"), "figures");
            _host.Run(() => { var mail = new MailItem(_app, "Quarterly", true) { HTMLBody = "<p>Q3</p>" }; mail.Attachments.Add(Path.Combine(folder, "figures.txt")); mail.SaveAs(file); return 0; });
            var stored = await HostSession.Request("/stub/upload?parentId=2&overwrite=1", JsonConvert.SerializeObject(new { paths = new[] { file } }));
            var selection = Selection(Doc((string)stored["documents"][0]["id"], "Quarterly.msg", isEmail: true));

            Assert.Equal(true, await Within(await DoVerb("Reply_To_This_Email", selection)));
            // The reply quotes the body after <hr/> and drops the attachment.
            Assert.Equal("compose RE: Quarterly <hr/><p>Q3</p> []", Describe(Shown()));
            Assert.Equal(true, await Within(await DoVerb("Forward_This_Email", selection)));
            // The forward quotes the body after <hr/> and keeps the attachment.
            Assert.Equal("compose FW: Quarterly <hr/><p>Q3</p> [figures.txt]", Describe(Shown()));
            Assert.Equal(true, await Within(await DoVerb("Open_This_Email", selection)));
            // Opening shows the stored mail as read, with its body unchanged.
            Assert.Equal("read Quarterly <p>Q3</p> [figures.txt]", Describe(Shown()));
        }

        // Tags, Share and Comments show the first item's page, Metadata the page of all
        [Theory]
        [InlineData("Tags", "Tags/#/?userID=&docID=4")]
        [InlineData("Share", "share/#/?userID=&docID=4")]
        [InlineData("Comments", "comments/#/?userID=&docID=4")]
        [InlineData("Metadata", "metadata/#/?resourceIDs=[\"4\",\"7\"]")]
        public async Task DoVerb_ShowsTheDocumentsPageUntilThePageClosesIt(string verb, string url)
        {
            var called = await DoVerb(verb, Selection(Doc("4", "deck.pptx"), Doc("7", "report.docx")));
            // Waits for the dialog the verb opens; the verb's callback stays pending while the
            // dialog is shown.
            var dialog = await _host.Dialog<GenericBrowserHost>();

            Assert.Equal(HostSession.Companion + "/portal/" + url, dialog.URI.ToString());
            Assert.False(called.IsCompleted);
            // The page's success response "close" closes the dialog and completes the verb with
            // true.
            _host.Run(() => { ((PageCallback)_host.Page(dialog)).ResponseSuccess("close"); return 0; });
            Assert.Equal(true, await Within(called));
        }

        [Fact]
        public async Task DoVerb_MoveOrCopyShowsTheFolderPageUntilTheCompanionMoved()
        {
            int picture = await HostSession.DocumentId("picture.png");
            var called = await DoVerb("MoveOrCopy", Selection(Doc(picture.ToString(), "picture.png")));
            var dialog = await _host.Dialog<MoveCopyPage>();
            try
            {
                Assert.Equal(HostSession.Companion + "/portal/#/files?display=0&mode=4", dialog.URI.ToString());
                // sent again until the page's socket took it (the answer counts other pages' sockets too)
                for (int i = 0; i < 30 && !called.IsCompleted; i++)
                {
                    // Each round reports a move of the picture into folder 2 and waits up to a
                    // second for the callback. After 30 rounds, Within still allows 30 more
                    // seconds.
                    await HostSession.Request("/stub/movecopy?ids=" + picture + "&parentId=2&action=move", "");
                    await Task.WhenAny(called, Task.Delay(1000));
                }
                Assert.Equal(true, await Within(called));
                // The dialog hides once the move is reported.
                Assert.False(dialog.Visible);
            }
            finally
            {
                // Moves the picture back to folder 1 whatever happened, so later runs find it
                // where they expect.
                await HostSession.Request("/stub/movecopy?ids=" + picture + "&parentId=1&action=move", "");
            }
        }

        [Fact]
        public async Task SelectedObjs_GiveTheFirstIdOrEveryNumericId()
        {
            // numbers or numeric text, for the verbs of many
            var called = await DoVerb("Metadata", Selection(JsonConvert.SerializeObject(new { id = 12 }), Doc("0013", "b.docx")));
            var dialog = await _host.Dialog<GenericBrowserHost>();
            Assert.EndsWith("resourceIDs=[\"12\",\"13\"]", dialog.URI.ToString());
            // Closing the dialog directly also completes the verb with true.
            _host.Run(() => { dialog.Close(); return 0; });
            Assert.Equal(true, await Within(called));

            // an id that is no number fails the verb before its page: the page is never called back
            Assert.False((await DoVerb("MoveOrCopy", Selection(Doc("4", "a.docx"), Doc("x7", "b.docx")))).IsCompleted);
            // An empty selection leaves Tags with no first id, so it never calls back.
            Assert.False((await DoVerb("Tags", "[]")).IsCompleted);
            // no item: nothing to move, no page
            Assert.Equal(true, await Within(await DoVerb("MoveOrCopy", "[]")));
            // Checks on the host's thread that none of the verbs above left a browser dialog open.
            Assert.Empty(_host.Run(() => System.Windows.Forms.Application.OpenForms.OfType<GenericBrowserHost>().ToList()));
        }

        [Fact]
        public async Task Notification_HidesThePaneOnlyWhenTheSessionOrTheConnectivityEnds()
        {
            // every shown pane hides on a session end; then this window's pane is shown and attached again
            var panes = (TaskPanes)typeof(ThisAddIn).GetField("CustomTaskPanes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_host.Loader.AddIn);
            // Repeats the session end, one a second for up to 30 rounds, until no pane of any
            // window is visible.
            for (int i = 0; i < 30 && _host.Run(() => panes.Cast<TaskPane>().Any(p => p.Visible)); i++)
            {
                await Notify("trayApp.session.end");
                await Task.Delay(1000);
            }
            // Shows _window's pane again and waits until it is attached.
            await LandingPage();
            await Task.Delay(2000);
            var pane = Pane(_window);
            // Neither a session start nor an other notification hides the shown pane.
            await Notify("trayApp.session.start");
            await Notify("trayApp.other");
            await Task.Delay(1000);
            Assert.True(pane.Visible);

            // sent again until the pane's socket took it
            for (int i = 0; i < 30 && pane.Visible; i++)
            {
                // A connectivity end hides the pane, as the session end above did.
                await Notify("trayApp.serverConnectivity.end");
                await Task.Delay(1000);
            }
            Assert.False(pane.Visible);
        }
    }
}
