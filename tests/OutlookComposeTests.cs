/*
 * Tests the Outlook add-in's compose-window attachment handling through a HostSession shared from
 * OutlookHostFixture; the "Outlook" collection keeps these tests from running in parallel. Each
 * test opens a mail with Open, clicks ribbon buttons or calls SendMail on the UI thread, and
 * answers the add-in's pages through the companion with Choose. Results are read from the
 * attachments' tag property, their names and the HTML body. Dispose closes every compose window
 * and removes the registry policy value so the next test starts clean. The last test calls
 * AttachmentsWorker's non-public methods by reflection to pin its tag, policy and link-block
 * rules.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using CoreOutlook;
using CoreShared2013.BrowserUI;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using OfficeStandIn;
using Xunit;
using MailItem = OfficeStandIn.MailItem;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Program.Tests
{
    // Composing with CORE: the AttachmentsWorker of a compose window, through the add-in the stand-in host loaded.
    [Collection("Outlook")]
    public class OutlookComposeTests : IDisposable
    {
        /// <summary>
        /// Ribbon id of the compose window, passed to HostSession.Ribbon for its buttons.
        /// </summary>
        const string Compose = "Microsoft.Outlook.Mail.Compose";
        /// <summary>
        /// Named MAPI string property that holds an attachment's tag; the tests compare its value
        /// against the tag strings used below.
        /// </summary>
        const string Tag = "http://schemas.microsoft.com/mapi/string/{FFF40745-D92F-4C11-9E14-92701F001EB3}/AlraVia.Core";
        const string ContentId = "http://schemas.microsoft.com/mapi/proptag/0x3712001E";
        /// <summary>
        /// Key under the current user where Policy writes the upload-and-link value.
        /// </summary>
        const string PolicyKey = @"Software\AlraVia\Core\Settings\Outlook";
        readonly OutlookApplication _app;
        readonly HostSession _host;

        /// <summary>
        /// The application and session come from the collection fixture and live across tests,
        /// which is why Dispose must undo each test's windows and registry value.
        /// </summary>
        public OutlookComposeTests(OutlookHostFixture fixture)
        {
            _app = fixture.Application;
            _host = fixture.Session;
        }

        public void Dispose()
        {
            // Closes every open compose window on the UI thread.
            _host.Run(() => { foreach (var i in _app.OpenInspectors.ToList()) i.CloseWindow(); return 0; });
            // DeleteValue with false does not throw when the value is already absent.
            using (var key = Registry.CurrentUser.CreateSubKey(PolicyKey))
                key.DeleteValue("PromptForUploadAndLink", false);
        }

        static void Policy(int value)
        {
            // Stored as a DWORD; the tests use the values 0 to 3.
            using (var key = Registry.CurrentUser.CreateSubKey(PolicyKey))
                key.SetValue("PromptForUploadAndLink", value, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Writes each named file into a temp subfolder with the content "local &lt;name&gt;" and
        /// attaches it; the return value is the last inspector, taken to be the one Display just
        /// opened.
        /// </summary>
        OutlookInspector Open(params string[] files)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "outlookcomposetests")).FullName;
            return _host.Run(() =>
            {
                var mail = (MailItem)_app.CreateItem(Outlook.OlItemType.olMailItem);
                mail.Display();
                foreach (var file in files)
                {
                    File.WriteAllText(Path.Combine(folder, file), "local " + file);
                    mail.Attachments.Add(Path.Combine(folder, file));
                }
                return _app.OpenInspectors.Last();
            });
        }

        static string Names(MailItem mail)
        {
            return string.Join(", ", mail.Attachments.Items.Select(a => a.FileName));
        }

        static string Tags(MailItem mail)
        {
            // Each attachment is listed as name=tag, with an empty tag for untagged files.
            return string.Join(", ", mail.Attachments.Items.Select(a => a.FileName + "=" + a.PropertyAccessor.GetProperty(Tag)));
        }

        async Task InsertLinks(string ids)
        {
            _host.Click(_host.Ribbon(Compose), "CoreOutlookGroupCompose-InsertLinkFromCore");
            // ids is a comma-separated list of document ids, answered on the insert-link page.
            await _host.Choose<InsertLinkPage>("/stub/link?ids=" + ids);
        }

        /// <summary>
        /// The links editor, opened by <paramref name="open"/>: its list, then the first link removed and OK.
        /// </summary>
        async Task<string[]> RemoveFirstLink(Action open)
        {
            // Posted because the editor is modal and blocks the posted call until it closes; the
            // test drives the form meanwhile.
            _host.Ui.Post(open);
            var form = await _host.Dialog<EditCoreLinksAttachmentForm>();
            return _host.Run(() =>
            {
                var list = form.Controls.OfType<ListBox>().Single();
                // Captures the list before the removal, so the return value shows what the editor
                // offered.
                var links = list.Items.Cast<object>().Select(list.GetItemText).ToArray();
                // Selects index 0, which throws when the list is empty.
                list.SetSelected(0, true);
                form.Controls.OfType<Button>().Single(b => b.Text == "Remove").PerformClick();
                form.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                return links;
            });
        }

        [Fact]
        public async Task InsertFromCore_AttachesTheChosenFilesTagged_AndDeletesTheDownloads()
        {
            var mail = Open().Item;
            _host.Click(_host.Ribbon(Compose), "CoreOutlookGroupCompose-InsertFromCore");
            // The companion's answer carries payload.filePaths, the downloads the add-in received.
            var chosen = await _host.Choose<DownloadPage>("/stub/insert?ids=" + await HostSession.DocumentId("picture.png"));

            await _host.Until(() => mail.Attachments.Count == 1, "the file is attached");
            Assert.Equal("picture.png=AlraVia.Core.Attachment", Tags(mail));
            // Inserted files are attached by value, not as links.
            Assert.Equal(Outlook.OlAttachmentType.olByValue, mail.Attachments.Items[0].Type);
            // Every downloaded file must be deleted once it has been attached.
            await _host.Until(() => !chosen["payload"]["filePaths"].Any(p => File.Exists((string)p)), "the download is deleted");
        }

        [Fact]
        public async Task InsertLinks_KeepsTheLinksBehindOneMarker_WrittenOnSend()
        {
            var mail = Open().Item;
            await InsertLinks("3,4");
            // The first insert adds a single tagged marker attachment in place of separate links.
            Assert.Equal("Core Links.ocl=AlraVia.Core.Links", Tags(mail));
            Assert.Equal("Core Links", mail.Attachments.Items[0].DisplayName);
            await InsertLinks("4,5");
            // A second insert reuses the same marker, so it is still the only attachment.
            Assert.Equal("Core Links.ocl", Names(mail));

            // no policy: the links block is written, the marker removed, a local attachment kept
            var kept = Path.Combine(Path.GetTempPath(), "outlookcomposetests", "kept.txt");
            File.WriteAllText(kept, "kept");
            _host.Run(() => mail.Attachments.Add(kept));
            // With no policy, SendMail returns true without prompting.
            Assert.True(_host.Run(() => mail.SendMail()));
            // On send the marker is removed, the two logo images are added, and the untagged local
            // file stays.
            Assert.Equal("kept.txt, email-header-logo.png, email_core_icon_blue_60.png", Names(mail));
            // Splitting on the href prefix and skipping the text before the first link yields one
            // path per link: ids 3,4 and 4,5 give 3, 4 and 5, so the repeated 4 is written only
            // once.
            Assert.Equal(new[] { "/share/view/3", "/share/view/4", "/share/view/5" },
                mail.HTMLBody.Split(new[] { "href=\"" + HostSession.Companion }, StringSplitOptions.None).Skip(1).Select(s => s.Substring(0, s.IndexOf('"'))));
        }

        [Fact]
        public async Task EditLinks_FromTheMarkerOrTheButton_RemovesLinks_AndTheMarkerWithTheLast()
        {
            var mail = Open().Item;
            await InsertLinks("3,4");
            bool? opened = null;
            // Opening the marker shows the editor with ids 3 and 4 as budget.xlsx and deck.pptx;
            // removing the first leaves deck.pptx.
            Assert.Equal(new[] { "budget.xlsx", "deck.pptx" }, await RemoveFirstLink(() => opened = mail.ReadAttachment(mail.Attachments["Core Links.ocl"])));
            // ReadAttachment returns false, meaning the attachment's own open was cancelled.
            await _host.Until(() => opened == false, "opening the marker is cancelled");
            Assert.Equal("Core Links.ocl", Names(mail));

            // The ribbon button opens the same editor; removing the last link drops the marker.
            Assert.Equal(new[] { "deck.pptx" }, await RemoveFirstLink(() => _host.Ribbon(Compose).Click("CoreOutlookGroupCompose-EditLinks", null)));
            await _host.Until(() => mail.Attachments.Count == 0, "the last link's marker is removed");

            // removing the marker by hand drops its links: nothing is written on send
            await InsertLinks("3");
            // Index 1 is the marker, the only attachment; removing it by hand leaves no links to
            // write.
            _host.Run(() => { mail.Attachments.Remove(1); return mail.SendMail(); });
            Assert.DoesNotContain("coreLink", mail.HTMLBody);
        }

        [Fact]
        public async Task AttachmentMenu_OfTheComposeWindowHidesTheCommandsForTheMarkerOnly()
        {
            var inspector = Open("notes.txt");
            await InsertLinks("3");
            Func<string, bool> visible = name =>
            {
                _host.Run(() => { inspector.SelectAttachments(new[] { name }); return 0; });
                // True only when all six built-in commands report visible for the selection passed
                // as context.
                return new[] { "OpenAttach", "PrintAttach", "SaveAttachAs", "CutAttach", "CopyAttach", "RemoveAttach" }
                    .All(id => (bool)_host.Get(_host.Ribbon("Microsoft.Outlook.Explorer"), id, "visible", inspector.AttachmentSelection));
            };
            Assert.True(visible("notes.txt"));
            // For the marker at least one command is hidden, while a plain file keeps all six.
            Assert.False(visible("Core Links.ocl"));
        }

        [Fact]
        public async Task Send_WithUploadPolicy_LinksTheLocalAttachments_OrIsCancelledWithoutLinks()
        {
            // Value 2 uploads the local attachments when the mail is sent.
            Policy(2);
            var mail = Open("inserted.txt", "upload-a.txt").Item;
            // Tagging inserted.txt as an inserted file excludes it from the upload.
            _host.Run(() => { mail.Attachments["inserted.txt"].PropertyAccessor.SetProperty(Tag, "AlraVia.Core.Attachment"); return 0; });
            bool? sent = null;
            // Posted because SendMail waits for the upload page; sent stays null until it returns.
            _host.Ui.Post(() => sent = mail.SendMail());
            var page = await _host.Dialog<UploadAndLinkPage>();
            var files = JObject.Parse(_host.Run(() => ((UploadAndLinkPageCallback)_host.Page(page)).GetUploadFiles()));
            var temp = files["files"].Select(f => (string)f["FilePath"]).ToArray();
            // Only upload-a.txt is offered, as a single temp copy.
            Assert.Single(temp);
            // The page's file list goes to the companion as the request body, and the reply lists
            // the stored documents.
            var stored = await _host.Choose<UploadAndLinkPage>("/stub/upload?parentId=2&link=1&overwrite=1", files.ToString());

            await _host.Until(() => sent != null, "the send goes on");
            Assert.True(sent);
            Assert.Contains("href=\"" + HostSession.Companion + "/share/view/" + stored["documents"][0]["id"] + "\">upload-a.txt</a>", mail.HTMLBody);
            // the inserted file stays; the uploaded one is replaced by its link
            Assert.Equal("inserted.txt, email-header-logo.png, email_core_icon_blue_60.png", Names(mail));
            // The temp copy made for the upload is deleted after sending.
            Assert.False(File.Exists(temp[0]));

            mail = Open("upload-b.txt").Item;
            await InsertLinks("3");
            sent = null;
            _host.Ui.Post(() => sent = mail.SendMail());
            page = await _host.Dialog<UploadAndLinkPage>();
            // the user closes the page: no link
            _host.Run(() => { page.Close(); return 0; });
            await _host.Until(() => sent != null, "the send goes on");
            Assert.False(sent);
            // nothing is written or removed, not even for the links inserted before
            Assert.Equal("Core Links.ocl, upload-b.txt", Names(mail));
            Assert.DoesNotContain("coreLink", mail.HTMLBody);
        }

        [Fact]
        public void Rules_AttachmentTags_UploadPolicy_AndTheLinksBlock()
        {
            var item = _host.Run(() => (MailItem)_app.CreateItem(Outlook.OlItemType.olMailItem));
            Outlook.MailItem mail = item;
            // Built directly with a null first argument and the mail passed by ref, outside any
            // compose window.
            var worker = new AttachmentsWorker(null, ref mail);
            // Calls a non-public instance method by name on this worker through reflection.
            Func<string, object[], object> call = (name, args) => typeof(AttachmentsWorker).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(worker, args);
            var file = Path.Combine(Path.GetTempPath(), "rules.txt");
            File.WriteAllText(file, "rules");
            // Four attachments of the same file: untagged, the inserted-file tag, the links tag
            // and the bare prefix.
            var attachments = new[] { null, "AlraVia.Core.Attachment", "AlraVia.Core.Links", "AlraVia.Core" }.Select(tag =>
            {
                var attachment = item.Attachments.Add(file);
                if (tag != null)
                    attachment.PropertyAccessor.SetProperty(Tag, tag);
                return attachment;
            }).ToArray();
            // Only the exact inserted-file tag counts, not the links tag or the bare prefix.
            Assert.Equal(new[] { false, true, false, false }, attachments.Select(a => (bool)call("IsCoreAttachment", new object[] { a })));
            Assert.Equal(new[] { false, false, true, false }, attachments.Select(worker.IsLinksAttachment));

            // the policy: 1 prompts, 2 uploads, any other value or none does nothing
            var policies = new List<object> { call("PromptForUploadAndLink", null) };
            foreach (var value in new[] { 0, 1, 2, 3 })
            {
                Policy(value);
                policies.Add(call("PromptForUploadAndLink", null));
            }
            // Absent maps to NONE, 0 to NONE, 1 to PROMPT, 2 to UPLOADTOCORE and 3 to NONE.
            Assert.Equal(new object[] { ITAttachmentPolicy.NONE, ITAttachmentPolicy.NONE, ITAttachmentPolicy.PROMPT, ITAttachmentPolicy.UPLOADTOCORE, ITAttachmentPolicy.NONE }, policies);

            // the links block: above the body, one encoded link a line in the map's order, the logos by content id
            item.HTMLBody = "<p>old</p>";
            _host.Run(() => { worker.InsertAsLink(new Dictionary<string, string> { { "http://core/1?a=1&b=2", "Q&A.docx" }, { "http://core/2", "<plan>.pptx" } }); return 0; });
            // Both href and text are HTML-encoded, one link a line in the dictionary's order, so
            // "&" becomes "&amp;" and "<plan>" becomes "&lt;plan&gt;".
            Assert.Contains("<span><a class=\"coreLink\" href=\"http://core/1?a=1&amp;b=2\">Q&amp;A.docx</a></span><br/><br/>" + Environment.NewLine
                + "<span><a class=\"coreLink\" href=\"http://core/2\">&lt;plan&gt;.pptx</a></span><br/><br/>", item.HTMLBody);
            // The block is inserted before the old body, which stays at the end.
            Assert.EndsWith("<p>old</p>", item.HTMLBody);
            // The attachments after the first four are the logos, and each is referenced by cid
            // through its content-id property.
            Assert.All(item.Attachments.Items.Skip(4), logo => Assert.Contains("cid:" + logo.PropertyAccessor.GetProperty(ContentId) + "\"", item.HTMLBody));
            // Four test attachments plus two logos make six.
            Assert.Equal(6, item.Attachments.Count);
        }
    }
}
