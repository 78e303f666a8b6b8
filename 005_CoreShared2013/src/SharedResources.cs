/*
 * Maps image, string and icon enum IDs to compiled resources, and assembles two HTML pages from
 * resource templates. Each page embeds images inline by saving them as PNG into memory and Base64
 * encoding the bytes. The encoded text is then placed into the template with String.Format. Each
 * built page is kept in its own static field and returned from there on later calls. A failed
 * build leaves that field empty and is retried on the next call.
 */
using CoreShared2013.Properties;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

namespace CoreShared2013
{
    public static class SharedResources
    {
        /// <summary>
        /// Cache for the connecting page; empty means either not built yet or the last build
        /// failed, so GetConnectingHTML rebuilds on its next call.
        /// </summary>
        private static string _LoadingHTML = String.Empty;
        /// <summary>
        /// Same caching rule, used by GetUnsupportedBrowserHTML.
        /// </summary>
        private static string _UnsupportedBrowserHTML = String.Empty;

        /// <summary>
        /// Maps an ImageID to a bitmap in the compiled resources; an ID with no case returns null,
        /// so callers that save the result need a mapped ID. Link and EditLinks return the same
        /// resource image.
        /// </summary>
        public static Image GetImage(ImageID ID)
        {
            Image ReturnValue = null;
            switch (ID)
            {
                case ImageID.Core:
                    { ReturnValue = Properties.Resources.app_icon; break; }
                case ImageID.CoreSmall:
                    { ReturnValue = Properties.Resources.app_icon_small; break; }
                case ImageID.Open:
                    { ReturnValue = Properties.Resources.open_from_core_blue_32; break; }
                case ImageID.OpenSmall:
                    { ReturnValue = Properties.Resources.open_from_core_blue_solid_16; break; }
                case ImageID.Save:
                    { ReturnValue = Properties.Resources.save_to_core_blue_32; break; }
                case ImageID.SaveSmall:
                    { ReturnValue = Properties.Resources.save_to_core_blue_solid_16; break; }
                case ImageID.Picture:
                    { ReturnValue = Properties.Resources.add_picture_from_core_blue_32; break; }
                case ImageID.Collaborators:
                    { ReturnValue = Properties.Resources.collaborators_from_core_blue_32; break; }
                case ImageID.Comments:
                    { ReturnValue = Properties.Resources.comments_from_core_blue_32; break; }
                case ImageID.Tags:
                    { ReturnValue = Properties.Resources.tags_from_core_blue_32; break; }
                case ImageID.LoadingSpinner:
                    { ReturnValue = Properties.Resources.loading; break; }
                case ImageID.LoadingLabel:
                    { ReturnValue = Properties.Resources.logotopbar; break; }
                case ImageID.MetaData:
                    { ReturnValue = Properties.Resources.metadata_from_core_blue_32; break; }
                case ImageID.Audit:
                    { ReturnValue = Properties.Resources.audit_in_core_blue_32; break; }
                case ImageID.Link:    
                    { ReturnValue = Properties.Resources.link_from_core_blue_32; break; }
                case ImageID.EditLinks:
                    { ReturnValue = Properties.Resources.link_from_core_blue_32; break; }
            }
            return ReturnValue;
        }

        /// <summary>
        /// Maps a StringID to text, mostly from compiled resources; an ID with no case returns
        /// String.Empty rather than null.
        /// </summary>
        public static string GetString(StringID ID)
        {
            string ReturnValue = String.Empty;
            switch (ID)
            {
                case StringID.Core:
                    { ReturnValue = Properties.Resources.ProductName; break; }
                case StringID.Core_Short:
                    { ReturnValue = Properties.Resources.ProductNameShort; break; }
                case StringID.Label_Hide:
                    { ReturnValue = Properties.Resources.Label_Hide; break; }
                case StringID.Label_Show:
                    { ReturnValue = Properties.Resources.Label_Show; break; }
                case StringID.Label_OpenFromCore:
                    { ReturnValue = Properties.Resources.Label_OpenFromCore; break; }
                // This label is a literal in code, not a resource, so editing the resource file
                // does not change it.
                case StringID.Label_OpenFromCoreQAT:
                    {
                        ReturnValue = "Open from CORE QAT";
                        break;
                    }
                case StringID.Label_SaveToCore:
                    { ReturnValue = Properties.Resources.Label_SaveToCore; break; }
                case StringID.Label_SaveAttachmentToCore:
                    {
                        ReturnValue = Properties.Resources.Label_SaveAttachmentToCore;break;
                    }
                // Reads the same resource as Label_SaveToCore, so both labels always show
                // identical text.
                case StringID.Label_SaveToCoreQAT:
                    {
                        ReturnValue = Properties.Resources.Label_SaveToCore;
                        break;
                    }
                case StringID.Label_InsertFromCore:
                    { ReturnValue = Properties.Resources.Label_InsertFromCore; break; }
                case StringID.Label_InsertPictureFromCore:
                    { ReturnValue = Properties.Resources.Label_InsertPictureFromCore; break; }
                case StringID.Label_InsertLinkFromCore:
                    { ReturnValue = Properties.Resources.Label_InsertLinkFromCore; break; }
                case StringID.Label_Collaborators:
                    { ReturnValue = Properties.Resources.Label_Collaborators; break; }
                case StringID.Label_Comments:
                    { ReturnValue = Properties.Resources.Label_Comments; break; }
                case StringID.Label_Tags:
                    { ReturnValue = Properties.Resources.Label_Tags; break; }
                case StringID.Label_MetaData:
                    { ReturnValue = Properties.Resources.Label_MetaData; break; }
                // Literal text, not read from resources.
                case StringID.Label_EditLinksAttachment:
                    {
                        ReturnValue = "Edit";
                        break;
                    }
                case StringID.ScreenTip_SaveToCore:
                    { ReturnValue = Properties.Resources.Screentip_SaveToCore; break; }
                case StringID.ScreenTip_OpenFromCore:
                    { ReturnValue = Properties.Resources.Screentip_OpenFromCore; break; }
                case StringID.ScreenTip_Tags:
                    { ReturnValue = Properties.Resources.Screentip_Tags; break; }
                case StringID.ScreenTip_Collaborators:
                    { ReturnValue = Properties.Resources.Screentip_Collaborators; break; }
                case StringID.ScreenTip_Comments:
                    { ReturnValue = Properties.Resources.Screentip_Comments; break; }
                case StringID.ScreenTip_MetaData:
                    { ReturnValue = Properties.Resources.Screentip_MetaData; break; }
                case StringID.BlackSubjectEmail_Default:
                    { ReturnValue = Properties.Resources.BlackSubjectEmail_Default; break; }
                case StringID._NotAvailableContentName:
                    { ReturnValue = Properties.Resources.NotAvailableContentName; break; }
                // Template that GetConnectingHTML fills with String.Format.
                case StringID.SpinnerHTML:
                    { ReturnValue = Properties.Resources.SpinnerWithMessage; break; }
                case StringID.Connecting:
                    { ReturnValue = Properties.Resources.Connecting; break; }
                // Template that GetUnsupportedBrowserHTML fills with String.Format.
                case StringID.UnsupportedBrowserHTML:
                    { ReturnValue = Properties.Resources.UnsupportedBrowser; break; }
                case StringID.UpdateBrowserVersion:
                    { ReturnValue = Properties.Resources.UpdateBrowserVersion; break; }
                case StringID.PromptForUploadAndLink:
                    { ReturnValue = Properties.Resources.PromptForUploadAndLink; break; }
                case StringID.HelperText_Tags:
                    { ReturnValue = Properties.Resources.HelperText_Tags; break; }
                case StringID.HelperText_Collaborators:
                    { ReturnValue = Properties.Resources.HelperText_Collaborators; break; }
                case StringID.HelperText_Comments:
                    { ReturnValue = Properties.Resources.HelperText_Comments; break; }
                case StringID.Verb_Attach_To_New_Email:
                    { ReturnValue = Properties.Resources.Verb_Attach_To_New_Email; break; }
                case StringID.Verb_Link_In_New_EMail:
                    { ReturnValue = Properties.Resources.Verb_Link_In_New_Email; break; }
                case StringID.Verb_Forward_This_Email:
                    { ReturnValue = Properties.Resources.Verb_Forward_This_Email; break; }
                case StringID.Verb_Reply_To_This_Email:
                    { ReturnValue = Properties.Resources.Verb_Reply_To_This_Email; break; }
                case StringID.Verb_Tags:
                    { ReturnValue = Properties.Resources.Verb_Tags; break; }
                case StringID.Verb_Share:
                    { ReturnValue = Properties.Resources.Verb_Share; break; }
                case StringID.Verb_Comments:
                    { ReturnValue = Properties.Resources.Verb_Comments; break; }
                case StringID.Verb_MoveCopy:
                    { ReturnValue = Properties.Resources.Verb_MoveCopy; break; }
                case StringID.Verb_Metadata:
                    { ReturnValue = Properties.Resources.Verb_Metadata; break; }
                case StringID.HelperText_MetaData:
                    { ReturnValue = Properties.Resources.HelperText_MetaData; break; }

            }
            return ReturnValue;
        }

        /// <summary>
        /// Only IconID.Core is mapped; every other value returns null.
        /// </summary>
        public static Icon GetIcon(IconID ID)
        {
            Icon ReturnValue = null;
            switch (ID)
            {
                case IconID.Core:
                    { ReturnValue = Properties.Resources.app; break; }               
            }
            return ReturnValue;
        }

        /// <summary>
        /// Builds the loading page once by filling the SpinnerWithMessage template, then caches it
        /// in _LoadingHTML so later calls skip the resource and image work.
        /// </summary>
        public static string GetConnectingHTML()
        {
            // IsNullOrEmpty, not a null check, decides cache use, so an empty build result is
            // never reused and is rebuilt on each call.
            if (!String.IsNullOrEmpty(_LoadingHTML))
            {
                return _LoadingHTML;
            }
            try
            {
                #region Spinner HTML
                string html = String.Empty;
                string LabelAsString = String.Empty;
                string ImageAsString = String.Empty;
                string IconAsString = String.Empty;

                // Placeholders are filled by position: {0} the top-bar image, {1} the spinner, {2}
                // the app image, {3} the Connecting text. Any literal brace in the template must
                // be doubled, or String.Format throws and the page stays empty.
                html = SharedResources.GetString(StringID.SpinnerHTML);

                // Each image becomes inline Base64 text, and every 3 bytes turn into 4 characters,
                // so a 3,000-byte PNG yields a 4,000-character string.
                using (MemoryStream ms = new MemoryStream())
                {
                    System.Drawing.Image image = SharedResources.GetImage(ImageID.LoadingLabel);
                    // Save throws if GetImage returned null; the catch below then handles it like
                    // any other failure.
                    image.Save(ms, ImageFormat.Png);
                    byte[] data = ms.ToArray();
                    LabelAsString = System.Convert.ToBase64String(data);
                }



                using (MemoryStream ms = new MemoryStream())
                {
                    System.Drawing.Image image = SharedResources.GetImage(ImageID.LoadingSpinner);
                    image.Save(ms, ImageFormat.Png);
                    byte[] data = ms.ToArray();
                    ImageAsString = System.Convert.ToBase64String(data);
                }

                using (MemoryStream ms = new MemoryStream())
                {
                    // ImageID.Core is the app_icon bitmap, not the Icon that GetIcon returns.
                    System.Drawing.Image image = SharedResources.GetImage(ImageID.Core);
                    image.Save(ms, ImageFormat.Png);
                    byte[] data = ms.ToArray();
                    IconAsString = System.Convert.ToBase64String(data);
                }



                string message = SharedResources.GetString(StringID.Connecting);

                // Assigned only after every step above succeeds, so a failure anywhere leaves the
                // cache empty.
                _LoadingHTML = String.Format(html, LabelAsString, ImageAsString, IconAsString, message);

            }
            #endregion
            catch (Exception e)
            {
                // Failures are only traced; the method then returns the cache, which is still
                // String.Empty, so callers such as Prompt receive an empty page.
                System.Diagnostics.Trace.WriteLine(e.Message);
            }
            return _LoadingHTML;
        }

        /// <summary>
        /// Builds and caches the unsupported-browser page the same way as GetConnectingHTML, using
        /// its own cache field.
        /// </summary>
        public static string GetUnsupportedBrowserHTML()
        {
            if (!String.IsNullOrEmpty(_UnsupportedBrowserHTML))
            {
                return _UnsupportedBrowserHTML;
            }
            try
            {
                #region Spinner HTML
                string html = String.Empty;
                string ImageAsString = String.Empty;

                html = SharedResources.GetString(StringID.UnsupportedBrowserHTML);

                // Only the app image is embedded on this page, PNG-encoded and Base64 encoded as
                // on the loading page.
                using (MemoryStream ms = new MemoryStream())
                {
                    System.Drawing.Image image = SharedResources.GetImage(ImageID.Core);
                    image.Save(ms, ImageFormat.Png);
                    byte[] data = ms.ToArray();
                    ImageAsString = System.Convert.ToBase64String(data);
                }



                string message = SharedResources.GetString(StringID.UpdateBrowserVersion);

                // Argument order differs from the loading page: {0} is the UpdateBrowserVersion
                // message and {1} is the Base64 app image.
                _UnsupportedBrowserHTML = String.Format(html, message, ImageAsString);

            }
            #endregion
            catch (Exception e)
            {
                // On failure the cache stays empty, so this call returns String.Empty and the next
                // call tries again.
                System.Diagnostics.Trace.WriteLine(e.Message);
            }
            return _UnsupportedBrowserHTML;
        }
    }
}
