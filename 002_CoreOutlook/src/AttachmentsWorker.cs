/*
 * Manages the attachments of one Outlook mail item, tagging each attachment it adds with a named
 * MAPI string property so that files fetched from Core, a single empty "Core Links" marker and
 * ordinary attachments can be told apart. The insert methods open TorbeTix.Core dialogs and add
 * the returned files, or collect the returned links in a map keyed by URL. When the mail is sent,
 * ProcessAttachmentsOnSend applies a per-user registry policy and may upload the untagged
 * attachments. It then writes every collected link as an HTML block above the body through
 * InsertAsLink and removes the attachments it replaced. The link map is shared by the insert,
 * send, edit and removal paths, and CancelSend carries the send decision back to the caller.
 */
namespace CoreOutlook
{
    using CoreOutlook.Properties;
    using CoreShared2013;
    using TorbeTix = CoreShared2013.TorbeTix;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using m = Microsoft.Office.Interop.Outlook;

    public class AttachmentsWorker
    {
        /// <summary>
        /// Passed as the owner to the Core dialogs; it stays null when the constructor receives no
        /// window.
        /// </summary>
        private IWin32Window _window;
        private m.MailItem _mailItem;
        /// <summary>
        /// Captured once in the constructor and used by every attachment method, so those methods
        /// need the constructor to have received a mail item.
        /// </summary>
        private m.Attachments _attachments;
        /// <summary>
        /// Set while a Core insert dialog is being awaited, so a second call to either insert
        /// method returns false at once. It is cleared when the dialog call returns or throws.
        /// </summary>
        private bool _insertOpen;
        /// <summary>
        /// Maps a link URL to its display text, as InsertAsLink writes it. It is filled by
        /// InsertLinkFromCORE and by uploads on send, edited by EditLinksAttachment and cleared by
        /// OnRemoveAttachment. When a URL repeats, the first text kept for it wins.
        /// </summary>
        private Dictionary<string, string> _CoreLinksMap = new Dictionary<string, string>();

        /// <summary>
        /// Reset to false at the start of each ProcessAttachmentsOnSend run, so it only describes
        /// the latest send.
        /// </summary>
        public bool CancelSend { get; protected set; }

        /// <summary>
        /// Path.GetTempPath ends with a directory separator, which is why file names are appended
        /// to it by plain concatenation.
        /// </summary>
        private string _tempPath = Path.GetTempPath();

        public AttachmentsWorker(IWin32Window window, ref m.MailItem mi)
        {
            if (window != null)
            {
                _window = window;
            }

            if (mi != null)
            {
                _mailItem = mi;
                _attachments = _mailItem.Attachments;
            }
        }

        /// <summary>
        /// Removing the marker attachment drops all collected links, so no link block is written on
        /// send unless new links are gathered afterwards.
        /// </summary>
        public void OnRemoveAttachment(m.Attachment attachment)
        {
            if (IsLinksAttachment(attachment))
            {
                _CoreLinksMap.Clear();
            }
        }

        /// <summary>
        /// A missing property makes GetProperty throw; the exception is swallowed and leaves the
        /// value null, so the result is false. Only an exact match of the marker string gives true.
        /// </summary>
        public bool IsLinksAttachment(m.Attachment attachment)
        {
            bool result = false;
            dynamic isCore = null;
            try
            {
                isCore = attachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/string/{FFF40745-D92F-4C11-9E14-92701F001EB3}/AlraVia.Core");
            }
            catch (Exception) { }

            if ( isCore != null)
            {
                if (isCore == "AlraVia.Core.Links")
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Same check as IsLinksAttachment but for the tag InsertAsAttachment writes; tagged files
        /// are skipped on send, so they are never offered for upload.
        /// </summary>
        private bool IsCoreAttachment(m.Attachment attachment)
        {
            bool result = false;
            dynamic isCore = null;
            try
            {
                isCore = attachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/string/{FFF40745-D92F-4C11-9E14-92701F001EB3}/AlraVia.Core");
            }
            catch (Exception)
            { }

            if (isCore != null)
            {
                if (isCore == "AlraVia.Core.Attachment")
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// CreateSubKey opens the key and creates it if it is absent. The value has to be stored as
        /// an integer for the cast to work; a missing value, or a number matching neither PROMPT
        /// nor UPLOADTOCORE, gives NONE.
        /// </summary>
        private ITAttachmentPolicy PromptForUploadAndLink()
        {
            ITAttachmentPolicy result = ITAttachmentPolicy.NONE;
            var key = Registry.CurrentUser.CreateSubKey(@"Software\AlraVia\Core\Settings\Outlook");
            var keyvalue = key.GetValue("PromptForUploadAndLink");
            key.Close();
            if (keyvalue != null)
            {
                int i = (int)keyvalue;
                if (i == (int)ITAttachmentPolicy.PROMPT)
                {
                    result = ITAttachmentPolicy.PROMPT;
                }
                else if (i == (int)ITAttachmentPolicy.UPLOADTOCORE)
                {
                    result = ITAttachmentPolicy.UPLOADTOCORE;
                }
            }
            return result;

        }

        /// <summary>
        /// Each non-empty name is attached by value and tagged as a Core attachment, while null or
        /// empty entries are skipped. A null or empty array does nothing.
        /// </summary>
        public void InsertAsAttachment(string[] fileNames)
        {
            if (fileNames == null || fileNames.Length == 0) { return; }

            foreach (string fileName in fileNames)
            {
                if (fileName != null && fileName.Length > 0)
                {
                    m.Attachment attachment = _attachments.Add(fileName, m.OlAttachmentType.olByValue);
                    attachment.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/string/{FFF40745-D92F-4C11-9E14-92701F001EB3}/AlraVia.Core",
                        "AlraVia.Core.Attachment");
                }
            }
        }

        public void InsertAsLink(Dictionary<string, string> urls)
        {
            if (urls == null || urls.Count == 0) { return; }

            Cursor.Current = Cursors.WaitCursor;
            string htmlTemplate = string.Empty;

            Assembly _assembly = Assembly.GetExecutingAssembly();
            string _resourceName = "CoreOutlook.Resources.emailLinkTemplate.html";
            using (Stream _stream = _assembly.GetManifestResourceStream(_resourceName))
            using (StreamReader _reader = new StreamReader(_stream))
            {
                htmlTemplate = _reader.ReadToEnd();

                var coreLinks = new StringBuilder();

                #region embed header image
                // Each image is saved under a fixed temp name, attached from there and deleted
                // once the body has been set.
                string headerImagePath = _tempPath + @"email-header-logo.png";
                global::CoreOutlook.Properties.Resources.email_header_logo.Save(headerImagePath);

                m.Attachment headerImage = _attachments.Add(headerImagePath, m.OlAttachmentType.olEmbeddeditem, null, "header logo");
                // The same new GUID is written to the attachment and put into the template in
                // place of {{headerLogo}}, which ties the HTML to this embedded image.
                string headerImageContentId = Guid.NewGuid().ToString();
                headerImage.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E", headerImageContentId);
                htmlTemplate = htmlTemplate.Replace("{{headerLogo}}", headerImageContentId);
                #endregion

                #region embed core logo
                string coreLogoPath = _tempPath + @"email_core_icon_blue_60.png";
                global::CoreOutlook.Properties.Resources.email_core_icon_blue_60.Save(coreLogoPath);

                m.Attachment coreLogo = _attachments.Add(coreLogoPath, m.OlAttachmentType.olEmbeddeditem, null, "core logo");
                string coreLogoContentId = Guid.NewGuid().ToString();
                coreLogo.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E", coreLogoContentId);
                htmlTemplate = htmlTemplate.Replace("{{coreLogo}}", coreLogoContentId);
                #endregion

                #region build links
                // Each map entry becomes one link line, in the order the dictionary enumerates its
                // keys.
                foreach (string id in urls.Keys)
                {
                    coreLinks.AppendLine("<span><a class=\"coreLink\" href=\"" + WebUtility.HtmlEncode(id) + "\">" + WebUtility.HtmlEncode(urls[id]) + "</a></span><br/><br/>");
                }
                #endregion

                // The block goes in front of the existing body, so every call adds a further block
                // above earlier ones.
                _mailItem.HTMLBody = htmlTemplate.Replace("{{links}}", coreLinks.ToString()) + _mailItem.HTMLBody;

                #region delete temp Files
                if (File.Exists(headerImagePath))
                {
                    File.Delete(headerImagePath);
                }
                if (File.Exists(coreLogoPath))
                {
                    File.Delete(coreLogoPath);
                }
                #endregion
            }


            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Returns true only when the dialog gave back at least one file and it was attached. The
        /// downloaded copies are deleted after attaching, and any exception yields false.
        /// </summary>
        public async Task<bool> InsertFromCORE()
        {
            if (!_insertOpen)
            {
                _insertOpen = true;
                bool result = false;
                try
                {
                    // The guard is cleared as soon as the dialog returns, before the files are
                    // attached.
                    var coreFiles = await TorbeTix.Core.Instance().DownloadFiles(_window);
                    _insertOpen = false;
                    if (coreFiles.Count > 0)
                    {
                        InsertAsAttachment(coreFiles.ToArray());
                        foreach (var coreFile in coreFiles)
                        {
                            File.Delete(coreFile);
                        }
                        result = true;
                    }
                }
                catch (Exception) { _insertOpen = false; }
                return result;
            }
            return false;
        }

        /// <summary>
        /// Merges the links chosen in the dialog into the map and makes sure that one marker
        /// attachment exists. It returns true only when at least one link came back.
        /// </summary>
        public async Task<bool> InsertLinkFromCORE()
        {
            if (!_insertOpen)
            {
                _insertOpen = true;
                bool result = false;
                try
                {
                    var coreLinks = await TorbeTix.Core.Instance().InsertLink(_window);
                    _insertOpen = false;
                    if (coreLinks.Count > 0)
                    {
                        foreach (string link in coreLinks.Keys)
                        {
                            if (!_CoreLinksMap.ContainsKey(link))
                            {
                                _CoreLinksMap.Add(link, coreLinks[link]);
                            }
                        }

                        #region create temp Links file to detect any link was added to mail item in a second insert action
                        // The marker is an empty file under a fixed temp name, created on first
                        // use and reused later.
                        string linksPath = _tempPath + @"Core Links.ocl";
                        if (!File.Exists(linksPath))
                        {
                            File.Create(_tempPath + @"Core Links.ocl").Dispose();
                        }

                        bool linksFound = false;
                        // Scanning for an existing marker keeps a second insert from adding a
                        // second one; attachments whose property cannot be read are passed over.
                        foreach (m.Attachment attachment in _attachments)
                        {
                            try
                            {
                                dynamic att = attachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/string/{FFF40745-D92F-4C11-9E14-92701F001EB3}/AlraVia.Core");
                                if (att != null && att == "AlraVia.Core.Links")
                                {
                                    linksFound = true;
                                    break;
                                }
                            }
                            catch (Exception) { }
                        }
                        if (!linksFound)
                        {
                            // The marker goes in at position 1 with the display name "Core Links"
                            // and gets the links tag, which IsLinksAttachment and the send path
                            // look for.
                            var linksAttachment = _attachments.Add(linksPath, m.OlAttachmentType.olEmbeddeditem, 1, "Core Links");
                            linksAttachment.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/string/{FFF40745-D92F-4C11-9E14-92701F001EB3}/AlraVia.Core", "AlraVia.Core.Links");
                        }
                        #endregion
                        result = true;
                    }
                }
                catch (Exception) { _insertOpen = false; }
                return result;
            }
            return false;
        }

        /// <summary>
        /// Collects the marker and the untagged attachments by index, then asks or applies the
        /// policy and uploads copies of those attachments. On success it adds the returned links to
        /// the map, writes the link block and removes the marked attachments from the highest index
        /// down.
        /// </summary>
        public void ProcessAttachmentsOnSend()
        {
            {
                CancelSend = false;
                ITAttachmentPolicy coreCloudAttPolicy = PromptForUploadAndLink();
                var attachmentsToLink = new List<int>();
                var attachmentsToRemove = new List<int>();
                foreach (m.Attachment attachment in _attachments)
                {
                    if (IsLinksAttachment(attachment))
                    {
                        // Attachments are marked for removal by their 1-based Index. The removal
                        // loop below matches by the same Index; only the logos are added in
                        // between, at the end, so the marked indexes still hold there.
                        attachmentsToRemove.Add(attachment.Index);
                    }
                    else if (!IsCoreAttachment(attachment))
                    {
                        // Attachments of zero size are skipped unless they are embedded items.
                        if (attachment.Size > 0 || attachment.Type == m.OlAttachmentType.olEmbeddeditem)
                        {
                            string fileName = attachment.FileName;
                            attachmentsToLink.Add(attachment.Index);
                        }
                    }
                }

                // With policy NONE nothing is uploaded, but links already in the map are still
                // written below.
                if (attachmentsToLink.Count > 0)
                {
                    bool upload = false;
                    if (coreCloudAttPolicy == ITAttachmentPolicy.PROMPT)
                    {
                        string message = SharedResources.GetString(StringID.PromptForUploadAndLink);
                        // Yes uploads, No sends the mail with its attachments unchanged, and
                        // Cancel stops the send.
                        DialogResult result = MessageBox.Show(message, "", MessageBoxButtons.YesNoCancel);
                        if (result == DialogResult.Yes)
                        {
                            upload = true;
                        }
                        else if (result == DialogResult.Cancel)
                        {
                            // CancelSend and every other result here can only be read as this
                            // method's state, once the method has returned.
                            CancelSend = true;
                            return;
                        }

                    }
                    else if (coreCloudAttPolicy == ITAttachmentPolicy.UPLOADTOCORE)
                    {
                        upload = true;
                    }

                    if (upload)
                    {
                        var idToFilePath = new List<string>();
                        var idToFileName = new List<string>();
                        foreach (int ndx in attachmentsToLink)
                        {
                            // An attachment whose SaveAsFile throws is left out of the upload and
                            // is not marked for removal, so it stays on the mail.
                            m.Attachment att = _attachments[ndx];
                            string fileName = att.FileName;
                            // The random prefix keeps two attachments with the same file name from
                            // overwriting each other in the temp folder.
                            string path = Path.Combine(_tempPath, Path.GetRandomFileName() + "_" + att.FileName);

                            try
                            {
                                _attachments[ndx].SaveAsFile(path);
                                idToFilePath.Add(path);

                                idToFileName.Add(fileName);
                                // Only an attachment whose copy is uploaded is replaced by its link.
                                attachmentsToRemove.Add(ndx);
                            }
                            catch (Exception) { }
                        }

                        var attachmentInfos = new List<SimpleFileInfo>();
                        // The path and name lists are appended together in the loop above, so one
                        // running index pairs each saved path with its attachment name.
                        int count = 0;
                        foreach (string fileName in idToFilePath)
                        {
                            long size = new FileInfo(fileName).Length;
                            attachmentInfos.Add(new SimpleFileInfo { FileName = idToFileName[count++], FilePath = fileName, Size = size });
                        }

                        if (attachmentInfos.Count > 0)
                        {
                            // The page is modal, so its result is there when the call returns; the
                            // Send handler reads CancelSend only after this method.
                            var urls = TorbeTix.Core.Instance().UploadAttachmentsWithUI(attachmentInfos, null, null).Result;
                            // An empty result cancels the send, so the attachments stay in place;
                            // the temp copies are still deleted below.
                            if (urls.Count > 0)
                            {
                                foreach (string url in urls.Keys)
                                {
                                    if (!_CoreLinksMap.ContainsKey(url))
                                    {
                                        _CoreLinksMap.Add(url, urls[url]);
                                    }
                                }
                            }
                            else
                            {
                                CancelSend = true;
                            }

                            #region delete temp files
                            foreach (string attPath in idToFilePath)
                            {
                                if (File.Exists(attPath))
                                {
                                    try
                                    {
                                        File.Delete(attPath);
                                    }
                                    catch (Exception ex)
                                    {
                                        System.Diagnostics.Trace.WriteLine(ex.Message);
                                        System.Diagnostics.Trace.WriteLine("Deletion of temporary msg file failed: " + attPath);
                                    }
                                }
                            }
                            #endregion
                        }
                    }
                }

                // The link block and the removals run whenever the map has entries and the send
                // goes on, including links added earlier through InsertLinkFromCORE when nothing
                // was uploaded now; then only the marker is removed.
                if (!CancelSend && _CoreLinksMap.Count > 0)
                {
                    InsertAsLink(_CoreLinksMap);
                    // Going downward matters because Remove shifts the attachments after the
                    // removed one. For example, with 5 attachments and 2 and 4 marked, 4 is
                    // removed first and 2 still points at the same attachment.
                    for (int ndx = _attachments.Count; ndx > 0; ndx--)
                    {
                        if (attachmentsToRemove.Contains(ndx))
                        {
                            _attachments.Remove(ndx);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// The modal form receives the map by reference and may change it. If it comes back empty,
        /// the marker attachment is removed as well. The method always returns true.
        /// </summary>
        public bool EditLinksAttachment()
        {
            var clForm = new EditCoreLinksAttachmentForm(ref _CoreLinksMap);
            clForm.ShowDialog();
            if (_CoreLinksMap.Count == 0)
            {
                foreach (m.Attachment attachment in _attachments)
                {
                    if (IsLinksAttachment(attachment))
                    {
                        // The loop stops after the first marker, since InsertLinkFromCORE adds a
                        // marker only when none is found.
                        _attachments.Remove(attachment.Index);
                        break;
                    }
                }
            }
            return true;
        }



    }
}
