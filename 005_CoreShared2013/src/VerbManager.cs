/*
 * Acts as the Office ribbon's callback object. Office asks GetCustomUI for the ribbon XML and then
 * calls the named callbacks for each control. Every callback looks up the control's handler
 * through the integration object and forwards the call, returning a fixed default when there is no
 * handler. Ribbon_Load stores the ribbon interface in a static field shared by all instances and
 * exposed through Ribbon.
 */
using Microsoft.Office.Core;
using System;
using System.Runtime.InteropServices;

namespace CoreShared2013
{
    [ComVisible(true)]
    public class VerbManager : IRibbonExtensibility
    {
        private static IRibbonUI ribbon;
        /// <summary>
        /// Set only by the integration constructor; every callback dereferences it, so an instance
        /// made with the parameterless constructor cannot serve ribbon callbacks.
        /// </summary>
        IAppInt _addin;

        public VerbManager()
        {
        }

         public VerbManager(IAppInt integration)
        {
            this._addin = integration;
        }


        #region IRibbonExtensibility Members

        /// <summary>
        /// Returns whatever XML the integration supplies for this ribbon ID; callback names in that
        /// XML must match the public methods of this class.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {        
            return _addin.GetUIXML(ribbonID);
        }
   
        public static IRibbonUI Ribbon
        {
            get { return ribbon; }
        }

        #endregion

        #region IRibbonControl Members

        /// <summary>
        /// Static, so the last loaded ribbon is kept for all instances; Ribbon returns null until
        /// Office has called this.
        /// </summary>
        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            ribbon = ribbonUI; 
        }

        public string GetContent(IRibbonControl control)
        {
            // The tracer is disposed on every return path, including the null return.
            using (var trace = new MethodTracer())
            {
                IRibbonCommandCallbackBase handler = _addin.GetCommandHandler(control);
                if (handler != null)
                {
                   return handler.GetContent(control);
                }
                return null;
            }
        }

        /// <summary>
        /// The synchronization context is installed before the await, so after ConnectToCORE
        /// finishes, the handler resumes through that context rather than wherever the task
        /// completed.
        /// </summary>
        public async void OnAction(IRibbonControl control)
        {
            IRibbonCommandCallbackBase handler = _addin.GetCommandHandler(control);
            if (handler != null)
            {
                UISynchronizationContext.SetThreadContext();
                bool shouldContinue = false;
                // When Core is already initialized, the handler runs at once. Otherwise the action
                // runs only if the connection attempt returns true, and is dropped without notice
                // when it returns false.
                if(CoreShared2013.TorbeTix.Core.Instance().CoreInitialized )
                {
                    shouldContinue = true;
                }
                else
                {
                    shouldContinue = await CoreShared2013.TorbeTix.Core.ConnectToCORE(true);
                }

                if (shouldContinue)
                {
                    handler.OnAction(control);
                }
            }
        }

        /// <summary>
        /// This method has no await, so the handler runs to completion before Office's call
        /// returns; the context is still set for any async work the handler starts.
        /// </summary>
        public async void OnActionWithBool(IRibbonControl control, bool value)
        {
            using (var trace = new MethodTracer())
            {
                IRibbonCommandCallbackBase handler = _addin.GetCommandHandler(control);
                if (handler != null)
                {
                    UISynchronizationContext.SetThreadContext();
                    handler.OnActionWithBool(control, value);
                }
            }
        }

        /// <summary>
        /// With no handler the control stays visible, and GetEnabled below likewise keeps it
        /// enabled.
        /// </summary>
        public bool GetVisible(IRibbonControl control)
        {
            IRibbonCommandCallbackBase handler = _addin.GetCommandHandler(control);
            if (handler != null)
            {
                return handler.GetVisible(control);
            }
            return true;
        }
        
        public bool GetEnabled(IRibbonControl control)
        {
            IRibbonCommandCallbackBase handler = _addin.GetCommandHandler(control);
            if (handler != null)
            {
                return handler.GetEnabled(control);
            }
            return true;
        }

        /// <summary>
        /// Returns null without a handler, so this callback supplies no image.
        /// </summary>
        public System.Drawing.Image GetImage(IRibbonControl control)
        {
            IRibbonCommandCallbackBase handler = _addin.GetCommandHandler(control);
            if (handler != null)
            {
                return handler.GetImage(control);
            }
            return null;
        }

        /// <summary>
        /// This and the text callbacks below return an empty string, not null, when there is no
        /// handler.
        /// </summary>
        public string GetLabel(IRibbonControl control)
        {
            string controlId = control.Id;
            IRibbonCommandCallbackBase handler = _addin.GetCommandHandler(control);
            if (handler != null)
            {
                return handler.GetLabel(control); 
            }
            return "";
        }

        public string GetScreenTip(IRibbonControl control)
        {
            IRibbonCommandCallbackBase handler = _addin.GetCommandHandler(control);
            if (handler != null)
            {
                return handler.GetScreenTip(control);
            }
            return "";
        }

        /// <summary>
        /// Defaults to true when there is no handler, so an unhandled toggle shows as pressed.
        /// </summary>
        public bool GetPressed(IRibbonControl control)
        {
            using (var trace = new MethodTracer())
            {
                IRibbonCommandCallbackBase handler = _addin.GetCommandHandler(control);
                if (handler != null)
                {
                    return handler.GetPressed(control);
                }
                return true;
            }
        }

        public string GetKeyTip(IRibbonControl control)
        {
            IRibbonCommandCallbackBase handler = _addin.GetCommandHandler(control);
            if (handler != null)
            {
                return handler.GetKeyTip(control);
            }
            return "";
        }

        public string GetSuperTip(IRibbonControl control)
        {
            IRibbonCommandCallbackBase handler = _addin.GetCommandHandler(control);
            if (handler != null)
            {
                return handler.GetSuperTip(control);
            }
            return "";
        }

        public string GetTitle(IRibbonControl control)
        {
            IRibbonCommandCallbackBase handler = _addin.GetCommandHandler(control);
            if (handler != null)
            {
                return handler.GetTitle(control);
            }
            return "";
        }

        public string GetHelperText(IRibbonControl control)
        {
            IRibbonCommandCallbackBase handler = _addin.GetCommandHandler(control);
            if (handler != null)
            {
                return handler.GetHelperText(control);
            }
            return "";
        }
        #endregion
    }
}
