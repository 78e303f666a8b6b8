/*
 * Shows a move or copy web page in a 900 by 600 browser host and returns OK once the companion
 * socket emits MoveCopyComplete. The socket is disposed on closing.
 */
using CoreShared2013.TorbeTix;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quobject.SocketIoClientDotNet.Client;
using System;
using System.Windows.Forms;

namespace CoreShared2013.BrowserUI
{
	public class MoveCopyPage : GenericBrowserHost
	{
		SocketIO _socket;

		public MoveCopyPage(string url, string path) : base(url, path, 900, 600, 0, 0)
		{
			URI = new Uri(url);
			webBrowserCtrl.Url = URI;
			FormClosing += MoveCopyPage_FormClosing;
			_socket = new SocketIO(Config.trayUrl, "officeService");
			_socket.On("MoveCopyComplete", data =>
			{
				// The close is queued onto the form's thread rather than run inside the socket
				// handler.
				this.BeginInvoke(new Action(() => DialogResult = DialogResult.OK));
			});
		}

		private void MoveCopyPage_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (_socket != null)
				_socket.Dispose();
		}
	}
}
