/*
 * Ribbon command handler that saves the attachments selected in Outlook to temporary files, passes
 * them to Core.Instance().UploadFilesWithUI, then deletes the files. OnAction finds the attachment
 * selection from the ribbon control's context, which may be an AttachmentSelection, Inspector or
 * Explorer. With no context it falls back to the inspector given at construction, then the active
 * inspector, then the active explorer. GetEnabled uses a narrower lookup and enables the button
 * only when at least one attachment is selected. OnGetVisible hides the button for an attachment
 * context while the active explorer shows an inline response.
 */
using CoreShared2013;
using CoreShared2013.TorbeTix;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Exception = System.Exception;

namespace CoreOutlook
{
    public class SaveAttachmentsToCoreCommandHandler : CommandCallbackHandlerBase
    {
        /// <summary>
        /// Used only when the ribbon control has no context.
        /// </summary>
        private Inspector _Inspector = null;

        public SaveAttachmentsToCoreCommandHandler(CommandCallbackConfigParameters config, Inspector inspector) : base(config)
        {
            _Inspector = inspector;
        }
        /// <summary>
        /// Async void: an exception cannot reach the ribbon caller, so it is dropped here and
        /// IsExecuting is cleared, as the base class does.
        /// </summary>
        public async override void OnAction(IRibbonControl control)
        {
            try
            {
                // Both exits below clear this, the normal path and the catch.
                IsExecuting = true;

                List<SimpleFileInfo> fileList = new List<SimpleFileInfo>();
                // Kept in step with originalFileNameList: entry i here is the saved copy of the
                // attachment whose name is entry i there.
                List<string> tempFilePathList = new List<string>();
                List<string> originalFileNameList = new List<string>();

                // Saved attachments go into the shared temp folder under their own names behind a
                // random prefix, so two attachments with the same name do not overwrite each other.
                string temp_dir = Path.GetTempPath(); // from environment tmp

                Inspector inspector = null;
                Explorer activeExplorer = null;
                AttachmentSelection attachmentSelection = null;

                // The context's type depends on where the control is shown; each branch below
                // reads AttachmentSelection from it in its own way.
                object ctx = control.Context;

                if (ctx != null)
                {
                    if (ctx is AttachmentSelection)
                    {
                        attachmentSelection = ctx as AttachmentSelection;
                    }
                    else if (ctx is Inspector)
                    {
                        inspector = (ctx as Inspector);

                        if (inspector != null)
                        {
                            attachmentSelection = inspector.AttachmentSelection;
                        }
                    }
                    else if (ctx is Explorer)
                    {
                        activeExplorer = ctx as Explorer;

                        if (activeExplorer != null)
                        {
                            attachmentSelection = activeExplorer.AttachmentSelection;
                        }
                    }
                }
                else
                {
                    // Fallback order when no context is given: constructor inspector, then
                    // ActiveInspector, then ActiveExplorer. The first one that is not null
                    // supplies the selection.
                    if (_Inspector != null)
                    {
                        attachmentSelection = _Inspector.AttachmentSelection;
                    }
                    else
                    {
                        inspector = ThisAddIn.OutlookApplication.ActiveInspector();

                        if (inspector != null)
                        {
                            attachmentSelection = inspector.AttachmentSelection;
                        }
                        else
                        {
                            activeExplorer = ThisAddIn.OutlookApplication.ActiveExplorer();

                            if (activeExplorer != null)
                            {
                                attachmentSelection = activeExplorer.AttachmentSelection;

                                if (attachmentSelection != null)
                                {
                                    int index = attachmentSelection.Count;
                                }
                            }
                        }
                    }
                }

                // With no selection or an empty one, nothing is saved, uploaded or deleted.
                if (attachmentSelection != null && attachmentSelection.Count > 0)
                {
                    foreach (Attachment attachment in attachmentSelection)
                    {
                        string fn_original = attachment.FileName;
                        // For attachment "report.pdf" this gives a path in the temp folder such as
                        // "x4f2k9ab.q1z_report.pdf". Path.GetFileName strips any directory part
                        // from FileName before it is appended.
                        string file_path = Path.Combine(temp_dir, Path.GetRandomFileName() + "_" + Path.GetFileName(fn_original));

                        attachment.SaveAsFile(file_path);
                        tempFilePathList.Add(file_path);
                        originalFileNameList.Add(fn_original);
                    }

                    fileList = new List<SimpleFileInfo>();
                    // i walks originalFileNameList alongside tempFilePathList. Each upload entry
                    // keeps the attachment's own name but points at its prefixed temp copy.
                    int i = 0;

                    foreach (string temp_file in tempFilePathList)
                    {
                        // The size is read from the file just written to disk.
                        long file_size = (new FileInfo(temp_file)).Length;
                        fileList.Add(new SimpleFileInfo()
                        {
                            FileName = originalFileNameList[i++],
                            FilePath = temp_file,
                            Size = file_size
                        });
                    }

                    // Awaited so the temp files are deleted only after the upload call has
                    // finished with them.
                    await Core.Instance().UploadFilesWithUI(fileList, null, null);

                    foreach (string temp_file in tempFilePathList)
                    {
                        if (File.Exists(temp_file))
                        {
                            // A failed delete is only traced; the remaining files are still tried.
                            try
                            {
                                File.Delete(temp_file);
                            }
                            catch (Exception e)
                            {
                                System.Diagnostics.Trace.WriteLine(e.Message);
                                System.Diagnostics.Trace.WriteLine("Deletion of temporary msg file failed: " + temp_file);
                            }
                        }
                    }
                }

                // Reached only on the normal path; an exception jumps to the catch without
                // releasing the context.
                if (ctx != null)
                {
                    Marshal.ReleaseComObject(ctx);
                    ctx = null;
                }

                IsExecuting = false;
            }
            catch (Exception)
            {
                // Every exception ends here with no message shown.
                IsExecuting = false;
            }
        }

        /// <summary>
        /// Returns true only when an AttachmentSelection with Count &gt; 0 is found. Inspector and
        /// other contexts leave attachmentSelection null, so the result is false. Any exception
        /// also leaves it false.
        /// </summary>
        public override bool GetEnabled(IRibbonControl control)
        {
            bool retVal = false;
            object ctx = null;

            try
            {
                AttachmentSelection attachmentSelection = null;
                ctx = control.Context;

                if (ctx is AttachmentSelection)
                {
                    attachmentSelection = ctx as AttachmentSelection;
                }
                else if (ctx is Explorer)
                {
                    Explorer explorer = ctx as Explorer;

                    if (explorer != null)
                    {
                        attachmentSelection = explorer.AttachmentSelection;
                        // An empty selection on the context explorer is retried against the active
                        // explorer, which may be a different window.
                        if (attachmentSelection != null && attachmentSelection.Count == 0)
                        {
                            explorer = ThisAddIn.OutlookApplication.ActiveExplorer();
                            if (explorer != null)
                            {
                                attachmentSelection = explorer.AttachmentSelection;
                            }
                        }
                    }
                }

                if (attachmentSelection == null)
                {
                    retVal = false;
                }
                else if (attachmentSelection.Count == 0)
                {
                    retVal = false;
                }
                else
                {
                    retVal = true;
                }
            }
            catch (Exception)
            {
            }

            // Outside the try, so the context is released even after an exception.
            if (ctx != null)
            {
                Marshal.ReleaseComObject(ctx);
                ctx = null;
            }

            return retVal;
        }

        public override bool OnGetVisible(IRibbonControl control)
        {
            if (control.Context is AttachmentSelection)
            {
                Explorer exp = ThisAddIn.OutlookApplication.ActiveExplorer();
                if (exp != null)
                {
                    // Hidden while a reply is being composed inline in the active explorer.
                    if (exp.ActiveInlineResponse != null)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
