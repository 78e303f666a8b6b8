/*
 * Sets up the one host session that every Outlook test class shares, and checks the add-in's
 * ribbon answers, its command routing, its message-class filter and its attachment menu.
 * OutlookHostFixture puts aside the stored pane state and writes a filter before the add-in loads,
 * then writes the state back on dispose. The collection definition makes xunit build that fixture
 * once for all classes in the Outlook collection and run those classes one at a time. The tests
 * read ribbon properties through the host and route controls through IAppInt.GetCommandHandler.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CoreOutlook;
using CoreShared2013;
using Microsoft.Win32;
using OfficeStandIn;
using Xunit;
using MailItem = OfficeStandIn.MailItem;

namespace Program.Tests
{
    public class OutlookHostFixture : IDisposable
    {
        /// <summary>
        /// Each string value under this key is a message-class pattern for the add-in's filter.
        /// </summary>
        public const string FilterKey = @"Software\AlraVia\Core\Settings\Outlook\MessageClassFilter";
        public const string PaneKey = @"Software\AlraVia\Core\Settings\Outlook\COREPane";
        /// <summary>
        /// One application shared by every test in the collection.
        /// </summary>
        public readonly OutlookApplication Application = new OutlookApplication();
        public readonly HostSession Session;
        // the pane state stored at the last close, put aside while the tests run (each explorer reads it)
        readonly object _paneState;

        public OutlookHostFixture()
        {
            // Opened writable, and the key may be missing, hence the ?. operators. When it is
            // missing, nothing is saved and Dispose restores nothing.
            using (var key = Registry.CurrentUser.OpenSubKey(PaneKey, true))
            {
                _paneState = key?.GetValue("COREPaneState");
                key?.DeleteValue("COREPaneState", false);
            }
            // read by the add-in at startup
            using (var key = Registry.CurrentUser.CreateSubKey(FilterKey))
                key.SetValue("Secure", "IPM.Note.Secure*");
            // Loads the add-in for the application; the filter above has to be written before this
            // call.
            Session = new HostSession(typeof(CoreOutlook.ThisAddIn), Application);
            // Waits for the first allowApp check, so the tests start with the flag already read.
            CoreOutlook.ThisAddIn.CheckAppFlagAsync().Wait();
        }

        public void Dispose()
        {
            Session.Dispose();
            Registry.CurrentUser.DeleteSubKeyTree(FilterKey, false);
            // Writes the saved pane state back only when there was one.
            if (_paneState != null)
                using (var key = Registry.CurrentUser.CreateSubKey(PaneKey))
                    key.SetValue("COREPaneState", _paneState);
        }
    }

    // An add-in loads once a process: the Outlook test classes share one.
    [CollectionDefinition("Outlook")]
    public class OutlookCollection : ICollectionFixture<OutlookHostFixture> { }

    // The Outlook add-in as the stand-in host loads it, against the companion stand-in.
    [Collection("Outlook")]
    public class OutlookTests : IDisposable
    {
        /// <summary>
        /// The named property set on an attachment to mark it; selecting a marked attachment hides
        /// the attachment commands listed below.
        /// </summary>
        const string LinksMarker = "http://schemas.microsoft.com/mapi/string/{FFF40745-D92F-4C11-9E14-92701F001EB3}/AlraVia.Core";
        /// <summary>
        /// The attachment menu commands that the marker hides.
        /// </summary>
        static readonly string[] AttachmentCommands = { "OpenAttach", "PrintAttach", "SaveAttachAs", "CutAttach", "CopyAttach", "RemoveAttach" };
        readonly OutlookApplication _app;
        readonly HostSession _host;

        public OutlookTests(OutlookHostFixture fixture)
        {
            _app = fixture.Application;
            _host = fixture.Session;
        }

        public void Dispose()
        {
            _host.Run(() => { foreach (var i in _app.OpenInspectors.ToList()) i.CloseWindow(); _app.Explorer.Select(new MailItem[0]); return 0; });
        }

        static string LocalFile(string name)
        {
            var path = Path.Combine(Path.GetTempPath(), "outlooktests", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Overwrites the file each time, with "local " plus its name.
            File.WriteAllText(path, "local " + name);
            return path;
        }

        /// <summary>
        /// files comes after an optional parameter, so a call with attachments passes the message
        /// class first, as Receive("Report", "IPM.Note", "report.txt") does.
        /// </summary>
        MailItem Receive(string subject, string messageClass = "IPM.Note", params string[] files)
        {
            // The message class is set after the mail arrives.
            return _host.Run(() => { var mail = _app.Receive(subject, files.Select(LocalFile).ToArray()); mail.MessageClass = messageClass; return mail; });
        }

        OutlookInspector Compose()
        {
            return Display(_host.Run(() => (MailItem)_app.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem)));
        }

        OutlookInspector Display(MailItem mail)
        {
            // Returns the last inspector, which is taken as the window just displayed.
            return _host.Run(() => { mail.Display(); return _app.OpenInspectors.Last(); });
        }

        void Select(params MailItem[] mails)
        {
            _host.Run(() => { _app.Explorer.Select(mails); return 0; });
        }

        object Get(string ribbonId, string id, string property)
        {
            // Passes no window, so the property is read for the host's default context.
            return _host.Get(_host.Ribbon(ribbonId), id, property);
        }

        [Fact]
        public void Startup_AnswersTheRibbonOfTheExplorerAndOfTheReadAndComposeWindows()
        {
            var mail = Receive("Report", "IPM.Note", "report.txt");
            Select(mail, Receive("Plan"));
            Assert.Equal("CORE", Get("Microsoft.Outlook.Explorer", "CoreOutlookGroupMail", "label"));
            // With the add-in allowed and two unfiltered mails selected, the save button is
            // enabled.
            Assert.Equal("Save to CORE", Get("Microsoft.Outlook.Explorer", "CoreOutlookGroupMail-SaveToCore", "label"));
            Assert.Equal(true, Get("Microsoft.Outlook.Explorer", "CoreOutlookGroupMail-SaveToCore", "enabled"));
            Assert.Equal("Show", Get("Microsoft.Outlook.Explorer", "toggleButtonTaskPane", "label"));
            Assert.Equal(false, Get("Microsoft.Outlook.Explorer", "toggleButtonTaskPane", "pressed"));
            Assert.Equal(true, Get("Microsoft.Outlook.Explorer", "ContextMenuMultipleItems-SaveToCore", "visible"));

            Display(mail);
            Assert.Equal("CORE", Get("Microsoft.Outlook.Mail.Read", "CoreOutlookGroupRead", "label"));
            Assert.Equal(true, Get("Microsoft.Outlook.Mail.Read", "CoreOutlookGroupRead-SaveToCore", "enabled"));
            Assert.Equal("Save Attachment", Get("Microsoft.Outlook.Mail.Read", "CoreOutlookGroupRead-SaveAttachmentsToCore", "label"));

            // the compose window's activation registers its drop targets: Windows-only, logged here
            Compose();
            Assert.Contains(HostLog.Lines, l => l.StartsWith("Inspector.Activate threw EntryPointNotFoundException"));
            Assert.Equal("Open from CORE", Get("Microsoft.Outlook.Mail.Compose", "CoreOutlookGroupCompose-InsertFromCore", "label"));
            Assert.Equal("Open Link", Get("Microsoft.Outlook.Mail.Compose", "CoreOutlookGroupCompose-InsertLinkFromCore", "label"));
            Assert.Equal(true, Get("Microsoft.Outlook.Mail.Compose", "CoreOutlookGroupCompose-InsertFromCore", "enabled"));
            Assert.Equal("Edit", Get("Microsoft.Outlook.Mail.Compose", "CoreOutlookGroupCompose-EditLinks", "label"));
            Assert.NotNull(Get("Microsoft.Outlook.Mail.Compose", "toggleButtonTaskPane", "image"));
        }

        [Fact]
        public void GetCommandHandler_AsksTheHandlersOfTheWindowInTheContext()
        {
            var addIn = (IAppInt)_host.Loader.AddIn;
            var inspector = Display(Receive("Routed"));
            // Asks the add-in for the handler of a control id in the given context, on the host's
            // thread.
            Func<string, object, IRibbonCommandCallbackBase> handler = (id, context) => _host.Run(() => addIn.GetCommandHandler(new RibbonControl(id, context)));

            Assert.IsType<SaveToCoreCommandHandler>(handler("CoreOutlookGroupRead-SaveToCore", inspector));
            // The read window's save id has no handler in an explorer.
            Assert.Null(handler("CoreOutlookGroupRead-SaveToCore", _app.Explorer));
            // Each window has its own toggle handler.
            Assert.NotSame(handler("toggleButtonTaskPane", _app.Explorer), handler("toggleButtonTaskPane", inspector));
            // a context menu's selection, or no context, goes to the active explorer
            Assert.Same(handler("toggleButtonTaskPane", _app.Explorer), handler("toggleButtonTaskPane", _app.Explorer.Selection));
            Assert.Same(handler("toggleButtonTaskPane", _app.Explorer), handler("toggleButtonTaskPane", null));
            // Attachment commands in an attachment selection go to the attachments menu handler.
            Assert.IsType<ContextMenuAttachmentsHandler>(handler("RemoveAttach", inspector.AttachmentSelection));

            _host.Run(() => inspector.CloseWindow());
            // Once its window closes, an inspector's handler is gone.
            Assert.Null(handler("CoreOutlookGroupRead-SaveToCore", inspector));
        }

        [Fact]
        public void StringFilter_MatchesWholeNamesOrPrefixesEndingInAStar()
        {
            var filter = new StringFilter();
            filter.AddFilter("IPM.Note.Secure*");
            filter.AddFilter("IPM.Appointment");

            // A pattern ending in a star matches any name starting with the text before the star,
            // including that text alone.
            Assert.True(filter.IsFiltered("IPM.Note.Secure"));
            Assert.True(filter.IsFiltered("IPM.Note.Secure.Sign"));
            Assert.True(filter.IsFiltered("IPM.Appointment"));
            // Other patterns match only the whole name, and the comparison is case-sensitive.
            Assert.False(filter.IsFiltered("IPM.Appointment.Meeting"));
            Assert.False(filter.IsFiltered("ipm.appointment"));
            Assert.False(filter.IsFiltered("IPM.Note"));
            filter.AddFilter("*");
            // A star on its own matches every name.
            Assert.True(filter.IsFiltered("IPM.Note"));
        }

        [Fact]
        public void GetFiltersFromRegistry_TakesTheKeysStringValues()
        {
            const string key = @"Software\AlraVia\Core\Tests\Filters";
            using (var filters = Registry.CurrentUser.CreateSubKey(key))
            {
                filters.SetValue("a", "IPM.Post");
                filters.SetValue("b", "REPORT.*");
                filters.SetValue("c", 7, RegistryValueKind.DWord);
            }
            try
            {
                // Only string values are read: the DWord 7 becomes no pattern.
                var filter = StringFilter.GetFiltersFromRegistry(key, false);
                Assert.True(filter.IsFiltered("IPM.Post"));
                Assert.True(filter.IsFiltered("REPORT.IPM.Note.NDR"));
                Assert.False(filter.IsFiltered("7"));
                // A missing key gives an empty filter.
                Assert.False(StringFilter.GetFiltersFromRegistry(key + @"\Missing", false).IsFiltered("IPM.Post"));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\AlraVia\Core\Tests", false);
            }
        }

        [Fact]
        public async Task SaveToCore_IsEnabledForAllowedSelectionsOfUnfilteredMails()
        {
            var plain = Receive("Plain");
            var secure = Receive("Secure", "IPM.Note.Secure.Sign");
            // Picks the explorer's save button or the read window's save button by the ribbon id.
            Func<string, object> saveEnabled = ribbonId => Get(ribbonId, ribbonId.EndsWith("Explorer") ? "CoreOutlookGroupMail-SaveToCore" : "CoreOutlookGroupRead-SaveToCore", "enabled");

            Select(plain);
            Assert.Equal(true, saveEnabled("Microsoft.Outlook.Explorer"));
            Select(plain, secure);
            // One filtered mail in the selection disables the save.
            Assert.Equal(false, saveEnabled("Microsoft.Outlook.Explorer"));
            Select();
            // An empty selection disables it too.
            Assert.Equal(false, saveEnabled("Microsoft.Outlook.Explorer"));
            Display(secure);
            Assert.Equal(false, saveEnabled("Microsoft.Outlook.Mail.Read"));
            Display(plain);
            Assert.Equal(true, saveEnabled("Microsoft.Outlook.Mail.Read"));

            try
            {
                // With allowApp off and read again, every save and insert button is disabled,
                // whatever is selected or open.
                await HostSession.Request("/stub/flags?allowApp=0", "");
                await CoreOutlook.ThisAddIn.CheckAppFlagAsync();
                Select(plain);
                Compose();
                Assert.Equal(false, saveEnabled("Microsoft.Outlook.Explorer"));
                Assert.Equal(false, saveEnabled("Microsoft.Outlook.Mail.Read"));
                Assert.Equal(false, Get("Microsoft.Outlook.Mail.Compose", "CoreOutlookGroupCompose-InsertFromCore", "enabled"));
            }
            finally
            {
                await HostSession.Request("/stub/flags?allowApp=1", "");
                // Restores the flag and reads it again, so the other tests find the add-in
                // allowed.
                await CoreOutlook.ThisAddIn.CheckAppFlagAsync();
            }
        }

        [Fact]
        public void AttachmentMenu_HidesTheBuiltInCommandsWhenTheLinksMarkerIsSelected()
        {
            var mail = Receive("Links", "IPM.Note", "notes.txt", "Core Links.ocl");
            // Marks the .ocl attachment with the links property.
            _host.Run(() => { mail.Attachments["Core Links.ocl"].PropertyAccessor.SetProperty(LinksMarker, "AlraVia.Core.Links"); return 0; });
            Select(mail);
            var handler = _host.Run(() => ((IAppInt)_host.Loader.AddIn).GetCommandHandler(new RibbonControl("OpenAttach", _app.Explorer.AttachmentSelection)));

            _host.Run(() => { _app.Explorer.SelectAttachments(new[] { "notes.txt" }); return 0; });
            Assert.All(AttachmentCommands, id => Assert.Equal(true, Get("Microsoft.Outlook.Explorer", id, "visible")));
            // Adding the marked attachment to the selection hides all six commands.
            _host.Run(() => { _app.Explorer.SelectAttachments(new[] { "notes.txt", "Core Links.ocl" }); return 0; });
            Assert.All(AttachmentCommands, id => Assert.Equal(false, Get("Microsoft.Outlook.Explorer", id, "visible")));
            // the menu's own commands stay Outlook's, which this handler never enables
            Assert.False(_host.Run(() => handler.GetEnabled(new RibbonControl("OpenAttach", _app.Explorer.AttachmentSelection))));
        }
    }
}
