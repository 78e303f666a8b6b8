/*
 * Provides the Word ribbon callbacks that the command handlers share. It enables controls from the
 * state of the Word application and hands focus back to the document after a click. Two static
 * async checks ask TrayAppServices for an application flag and a per-file flag. Both write the
 * same static _allowMetadata field, so each returns the latest answer from either check, or the
 * stored value when a response is empty.
 */
using System;

using Microsoft.Office.Core;

using CoreShared2013;
using CoreShared2013.TorbeTix;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Threading.Tasks;


namespace CoreWord2013
{
    public class CommandCallbackHandlerWordBase : CommandCallbackHandlerBase
    {
        /// <summary>
        /// Starts false and is shared by every instance and both checks, so nothing is allowed
        /// until a check sets it.
        /// </summary>
        private static bool _allowMetadata;
        public CommandCallbackHandlerWordBase(CommandCallbackConfigParameters config) : base(config) { }
        
        public override bool OnGetEnabled(IRibbonControl control)
        {
            var result = false;
            try
            {
                // Unknown control ids fall through the switch and stay disabled.
                switch (control.Id)
                {
                    case "CoreTags":
                    case "CoreCollaborators":
                    case "CoreComments":
                    case "CoreMetaData":
                    case "CoreTagsBS":
                    case "CoreCollaboratorsBS":
                    case "CoreCommentsBS":
                    case "CoreMetaDataBS":
                        // These controls enable only when a window is open and the active
                        // document's path contains ".otcoresettings". A COM error here lands in
                        // the catch and yields false.
                        if (Globals.ThisAddIn.Application.Windows.Count > 0 &&
                            Globals.ThisAddIn.Application.ActiveDocument != null &&
                            Globals.ThisAddIn.Application.ActiveDocument.Path.Contains(".otcoresettings"))
                            result = true;
                        break;
                    case "SaveToCore":
                    case "SaveToCoreBS":
                        // Mirrors Word's own enabled state for the built-in FileSave command.
                        result = Globals.ThisAddIn.Application.CommandBars.GetEnabledMso("FileSave");
                        break;
                    case "InsertPictureFromCore":
                        result = Globals.ThisAddIn.Application.CommandBars.GetEnabledMso("PictureInsertFromFile");
                        break;
                }
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

		public override async void OnAction(IRibbonControl control)
        {
            try
            {
                base.OnAction(control);

                // Focus returns to the active window only when a document is open. Exceptions are
                // swallowed so a click raises no error to Office.
                if ( Globals.ThisAddIn.Application.Documents.Count > 0 )
                    Globals.ThisAddIn.Application.ActiveWindow.SetFocus();
            }
            catch (Exception)
            {
            }
        }

        public static async Task<bool> TestAppFlagAsync()
        {
            var ts = new TrayAppServices();
            var theMetadata = await ts.TestAppFlagAsync("structuredMetadata=true");
            if (theMetadata.Length > 0)
            {
                var theData = JObject.Parse(theMetadata);
                var theFlag = theData.GetValue("allowApp").ToString();
                if (theFlag.Length > 0)
                {
                    // "false" in any letter case turns metadata off. Any other non-empty value
                    // turns it on, and an empty string keeps the previous value.
                    if (String.Equals("false", theFlag, StringComparison.OrdinalIgnoreCase))
                    {
                        _allowMetadata = false;
                    }
                    else
                    {
                        _allowMetadata = true;
                    }
                }
            }
            return _allowMetadata;
        }

        public static async Task<bool> TestFileFlagAsync(string resourceId, string userId)
        {
            // An empty resource id skips the lookup and returns the stored value.
            if (resourceId != "")
            {
                var ts = new TrayAppServices();
                var fileEntry = await ts.GetFileEntryAsync(resourceId, userId);
                if (fileEntry.Length > 0)
                {
                    var theData = JObject.Parse(fileEntry);
                    var theFileFlags = theData.GetValue("flags").ToString();
                    if (theFileFlags.Length > 0)
                    {
                        // The flags token is rendered back to JSON text and reparsed as a dynamic
                        // object so members can be read by name.
                        dynamic fileFlags = JsonConvert.DeserializeObject(theFileFlags);
                        var canViewMetadata = fileFlags["canViewMetadata"];
                        // Only an explicit canViewMetadata of true allows metadata; a missing or
                        // false member disables it.
                        if (canViewMetadata != null && canViewMetadata.Value == true)
                        {
                            _allowMetadata = true;
                        }
                        else
                        {
                            _allowMetadata = false;
                        }
                    }
                }
            }
            return _allowMetadata;
        }
    }
}
