/*
 * Decides which Excel ribbon buttons are enabled and asks a tray-app service whether metadata may
 * be shown, either for the add-in as a whole or for one file. OnGetEnabled is a ribbon callback
 * keyed on control id. The two static async checks parse JSON replies and write one shared static
 * flag, so when a reply gives no answer, a check returns whatever the previous check stored.
 * Callers must await a check before relying on its result.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Excel;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using CoreShared2013;
using CoreShared2013.TorbeTix;

namespace CoreExcel2013
{
    public class CommandCallbackHandlerExcelBase : CommandCallbackHandlerBase
    {
        // Used to cache result of the last flag call.
        static bool _allowMetadata = false;

        public CommandCallbackHandlerExcelBase(CommandCallbackConfigParameters config) : base(config)
        {
        }

        /// <summary>
        /// Unknown control ids and any exception both yield false, so a failing callback leaves the
        /// button disabled.
        /// </summary>
        public override bool OnGetEnabled(IRibbonControl control)
        {
            bool returnedValue = false;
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
                        // Metadata buttons turn on only when a window is open, a workbook is
                        // active and its folder path contains ".otcoresettings". A workbook saved
                        // to a plain local folder keeps them disabled.
                        if (Globals.ThisAddIn.Application.Windows.Count > 0 &&
                            Globals.ThisAddIn.Application.ActiveWorkbook != null &&
                            Globals.ThisAddIn.Application.ActiveWorkbook.Path.Contains(".otcoresettings"))
                        {
                            returnedValue = true;
                        }
                        break;
                    case "SaveToCore":
                    case "SaveToCoreBS":
                        // Mirrors Excel's own FileSave state, so saving to Core is unavailable
                        // whenever normal saving is.
                        returnedValue = Globals.ThisAddIn.Application.CommandBars.GetEnabledMso("FileSave");
                        break;
                    case "InsertPictureFromCore":
                        returnedValue = Globals.ThisAddIn.Application.CommandBars.GetEnabledMso("PictureInsertFromFile");
                        break;
                }
                return returnedValue;
            }
            catch (Exception e)
            {
                return returnedValue;
            }
        }

        /** This function is used to request the flags from the tray app. */
        public async static Task<bool> TestAppFlagAsync()
        {
            TrayAppServices trayAppServices = new TrayAppServices();
            // The query string asks the tray app for the add-in-wide structured metadata
            // permission rather than a per-file one.
            string metaDataPermissionsResult = await trayAppServices.TestAppFlagAsync("structuredMetadata=true");

            // An empty reply skips parsing and returns the cached value from the last check.
            if (metaDataPermissionsResult.Length > 0)
            {
                var perms = JObject.Parse(metaDataPermissionsResult);
                string metaDataPermissionValid = perms.GetValue("allowApp")?.ToString();
                if ((metaDataPermissionValid != null) && (metaDataPermissionValid.Length > 0))
                {
                    // Any non-empty value other than "false", ignoring case, grants access.
                    // "FALSE" denies and "yes" grants, while a missing or empty allowApp leaves
                    // the cached value unchanged.
                    if (String.Equals("false", metaDataPermissionValid, StringComparison.OrdinalIgnoreCase))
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

        /** This function is used to request the flags from the tray app. */
        public async static Task<bool> TestFileFlagAsync(string resourceId, string userId)
        {
            try
            {
                // An empty resource id makes no request and returns the cached value.
                if (resourceId != "")
                {
                    TrayAppServices trayAppServices = new TrayAppServices();
                    string result = await trayAppServices.GetFileEntryAsync(resourceId, userId);
                    if (result.Length > 0)
                    {
                        var tempJsonObject = JObject.Parse(result);
                        // The flags object is turned back into JSON text and then re-read as a
                        // dynamic object so that individual flags can be indexed.
                        string flags = tempJsonObject.GetValue("flags").ToString();

                        if ((flags != null) && (flags.Length > 0))
                        {
                            dynamic flagsJson = JsonConvert.DeserializeObject(flags);
                            var canViewMetadata = flagsJson["canViewMetadata"];

                            // Only a present canViewMetadata whose value is true grants access. A
                            // missing or false value denies it.
                            if (null != canViewMetadata && true == canViewMetadata.Value)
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
            catch (Exception e)
            {
                // Any failure, including bad JSON or a missing "flags" key, denies: the file's
                // permission was not confirmed.
                Logger.Error(e.Message);
                _allowMetadata = false;
                return _allowMetadata;
            }
        }
    }
}
