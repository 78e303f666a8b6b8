/*
 * Talks over HTTP to a local helper process at a fixed localhost address, fetching config URLs,
 * file entries, session data and a test flag. It can also launch that process and attach exit
 * handlers to it by process name. Every request goes through GetStringAsync, which resets a
 * "client" header on the one shared HttpClient before each GET. The public fetch methods log and
 * swallow errors, returning an empty string or null instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CoreShared2013.TorbeTix
{
	public class TrayAppServices
	{
		public static string ClientName = "officeApp";
		const string Api = "/api/v1";
		const string ConfigApi = "/api/v1/config";
		const string SessionApi = "/api/v1/sessionService";
		const string ServerUrlQuery = ConfigApi + "/serverUrl";
		const string SigninUrlQuery = ConfigApi + "/signinUrl";
		const string OpenFileUrlQuery = ConfigApi + "/openFileUrl";
		const string SaveFileUrlQuery = ConfigApi + "/saveFileUrl";
		const string OutlookLandingPageUrlQuery = ConfigApi + "/outlookLandingPageUrl";
		const string FileEntry = Api + "/fileEntry";
		const string TestAppFlag = "/portal/testAppFlag";
		const string SessionQuery = SessionApi + "/session";
		public const string TrayAppProcessName = "AlraViaCore";
		public string TrayAppServerUrl { get { return _trayAppServerUrl; } }
		string _trayAppServerUrl = "http://localhost:51617";
		HttpClient _trayAppServer;
		// The process objects each exit handler was hooked on: unhooking must reach the same ones.
		static readonly Dictionary<EventHandler, Process[]> _exitHooks = new Dictionary<EventHandler, Process[]>();

		/// <summary>
		/// Only processes running at this moment are hooked. Hooking the same handler again
		/// overwrites its stored array, so the earlier processes can no longer be reached by
		/// unhooking.
		/// </summary>
		public static void HookTrayAppExitEvent(EventHandler exited)
		{
			try
			{
				var processes = Process.GetProcessesByName(TrayAppProcessName);
				// The array is stored before the loop, so if a later step throws, unhooking still
				// reaches every process found.
				lock (_exitHooks)
					_exitHooks[exited] = processes;
				foreach (var proc in processes)
				{
					proc.EnableRaisingEvents = true;
					proc.Exited += exited;
				}
			}
			catch (Exception e)
			{
				Logger.Error(e.Message + " :trying to set EnableRaisingEvents on AlraViaCore.exe, trap and move on");
			}
		}

		/// <summary>
		/// A handler that was never hooked is ignored. The entry is removed under the lock, and
		/// detaching happens outside it.
		/// </summary>
		public static void UnhookTrayAppExitEvent(EventHandler exited)
		{
			Process[] processes;
			lock (_exitHooks)
			{
				if (!_exitHooks.TryGetValue(exited, out processes))
					return;
				_exitHooks.Remove(exited);
			}
			foreach (var proc in processes)
			{
				proc.EnableRaisingEvents = false;
				proc.Exited -= exited;
			}
		}

		public TrayAppServices()
		{
			// The User-Agent is set once here, while the "client" header is replaced on every
			// request in GetStringAsync.
			_trayAppServer = new HttpClient();
			_trayAppServer.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.2; WOW64; Trident/6.0)");
		}

		public async Task<string> GetFileEntryAsync(string resourceId, string userId)
		{
			string fileEntry = "";
			try
			{
				var url = new StringBuilder();
				url.Append(_trayAppServerUrl + FileEntry);
				url.Append("/" + resourceId);
				url.Append("/" + userId);
				fileEntry = await GetStringAsync(url.ToString());
			}
			catch (Exception e) { Logger.Error(e.Message); }

			return fileEntry;
		}

		public async Task<string> TestAppFlagAsync(string appFlag)
		{
			string result = "";

			try
			{
				// appFlag becomes the whole raw query string, so "x" yields
				// .../portal/testAppFlag?x. On failure this returns "".
				result = await GetStringAsync(_trayAppServerUrl + TestAppFlag + "?" + appFlag);
			}
			catch (Exception e) { Logger.Error(e.Message); }

			return result;
		}

		public async Task<string> GetSessionAsync()
		{
			try
			{
				var response = await GetStringAsync(_trayAppServerUrl + SessionQuery);
				return response;
			}
			catch (Exception e)
			{
				Logger.Error(e.Message);
				// Unlike the file-entry and flag calls, failure here returns null rather than "".
				return null;
			}
		}

		public Task<Boolean> StartTrayAppAsync(Boolean showSplash = true)
		{
			string nimbusUriStr = "nimbus:";

			// If a process with this name is already running, a completed true task is returned
			// and nothing is launched.
			var processes = Process.GetProcessesByName(TrayAppProcessName);

			// TrayApp is already running
			if (processes.Length > 0)
			{
				var ret = new TaskCompletionSource<Boolean>();
				ret.SetResult(true);
				return ret.Task;
			}

			return Task.Factory.StartNew<Boolean>(() =>
			{
				Process.Start(nimbusUriStr);
                processes = Process.GetProcessesByName(TrayAppProcessName);

				// Doing this instead of Task.Delay
				var splashThread = new Thread(TrayApp.ShowPrompt);
				// The apartment state must be set before Start. When showSplash is false, the
				// thread never starts and IsAlive stays false.
				splashThread.SetApartmentState(ApartmentState.STA);
				if (showSplash) splashThread.Start();

                int attempts = 0;
                // Each pass counts an attempt, re-queries and sleeps about one second. If two
                // processes appear on the fifth pass, attempts stays at 5 and the method returns
                // true. Otherwise the sixth pass breaks out and it returns false, after about five
                // seconds.
                while (processes.Length < 2) // TrayApp starts 2 instances of exe
				{
                    attempts++;
                    if (attempts > 5) break;  // We won't wait forever..
					processes = Process.GetProcessesByName(TrayAppProcessName);
					Thread.Sleep(1000);
				}

                if (splashThread.IsAlive) splashThread.Abort();
                if (attempts > 5) return false;
					
                return true;
			});
		}

		public async Task<string> GetServerUrlAsync()
		{
			// The config getters below all follow one pattern: they return the response body, or
			// null after logging any failure.
			string serverUrl = null;
			try
			{
                serverUrl = await GetStringAsync(_trayAppServerUrl + ServerUrlQuery);
            }
			catch (Exception e) { Logger.Error(e.Message); }

            return serverUrl;
        }

        public async Task<string> GetSigninUrlAsync()
		{
			string signinUrl = null;
			try
			{
                signinUrl = await GetStringAsync(_trayAppServerUrl + SigninUrlQuery);
            }
			catch (Exception e) { Logger.Error(e.Message); }

            return signinUrl;
        }

        public async Task<string> GetOpenFileUrlAsync()
		{
			string openFileUrl = null;
			try
			{
                openFileUrl = await GetStringAsync(_trayAppServerUrl + OpenFileUrlQuery);
            }
			catch (Exception e) { Logger.Error(e.Message); }

            return openFileUrl;
        }

        public async Task<string> GetSaveFileUrlAsync()
		{
			string saveFileUrl = null;
			try
			{
                saveFileUrl = await GetStringAsync(_trayAppServerUrl + SaveFileUrlQuery);
            }
			catch (Exception e) { Logger.Error(e.Message); }

            return saveFileUrl;
        }

        public async Task<string> GetOutlookLandingPageUrlAsync()
		{
			string outlookLandingPageUrl = null;
			try
			{
                outlookLandingPageUrl =  await GetStringAsync(_trayAppServerUrl + OutlookLandingPageUrlQuery);
            }
			catch (Exception e) { Logger.Error(e.Message); }

            return outlookLandingPageUrl;
        }

        private async Task<string> GetStringAsync(string data)
        {
            // Removing first keeps a single "client" value, since Add would otherwise append
            // another. The header sits on the shared client's defaults, so a fresh signature
            // applies to each request that client sends.
            _trayAppServer.DefaultRequestHeaders.Remove("client");
            _trayAppServer.DefaultRequestHeaders.Add("client", Core.getClientSignature(ClientName));
            return await _trayAppServer.GetStringAsync(data);
        }
    }
}
