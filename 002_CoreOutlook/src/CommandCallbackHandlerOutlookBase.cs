/*
 * Drives the enabled and visible state of Outlook ribbon and context-menu commands from the
 * current selection, and runs each command's registered action. A selection object given to the
 * constructor raises selection-change events, which recompute Enabled through the overridable
 * OnGetEnabled. Changing Enabled invalidates every registered command id, so Office asks the
 * ribbon callbacks again. A separate static flag, filled by TestAppFlagAsync from the tray
 * application's JSON reply, is shared by every handler and read through AllowApp.
 */
using System;
using Microsoft.Office.Core;
using CoreShared2013;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
using System.Security.Cryptography.X509Certificates;
using CoreShared2013.TorbeTix;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace CoreOutlook
{
    public class CommandCallbackHandlerOutlookBase : CommandCallbackHandlerBase, IRibbonCommandCallbackOutlook
    {

        /// <summary>
        /// May be null; GetEnabled then falls back to a count of zero.
        /// </summary>
        protected ISelection _selection;
        public CommandCallbackHandlerOutlookBase(CommandCallbackConfigParameters config, ISelection selection = null) : base(config)
        {
            _selection = selection;
            if (_selection != null)
            {
                _selection.SelChangedEvent += OnSelectionChangeCallback;
            }
        }

        /// <summary>
        /// Static, so one answer serves all handler instances, and it stays false until
        /// TestAppFlagAsync sets it.
        /// </summary>
        private static bool _allowApp;
        public static async Task<bool> TestAppFlagAsync()
        {
            TrayAppServices tray = new TrayAppServices();
            var result = await tray.TestAppFlagAsync("outlookPlugin=true");
            
            // An empty reply, a parse error or a missing key leaves the previous value unchanged,
            // because each such case skips or ends in the empty catch.
            if (result.Length > 0)
            {
                try
                {
                    JObject json = JObject.Parse(result);
                    var allowApp = json.GetValue("allowApp").ToString();
                    if(allowApp != null && allowApp.Length > 0)
                    {
                        // Only "false", in any letter case, disables; any other non-empty text
                        // enables, so {"allowApp":"False"} gives false and {"allowApp":"no"} gives
                        // true.
                        if(string.Equals("false", allowApp, StringComparison.OrdinalIgnoreCase))
                            _allowApp = false;
                        else
                             _allowApp = true;
                    }
                }
                catch (Exception)
                {
                }
            }

            return _allowApp;
        }
            #region Events
            protected virtual void OnSelectionChangeCallback(int count, DMSelectionType selType)
        {
            // The base OnGetEnabled returns the current value, so nothing changes unless a
            // subclass overrides it.
            Enabled = OnGetEnabled(count, selType); ;
        }

        protected virtual bool OnGetEnabled(int count, DMSelectionType selType)
        {
            return Enabled;
        }

        public virtual bool OnGetVisible(int count, DMSelectionType selType)
        {
            return true;
        }
        #endregion

        #region Properties
        private bool _enabled = true;
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                // Invalidating only on a real change avoids needless ribbon refreshes.
                if (_enabled != value)
                {
                    _enabled = value;

                    foreach (string cmdId in _cmdIDs)
                    {
                        OnInvalidateControl(cmdId);
                    }
                }
            }
        }

        public bool AllowApp
        {
            get { return _allowApp; }
        }

        #endregion

        #region Methods
        protected virtual void OnInvalidateControl(string controlID)
        {
            // The ribbon may not be loaded yet; then there is nothing to invalidate.
            if (VerbManager.Ribbon == null)
            {
                return;
            }

            // Built-in Office controls need the Mso variant of invalidation.
            if (!_isBuiltinControl)
            {
                VerbManager.Ribbon.InvalidateControl(controlID);
            }
            else
            {
                VerbManager.Ribbon.InvalidateControlMso(controlID);
            }
        }
        public override bool GetEnabled(IRibbonControl control)
        {
            if (_selection != null)
            {
                // Both counts are added, so two items plus one native item pass 3.
                return OnGetEnabled(_selection.Count + _selection.SelCntNative, _selection.SelectedType);
            }
            else
            {
                return OnGetEnabled(0, DMSelectionType.DMMessage);
            }
        }

        #endregion

        #region IRibbonCommandCallbackOutlook Members

        public virtual void OnActionOLCommand(IRibbonControl control, ref bool CancelDefault)
        {
            // The action's return value becomes CancelDefault, so true suppresses Outlook's
            // built-in command; an id with no action, or a null one, leaves CancelDefault
            // untouched.
            if (_actions.ContainsKey(control.Id))
                if (_actions[control.Id] != null)
                    CancelDefault = _actions[control.Id]();
        }

        public virtual bool GetVisibleOLContextCommand(IRibbonControl control)
        {
            return true;
        }

        #endregion
    }
}
