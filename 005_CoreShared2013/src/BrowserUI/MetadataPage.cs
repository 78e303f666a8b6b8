/*
 * Shows a web page in a 900 by 600 browser host. The form closes with OK when the companion socket
 * on the "officeService" channel emits MetadataComplete. The socket is opened in the constructor
 * and disposed when the form closes.
 */
using CoreShared2013.TorbeTix;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quobject.SocketIoClientDotNet.Client;
using System;
using System.Net.Http;
using System.Windows.Forms;

namespace CoreShared2013.BrowserUI
{
    public class MetadataPage : GenericBrowserHost
    {
        SocketIO _socket;

        public MetadataPage(string url, string path) : base(url, path, 900, 600, 0, 0)
        {
            URI = new Uri(url);
            webBrowserCtrl.Url = URI;
            FormClosing += MetadataPage_FormClosing;
            _socket = new SocketIO(Config.trayUrl, "officeService");
            _socket.On("MetadataComplete", data =>
            {
                // Setting DialogResult closes a modal form, and BeginInvoke queues that step onto
                // the form's own thread.
                this.BeginInvoke(new Action(() => DialogResult = DialogResult.OK));
            });
        }

        private void MetadataPage_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_socket != null)
                _socket.Dispose();
        }
    }
}
