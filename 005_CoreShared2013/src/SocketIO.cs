/*
 * Wraps a Socket.IO client socket opened on a namespace made of the server URL, a slash and the
 * channel name, and gates all sending on its first outcome. The constructor creates a ready task
 * and then starts the socket. A connect event settles that task true and an error event settles it
 * false, and only the first of them does so. Both Emit overloads block on the task, throw if it
 * came out false, and send the payload along with a client signature for the channel. Subclasses
 * react to connect, error and close through virtual hooks, and Dispose, also run by the finalizer,
 * closes and drops the socket.
 */
using System;
using Quobject.SocketIoClientDotNet.Client;
using Quobject.EngineIoClientDotNet.ComponentEmitter;
using CoreShared2013.TorbeTix;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace CoreShared2013
{
    //////////////////////////////////////////////////////
    // This class is to instantiate a socket connection for integration.
    public class SocketIO
        : IDisposable
    {
        /// <summary>
        /// Null after Dispose, and On and Emit then send or register nothing.
        /// </summary>
        private Socket Socket
        {
            get; set;
        }

        private String _serverUrl;
        private String _channelName;

        private TaskCompletionSource<bool> _tcsSocketReady;

        public SocketIO(String serverUrlString, String channelName)
        {
            _serverUrl = serverUrlString;
            _channelName = channelName;

            // The ready task is created before Start, so a connect or error event raised on the
            // socket's thread at once finds it.
            _tcsSocketReady = new TaskCompletionSource<bool>();

            Start(serverUrlString, channelName);
        }

        ~SocketIO()
        {
            Dispose();
        }

        protected void Start(String serverUrlString, String channelName)
        {
            // For example, server "S" and channel "files" give the namespace "S/files".
            Socket = IO.Socket(serverUrlString + "/" + channelName);

            Socket.On(Socket.EVENT_DISCONNECT, SocketConnectionClosed);
            Socket.On(Socket.EVENT_ERROR, SocketError);
            Socket.On(Socket.EVENT_CONNECT, SocketConnect);
            
        }

        /// <summary>
        /// Returns false only when the socket has been disposed.
        /// </summary>
        public Boolean On(String eventName, Action<Object> handler)
        {
            if (Socket != null)
            {
                Socket.On(eventName, handler);
                Logger.Info("The socket.on called " + eventName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Blocks the calling thread until a connect or error event settles the task, with no
        /// timeout. Once settled it stays settled, so later calls return at once with the same
        /// value.
        /// </summary>
        private Boolean WaitSocketReady()
        {
            _tcsSocketReady.Task.Wait();
            return _tcsSocketReady.Task.Result;
        }

        public Boolean Emit(String eventName, 
            String data, 
            Action<Object> ack = null)
        {
            Boolean bReady = false;
            
            bReady = WaitSocketReady();
            if (!bReady)
            {
                Logger.Error("The socket failed to get connected");
                // A failed connection is reported by throwing, so callers never see this overload
                // return false.
                throw new Exception("In SocketIO.cs: The socket failed to get connected.");
            }

            if(Socket!=null)
            {
                var signature = Core.getClientSignature(_channelName);

                // The string is wrapped in a one-element array, so the receiver gets an array
                // followed by the signature as a second argument.
                Socket.Emit(eventName, ack, new Object[]{ new String[]{ data }, signature });
                Logger.Info("The socket.emit called on " + eventName);
            }

            return bReady;
        }

        public Boolean Emit(String eventName,
            JObject data,
            Action<Object> ack = null)
        {
            // Not being connected still throws here, but an exception raised while sending is
            // turned into a false return.
            Boolean bReady = WaitSocketReady();
            if (!bReady)
            {
                Logger.Error("The socket failed to get connected");
                throw new Exception("In SocketIO.cs: The socket failed to get connected.");
            }

            try
            {
                if (Socket != null)
                {
                    var signature = Core.getClientSignature(_channelName);

                    Socket.Emit(eventName, ack, new Object[] { data, signature });
                    Logger.Info("The socket.emit called on " + eventName);
                }
            }
            catch (Exception)
            {
                // Nothing was sent.
                return false;
            }

            return bReady;
        }

        private void SocketConnect(Object obj)
        {
            // SetResult throws on an already completed task, so this check lets later connects
            // after a reconnect reach the hook without failing.
            if (!_tcsSocketReady.Task.IsCompleted)
            {
                _tcsSocketReady.SetResult(true);
            }
            OnSocketConnect();
        }

        private void SocketError(Object obj)
        {
            if (!_tcsSocketReady.Task.IsCompleted)
            {
                _tcsSocketReady.SetResult(false);
            }
            OnSocketError();
        }

        /// <summary>
        /// Closing does not reset the ready task, so later Emit calls do not wait for a reconnect.
        /// </summary>
        private void SocketConnectionClosed(Object obj)
        {
            OnSocketConnectionClosed();
        }

        protected virtual void OnSocketConnect()
        {

        }

        protected virtual void OnSocketError()
        {

        }

        protected virtual void OnSocketConnectionClosed()
        {

        }

        /// <summary>
        /// The null check makes a second call, such as the finalizer's after an explicit Dispose,
        /// do nothing.
        /// </summary>
        public void Dispose()
        {
            if (Socket != null)
            {
                Socket.Close();
                Socket = null;
            }
        }
    }
}
