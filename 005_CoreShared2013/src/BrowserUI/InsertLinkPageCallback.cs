/*
 * Makes a PageCallback visible to page script, passing both actions to the base unchanged.
 */
using System;
using System.Runtime.InteropServices;


namespace CoreShared2013.BrowserUI
{
    [ComVisible(true)]
    public class InsertLinkPageCallback : PageCallback
    {
        public InsertLinkPageCallback(Action<object> actionSuccess, Action<object> actionFailed) : base(actionSuccess, actionFailed)
        {
            
        }
    }
}
