/*
 * Registers ten document verbs for an Outlook add-in and runs whichever one DoVerbAsync is asked
 * for by ID, passing each handler a JSON string that describes the selected documents. The email
 * verbs download the selection through the shared core singleton and then build, reply to, forward
 * or open Outlook mail items. The tag, share, comment, move/copy and metadata verbs pull document
 * IDs out of that JSON and hand them, with Ctrl, to core dialogs. Files downloaded for attachments
 * are deleted right after the mail is shown, while opened mails and their files go to
 * DelayedDeleteFilesAfterInspectorClosed. DelayedFileCleanup waits two seconds on a timer,
 * releases the COM mail objects, forces garbage collection and deletes the files.
 */
using CoreShared2013;
using TorbeTix = CoreShared2013.TorbeTix;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Timers;

namespace CoreOutlook
{
    public partial class OutlookVerbProvider : VerbProvider
    {
        /// <summary>
        /// Each verb is built once in the constructor, and its ID is the string DoVerbAsync
        /// compares against, so changing an ID changes which requests reach its handler.
        /// </summary>
        Verb _AttachToNewEmail;
        Verb _LinkInNewEmail;
        Verb _ReplyThisEmail;
        Verb _ForwardThisEmail;
        Verb _OpenThisEmail;
        Verb _Tags;
        Verb _Share;
        Verb _Comments;
        Verb _MoveOrCopy;
        Verb _MetaData;

        public OutlookVerbProvider()
        {
            // Attach and link accept several selected documents (AllowMultiple) and apply to mail
            // and other documents; reply, forward and open below accept a single mail only.
            _AttachToNewEmail = new Verb()
            {
                ID = "Attach_To_New_Email",
                DisplayName = SharedResources.GetString(StringID.Verb_Attach_To_New_Email),
                DocTypes = new DocType[]
                            {
                                DocType.OUTLOOK_MAIL,
                                DocType.OTHER_DOC
                            },
                AllowMultiple = true
            };

            _LinkInNewEmail = new Verb()
            {
                ID = "Link_In_New_Email",
                DisplayName = SharedResources.GetString(StringID.Verb_Link_In_New_EMail),
                DocTypes = new DocType[]
                            {
                                DocType.OUTLOOK_MAIL,
                                DocType.OTHER_DOC
                            },
                AllowMultiple = true
            };

            _ReplyThisEmail = new Verb()
            {
                ID = "Reply_To_This_Email",
                DisplayName = SharedResources.GetString(StringID.Verb_Reply_To_This_Email),
                DocTypes = new DocType[]
                            {
                                DocType.OUTLOOK_MAIL
                            },
                AllowMultiple = false
            };

            _ForwardThisEmail = new Verb()
            {
                ID = "Forward_This_Email",
                DisplayName = SharedResources.GetString(StringID.Verb_Forward_This_Email),
                DocTypes = new DocType[]
                            {
                                DocType.OUTLOOK_MAIL
                            },
                AllowMultiple = false
            };

            // The verb is still registered and dispatched like the others even though its display
            // name is empty.
            _OpenThisEmail = new Verb()
            {
                ID = "Open_This_Email",
                DisplayName = "", //in safe mode open email still needs outlook API
                DocTypes = new DocType[]
                            {
                                DocType.OUTLOOK_MAIL
                            },
                AllowMultiple = false
            };

            // Tags, Share and Comments also apply to folders but take one selection, matching
            // their handlers, which read only the first selected ID.
            _Tags = new Verb()
            {
                ID = "Tags",
                DisplayName = SharedResources.GetString(StringID.Verb_Tags),
                DocTypes = new DocType[]
                {
                    DocType.OUTLOOK_MAIL,
                    DocType.OTHER_DOC,
                    DocType.FOLDER
                },
                AllowMultiple = false
            };

            _Share = new Verb()
            {
                ID = "Share",
                DisplayName = SharedResources.GetString(StringID.Verb_Share),
                DocTypes = new DocType[]
                {
                    DocType.OUTLOOK_MAIL,
                    DocType.OTHER_DOC,
                    DocType.FOLDER
                },
                AllowMultiple = false
            };

            _Comments = new Verb()
            {
                ID = "Comments",
                DisplayName = SharedResources.GetString(StringID.Verb_Comments),
                DocTypes = new DocType[]
                {
                    DocType.OUTLOOK_MAIL,
                    DocType.OTHER_DOC,
                    DocType.FOLDER
                },
                AllowMultiple = false
            };

            // MoveOrCopy and Metadata are the only verbs given Flags; the strings are set on the
            // Verb exactly as written.
            _MoveOrCopy = new Verb()
            {
                ID = "MoveOrCopy",
                DisplayName = SharedResources.GetString(StringID.Verb_MoveCopy),
                DocTypes = new DocType[]
                {
                    DocType.OUTLOOK_MAIL,
                    DocType.OTHER_DOC,
                    DocType.FOLDER
                },
                AllowMultiple = true,
                Flags = new String[]
                {
                    "canMove",
                    "canCopy"
                }
            };

            _MetaData = new Verb()
            {
                ID = "Metadata",
                DisplayName = SharedResources.GetString(StringID.Verb_Metadata),
                DocTypes = new DocType[]
                {
                    DocType.OUTLOOK_MAIL,
                    DocType.OTHER_DOC,
                    DocType.FOLDER
                },
                AllowMultiple = true,
                Flags = new String[]
                {
                    "canViewMetadata"
                }
            };

            // All ten verbs are registered, in an order different from their construction;
            // DoVerbAsync routes through the fields regardless of this order.
            AddVerb(_MetaData);
            AddVerb(_MoveOrCopy);
            AddVerb(_Tags);
            AddVerb(_Share);
            AddVerb(_Comments);
            AddVerb(_AttachToNewEmail);
            AddVerb(_LinkInNewEmail);
            AddVerb(_ReplyThisEmail);
            AddVerb(_ForwardThisEmail);
            AddVerb(_OpenThisEmail);
        }

        /// <summary>
        /// Routing is an exact, case-sensitive comparison of verbID with each verb's ID; an ID
        /// matching none returns false without reading selectedObjs. Otherwise the result is
        /// whatever the chosen handler returns.
        /// </summary>
        public override async Task<bool> DoVerbAsync(string verbID, string selectedObjs)
        {
            if (verbID == _AttachToNewEmail.ID)
            {
                return await AttachFilesToNewEmailAsync(selectedObjs);
            }
            else if (verbID == _LinkInNewEmail.ID)
            {
                return await LinkFilesInNewEmailAsync(selectedObjs);
            }
            else if (verbID == _ReplyThisEmail.ID)
            {
                return await ReplyToThisEmailAsync(selectedObjs);
            }
            else if (verbID == _ForwardThisEmail.ID)
            {
                return await ForwardThisEmailAsync(selectedObjs);
            }
            else if (verbID == _OpenThisEmail.ID)
            {
                return await OpenThisEmailAsync(selectedObjs);
            }
            else if (verbID == _Tags.ID)
            {
                return await OpenTagDialogAsync(selectedObjs);
            }
            else if (verbID == _Share.ID)
            {
                return await OpenShareDialogAsync(selectedObjs);
            }
            else if (verbID == _Comments.ID)
            {
                return await OpenCommentsDialogAsync(selectedObjs);
            }
            else if (verbID == _MoveOrCopy.ID)
            {
                return await OpenMoveOrCopyDialogAsync(selectedObjs);
            }
            else if (verbID == _MetaData.ID)
            {
                return await OpenMetadataDialogAsync(selectedObjs);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Creates a blank mail, downloads the selection to local files, attaches each path by
        /// value, shows the mail and then deletes the local copies. Deleting after Display is
        /// possible because olByValue attachments hold their own copy of the file content.
        /// </summary>
        protected async Task<bool> AttachFilesToNewEmailAsync(string selectedObjs)
        {
            Microsoft.Office.Interop.Outlook.MailItem mail = Globals.ThisAddIn.Application.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem) as Microsoft.Office.Interop.Outlook.MailItem;

            OutlookItem mailItem = OutlookItem.Alloc(mail);
            Microsoft.Office.Interop.Outlook.Attachments attachments = mailItem.Attachments as Microsoft.Office.Interop.Outlook.Attachments;

            // Null or empty entries in the result are skipped both when attaching and when
            // deleting.
            var fileNames = await TorbeTix.Core.Instance().DownloadFilesAsync(selectedObjs);
            foreach (String fileName in fileNames)
            {
                if (fileName != null && fileName.Length > 0)
                    attachments.Add(fileName, Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue);
            }

            mail.Display();

            foreach (String fileName in fileNames)
            {
                if (fileName != null && fileName.Length > 0)
                    File.Delete(fileName);
            }

            return true;
        }

        /// <summary>
        /// Fills an embedded HTML template, replacing {{headerLogo}} and {{coreLogo}} with the IDs
        /// of two embedded image attachments and {{links}} with one anchor per document, then shows
        /// the mail. The wait cursor is restored on every path because the outer catch swallows all
        /// exceptions; the return value says whether the mail was displayed.
        /// </summary>
        protected async Task<bool> LinkFilesInNewEmailAsync(string selectedObjs)
        {
            // Change the cursor to the hourglass.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            bool shown = false;
            try
            {
                string docString = string.Empty;
                Assembly _assembly = Assembly.GetExecutingAssembly();
                // The name must match the embedded resource's namespace-qualified name; if no
                // resource matches, the stream is null, the StreamReader constructor throws and
                // the method returns false.
                Stream _textStreamTemplate = _assembly.GetManifestResourceStream("CoreOutlook.Resources.emailLinkTemplate.html");

                try
                {
                    using (StreamReader templateReader = new StreamReader(_textStreamTemplate))
                    {
                        docString = templateReader.ReadToEnd();
                        StringBuilder urlBuilder = new StringBuilder();

                        Microsoft.Office.Interop.Outlook.MailItem mail = Globals.ThisAddIn.Application.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem) as Microsoft.Office.Interop.Outlook.MailItem;

                        OutlookItem mailItem = OutlookItem.Alloc(mail);
                        Microsoft.Office.Interop.Outlook.Attachments attachments = mailItem.Attachments as Microsoft.Office.Interop.Outlook.Attachments;

                        //loading header logo
                        string tempDir = Path.GetTempPath();
                        // Both logos are written under fixed names in the temp folder because
                        // attachments.Add reads from a file path; the files are removed once the
                        // body has been set.
                        string headerLogoFileName = tempDir + "email-header-logo.png";
                        //Attach logo to email
                        CoreOutlook.Properties.Resources.email_header_logo.Save(headerLogoFileName);
                        Microsoft.Office.Interop.Outlook.Attachment headerLogoAttachment = attachments.Add(headerLogoFileName, Microsoft.Office.Interop.Outlook.OlAttachmentType.olEmbeddeditem, null, "header logo");

                        // A fresh GUID string is stored on the attachment under the MAPI property
                        // tag and substituted into the template, so the HTML placeholder and this
                        // attachment carry the same identifier.
                        Guid headerCid = Guid.NewGuid();
                        string headerContentId = headerCid.ToString();
                        headerLogoAttachment.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E", headerContentId);

                        docString = docString.Replace("{{headerLogo}}", headerContentId);

                        string coreLogoFileName = tempDir + "email_core_icon_blue_60.png";
                        CoreOutlook.Properties.Resources.email_core_icon_blue_60.Save(coreLogoFileName);

                        // Same steps as the header logo: save to temp, attach, give it its own new
                        // GUID and put that GUID into {{coreLogo}}.
                        Microsoft.Office.Interop.Outlook.Attachment coreLogoAttachment = attachments.Add(coreLogoFileName, Microsoft.Office.Interop.Outlook.OlAttachmentType.olEmbeddeditem, null, "core logo");

                        Guid cid = Guid.NewGuid();
                        string coreLogoContentId = cid.ToString();

                        coreLogoAttachment.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E", coreLogoContentId);

                        docString = docString.Replace("{{coreLogo}}", coreLogoContentId);

                        // Each key becomes an anchor's href and each value its visible text in the
                        // loop below.
                        Dictionary<string, string> urls = await TorbeTix.Core.Instance().GetLinkURLsAsync(selectedObjs);

                        foreach (string docId in urls.Keys)
                        {
                            // The dictionary key is written as the href and the value as the
                            // visible text, both HTML-encoded. An empty dictionary yields a
                            // mail with the template and no links.
                            urlBuilder.AppendLine("<span><a class=\"coreLink\" href=\"" + System.Net.WebUtility.HtmlEncode(docId) + "\">" + System.Net.WebUtility.HtmlEncode(urls[docId]) + "</a></span><br/><br/>");
                        }

                        // The filled template goes in front of whatever HTML the newly created
                        // mail already holds, rather than replacing it.
                        mail.HTMLBody = docString.Replace("{{links}}", urlBuilder.ToString()) + mail.HTMLBody;

                        // The temporary images are removed before the mail is shown, after both
                        // have been attached.
                        if (File.Exists(headerLogoFileName))
                            File.Delete(headerLogoFileName);

                        if (File.Exists(coreLogoFileName))
                            File.Delete(coreLogoFileName);

                        mail.Display();
                        // shown becomes true only after Display returns, so a failure at any
                        // earlier step leaves the method returning false.
                        shown = true;
                    }
                }
                finally
                {
                    // Covers the case where the StreamReader was never created because its
                    // constructor threw; if the using block already disposed the stream, disposing
                    // it again has no further effect.
                    if (_textStreamTemplate != null)
                        _textStreamTemplate.Dispose();
                }
            }
            catch (Exception)
            {
            }

            // Change the cursor back to normal.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

            return shown;
        }

        /// <summary>
        /// Opens only the first downloaded file as a shared item and returns false if that item is
        /// not a MailItem. Otherwise the reply is shown, and the downloaded files, the opened mail
        /// and the reply go to DelayedDeleteFilesAfterInspectorClosed.
        /// </summary>
        protected async Task<bool> ReplyToThisEmailAsync(string selectedObjs)
        {
            var fileNames = await TorbeTix.Core.Instance().DownloadFilesAsync(selectedObjs);

            var email = Globals.ThisAddIn.Application.Session.OpenSharedItem(fileNames[0]) as MailItem;

            if (email == null)
                return false;

            // Reply, not ReplyAll, so the reply is addressed only to the sender of the stored
            // mail.
            var replyItem = email.Reply();

            replyItem.Display(Missing.Value);

            DelayedDeleteFilesAfterInspectorClosed(fileNames, email, replyItem);

            return true;
        }

        /// <summary>
        /// Same flow as ReplyToThisEmailAsync, except that it calls Forward, which leaves the
        /// recipient list for the user to fill.
        /// </summary>
        protected async Task<bool> ForwardThisEmailAsync(string selectedObjs)
        {
            var fileNames = await TorbeTix.Core.Instance().DownloadFilesAsync(selectedObjs);

            var email = Globals.ThisAddIn.Application.Session.OpenSharedItem(fileNames[0]) as MailItem;
            if (email == null)
                return false;

            var forwardItem = email.Forward();

            forwardItem.Display(Missing.Value);

            DelayedDeleteFilesAfterInspectorClosed(fileNames, email, forwardItem);

            return true;
        }

        /// <summary>
        /// Unlike reply and forward, any exception here, including from the download, is written to
        /// Debug and gives false. Null is passed as the source mail because the displayed item is
        /// the opened mail itself.
        /// </summary>
        protected async Task<bool> OpenThisEmailAsync(string selectedObjs)
        {
            try
            {
                var fileNames = await TorbeTix.Core.Instance().DownloadFilesAsync(selectedObjs);

                var email = Globals.ThisAddIn.Application.Session.OpenSharedItem(fileNames[0]) as MailItem;
                if (email == null)
                    return false;

                email.Display(Missing.Value);

                DelayedDeleteFilesAfterInspectorClosed(fileNames, null, email);

                return true;

            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            return false;

        }

        /// <summary>
        /// Uses only the first selected document's ID. If none is found the dialog is skipped but
        /// true is still returned; false means EditTags threw.
        /// </summary>
        protected async Task<bool> OpenTagDialogAsync(string selectedObjs)
        {
            String docID = GetDocIDFromSelectedObject(selectedObjs);
            try
            {
                if (docID != null)
                    await TorbeTix.Core.Instance().EditTags(Ctrl, docID, null);
                return true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            return false;

        }

        /// <summary>
        /// Same pattern as the tag dialog: true unless EditCollaborators throws, including when no
        /// ID was found.
        /// </summary>
        protected async Task<bool> OpenShareDialogAsync(string selectedObjs)
        {
            String docID = GetDocIDFromSelectedObject(selectedObjs);
            try
            {
                if (docID != null)
                    await TorbeTix.Core.Instance().EditCollaborators(Ctrl, docID, null);
                return true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            return false;

        }

        /// <summary>
        /// Same pattern again: true unless EditComments throws.
        /// </summary>
        protected async Task<bool> OpenCommentsDialogAsync(string selectedObjs)
        {
            String docID = GetDocIDFromSelectedObject(selectedObjs);
            try
            {
                if (docID != null)
                    await TorbeTix.Core.Instance().EditComments(Ctrl, docID, null);
                return true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Passes every selected ID. An empty or null list skips the core call and still returns
        /// true.
        /// </summary>
        protected async Task<bool> OpenMoveOrCopyDialogAsync(string selectedObjs)
        {
            List<String> docIDList = GetDocIDsFromSelectedObject(selectedObjs);
            try
            {
                if (docIDList != null && docIDList.Count > 0)
                {
                    await TorbeTix.Core.Instance().MoveOrCopy(Ctrl, docIDList, null);
                }
                return true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            return false;
        }

        /// <summary>
        /// The ID list is passed to EditMetaData without a count check, so an empty selection
        /// reaches the core call too.
        /// </summary>
        protected async Task<bool> OpenMetadataDialogAsync(string selectedObjs)
        {
            List<String> docIDList = GetDocIDsFromSelectedObject(selectedObjs);
            try
            {
                await TorbeTix.Core.Instance().EditMetaData(Ctrl, docIDList);
                return true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            return false;
        }

        /// <summary>
        /// selectedObjs is expected to be a JSON array whose elements are JSON strings, each
        /// holding an object with an id field. For an array whose single string element is
        /// {"id":42}, element 0 is parsed a second time and id 42 is returned as the docID. Null
        /// input, or a parse that yields null at either step, returns null.
        /// </summary>
        private String GetDocIDFromSelectedObject(string selectedObjs)
        {
            String docID = null;
            if (selectedObjs != null)
            {
                dynamic docObjs = JsonConvert.DeserializeObject(selectedObjs);
                if (docObjs != null)
                {
                    dynamic docObj = docObjs[0];
                    if (docObj != null)
                    {
                        // Value unwraps the string token into raw text so it can be parsed again
                        // as JSON.
                        string docJson = docObj.Value;
                        docObj = JsonConvert.DeserializeObject(docJson);
                        if (docObj != null)
                        {
                            docID = docObj.id;
                        }
                    }
                }
            }
            return docID;
        }

        /// <summary>
        /// Applies the same double parse to every element instead of only the first. Each id is
        /// read as an unsigned 64-bit integer and turned back into decimal text, so elements
        /// {"id":7} and {"id":12} give ["7","12"]. Null input gives an empty list, never null.
        /// </summary>
        private List<String> GetDocIDsFromSelectedObject(string selectedObjs)
        {
            List<String> docIDList = new List<String>();
            if (selectedObjs != null)
            {
                dynamic docObjs = JsonConvert.DeserializeObject(selectedObjs);
                if (docObjs != null)
                {
                    foreach (dynamic docObj in docObjs)
                    {
                        if (docObj != null)
                        {
                            string docJson = docObj.Value;
                            dynamic docData = JsonConvert.DeserializeObject(docJson);
                            if (docData != null)
                            {
                                ulong id = docData.id;
                                docIDList.Add(id.ToString());
                            }
                        }
                    }
                }
            }
            return docIDList;
        }

        /// <summary>
        /// Holds the files to delete and the two mail COM references to release; the caller must
        /// set these fields before the timer fires, since the handler reads them only then.
        /// </summary>
        private sealed class DelayedFileCleanup
        {
            public String[] fileNames; //used by closing of the mail item

            public Microsoft.Office.Interop.Outlook.MailItem downloadEmail;//used by the download file action in all verbs
            public Microsoft.Office.Interop.Outlook.MailItem displayMail;//used by link/attach/open verbs

            /// <summary>
            /// Returns immediately: a thread-pool task creates and starts a two-second timer, and
            /// all release and delete work happens later in its Elapsed handler.
            /// </summary>
            public void Start(ref Boolean Close)
            {
                Task.Run(() =>
                {
                    System.Timers.Timer aTimer = new System.Timers.Timer(2000);

                    // Hook up the Elapsed event for the timer.
                    aTimer.Elapsed += (object source, ElapsedEventArgs e) =>
                    {
                        // Both mail references are released and cleared before any file is
                        // deleted, and each is checked for null because either may be unset, such
                        // as the source mail when an opened mail is shown directly.
                        if (downloadEmail != null)
                        {
                            Marshal.ReleaseComObject(downloadEmail);
                            downloadEmail = null;
                        }
                        if (displayMail != null)
                        {
                            Marshal.ReleaseComObject(displayMail);
                            displayMail = null;
                        }
                        // Collecting, waiting for finalizers and collecting again finishes any
                        // runtime callable wrappers still awaiting finalization before the files
                        // are deleted.
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        GC.Collect();

                        // fileNames must not be null when the timer fires. A failed delete is
                        // ignored so that one locked file does not stop the remaining deletes.
                        foreach (String fileName in fileNames)
                        {
                            if (fileName != null && fileName.Length > 0)
                                try
                                {
                                    File.Delete(fileName);
                                }
                                catch (Exception)
                                {
                                }
                        }
                        // AutoReset is true, so stopping and disposing here is what limits the
                        // cleanup to one run after the first two-second tick.
                        aTimer.Stop();
                        aTimer.Dispose();

                        return;
                    };

                    aTimer.AutoReset = true;

                    // Enable the timer
                    aTimer.Enabled = true;
                });
            }
        }
    }
}
