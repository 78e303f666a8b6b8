/*
 * Runs the shared library's Core singleton against a companion HTTP server on localhost and checks
 * what comes back. The companion is controlled and read through its /stub endpoints: Post and
 * SessionAnswers queue the status codes it will answer, and Documents reads the files in its
 * store. Most tests first call Session, which initialises the shared Core. Because every test uses
 * that same singleton, tests that change session state or queued answers restore them in finally
 * blocks. Every awaited call is wrapped in Within, so a companion that does not answer fails the
 * test instead of hanging it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CoreShared2013;
using CoreShared2013.BrowserUI;
using CoreShared2013.TorbeTix;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OfficeStandIn;
using Xunit;

namespace Program.Tests
{
    // Runs the shared library against the companion stand-in (stubs/trayapp), which must be running.
    public class CompanionTests
    {
        /// <summary>
        /// Every request and every expected URL is built from this address, so the Config test only
        /// passes if the companion reports the same address as its server URL.
        /// </summary>
        const string Companion = "http://localhost:51617";

        /// <summary>
        /// Races the task against a delay. If the delay finishes first, for example after 30 s, a
        /// TimeoutException is thrown and the task is left running. Otherwise the task is awaited a
        /// second time, which gives its result or rethrows its own exception rather than an
        /// AggregateException.
        /// </summary>
        static async Task<T> Within<T>(Task<T> task, int seconds = 30)
        {
            if (await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(seconds))) != task)
                throw new TimeoutException("no answer within " + seconds + " s");
            return await task;
        }

        static async Task<JObject> Post(string pathAndQuery)
        {
            // Posts an empty body; the answer must parse as a JSON object, or JObject.Parse
            // throws.
            using (var web = new WebClient())
                return JObject.Parse(await Within(web.UploadStringTaskAsync(Companion + pathAndQuery, "")));
        }

        /// <summary>
        /// Reads the companion's store once, then picks one document per name in the order the
        /// names are given.
        /// </summary>
        static async Task<JToken[]> Documents(params string[] names)
        {
            JObject store;
            using (var web = new WebClient())
                store = JObject.Parse(await Within(web.DownloadStringTaskAsync(Companion + "/stub/store")));
            // First takes the first document with a matching name and throws
            // InvalidOperationException when no document has that name.
            return names.Select(n => store["documents"].First(d => (string)d["name"] == n)).ToArray();
        }

        // The page's selection as the verbs hand it over: a JSON array of JSON strings.
        static string DocInfoList(IEnumerable<JToken> docs)
        {
            // Each document becomes a JSON string, and then the list of those strings is
            // serialised again, giving an array shaped like
            // ["{\"id\":...,\"name\":...,\"isEmail\":false,\"isFolder\":false}"].
            return JsonConvert.SerializeObject(docs.Select(d => JsonConvert.SerializeObject(
                new { id = (string)d["id"], name = (string)d["name"], isEmail = false, isFolder = false })));
        }

        // Queues the statuses the next session checks / logins / server address requests answer;
        // gives back what was still queued.
        static async Task<JObject> SessionAnswers(string check = "", string login = "", string serverUrl = "")
        {
            // The values go into the query unescaped. Called with no arguments, it queues nothing,
            // so tests use it both to read leftover answers and, in finally blocks, to leave the
            // queues empty for later tests.
            return await Post("/stub/session?check=" + check + "&login=" + login + "&serverUrl=" + serverUrl);
        }

        /// <summary>
        /// Polls every 100 ms and fails through Assert.True once 20 s have passed. A condition that
        /// is already true returns at once, and an exception thrown by the condition propagates.
        /// </summary>
        static async Task Until(Func<Task<bool>> condition, string what)
        {
            var deadline = DateTime.Now.AddSeconds(20);
            while (!await condition())
            {
                Assert.True(DateTime.Now < deadline, what);
                await Task.Delay(100);
            }
        }

        static async Task<SessionService> Session()
        {
            // Init must report success within 30 s. The returned SessionService belongs to the
            // shared singleton, so changes made to it carry over into later tests.
            Assert.True(await Within(Core.Instance().Init(false)));
            return Core.Instance().SessionService;
        }

        [Fact]
        public async Task ConnectToCORE_SucceedsAgainstTheCompanion()
        {
            Assert.True(await Within(Core.ConnectToCORE(false)));
            Assert.True(Core.Instance().CoreInitialized);
        }

        [Fact]
        public async Task ConnectToCORE_FailsWhenTheSessionIsInvalidAndTheLoginRefused()
        {
            try
            {
                // Both the session check and the login answer 401, so the connection fails.
                await SessionAnswers(check: "401", login: "401");
                Assert.False(await Within(Core.ConnectToCORE(false)));

                // an invalid session alone falls back to the login, which is accepted
                await SessionAnswers(check: "401");
                Assert.True(await Within(Core.ConnectToCORE(false)));
                // "[]" shows that the queued 401 was used by the check and nothing was left over.
                Assert.Equal("[]", (await SessionAnswers())["check"].ToString(Formatting.None));
            }
            finally
            {
                await SessionAnswers();
            }
        }

        [Fact]
        public async Task CheckUpdateSession_RetriesOnlyA404AndAtMostFiveTimes()
        {
            var session = await Session();
            try
            {
                // The first two checks get 404. The third finds the queue empty and gets the
                // companion's usual answer, so the call succeeds after retrying.
                await SessionAnswers(check: "404,404");
                Assert.True(await Within(session.CheckUpdateSessionAsync()));

                await SessionAnswers(check: "404,404,404,404,404,200");
                // All five 404s are used and the call gives up with false. The 200 left in the
                // queue shows that no further request was made.
                Assert.False(await Within(session.CheckUpdateSessionAsync()));
                Assert.Equal("[200]", (await SessionAnswers())["check"].ToString(Formatting.None));

                await SessionAnswers(check: "500,200");
                // A 500 is not retried: one request is made, the call fails, and the 200 stays
                // queued.
                Assert.False(await Within(session.CheckUpdateSessionAsync()));
                Assert.Equal("[200]", (await SessionAnswers())["check"].ToString(Formatting.None));

                // the login follows the same rule
                await SessionAnswers(login: "404,403,200");
                // The 404 is retried, the 403 ends the login with false, and the 200 remains.
                Assert.False(await Within(session.LoginRemoteUI()));
                Assert.Equal("[200]", (await SessionAnswers())["login"].ToString(Formatting.None));
            }
            finally
            {
                await SessionAnswers();
            }
        }

        [Fact]
        public async Task CheckToken_RefreshesTheTokenAndTheSessionStillTakesTheUser()
        {
            var session = await Session();
            // The user is stored as a JSON string inside the session, and the token the companion
            // gives back carries that user's id, 1001.
            session.Session = JObject.Parse("{ token: 'Bearer old', clientId: 'c', user: '{\"id\":1001}' }");
            try
            {
                Assert.True(await Within(session.CheckToken()));
                Assert.StartsWith("Bearer stand-in-1001-", session.GetToken());
                session.UpdateUser("{\"id\":1001,\"name\":\"B\"}");
                Assert.Equal("{\"id\":1001,\"name\":\"B\"}", session.GetUser());
            }
            finally
            {
                // Clears the session and the token on the shared singleton so that later tests
                // start without a user.
                session.Session = null;
                session.UpdateToken(null);
            }
        }

        [Fact]
        public async Task Config_TakesThePageUrlsFromTheCompanion()
        {
            await Session();
            var config = Core.Instance().Config;

            // Each page URL is derived from the server address the companion reports.
            Assert.Equal(Companion, config.ServerUrl);
            Assert.Equal(Companion + "/portal/", config.LandingPageUrl);
            Assert.Equal(Companion + "/portal/?outlookPlugin=true", config.OutlookLandingPageUrl);
            Assert.Equal(Companion + "/signin/", config.LoginURI);
            Assert.Equal(Companion + "/portal/", config.OpenFileUrl);
            Assert.Equal(Companion + "/portal/", config.SaveFileUrl);

            // a companion without its server address yet is asked again, leaving the caller's thread free meanwhile
            try
            {
                using (var ui = new UiThread())
                {
                    // once first, so that what runs only once in a process is not measured
                    await SessionAnswers(serverUrl: "503");
                    // The delegate returns InitAsyn's task, and that task is awaited here, so the
                    // warm-up run has finished before the measured run begins.
                    await ui.Invoke(() => new CoreShared2013.TorbeTix.Config().InitAsyn(Core.Instance().TrayApp));
                    // Two 503 answers make the fresh Config ask for the server address at least
                    // three times before it can set its page URLs.
                    await SessionAnswers(serverUrl: "503,503");
                    var fresh = new CoreShared2013.TorbeTix.Config();
                    // The task is not awaited yet, so the loop below can probe the UI thread while
                    // the retries are running.
                    var init = ui.Invoke(() => fresh.InitAsyn(Core.Instance().TrayApp));
                    var longest = TimeSpan.Zero;
                    while (!init.IsCompleted)
                    {
                        var asked = DateTime.Now;
                        // A trivial delegate that waits for its turn on the UI thread. If InitAsyn
                        // blocked that thread during its retries, this call would stall, and the
                        // gap would grow.
                        ui.Invoke(() => 0);
                        // Keeps the longest wait seen so far. The assertion below allows at most
                        // 250 ms.
                        longest = DateTime.Now - asked > longest ? DateTime.Now - asked : longest;
                        await Task.Delay(20);
                    }
                    Assert.True(longest < TimeSpan.FromMilliseconds(250), "the caller's thread was held " + longest);
                    Assert.Equal(Companion + "/portal/", fresh.LandingPageUrl);
                }
            }
            finally
            {
                await SessionAnswers();
            }
        }

        [Fact]
        public async Task TrayAppExitEvent_ReachesOnlyTheHandlersStillHooked()
        {
            await Session();
            // Indexing with [0] throws if no companion process is running. The second process is
            // started from the same executable as the running one.
            var companion = Process.GetProcessesByName(TrayAppServices.TrayAppProcessName)[0].MainModule.FileName;
            int hookedCalls = 0, unhookedCalls = 0;
            EventHandler hooked = (s, e) => hookedCalls++;
            EventHandler unhooked = (s, e) => unhookedCalls++;
            // a second companion process, which ends soon
            var second = Process.Start(companion, "-e \"setTimeout(() => {}, 1500)\"");
            try
            {
                TrayAppServices.HookTrayAppExitEvent(hooked);
                TrayAppServices.HookTrayAppExitEvent(unhooked);
                // Hooking and then unhooking the second handler is what must leave its counter at
                // 0.
                TrayAppServices.UnhookTrayAppExitEvent(unhooked);
                // The handler may run after the process has exited, so the hooked counter is
                // polled with Until rather than read once.
                second.WaitForExit();

                await Until(() => Task.FromResult(hookedCalls > 0), "the hooked handler was not called");
                Assert.Equal(0, unhookedCalls);
            }
            finally
            {
                // Unhooks the handler so that later exits of companion processes do not call into
                // this test's closures.
                TrayAppServices.UnhookTrayAppExitEvent(hooked);
            }
        }

        [Fact]
        public async Task UploadPage_ClosesItsSocketWithIt()
        {
            await Session();
            // /stub/link reports how many sockets are currently connected to the companion.
            Func<Task<int>> sockets = async () => (int)(await Post("/stub/link"))["sockets"];
            var before = await sockets();
            using (var ui = new UiThread())
            {
                // The page is created and shown on the UI thread, with an empty file list.
                var page = ui.Invoke(() => { var p = new UploadPage(Companion + "/portal/", new List<string>()); p.Show(); return p; });
                await Until(async () => await sockets() > before, "the page's socket did not connect");

                ui.Invoke(() => page.Close());

                // The count must fall back to its level before the page opened, which shows that
                // closing the page closed its socket.
                await Until(async () => await sockets() <= before, "the page's socket stayed open");
            }
        }

        [Fact]
        public async Task DownloadFilesAsync_GivesLocalCopiesOfTheDocuments()
        {
            await Session();
            var docs = await Documents("deck.pptx", "report.docx");

            // Emit blocks its thread until the socket connects, so the call runs on a pool thread
            var paths = await Within(Task.Run(() => Core.Instance().DownloadFilesAsync(DocInfoList(docs))));

            // The local copies keep the documents' names and come back in the order of the
            // selection.
            Assert.Equal(new[] { "deck.pptx", "report.docx" }, paths.Select(Path.GetFileName));
            for (int i = 0; i < docs.Length; i++)
            {
                // Compares the local file byte for byte with the contents the companion serves for
                // the same document id.
                using (var web = new WebClient())
                    Assert.Equal(web.DownloadData(Companion + "/api/v1/documents/" + docs[i]["id"] + "/contents"), File.ReadAllBytes(paths[i]));
            }
        }

        [Fact]
        public async Task GetLinkURLsAsync_MapsEachShareLinkToItsDocumentName()
        {
            await Session();
            var docs = await Documents("budget.xlsx", "picture.png");

            // The call runs on a pool thread for the same reason as in the download test.
            var links = await Within(Task.Run(() => Core.Instance().GetLinkURLsAsync(DocInfoList(docs))));

            // Each key is the companion's share link for a document id, and its value is that
            // document's name.
            Assert.Equal(new Dictionary<string, string>
            {
                { Companion + "/share/view/" + docs[0]["id"], "budget.xlsx" },
                { Companion + "/share/view/" + docs[1]["id"], "picture.png" },
            }, links);
            // a selection the request cannot be built from ends the call instead of leaving it waiting
            await Assert.ThrowsAsync<ArgumentException>(() => Within(Task.Run(() => Core.Instance().GetLinkURLsAsync(DocInfoList(docs.Concat(docs)))), 10));
        }

        [Fact]
        public async Task PostFileAsync_StoresTheFileAndLetsItGo()
        {
            await Session();
            // Path.Combine throws ArgumentNullException when HOME is not set.
            var path = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "posted.txt");
            File.WriteAllText(path, "posted");

            // dynamic, as the test project does not reference System.Net.Http
            dynamic documents = Core.Instance().DocService;
            // The node id '2' given here is the parentId that the store must show afterwards.
            using (var response = (IDisposable)await documents.PostFileAsync(path, "{ saveFileName: 'posted.txt', node: { node: { id: '2' } }, overwriteFlag: true }"))
                Assert.Equal(HttpStatusCode.OK, ((dynamic)response).StatusCode);

            Assert.Equal(2, (int)(await Documents("posted.txt"))[0]["parentId"]);
            // Writing to the file again throws IOException if the upload still holds it open, so a
            // successful write shows that the file was released.
            File.WriteAllText(path, "changed after the upload");
        }

        [Fact]
        public async Task OpenFile_ReturnsTheDocumentChosenInThePage()
        {
            await Session();
            var doc = (await Documents("deck.pptx"))[0];
            var hostReady = new TaskCompletionSource<Form>();
            var opened = new TaskCompletionSource<OpenFileInfo>();
            // A dedicated STA thread with its own message loop hosts the owner form.
            var ui = new Thread(() =>
            {
                var form = new Form { ShowInTaskbar = false };
                // Reading Handle creates the window handle, which Invoke and BeginInvoke from
                // other threads need.
                var handle = form.Handle;
                hostReady.SetResult(form);
                // Runs the message loop without a main form until ExitThread is posted in the
                // finally block.
                Application.Run();
                form.Dispose();
            });
            ui.SetApartmentState(ApartmentState.STA);
            // As a background thread, it cannot keep the test process alive if the loop never
            // ends.
            ui.IsBackground = true;
            ui.Start();
            var host = await Within(hostReady.Task);
            try
            {
                // OpenFile starts on the host form's thread. Because this async lambda runs as an
                // Action, its try/catch passes the result or the exception into opened, which
                // would otherwise be lost.
                host.BeginInvoke(new Action(async () =>
                {
                    try { opened.SetResult(await Core.Instance().OpenFile(host)); }
                    catch (Exception e) { opened.SetException(e); }
                }));
                var deadline = DateTime.Now.AddSeconds(30);
                Func<bool> pageShown = () => Application.OpenForms.OfType<DownloadPage>().Any(f => f.Visible);
                // Each check runs on the host thread, where the forms live, and is bounded to 10 s
                // so that a blocked thread fails the test.
                while (!await Within(Task.Run(() => (bool)host.Invoke(pageShown)), 10))
                {
                    // If OpenFile finished before any page was shown, it ended with an error.
                    Assert.False(opened.Task.IsCompleted, "OpenFile returned without showing its page (the error is in plugin.log)");
                    Assert.True(DateTime.Now < deadline, "the open page was not shown");
                    await Task.Delay(100);
                }
                // the page's choice, repeated until the dialog's socket has joined and the dialog ended
                while (!opened.Task.IsCompleted)
                {
                    Assert.True(DateTime.Now < deadline, "OpenFile did not return after the page's choice");
                    // The choice is posted again on each pass, with up to a second's wait between
                    // posts, until OpenFile returns or the 30 s deadline passes.
                    await Post("/stub/open?id=" + doc["id"]);
                    await Task.WhenAny(opened.Task, Task.Delay(1000));
                }

                var info = await opened.Task;

                var home = Environment.GetEnvironmentVariable("HOME");
                // The expected path mixes / and \ and is built from HOME, the user id 1001, the
                // document id and the file name.
                Assert.Equal(home + "/.otcoresettings\\1001\\" + doc["id"] + "\\deck.pptx", info.FilePath);
                Assert.True(File.Exists(info.FilePath));
            }
            finally
            {
                // Ends the host thread's message loop from its own thread, then waits up to 10 s
                // for the thread to finish.
                host.BeginInvoke(new Action(Application.ExitThread));
                ui.Join(TimeSpan.FromSeconds(10));
            }
        }
    }
}
