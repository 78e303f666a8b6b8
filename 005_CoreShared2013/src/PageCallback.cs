/*
 * Receives calls from page script through the browser's scripting object, which is why the class
 * is COM-visible. Each response stores the data and forwards it to the success or failure action
 * when one was supplied.
 */
using System;
using System.Runtime.InteropServices;

namespace CoreShared2013
{
    [ComVisible(true)]
    public class PageCallback
    {
        private object _returnedData;

        private Action<object> _action;
        private Action<object> _actionFailed;

        public PageCallback(Action<object> action)
        {
            _action = action;
        }

        public PageCallback(Action<object> actionSuccess, Action<object> actionFailed)
        {
            _action = actionSuccess;
            _actionFailed = actionFailed;
        }

        public void ResponseSuccess(object data)
        {
            _returnedData = data;

            // A callback made with only one action, or with null, still records the data but runs
            // nothing.
            if (_action != null)
            {
                _action(data);
            }
        }

        public void ResponseFailed(object data)
        {
            _returnedData = data;

            if (_actionFailed != null)
            {
                _actionFailed(data);
            }
        }

        public string GetCurrentDesktopUser()
        {
            return TorbeTix.Core.GetCurrentDesktopUser();
        }

        public string GetClientSignature(string clientName)
        {
            return TorbeTix.Core.getClientSignature(clientName);
        }
    }

    namespace BrowserUI
    {
        [ComVisible(true)]
        public class DownloadPageCallback : PageCallback
        {
            public DownloadPageCallback(Action<object> actionSuccess, Action<object> actionFailed)
                : base(actionSuccess, actionFailed)
            {
            }
        }
    }
}
