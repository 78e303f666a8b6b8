/*
 * Passes a handler to the base subscription with "notification" for both name arguments, using the
 * configured server URL when no server is given.
 */
using System;

namespace CoreShared2013.TorbeTix
{
    public class TrayAppNotificationClient : NotificationClient
    {
        public bool SubscribeNotification(Action<object> eventHandler)
        {
            return SubscribeNotification(Core.Instance().Config.ServerUrl, eventHandler);
        }

        public bool SubscribeNotification(string serverUrl, Action<object> eventHandler)
        {
            SubscribeNotification(serverUrl, "notification", "notification", eventHandler);

            return true;
        }

    }
}
