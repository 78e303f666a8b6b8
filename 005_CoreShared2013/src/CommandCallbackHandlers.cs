/*
 * Keeps ribbon command handlers in a string-keyed dictionary and picks one for a ribbon control by
 * asking each handler whether it can handle that control.
 */
using System.Collections.Generic;
using Microsoft.Office.Core;
using System.Linq;
namespace CoreShared2013
{
    public class CommandCallbackHandlers
    {
        private Dictionary<string, IRibbonCommandCallbackBase> _commandHandlers = new Dictionary<string, IRibbonCommandCallbackBase>();

        public IRibbonCommandCallbackBase GetCommandHandler(IRibbonControl control)
        {
            // Dictionary enumeration order is not specified, so if several handlers accept one
            // control, which wins is undefined; null means none accepted it.
            foreach (var handler in _commandHandlers)
            {
                if (handler.Value.CanHandleCommand(control))
                {
                    return handler.Value;
                }
            }
            return null;
        }

        public void AddHandler(string key, IRibbonCommandCallbackBase handler)
        {
            // Reusing a key overwrites the earlier handler instead of throwing.
            this._commandHandlers[key] = handler;
        }

        public void RemoveHandler(string key)
        {
            if (this._commandHandlers.Keys.Contains(key))
            {
                this._commandHandlers[key] = null;
                this._commandHandlers.Remove(key);
            }
        }

        public IRibbonCommandCallbackBase GetHandler(string key)
        {
            return this._commandHandlers[key];
        }
    }
}
