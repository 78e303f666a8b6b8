/*
 * Wraps one SocketIO connection that receives a single named event from a server channel.
 */
using System;
namespace CoreShared2013
{
    public class NotificationClient
    {
        private SocketIO _socket = null;

        public bool SubscribeNotification(string serverUrl, string channel, string eventName, Action<object> eventHandler)
        {
            // A previous socket is disposed before the new one replaces it, so each client holds
            // at most one live subscription.
            if (this._socket != null)
            {
                this._socket.Dispose();
            }
            
            this._socket = new SocketIO(serverUrl, channel);
            this._socket.On(eventName, eventHandler);
            return true;
        }

        public void Unsubscribe()
        {
            if (this._socket != null)
            {
                this._socket.Dispose();
            }
        }
    }
}
