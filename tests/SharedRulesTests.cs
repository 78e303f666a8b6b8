/*
 * Checks shared add-in pieces directly, without a host. Among them: how a VerbProvider filters its
 * verbs for a JSON selection and a JSON flag set, and how command handlers answer and route ribbon
 * controls. Other tests cover how VerbManager asks an add-in's handler and falls back when it has
 * none, and how cache paths yield user and document ids. The rest cover the texts and images the
 * shared resources give, when page bridges accept a URL, login and tray service failure paths, and
 * the client signature helper. Each test builds what it needs, mostly through helpers such as
 * Provider and Handler.
 */
using System;
using System.Collections.Generic;
using CoreShared2013;
using CoreShared2013.BrowserUI;
using CoreShared2013.TorbeTix;
using Microsoft.Office.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OfficeStandIn;
using Xunit;

namespace Program.Tests
{
    public class SharedRulesTests
    {
        /// <summary>
        /// Serializes one document with id 7; the JSON property names come from the anonymous
        /// type's members, so name, isEmail and isFolder are the keys in each entry.
        /// </summary>
        static string Doc(string name, bool isEmail = false, bool isFolder = false)
        {
            return JsonConvert.SerializeObject(new { id = "7", name, isEmail, isFolder });
        }

        /// <summary>
        /// Serializes the already-encoded documents as an array of strings, so the selection is a
        /// JSON array whose items are JSON texts, not objects: two documents give
        /// ["{...}","{...}"].
        /// </summary>
        static string Selection(params string[] docs)
        {
            return JsonConvert.SerializeObject(docs);
        }

        /// <summary>
        /// Five verbs cover the filters: Mail only for mail, Meta for one document or folder gated
        /// by CanViewMetadata, Move gated by CanMove or CanCopy, NoFlags with an empty flag list,
        /// and Hidden with an empty display name, which no result in these tests includes.
        /// </summary>
        static VerbProvider Provider()
        {
            var provider = new VerbProvider();
            provider.AddVerb(new Verb { ID = "Mail", DisplayName = "Mail", DocTypes = new[] { DocType.OUTLOOK_MAIL }, AllowMultiple = true });
            provider.AddVerb(new Verb { ID = "Meta", DisplayName = "Meta", DocTypes = new[] { DocType.OTHER_DOC, DocType.FOLDER }, AllowMultiple = false, Flags = new[] { VerbFlags.CanViewMetadata } });
            provider.AddVerb(new Verb { ID = "Move", DisplayName = "Move", DocTypes = new[] { DocType.OTHER_DOC }, AllowMultiple = true, Flags = new[] { VerbFlags.CanMove, VerbFlags.CanCopy } });
            provider.AddVerb(new Verb { ID = "NoFlags", DisplayName = "NoFlags", DocTypes = new[] { DocType.OTHER_DOC }, AllowMultiple = true, Flags = new string[0] });
            provider.AddVerb(new Verb { ID = "Hidden", DisplayName = "", DocTypes = new[] { DocType.OTHER_DOC }, AllowMultiple = true });
            return provider;
        }

        /// <summary>
        /// Takes each result's ID in order, so the assertions also check that results keep the
        /// order in which the verbs were added.
        /// </summary>
        static List<string> VerbIds(string json)
        {
            var ids = new List<string>();
            foreach (var verb in JArray.Parse(json))
                ids.Add((string)verb["ID"]);
            return ids;
        }

        [Fact]
        public void GetVerbs_FiltersByDocumentTypeSelectionSizeAndFlags()
        {
            var provider = Provider();
            // canMove is 0, so Move passes only through canCopy, and canViewMetadata lets Meta
            // through.
            var allFlags = "{\"canViewMetadata\":true,\"canMove\":0,\"canCopy\":1}";

            // a .msg flagged as email is a mail; an email without .msg is a document
            Assert.Equal(new[] { "Mail" }, VerbIds(provider.GetVerbs(Selection(Doc("a.msg", isEmail: true)), allFlags)));
            Assert.Equal(new[] { "Meta", "Move" }, VerbIds(provider.GetVerbs(Selection(Doc("a.eml", isEmail: true)), allFlags)));
            // A folder matches only Meta, the one verb that lists FOLDER.
            Assert.Equal(new[] { "Meta" }, VerbIds(provider.GetVerbs(Selection(Doc("f", isFolder: true)), allFlags)));
            // AllowMultiple = false drops Meta for two documents; a mixed selection matches no verb
            Assert.Equal(new[] { "Move" }, VerbIds(provider.GetVerbs(Selection(Doc("a.docx"), Doc("b.pptx")), allFlags)));
            Assert.Empty(VerbIds(provider.GetVerbs(Selection(Doc("a.docx"), Doc("a.msg", isEmail: true)), allFlags)));
            // flags are OR-ed; false and 0 count as off; an empty Flags list never passes
            Assert.Equal(new[] { "Move" }, VerbIds(provider.GetVerbs(Selection(Doc("a.docx")), "{\"canViewMetadata\":false,\"canCopy\":2}")));
            Assert.Empty(VerbIds(provider.GetVerbs(Selection(Doc("a.docx")), "{\"canViewMetadata\":false,\"canMove\":0}")));
            // An empty selection yields an empty string rather than an empty JSON array.
            Assert.Equal("", provider.GetVerbs("[]", allFlags));
        }

        [Fact]
        public void GetVerb_ReturnsTheVerbById()
        {
            var provider = Provider();

            Assert.Equal("Move", (string)JObject.Parse(provider.GetVerb("Move"))["DisplayName"]);
            // An unknown id also yields an empty string, not null.
            Assert.Equal("", provider.GetVerb("Unknown"));
        }

        /// <summary>
        /// Every handler built here carries the save label, screen tip and image whatever id it
        /// owns, which is why the label check expects the save text; the id is added after the
        /// initializer into the config's own commandIDs collection.
        /// </summary>
        static CommandCallbackHandlerBase Handler(string id, Func<bool> func = null, AsyncFunc<bool> asyncFunc = null)
        {
            var config = new CommandCallbackConfigParameters
            {
                labelID = StringID.Label_SaveToCore,
                screenTipID = StringID.ScreenTip_SaveToCore,
                imageID = ImageID.Save,
                func = func,
                asyncFunc = asyncFunc
            };
            config.commandIDs.Add(id);
            return new CommandCallbackHandlerBase(config);
        }

        [Fact]
        public void CommandCallbackHandlers_RouteToTheHandlerOwningTheControl()
        {
            var handlers = new CommandCallbackHandlers();
            var save = Handler("SaveToCore");
            var open = Handler("OpenFromCore");
            handlers.AddHandler("save", save);
            handlers.AddHandler("open", open);

            // Lookup goes by the control's id across all registered handlers, and an id that no
            // handler owns gives null.
            Assert.Same(open, handlers.GetCommandHandler(new RibbonControl("OpenFromCore")));
            Assert.Null(handlers.GetCommandHandler(new RibbonControl("Other")));
            // RemoveHandler takes the registration name, not a control id. Afterwards the control
            // is no longer routed, and GetHandler by that name throws KeyNotFoundException.
            handlers.RemoveHandler("open");
            Assert.Null(handlers.GetCommandHandler(new RibbonControl("OpenFromCore")));
            Assert.Throws<KeyNotFoundException>(() => handlers.GetHandler("open"));
        }

        [Fact]
        public void CommandCallbackHandlerBase_AnswersOnlyForItsOwnControls()
        {
            var handler = Handler("SaveToCore");
            var own = new RibbonControl("SaveToCore");
            var other = new RibbonControl("Other");

            Assert.Equal("Save to CORE", handler.GetLabel(own));
            Assert.Equal("Save the active document to CORE.", handler.GetScreenTip(own));
            Assert.NotNull(handler.GetImage(own));
            // Foreign controls get null texts and image but true for visible and pressed, so those
            // two defaults do not depend on owning the control.
            Assert.Null(handler.GetLabel(other));
            Assert.Null(handler.GetScreenTip(other));
            Assert.Null(handler.GetImage(other));
            Assert.True(handler.GetVisible(other));
            Assert.True(handler.GetPressed(other));
        }

        [Fact]
        public void CommandCallbackHandlerBase_OnActionRunsTheActionsOfTheClickedId()
        {
            // Each counter goes up when its lambda is invoked, before the lambda returns its task,
            // so all can be checked as soon as OnAction returns.
            int syncRuns = 0, asyncRuns = 0, addedRuns = 0;
            var handler = Handler("SaveToCore", () => { syncRuns++; return true; },
                () => { asyncRuns++; return System.Threading.Tasks.Task.FromResult(true); });
            handler.AddCommandAsyncFunc("SaveToCoreBS", () => { addedRuns++; return System.Threading.Tasks.Task.FromResult(true); });

            // SaveToCore runs both the sync and the async function, SaveToCoreBS runs only the
            // added one, and Other runs nothing, which the totals of one each confirm.
            handler.OnAction(new RibbonControl("SaveToCore"));
            handler.OnAction(new RibbonControl("SaveToCoreBS"));
            handler.OnAction(new RibbonControl("Other"));

            Assert.Equal(1, syncRuns);
            Assert.Equal(1, asyncRuns);
            Assert.Equal(1, addedRuns);
            // Adding an async function for an id also makes the handler claim that id.
            Assert.True(handler.CanHandleCommand(new RibbonControl("SaveToCoreBS")));
        }

        /// <summary>
        /// A minimal IAppInt that routes controls to its own handler set and echoes the requested
        /// id into the customUI text, so a test can see which id VerbManager passed on.
        /// </summary>
        class AddIn : IAppInt
        {
            public CommandCallbackHandlers Handlers = new CommandCallbackHandlers();

            public IRibbonCommandCallbackBase GetCommandHandler(IRibbonControl control)
            {
                return Handlers.GetCommandHandler(control);
            }

            public string GetUIXML(string id)
            {
                return "<customUI id='" + id + "'/>";
            }
        }

        /// <summary>
        /// Overrides only enabled and visible to return false, so the manager's answers for its
        /// control show that these overrides are consulted.
        /// </summary>
        class DisabledHandler : CommandCallbackHandlerBase
        {
            public DisabledHandler(CommandCallbackConfigParameters config) : base(config) { }

            public override bool OnGetEnabled(IRibbonControl control) { return false; }

            public override bool OnGetVisible(IRibbonControl control) { return false; }
        }

        [Fact]
        public void VerbManager_AsksTheAddInsHandlerAndFallsBackWithoutOne()
        {
            var addIn = new AddIn();
            var config = new CommandCallbackConfigParameters { labelID = StringID.Label_OpenFromCore };
            config.commandIDs.Add("OpenFromCore");
            addIn.Handlers.AddHandler("open", new DisabledHandler(config));
            var manager = new VerbManager(addIn);
            var own = new RibbonControl("OpenFromCore");
            var other = new RibbonControl("Other");

            // GetCustomUI returns the add-in's XML for the given ribbon id unchanged.
            Assert.Equal("<customUI id='Microsoft.PowerPoint.Presentation'/>", manager.GetCustomUI("Microsoft.PowerPoint.Presentation"));
            Assert.Equal("Open from CORE", manager.GetLabel(own));
            Assert.False(manager.GetEnabled(own));
            Assert.False(manager.GetVisible(own));
            // With no handler for a control, the manager falls back to an empty label, true for
            // enabled, visible and pressed, and null for image and content.
            Assert.Equal("", manager.GetLabel(other));
            Assert.True(manager.GetEnabled(other));
            Assert.True(manager.GetVisible(other));
            Assert.True(manager.GetPressed(other));
            Assert.Null(manager.GetImage(other));
            Assert.Null(manager.GetContent(other));
        }

        /// <summary>
        /// The rows cover a path with both ids, then a path mixing a forward-slash root with
        /// backslashes. Next comes a cache path with only the user folder, which gives an empty
        /// document id. Last is a path outside the cache, which gives two empty ids.
        /// </summary>
        [Theory]
        [InlineData(@"C:\Users\me\.otcoresettings\123\456\deck.pptx", "123", "456")]
        [InlineData(@"/root/.otcoresettings\1001\3\deck.pptx", "1001", "3")]
        [InlineData(@"C:\Users\me\.otcoresettings\123\deck.pptx", "123", "")]
        [InlineData(@"C:\docs\deck.pptx", "", "")]
        public void GetUserIDDocID_ReadsTheFirstTwoDigitSegments(string path, string userID, string docID)
        {
            // Both start null, so the empty expectations show that the method writes empty strings
            // rather than leaving them untouched.
            string user = null, doc = null;

            Core.Instance().GetUserIDDocID(path, ref user, ref doc);

            Assert.Equal(userID, user);
            Assert.Equal(docID, doc);
        }

        [Fact]
        public void SharedResources_GiveTextsImagesAndTheConnectingPage()
        {
            Assert.Equal("Open from CORE", SharedResources.GetString(StringID.Label_OpenFromCore));
            Assert.Equal("Open from CORE QAT", SharedResources.GetString(StringID.Label_OpenFromCoreQAT));
            // Undefined ids give an empty string for text and null for images.
            Assert.Equal(string.Empty, SharedResources.GetString(StringID.UNDEFINED));
            Assert.NotNull(SharedResources.GetImage(ImageID.Picture));
            Assert.Null(SharedResources.GetImage(ImageID.UNDEFINED));
            Assert.NotNull(SharedResources.GetIcon(IconID.Core));

            string html = SharedResources.GetConnectingHTML();
            Assert.Contains("Connecting to CORE", html);
            // The connecting page carries its image inline as a base64 PNG data URI.
            Assert.Contains("data:image/png;base64,", html);
            Assert.Contains("Please upgrade your web browser", SharedResources.GetUnsupportedBrowserHTML());
        }

        [Fact]
        public void PageBridge_IsRightTargetOnlyUnderItsPageAndSetsUpOncePerPage()
        {
            // PageURI is the prefix that a URL must fall under to count as the bridge's page.
            var bridge = new PageBridge(new System.Windows.Forms.WebBrowser()) { PageURI = "http://localhost:51617/portal/" };

            bridge.SetUpBridge("http://localhost:51617/portal/#/files?mode=0");
            Assert.True(bridge.HasBridge());
            Assert.True(bridge.IsRightTarget("http://localhost:51617/portal/#/files?mode=0"));
            // The host's case is ignored, and any path under the page prefix counts.
            Assert.True(bridge.IsRightTarget("http://LOCALHOST:51617/portal/tags/"));
            // A URL outside the page answers false, and the bridge is gone by the next check.
            Assert.False(bridge.IsRightTarget("http://localhost:51617/signin/"));
            Assert.False(bridge.HasBridge());
            // A different port or a non-http URL fails, and once PageURI is null nothing matches.
            Assert.False(bridge.IsRightTarget("http://localhost:8080/portal/"));
            Assert.False(bridge.IsRightTarget("about:blank"));
            bridge.PageURI = null;
            Assert.False(bridge.IsRightTarget("http://localhost:51617/portal/"));
        }

        [Fact]
        public void LoginPageBridge_CountsOnlyASessionAsALogin()
        {
            using (var window = new BrowserWindow())
            {
                var bridge = new LoginPageBridge(window.Browser);

                // the page reports a failed login or a logout without a session
                ((PageCallback)bridge.ObjectForScripting).ResponseSuccess("null");

                // A null answer must leave SuccessCallBack false; the using block disposes the
                // window afterwards.
                Assert.False(window.SuccessCallBack);
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task TrayAppServiceBase_TriesAFailedSetupAgain()
        {
            // Built with null, both calls must fail, and the second shows that a failed first
            // setup does not leave the service reporting success.
            var service = new TrayAppServiceBase(null);

            Assert.False(await service.InitAsyn());
            Assert.False(await service.InitAsyn());
        }

        [Fact]
        public void ClientSignature_IsBase64OfOneRsaBlock()
        {
            var first = Core.getClientSignature("officeApp");
            var second = Core.getClientSignature("officeApp");

            // The decoded text must be 256 bytes, one block of the key, and FromBase64String
            // throws if the text is not valid base64.
            Assert.Equal(256, Convert.FromBase64String(first).Length);
            // OAEP padding is random, so two signatures of the same packet differ
            Assert.NotEqual(first, second);
        }
    }
}
