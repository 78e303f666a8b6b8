/*
 * Checks saving from Outlook to the companion. A ribbon or context-menu click opens the upload
 * page, and GetUploadFiles lists the temp files the add-in wrote for the selected mails or
 * attachments. The test then plays the page: it uploads those files through the companion and
 * calls UploadComplete. Open and Upload share the page and the file list through _page and _files,
 * and the save button stays disabled while an upload runs, so each Open is followed by its Upload.
 * Classes declared here drive the enable and visibility rules of the save handler and of the
 * selection classes directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CoreOutlook;
using CoreShared2013;
using CoreShared2013.BrowserUI;
using Newtonsoft.Json.Linq;
using OfficeStandIn;
using Xunit;
using MailItem = OfficeStandIn.MailItem;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Program.Tests
{
    // Saving mails and attachments from Outlook to CORE, through the add-in the stand-in host loaded.
    [Collection("Outlook")]
    public class OutlookSaveTests : IDisposable
    {
        readonly OutlookApplication _app;
        readonly HostSession _host;

        public OutlookSaveTests(OutlookHostFixture fixture)
        {
            _app = fixture.Application;
            _host = fixture.Session;
        }

        public void Dispose()
        {
            // Closes the open windows and clears the explorer's selection, so each test starts
            // with nothing selected.
            _host.Run(() => { foreach (var i in _app.OpenInspectors.ToList()) i.CloseWindow(); _app.Explorer.Select(new MailItem[0]); return 0; });
        }

        MailItem Receive(string subject, params string[] files)
        {
            // Each attachment holds "local " plus its name, so uploaded contents can be traced
            // back to their file. Files of one name are overwritten from test to test.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "outlooksavetests")).FullName;
            foreach (var file in files)
                File.WriteAllText(Path.Combine(folder, file), "local " + file);
            return _host.Run(() => _app.Receive(subject, files.Select(f => Path.Combine(folder, f)).ToArray()));
        }

        void Run(Action action)
        {
            // For calls that give no result, such as Select, run through the host's Ui.
            _host.Ui.Invoke(action);
        }

        /// <summary>
        /// Set by Open and read by Upload: the dialog the last click opened and the file entries it
        /// listed.
        /// </summary>
        UploadSelectorAndProgressPage _page;
        JToken[] _files;

        /// <summary>
        /// A click that opens the upload page (mode 3): the names of the files it gets from GetUploadFiles.
        /// </summary>
        async Task<string[]> Open(string ribbonId, string id)
        {
            _host.Click(_host.Ribbon(ribbonId), id);
            _page = await _host.Dialog<UploadSelectorAndProgressPage>();
            // GetUploadFiles answers with a source and a files array. Each entry carries FileName
            // and FilePath, and the whole entry is later posted back as is.
            var files = JObject.Parse(_host.Run(() => ((UploadSelectorAndProgressPageCallback)_host.Page(_page)).GetUploadFiles()));
            Assert.Equal("Outlook", (string)files["source"]);
            _files = files["files"].ToArray();
            return _files.Select(f => (string)f["FileName"]).ToArray();
        }

        /// <summary>
        /// The page's part: the upload request stores the temp files in folder 2, then UploadComplete
        /// closes the page; gives the stored documents' contents once the add-in deleted the files.
        /// </summary>
        async Task<string[]> Upload()
        {
            var paths = _files.Select(f => (string)f["FilePath"]).ToArray();
            // Every listed path is an existing file under the temp folder before the upload.
            Assert.All(paths, p => Assert.True(p.StartsWith(Path.GetTempPath()) && File.Exists(p)));
            var stored = await HostSession.Request("/stub/upload?parentId=2&overwrite=1", new JObject { ["files"] = new JArray(_files) }.ToString());
            _host.Run(() => { ((UploadSelectorAndProgressPageCallback)_host.Page(_page)).UploadComplete(); return 0; });
            // Waits for both conditions: the page closing and every temp file deleted.
            await _host.Until(() => !_page.Visible && !paths.Any(File.Exists), "the page closes and the temp files are deleted");
            using (var web = new WebClient())
                return stored["documents"].Select(d => web.DownloadString(HostSession.Companion + "/api/v1/documents/" + d["id"] + "/contents")).ToArray();
        }

        // A calendar item, which is no mail.
        class AppointmentItem : Outlook.AppointmentItem
        {
            public string EntryID { get { return "1"; } }
            /// <summary>
            /// The message class IPM.Appointment marks the item as no mail.
            /// </summary>
            public string MessageClass { get { return "IPM.Appointment"; } }
        }

        [Fact]
        public async Task SaveSelection_UploadsEachSelectedMailAsAMsgNamedBySubject()
        {
            // One subject has a slash and the other is empty. The file names turn the slash into a
            // space and use No Subject for the empty one.
            var mails = new[] { Receive("Q1/Q2 report", "q1.txt"), Receive("") };
            Run(() => _app.Explorer.Select(mails));

            Assert.Equal(new[] { "Q1 Q2 report.msg", "No Subject.msg" }, await Open("Microsoft.Outlook.Explorer", "CoreOutlookGroupMail-SaveToCore"));
            // disabled while its upload runs
            Assert.Equal(false, _host.Get(_host.Ribbon("Microsoft.Outlook.Explorer"), "CoreOutlookGroupMail-SaveToCore", "enabled"));
            var stored = await Upload();
            // The stored .msg text starts with the original subject, slash kept, and then its
            // attachment line.
            Assert.StartsWith("Subject: Q1/Q2 report\nAttachment: q1.txt ", stored[0]);
            Assert.StartsWith("Subject: \n", stored[1]);
            Assert.Equal(true, _host.Get(_host.Ribbon("Microsoft.Outlook.Explorer"), "CoreOutlookGroupMail-SaveToCore", "enabled"));

            // the two mail context menus do the same
            foreach (var menu in new[] { "ContextMenuMailItem-SaveToCore", "ContextMenuMultipleItems-SaveToCore" })
            {
                Assert.Equal(new[] { "Q1 Q2 report.msg", "No Subject.msg" }, await Open("Microsoft.Outlook.Explorer", menu));
                await Upload();
            }

            // a save that fails on a calendar item leaves the next save free
            var ribbon = _host.Ribbon("Microsoft.Outlook.Explorer");
            // All in one UI call: the appointment is selected, the save is clicked and fails, and
            // the mails are selected again. The next Open still gets a page, so the failure did
            // not leave the button disabled.
            Run(() => { _app.Explorer.Select(new[] { new AppointmentItem() }); ribbon.Click("CoreOutlookGroupMail-SaveToCore"); _app.Explorer.Select(mails); });
            Assert.Equal(new[] { "Q1 Q2 report.msg", "No Subject.msg" }, await Open("Microsoft.Outlook.Explorer", "CoreOutlookGroupMail-SaveToCore"));
            await Upload();
        }

        [Fact]
        public async Task SaveOpenMail_UploadsTheReadMailAsAMsgNamedBySubject()
        {
            var mail = Receive("", "minutes.txt");
            Run(() => mail.Display());

            Assert.Equal(new[] { "No Subject.msg" }, await Open("Microsoft.Outlook.Mail.Read", "CoreOutlookGroupRead-SaveToCore"));
            // The read window saves the one mail it shows, attachment line included.
            Assert.StartsWith("Subject: \nAttachment: minutes.txt ", (await Upload()).Single());
        }

        [Fact]
        public async Task SaveAttachments_UploadsTheSelectedAttachmentsAndDeletesTheirCopies()
        {
            var mail = Receive("Attached", "saved-a.txt", "saved-b.txt", "saved-c.txt");
            // A second file named saved-b.txt, from another folder and with other text, so the
            // mail holds two attachments of one name.
            var twin = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "outlooksavetests", "twin")).FullName, "saved-b.txt");
            File.WriteAllText(twin, "other saved-b.txt");
            Run(() => { mail.Attachments.Add(twin); _app.Explorer.Select(new[] { mail }); _app.Explorer.SelectAttachments(new[] { "saved-a.txt", "saved-c.txt" }); });

            // Only the attachments selected in the explorer are listed.
            Assert.Equal(new[] { "saved-a.txt", "saved-c.txt" }, await Open("Microsoft.Outlook.Explorer", "ContextMenuAttachments-SaveToCore"));
            Assert.Equal(new[] { "local saved-a.txt", "local saved-c.txt" }, await Upload());

            // the read window's button takes the attachments selected there; two of one name are saved apart
            Run(() => { mail.Display(); _app.OpenInspectors.Last().SelectAttachments(new[] { "saved-b.txt" }); });
            Assert.Equal(new[] { "saved-b.txt", "saved-b.txt" }, await Open("Microsoft.Outlook.Mail.Read", "CoreOutlookGroupRead-SaveAttachmentsToCore"));
            // Both saved-b.txt attachments are copied to different paths, as their different
            // contents show.
            Assert.Equal(new[] { "local saved-b.txt", "other saved-b.txt" }, _files.Select(f => File.ReadAllText((string)f["FilePath"])));
            await Upload();
        }

        // A window on a new calendar item, which has no EntryID until it is saved.
        class NewAppointmentWindow : Outlook.Inspector, Outlook.AppointmentItem
        {
            /// <summary>
            /// A null EntryID marks an item not yet saved; CurrentItem returns the window itself,
            /// which also implements AppointmentItem.
            /// </summary>
            public string EntryID { get { return null; } }
            public dynamic CurrentItem { get { return this; } }
            public Outlook.AttachmentSelection AttachmentSelection { get { return null; } }
            public event Outlook.InspectorEvents_10_AttachmentSelectionChangeEventHandler AttachmentSelectionChange { add { } remove { } }
        }

        // The save button's handler, with its enable rule for any count and kind of items.
        class SaveHandler : SaveToCoreCommandHandler
        {
            public SaveHandler(ISelection selection) : base(new CommandCallbackConfigParameters(), selection) { }
            /// <summary>
            /// Exposes OnGetEnabled, which the base class keeps protected, for any count and type.
            /// </summary>
            public bool EnabledFor(int count, DMSelectionType type) { return OnGetEnabled(count, type); }
        }

        [Fact]
        public void SaveToCore_IsEnabledForNonDMItemsOfTheOpenItem_AndHiddenForANewAppointment()
        {
            var mail = Receive("Shown");
            var read = _host.Run(() => { mail.Display(); return new InspectorSelection(_app.OpenInspectors.Last()); });
            var save = new SaveHandler(read);

            // an inspector's selection is its one item, of no document store
            Assert.Equal(new object[] { 1, 1, DMSelectionType.NonDMItem, 1 }, new object[] { read.Count, read.SelCntNative, read.SelectedType, read.RetrieveSelection() });
            Assert.Throws<NotSupportedException>(() => read.SelectedType = DMSelectionType.DMMessage);
            // Count plus SelCntNative is 2 here, and two NonDMItems enable the button.
            Assert.True(_host.Run(() => save.EnabledFor(read.Count + read.SelCntNative, read.SelectedType)));
            Assert.False(save.EnabledFor(0, DMSelectionType.NonDMItem));
            // Any document-store type or Undefined disables the button, even for one item.
            Assert.All(new[] { DMSelectionType.DMMessage, DMSelectionType.DMNonMessage, DMSelectionType.Undefined }, type => Assert.False(save.EnabledFor(1, type)));

            Assert.True(save.OnGetVisible(1, DMSelectionType.NonDMItem));
            // Visibility goes only for the window on an unsaved appointment.
            Assert.False(new SaveHandler(new InspectorSelection(new NewAppointmentWindow())).OnGetVisible(1, DMSelectionType.NonDMItem));
        }

        [Fact]
        public void Selection_ReportsTheExplorersCountAsNonDMItems_ForWhichAloneTheMenusShow()
        {
            var mails = new[] { Receive("One"), Receive("Two") };
            Run(() => _app.Explorer.Select(mails));
            // Starts in hierarchy context with a null argument. Retrieving from the explorer
            // switches it to content context.
            var selection = new Selection(null) { Context = Selection.HIERARCHY_CONTEXT };
            var reported = new List<string>();
            selection.SelChangedEvent += (count, type) => reported.Add(count + " " + type);
            Assert.Equal(DMSelectionType.Undefined, selection.SelectedType);

            _host.Run(() => selection.RetrieveSelection(_app.Explorer));
            // One change event reports the explorer's two mails as NonDMItem.
            Assert.Equal(new[] { "2 NonDMItem" }, reported);
            // Count stays 0 while SelCntNative holds the 2 native items.
            Assert.Equal(new object[] { 0, 2, Selection.CONTENT_CONTEXT }, new object[] { selection.Count, selection.SelCntNative, selection.Context });

            var control = new RibbonControl("ContextMenuMailItem-SaveToCore", _app.Explorer.Selection);
            var menus = new CommandCallbackHandlerOutlookBase[] { new ContextMenuDocumentHandler(selection), new ContextMenuMultipleSelectedItemsHandler(selection) };
            Assert.All(menus, m => Assert.True(m.GetVisible(control)));
            selection.SelectedType = DMSelectionType.DMMessage;
            // Once the type is a document-store message, both mail context menus hide.
            Assert.All(menus, m => Assert.False(m.GetVisible(control)));
        }
    }
}
