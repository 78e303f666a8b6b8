/*
 * Drives the Word add-in end to end through a host session and checks what its ribbon buttons do
 * against the companion service. WordHostFixture builds one application, session and ribbon that
 * xUnit shares across every test in WordTests, while each test gets a fresh WordTests instance
 * whose Dispose closes all documents it opened. The tests create files under HOME either as plain
 * local files or in the companion's cache layout, then click ribbon ids or answer dialog pages,
 * and wait on host state with Until. Flag tests change the companion's answers through /stub
 * requests and restore them in finally blocks so later tests see the defaults.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CoreShared2013;
using CoreShared2013.BrowserUI;
using CoreWord2013;
using OfficeStandIn;
using Xunit;

namespace Program.Tests
{
    public class WordHostFixture : IDisposable
    {
        /// <summary>
        /// One Word application per test class; the session loads ThisAddIn into it, so it must
        /// exist before the constructor runs.
        /// </summary>
        public readonly WordApplication Application = new WordApplication();
        public readonly HostSession Session;
        public readonly Ribbon Ribbon;

        public WordHostFixture()
        {
            Session = new HostSession(typeof(ThisAddIn), Application);
            // Ribbon for the Word document ribbon id; the tests read control labels, images and
            // enabled state through it.
            Ribbon = Session.Ribbon("Microsoft.Word.Document");
        }

        public void Dispose()
        {
            // Only the session is disposed here; the application field is left to the session that
            // was given it.
            Session.Dispose();
        }
    }

    // The Word add-in as the stand-in host loads it, against the companion stand-in.
    public class WordTests : IClassFixture<WordHostFixture>, IDisposable
    {
        static readonly string Home = Environment.GetEnvironmentVariable("HOME");
        readonly WordApplication _app;
        readonly HostSession _host;
        readonly Ribbon _ribbon;

        public WordTests(WordHostFixture fixture)
        {
            _app = fixture.Application;
            _host = fixture.Session;
            _ribbon = fixture.Ribbon;
        }

        public void Dispose()
        {
            // Runs after each test so the next one starts with no active document; ToList gives
            // the loop a fixed list even if Close removes entries from All.
            _host.Run(() => { foreach (var d in _app.All.ToList()) d.Close(); return 0; });
        }

        static string LocalFile(string name)
        {
            // Writes a file whose text is "local " plus its name, which later lets a test check
            // that an upload kept the local content.
            var folder = Path.Combine(Home, "wordlocal");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, "local " + name);
            return path;
        }

        // A document in the companion's cache, as Open from CORE leaves it.
        static string CachedFile(int docId, string name)
        {
            // The file is written through Path.Combine, but the returned string uses backslashes
            // after the settings folder, the same shape the tests compare with FullName; for docId
            // 83 and "rules.docx" it is Home + "/.otcoresettings\1001\83\rules.docx".
            var folder = Path.Combine(Home, ".otcoresettings", "1001", docId.ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name), "cached " + name);
            return Home + "/.otcoresettings\\1001\\" + docId + "\\" + name;
        }

        void Open(string path)
        {
            // Documents.Open runs on the host's thread through Run rather than on the test thread.
            _host.Run(() => _app.Documents.Open(path));
        }

        [Fact]
        public void Ribbon_ShowsTheOpenAndSaveButtonsInTheTabAndBackstage()
        {
            Assert.Equal("CORE", _host.Get(_ribbon, "Core", "label"));
            Assert.Equal("CORE", _host.Get(_ribbon, "SaveGroupBS", "label"));
            Assert.Equal("Open from CORE", _host.Get(_ribbon, "btnOpenFromCore", "label"));
            Assert.Equal("Open a CORE document.", _host.Get(_ribbon, "btnOpenFromCore", "screenTip"));
            foreach (var id in new[] { "btnSaveToCore", "btnSaveToCoreBS" })
            {
                Assert.Equal("Save to CORE", _host.Get(_ribbon, id, "label"));
                Assert.Equal("Save the active document to CORE.", _host.Get(_ribbon, id, "screenTip"));
                Assert.NotNull(_host.Get(_ribbon, id, "image"));
                // A null enabled attribute is expected for both save buttons.
                Assert.Null(_host.Get(_ribbon, id, "enabled"));
            }
            Assert.NotNull(_host.Get(_ribbon, "btnOpenFromCore", "image"));
        }

        [Fact]
        public async Task OpenFromCore_OpensTheChosenDocumentFromTheCache()
        {
            // Asks the companion for the id of report.docx so the expected cache path below can be
            // built from it.
            int id = await HostSession.DocumentId("report.docx");

            _host.Click(_ribbon, "btnOpenFromCore");
            // Answers the download page with the chosen id, then polls until a document is active
            // or fails with the given message.
            await _host.Choose<DownloadPage>("/stub/open?id=" + id);
            await _host.Until(() => _app.Active != null, "no document was opened");

            Assert.Equal(Home + "/.otcoresettings\\1001\\" + id + "\\report.docx", _app.Active.FullName);
            Assert.True(File.Exists(_app.Active.FullName));
        }

        async Task SaveThroughThePage(string name)
        {
            // Waits for the save dialog the click or save call opened, then gets a save option
            // from the companion for this name.
            var page = await _host.Dialog<SavePage>();
            var saveOption = await HostSession.Request("/stub/save?name=" + Uri.EscapeDataString(name) + "&parentId=2&overwrite=1", "");
            // Hands the companion's answer to the page's callback on the host thread, as the page
            // would; the add-in then opens the saved copy from the cache.
            _host.Run(() => { ((PageCallback)_host.Page(page)).ResponseSuccess(saveOption.ToString()); return 0; });
            await _host.Until(() => _app.Active != null && _app.Active.FullName.EndsWith("\\" + name), "the saved document was not reopened from the cache");
        }

        [Fact]
        public async Task SaveToCore_UploadsLocalAndNewDocumentsAndSavesCachedOnesInPlace()
        {
            var local = LocalFile("minutes.docx");
            Open(local);
            _host.Click(_ribbon, "btnSaveToCore");
            await SaveThroughThePage("minutes.docx");
            Assert.Equal(Home + "/.otcoresettings\\1001\\" + await HostSession.DocumentId("minutes.docx") + "\\minutes.docx", _app.Active.FullName);
            Assert.Equal("local minutes.docx", File.ReadAllText(_app.Active.FullName));
            // Uploading opens the cached copy but leaves the original local file in place.
            Assert.True(File.Exists(local));

            _host.Run(() => _app.Documents.Add());
            // Counts .docx files in the temp folder so the check below shows that saving a new,
            // never-saved document leaves no extra temp file behind.
            var tempBefore = Directory.GetFiles(Path.GetTempPath(), "*.docx").Length;
            _host.Click(_ribbon, "btnSaveToCoreBS");
            await SaveThroughThePage("Memo.docx");
            Assert.Contains("\\" + await HostSession.DocumentId("Memo.docx") + "\\Memo.docx", _app.Active.FullName);
            Assert.Equal(tempBefore, Directory.GetFiles(Path.GetTempPath(), "*.docx").Length);

            // the add-in's save reports the save; the page's name check finds a name with query characters
            Open(LocalFile("agenda.docx"));
            var saved = new TaskCompletionSource<bool>();
            // Calls the add-in's save directly on the UI thread; the awaited result stays pending
            // until SaveThroughThePage answers the dialog.
            _host.Ui.Post(async () => saved.SetResult(await ((ThisAddIn)_host.Loader.AddIn).SaveDocumentToCore()));
            await SaveThroughThePage("R&D #2 agenda.docx");
            Assert.True(await saved.Task);
            Assert.False(_host.Run(() => new SavePageCallback(null).UploadCheck("2", "R&D #2 agenda.docx")));

            var cached = _app.Active.FullName;
            // Backdates the cached file so a save in place shows up as a write time after 2000.
            File.SetLastWriteTimeUtc(cached, new DateTime(2000, 1, 1));
            _host.Click(_ribbon, "btnSaveToCore");
            await _host.Until(() => File.GetLastWriteTimeUtc(cached).Year > 2000, "the cached document was not saved in place");
            Assert.Equal(cached, _app.Active.FullName);
            // Saving an already cached document must open no SavePage form.
            Assert.Empty(_host.Run(() => System.Windows.Forms.Application.OpenForms.OfType<SavePage>().ToList()));
        }

        [Fact]
        public async Task DocumentOpen_AsksTheFileFlagsAndDropsCachedDocumentsFromTheRecentFiles()
        {
            int id = await HostSession.DocumentId("report.docx");
            var local = LocalFile("recent.docx");
            // The flag starts true for report.docx; the request below turns metadata viewing off,
            // and finally turns it back on.
            Assert.True(await CommandCallbackHandlerWordBase.TestFileFlagAsync(id.ToString(), "1001"));
            await HostSession.Request("/stub/flags?id=" + id + "&canViewMetadata=0", "");
            try
            {
                // Each of the two opens should refresh the ribbon, so the count must grow by at
                // least two.
                int invalidations = HostSession.Invalidations;

                Open(local);
                Open(CachedFile(id, "recent.docx"));

                await _host.Until(() => HostSession.Invalidations >= invalidations + 2, "the ribbon was not refreshed with the file's flags");
                // Still false because the last answer received was canViewMetadata=0.
                Assert.False(await CommandCallbackHandlerWordBase.TestFileFlagAsync("", ""));
                Func<string[]> recent = () => _app.RecentFiles.Cast<Microsoft.Office.Interop.Word.RecentFile>().Select(r => r.Path).ToArray();
                // Waits until every recent-file entry from the cache folder is gone, while the
                // local file must remain listed.
                await _host.Until(() => !recent().Any(p => p.Contains(".otcoresettings")), "the cached document stayed in the recent files");
                Assert.Contains(local, _host.Run(recent));
            }
            finally
            {
                await HostSession.Request("/stub/flags?id=" + id + "&canViewMetadata=1", "");
            }
        }

        [Fact]
        public void Enabled_InfoButtonsNeedACachedDocumentAndSaveAndPictureFollowTheHost()
        {
            // A handler with default parameters; GetEnabled runs on the host thread because it
            // reads the active document.
            var handler = new CommandCallbackHandlerWordBase(new CommandCallbackConfigParameters());
            Func<string, bool> enabled = id => _host.Run(() => handler.GetEnabled(new RibbonControl(id)));
            var ids = new[] { "CoreTags", "CoreCollaboratorsBS", "SaveToCore", "SaveToCoreBS", "InsertPictureFromCore", "btnSaveToCore" };

            // With no document open, every control is disabled.
            Assert.All(ids, id => Assert.False(enabled(id)));
            Open(LocalFile("rules.docx"));
            // A local file enables the save and picture controls but not the tags and
            // collaborators controls; btnSaveToCore stays false in both cases.
            Assert.Equal(new[] { false, false, true, true, true, false }, ids.Select(enabled));
            Open(CachedFile(83, "rules.docx"));
            Assert.Equal(new[] { true, true, true, true, true, false }, ids.Select(enabled));
        }

        [Fact]
        public async Task FlagParsing_FollowsTheCompanionsAnswers()
        {
            int id = await HostSession.DocumentId("report.docx");
            try
            {
                // the companion's JSON false reads "False": any letter case disallows
                await HostSession.Request("/stub/flags?allowApp=false", "");
                Assert.False(await CommandCallbackHandlerWordBase.TestAppFlagAsync());
                await HostSession.Request("/stub/flags?allowApp=true", "");
                Assert.True(await CommandCallbackHandlerWordBase.TestAppFlagAsync());

                await HostSession.Request("/stub/flags?id=" + id + "&canViewMetadata=0", "");
                Assert.False(await CommandCallbackHandlerWordBase.TestFileFlagAsync(id.ToString(), "1001"));
                // an unknown document gets no answer, which keeps the last flag, as no document id does
                Assert.False(await CommandCallbackHandlerWordBase.TestFileFlagAsync("999999", "1001"));
                Assert.False(await CommandCallbackHandlerWordBase.TestFileFlagAsync("", "1001"));
                await HostSession.Request("/stub/flags?id=" + id + "&canViewMetadata=1", "");
                Assert.True(await CommandCallbackHandlerWordBase.TestFileFlagAsync(id.ToString(), "1001"));
            }
            finally
            {
                // Restores both flags even after a failed assertion so other tests see the
                // defaults.
                await HostSession.Request("/stub/flags?allowApp=true", "");
                await HostSession.Request("/stub/flags?id=" + id + "&canViewMetadata=1", "");
            }
        }
    }
}
