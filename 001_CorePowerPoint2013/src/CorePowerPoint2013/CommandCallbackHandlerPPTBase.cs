/*
 * Decides which add-in ribbon buttons are enabled in PowerPoint, runs button actions through the
 * shared base handler, and asks the tray app whether metadata may be shown. OnGetEnabled reads the
 * live PowerPoint state each time the ribbon asks. OnAction hands the click to the base class and
 * then returns keyboard focus to the active document window. The two async flag tests both write
 * the one static _allowMetadata field. Whichever test finishes last sets the value both return,
 * and a test that changes nothing returns the earlier result.
 */
using Microsoft.Office.Core;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.Office.Interop.PowerPoint;
using CoreShared2013;
using Newtonsoft.Json.Linq;
using CoreShared2013.TorbeTix;

namespace CorePowerPoint2013
{
    class CommandCallbackHandlerPPTBase :  CommandCallbackHandlerBase
    {

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr SetFocus(IntPtr hWnd);
        /// <summary>
        /// Static, so every handler instance shares it; it starts false until a flag test sets it.
        /// </summary>
        static bool _allowMetadata;

        public CommandCallbackHandlerPPTBase(CommandCallbackConfigParameters config) : base(config)
        {
           
        }

        public override bool OnGetEnabled(IRibbonControl control)
        {
            bool returnValue = false;
            try
            {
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
                        // ActivePresentation is read only after a window is known to be open.
                        if (Globals.ThisAddIn.Application.Windows.Count > 0)
                        {
                            if (Globals.ThisAddIn.Application.ActivePresentation != null)
                            {
                                // These buttons are enabled only when the active presentation's
                                // path contains this marker.
                                if (Globals.ThisAddIn.Application.ActivePresentation.Path.Contains(".otcoresettings"))
                                {
                                    returnValue = true;
                                }
                            }
                        }
                        break;
                    case "SaveToCore":
                    case "SaveToCoreBS":
                        // Mirrors PowerPoint's own Save command, so the button greys out whenever
                        // saving is unavailable.
                        returnValue = Globals.ThisAddIn.Application.CommandBars.GetEnabledMso("FileSave");
                        break;
                    case "InsertPictureFromCore":
                        returnValue = Globals.ThisAddIn.Application.CommandBars.GetEnabledMso("PictureInsertFromFile");
                        break;
                    default:
                        // Unknown control IDs stay disabled.
                        return returnValue;
                }
                return returnValue;
            }
            catch (Exception e)
            {
                // Any failure, such as a COM error while reading the window state, returns the
                // value set so far, which is false for the metadata buttons.
                return returnValue;
            }
        }

        public async override void OnAction(IRibbonControl control)
        {
            base.OnAction(control);

            IntPtr hWnd = new System.IntPtr(Globals.ThisAddIn.Application.ActiveWindow.HWND);
            // Gives keyboard focus back to the document window after the base action runs.
            SetFocus(hWnd);
        }
        public static async Task<bool> TestAppFlagAsync()
        {
            var trayAppSvc = new TrayAppServices();
            string flags = await trayAppSvc.TestAppFlagAsync("structuredMetadata=true");
            // An empty reply, or one without "allowApp", leaves _allowMetadata unchanged.
            if (flags.Length > 0)
            {
                var results = JObject.Parse(flags);
                var allowApp = results.GetValue("allowApp")?.ToString();
                if (!string.IsNullOrEmpty(allowApp))
                {
                    // Only "false", in any letter case, disables metadata; any other non-empty
                    // value such as "yes" enables it.
                    if (string.Equals("false", allowApp, StringComparison.OrdinalIgnoreCase))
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
            // An empty resource ID skips the lookup and returns the previous result.
            if (resourceId != "")
            {
           

                var trayAppSvc = new TrayAppServices();
                
                string fileEntry = await trayAppSvc.GetFileEntryAsync(resourceId, userId);
                if (fileEntry.Length > 0)
                {
                    var results = JObject.Parse(fileEntry);
                    var fileUserFlags = results.GetValue("flags")?.ToString();
                    if (!string.IsNullOrEmpty(fileUserFlags))
                    {
                        // The flags text is parsed again so its own fields can be read.
                        dynamic jsonObj = Newtonsoft.Json.JsonConvert.DeserializeObject(fileUserFlags);
                        var canViewMetadata = jsonObj["canViewMetadata"];
                        // Only a real JSON boolean true allows metadata, so the string "true" or a
                        // missing key gives false.
                        if (null != canViewMetadata && canViewMetadata.Type == JTokenType.Boolean && true == canViewMetadata.Value)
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
