/*
 * Serves Office ribbon callbacks for a set of command IDs. CommandCallbackConfigParameters bundles
 * the IDs, resource IDs and callbacks, and the handler's constructor turns them into an ID
 * allow-list plus ID-to-callback maps. Ribbon getters such as GetLabel first check
 * CanHandleCommand, while others such as GetKeyTip go straight to their OnGet* counterpart. The
 * OnGet* virtuals either look up the configured ID through SharedResources or return a fixed
 * default, which subclasses may override. OnAction runs the synchronous callback, then awaits the
 * asynchronous one, marking IsExecuting for the duration.
 */
using Microsoft.Office.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;



namespace CoreShared2013
{
    /// <summary>
    /// The base handler reads this once in its constructor, and the OnGet* methods read it again
    /// later. OnGetSize, OnGetPressed, OnGetShowImage and OnGetShowLabel return fixed values rather
    /// than reading size, isPressed, showImage or showLabel.
    /// </summary>
    public class CommandCallbackConfigParameters
    {
        /// <summary>
        /// May hold duplicates; the constructor keeps only the first of each ID.
        /// </summary>
        public List<string> commandIDs = new List<string>();
        public StringID labelID;
        public StringID screenTipID;
        public ImageID imageID;
        public StringID keyTipID;
        public StringID superTipID;
        public StringID descriptionID;
        public int size;
        public StringID titleID;
        public StringID helperTextID;
        /// <summary>
        /// func and asyncFunc are shared by every ID in commandIDs; funcWithBool is called by
        /// OnActionWithBool whatever the control ID.
        /// </summary>
        public Func<bool> func;
        public AsyncFunc<bool> asyncFunc;
        public System.Action<bool> funcWithBool;
        public bool isPressed = true;
        public bool showLabel = true;
        public bool showImage = true;
        public bool isBuiltInControl;

    }
    public class CommandCallbackHandlerBase : IRibbonCommandCallbackBase
    {
        protected bool _isBuiltinControl = false;
        protected CommandCallbackConfigParameters _config;
        /// <summary>
        /// Both maps are keyed by command ID and filled in the constructor. Only the async map can
        /// gain entries later, through AddCommandAsyncFunc.
        /// </summary>
        protected Dictionary<string, Func<bool>> _actions = new Dictionary<string, Func<bool>>();
        Dictionary<string, AsyncFunc<bool>> _funcAsyncs = new Dictionary<string, AsyncFunc<bool>>();
        /// <summary>
        /// CanHandleCommand searches this allow-list.
        /// </summary>
        protected List<string> _cmdIDs = new List<string>();
        /// <summary>
        /// True while OnAction is running, including the time spent awaiting an async callback.
        /// </summary>
        protected bool IsExecuting { get; set; }
        public CommandCallbackHandlerBase(CommandCallbackConfigParameters config)
        {
            _config = config;
            _isBuiltinControl = _config.isBuiltInControl;
            // Example: commandIDs ["a","b","a"] yields _cmdIDs ["a","b"].
            foreach (var id in _config.commandIDs)
            {
                if (!_cmdIDs.Contains(id))
                    _cmdIDs.Add(id);
            }

            // Every ID maps to the same delegate, so the ContainsKey guard only skips repeated
            // IDs.
            if (_config.func != null)
            {
                foreach (var id in _config.commandIDs)
                {
                    if (!_actions.ContainsKey(id))
                        _actions[id] = _config.func;
                }
            }

            if (_config.asyncFunc != null)
            {
                foreach (var id in _config.commandIDs)
                {
                    if (!_funcAsyncs.ContainsKey(id))
                        _funcAsyncs[id] = _config.asyncFunc;
                }
            }
        }

        public void AddCommandID(string cmdID)
        {
            // There is no duplicate check here, unlike the constructor; repeats do not change the
            // result of CanHandleCommand.
            _cmdIDs.Add(cmdID);
        }

        public void AddCommandAsyncFunc(string cmdID, AsyncFunc<bool> asyncFunc)
        {
            AddCommandID(cmdID);
            // The indexer replaces any async callback already stored for this ID; no sync action
            // is added.
            _funcAsyncs[cmdID] = asyncFunc;
        }
        public virtual String GetContent(IRibbonControl control)
        {
            if (this.CanHandleCommand(control))
                return this.OnGetContent(control);
            else
                return string.Empty;
        }



        /// <summary>
        /// When an ID sits in both maps, the sync action runs first and then the async one. The
        /// type checks also skip a null entry. Because the method is async void, the ribbon gets
        /// control back at the first await, and failures are only logged.
        /// </summary>
        public virtual async void OnAction(IRibbonControl control)
        {
            try
            {
                IsExecuting = true;
                if (_actions.ContainsKey(control.Id))
                    if (_actions[control.Id] is Func<bool>)
                    {
                        _actions[control.Id]();
                    }


                if (_funcAsyncs.ContainsKey(control.Id))
                    if (_funcAsyncs[control.Id] is AsyncFunc<bool>)
                    {
                        var task = _funcAsyncs[control.Id]();
                        // Awaiting here keeps IsExecuting true until the task completes or faults.
                        await task;
                    }
            }
            catch (Exception e)
            {
                Logger.Error("The action of " + control.Id + " failed", e);
            }

            // This line is reached after success and after a caught failure alike.
            IsExecuting = false;

        }

        /// <summary>
        /// The control ID is ignored; any control wired to this callback drives the same delegate.
        /// </summary>
        public virtual void OnActionWithBool(IRibbonControl control,bool value)
        {
            if (_config != null)
            {
                if (_config.funcWithBool != null)
                {
                    _config.funcWithBool(value);
                }
            }
        }

        /// <summary>
        /// A control outside the allow-list is reported visible.
        /// </summary>
        public virtual bool GetVisible(IRibbonControl control)
        {
            if (this.CanHandleCommand(control))
                return this.OnGetVisible(control);
            else
                return true;
        }

        /// <summary>
        /// There is no CanHandleCommand gate, so every control is enabled by default.
        /// </summary>
        public virtual bool GetEnabled(IRibbonControl control)
        {
            return this.OnGetEnabled(control);

        }



        /// <summary>
        /// This method is not virtual. A foreign control gets null, while a handled one gets
        /// whatever OnGetImage returns.
        /// </summary>
        public System.Drawing.Image GetImage(Microsoft.Office.Core.IRibbonControl control)
        {
            if (CanHandleCommand(control))
            {
                return OnGetImage(control);
            }

            return null;

        }

        /// <summary>
        /// A foreign control gets null. A handled control with no config gets an empty string from
        /// OnGetLabel.
        /// </summary>
        public virtual string GetLabel(IRibbonControl control)
        {
            string id = control.Id;
            if (this.CanHandleCommand(control))
                return this.OnGetLabel(control);
            else
                return null;
        }


        public virtual string GetScreenTip(IRibbonControl control)
        {
            if (this.CanHandleCommand(control))
                return this.OnGetScreenTip(control);
            else
                return null;


        }

        /// <summary>
        /// GetKeyTip through GetHelperText forward without a CanHandleCommand check, so they answer
        /// for any control ID.
        /// </summary>
        public String GetKeyTip(IRibbonControl control)
        {
            return OnGetKeyTip(control);
        }

        public String GetSuperTip(IRibbonControl control)
        {
            return OnGetSuperTip(control);
        }

        /// <summary>
        /// The lookup is an ordinal, case-sensitive linear search of the list.
        /// </summary>
        public virtual bool CanHandleCommand(IRibbonControl control)
        {
            return _cmdIDs.Contains(control.Id);
        }

        /// <summary>
        /// A control outside the allow-list reports pressed, the same as the default OnGetPressed.
        /// </summary>
        public virtual Boolean GetPressed(IRibbonControl control)
        {
            if (!this.CanHandleCommand(control))
                return true;

            return this.OnGetPressed(control);
        }
        public String GetDescription(IRibbonControl control)
        {
            return OnGetDescription(control);
        }
        public Boolean GetShowImage(IRibbonControl control)
        {
            return OnGetShowImage(control);
        }
        public Boolean GetShowLabel(IRibbonControl control)
        {
            return OnGetShowLabel(control);
        }
        public int GetSize(IRibbonControl control)
        {
            return OnGetSize(control);

        }
        public String GetTitle(IRibbonControl control)
        {
            return OnGetTitle(control);
        }
        public String GetHelperText(IRibbonControl control)
        {
            return OnGetHelperText(control);
        }

        public virtual string OnGetContent(IRibbonControl control)
        {
            return String.Empty;
        }

        /// <summary>
        /// Returns null when there is no config; otherwise it returns whatever SharedResources
        /// yields for imageID.
        /// </summary>
        public virtual System.Drawing.Image OnGetImage(IRibbonControl control)
        {

            System.Drawing.Image imgObj = null;
            if (_config != null)
            {
                imgObj = SharedResources.GetImage(_config.imageID);
            }

            return imgObj;
        }

        /// <summary>
        /// The string lookups below all share one pattern: an empty string without config,
        /// otherwise SharedResources.GetString of the matching ID field.
        /// </summary>
        public virtual string OnGetLabel(IRibbonControl control)
        {
            string result = String.Empty;
            if (_config != null)
            {
                result = SharedResources.GetString(_config.labelID);
            }
            return result;
        }

        public virtual string OnGetScreenTip(IRibbonControl control)
        {
            string result = String.Empty;
            if (_config != null)
            {
                result = SharedResources.GetString(_config.screenTipID);
            }
            return result;
        }




        public virtual bool OnGetEnabled(IRibbonControl control)
        {
            return true;
        }

        public virtual bool OnGetVisible(IRibbonControl control)
        {
            return true;
        }

        public virtual bool OnGetPressed(IRibbonControl control)
        {
            return true;
        }

        public virtual string OnGetKeyTip(IRibbonControl control)
        {
            string result = String.Empty;
            if (_config != null)
            {
                result = SharedResources.GetString(_config.keyTipID);
            }
            return result; ;
        }

        public virtual string OnGetSuperTip(IRibbonControl control)
        {
            string result = String.Empty;
            if (_config != null)
            {

                result = SharedResources.GetString(_config.superTipID);

            }
            return result; ;
        }


        public virtual string OnGetDescription(IRibbonControl control)
        {
            string result = String.Empty;
            if (_config != null)
            {
                result = SharedResources.GetString(_config.descriptionID);
            }
            return result;
        }

        public virtual Boolean OnGetShowImage(IRibbonControl control)
        {

            return true;
        }

        public virtual Boolean OnGetShowLabel(IRibbonControl control)
        {
            return true;
        }

        /// <summary>
        /// A size of zero is returned regardless of config.size.
        /// </summary>
        public virtual int OnGetSize(IRibbonControl control)
        {
            return 0;
        }

        public virtual string OnGetTitle(IRibbonControl control)
        {
            string result = String.Empty;
            if (_config != null)
            {
                result = SharedResources.GetString(_config.titleID);
            }
            return result; ;
        }

        public virtual string OnGetHelperText(IRibbonControl control)
        {
            string result = String.Empty;
            if (_config != null)
            {
                result = SharedResources.GetString(_config.helperTextID);
            }
            return result; ;
        }


    }


}
