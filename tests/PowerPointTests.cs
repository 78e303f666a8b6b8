/*
 * Drives the PowerPoint add-in end to end through one PowerPointApplication and one HostSession
 * that loads ThisAddIn. A class fixture builds both once, and every test shares them and the
 * presentation ribbon they expose. Tests press ribbon controls through the session and answer the
 * pages that open with responses fetched from the companion's /stub endpoints. They then poll with
 * Until for results such as a new active presentation, its path in the .otcoresettings cache, or a
 * rise in HostSession.Invalidations. Presentations are written under HOME, either as plain local
 * files or inside the cache folder, and each test's Dispose closes whatever it left open.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CorePowerPoint2013;
using CoreShared2013;
using CoreShared2013.BrowserUI;
using Microsoft.Office.Interop.PowerPoint;
using OfficeStandIn;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// xUnit builds this once for the test class and disposes it after the class's last test, so
    /// the add-in loads once and its ribbon state carries from test to test.
    /// </summary>
    public class PowerPointHostFixture : IDisposable
    {
        public readonly PowerPointApplication Application = new PowerPointApplication();
        public readonly HostSession Session;
        public readonly Ribbon Ribbon;

        public PowerPointHostFixture()
        {
            Session = new HostSession(typeof(ThisAddIn), Application);
            // The ribbon is looked up by the presentation ribbon id, and every test reads and
            // clicks its controls through this one object.
            Ribbon = Session.Ribbon("Microsoft.PowerPoint.Presentation");
        }

        public void Dispose()
        {
            // Only the session is disposed here; the application field gets no disposal of its
            // own.
            Session.Dispose();
        }
    }

    // The PowerPoint add-in as the stand-in host loads it, against the companion stand-in.
    public class PowerPointTests : IClassFixture<PowerPointHostFixture>, IDisposable
    {
        /// <summary>
        /// Read once per process; Path.Combine in the helpers throws ArgumentNullException if HOME
        /// is unset, so the tests need it defined.
        /// </summary>
        static readonly string Home = Environment.GetEnvironmentVariable("HOME");
        readonly PowerPointApplication _app;
        readonly HostSession _host;
        readonly Ribbon _ribbon;

        /// <summary>
        /// xUnit hands the same fixture to each new instance and the fields only copy its
        /// references, so open presentations and companion flags persist between tests unless a
        /// test cleans them up.
        /// </summary>
        public PowerPointTests(PowerPointHostFixture fixture)
        {
            _app = fixture.Application;
            _host = fixture.Session;
            _ribbon = fixture.Ribbon;
        }

        public void Dispose()
        {
            // xUnit disposes each instance after its test, so this closes every presentation that
            // test left open; the ToList snapshot keeps the loop off the live collection while
            // presentations close.
            _host.Run(() => { foreach (var p in _app.All.ToList()) p.Close(); return 0; });
        }

        static string LocalFile(string name)
        {
            // Plain files outside the cache hold the text "local " plus the name, which the save
            // test later finds in the cache copy to show the upload carried the local contents.
            var folder = Path.Combine(Home, "pptlocal");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, "local " + name);
            return path;
        }

        // A presentation in the companion's cache, as Open from CORE leaves it.
        static string CachedFile(string folder, string name)
        {
            Directory.CreateDirectory(Path.Combine(Home, ".otcoresettings", folder));
            File.WriteAllText(Path.Combine(Home, ".otcoresettings", folder, name), "cached " + name);
            // The returned path joins the cache part with backslashes, the form the tests compare
            // with FullName; folder "1001/77" and name "rules.pptx" give Home +
            // "/.otcoresettings\1001\77\rules.pptx", while the file itself was written through
            // Path.Combine.
            return Home + "/.otcoresettings\\" + folder.Replace('/', '\\') + "\\" + name;
        }

        Presentation Open(string path)
        {
            // Opens through the session's Run and returns the presentation, which the activation
            // test keeps so it can activate it again.
            return _host.Run(() => _app.Presentations.Open(path));
        }

        bool Enabled(string id)
        {
            // Unboxing to bool throws when a control answers null, as OpenFromCore does for
            // enabled, so that control is checked with Get directly instead.
            return (bool)_host.Get(_ribbon, id, "enabled");
        }

        [Fact]
        public void Ribbon_ShowsTheCoreButtonsAndEnablesThemByTheOpenPresentation()
        {
            Assert.Equal("Open from CORE", _host.Get(_ribbon, "OpenFromCore", "label"));
            Assert.Equal("Save the active document to CORE.", _host.Get(_ribbon, "SaveToCore", "screenTip"));
            Assert.Equal("Add", _host.Get(_ribbon, "CoreTags", "label"));
            Assert.Equal("enter tags", _host.Get(_ribbon, "CoreTagsGroupBS", "helperText"));
            Assert.NotNull(_host.Get(_ribbon, "InsertPictureFromCore", "image"));
            Assert.Null(_host.Get(_ribbon, "OpenFromCore", "enabled"));
            // Before any presentation is open, the document-bound controls report disabled.
            Assert.False(Enabled("SaveToCore"));
            Assert.False(Enabled("InsertPictureFromCore"));
            Assert.False(Enabled("CoreTags"));

            // A local presentation enables saving and inserting but not metadata, which needs a
            // document id taken from a cache path.
            Open(LocalFile("rules.pptx"));
            Assert.True(Enabled("SaveToCoreBS"));
            Assert.True(Enabled("InsertPictureFromCore"));
            Assert.False(Enabled("CoreMetaData"));

            // The cache folder 1001/77 supplies a user and a document id, which enables the
            // document's info controls.
            Open(CachedFile("1001/77", "rules.pptx"));
            Assert.True(Enabled("CoreTags"));
            Assert.True(Enabled("CoreCommentsBS"));
        }

        [Fact]
        public async Task OpenFromCore_OpensTheChosenPresentationFromTheCache()
        {
            // Asks the companion's store for the id of deck.pptx so the page answer below can name
            // it.
            int id = await HostSession.DocumentId("deck.pptx");
            // Invalidations is static, so the count is taken before the click and the later wait
            // can detect a refresh caused by this open.
            int invalidations = HostSession.Invalidations;

            _host.Click(_ribbon, "OpenFromCore");
            // The download page is answered with what the /stub/open request for this id returns,
            // as if the user had picked the document.
            await _host.Choose<DownloadPage>("/stub/open?id=" + id);
            await _host.Until(() => _app.Active != null, "no presentation was opened");

            // The cache path is the user folder 1001 followed by the document id, so an id of 5
            // would give Home + "/.otcoresettings\1001\5\deck.pptx".
            Assert.Equal(Home + "/.otcoresettings\\1001\\" + id + "\\deck.pptx", _app.Active.FullName);
            Assert.True(File.Exists(_app.Active.FullName));
            await _host.Until(() => HostSession.Invalidations > invalidations, "the ribbon was not refreshed with the file's flags");
        }

        /// <summary>
        /// Walks one save through the page: press SaveToCore, wait for its SavePage, fetch the save
        /// option for the name from the stub, hand it to the page's callback on the host, then wait
        /// until the active presentation has been reopened from the cache, which marks the save as
        /// finished.
        /// </summary>
        async Task SaveThroughThePage(string name)
        {
            _host.Click(_ribbon, "SaveToCore");
            var page = await _host.Dialog<SavePage>();
            var saveOption = await HostSession.Request("/stub/save?name=" + name + "&parentId=2&overwrite=1", "");
            _host.Run(() => { ((PageCallback)_host.Page(page)).ResponseSuccess(saveOption.ToString()); return 0; });
            await _host.Until(() => _app.Active != null && _app.Active.FullName.Contains(".otcoresettings"), "the saved presentation was not reopened from the cache");
        }

        [Fact]
        public async Task SaveToCore_UploadsLocalAndNewPresentationsAndSavesCachedOnesInPlace()
        {
            var local = LocalFile("quarterly.pptx");
            Open(local);
            await SaveThroughThePage("quarterly.pptx");
            int id = await HostSession.DocumentId("quarterly.pptx");
            // After the upload, the cache copy is open under the new id in place of the local
            // file.
            Assert.Equal(Home + "/.otcoresettings\\1001\\" + id + "\\quarterly.pptx", _app.Active.FullName);
            // The cache copy holds the local file's text, and the original stays where it was.
            Assert.Equal("local quarterly.pptx", File.ReadAllText(_app.Active.FullName));
            Assert.True(File.Exists(local));

            // A new presentation has no path, so its save goes through the same page under the
            // name Blank.pptx.
            _host.Run(() => _app.Presentations.Add());
            // Counting temp .pptx files before and after checks that saving the new presentation
            // leaves no extra file in the temp folder.
            var tempBefore = Directory.GetFiles(Path.GetTempPath(), "*.pptx").Length;
            await SaveThroughThePage("Blank.pptx");
            Assert.Contains("\\" + await HostSession.DocumentId("Blank.pptx") + "\\Blank.pptx", _app.Active.FullName);
            Assert.Equal(tempBefore, Directory.GetFiles(Path.GetTempPath(), "*.pptx").Length);

            // A presentation already in the cache is saved in place: PresentationSave fires once
            // and no SavePage opens. The handler is removed afterwards so later saves in this test
            // are not counted.
            int saves = 0;
            EApplication_PresentationSaveEventHandler saved = p => saves++;
            _app.PresentationSave += saved;
            _host.Click(_ribbon, "SaveToCore");
            await _host.Until(() => saves == 1, "the cached presentation was not saved in place");
            _app.PresentationSave -= saved;
            Assert.Empty(_host.Run(() => System.Windows.Forms.Application.OpenForms.OfType<SavePage>().ToList()));

            // a save that fails (another program holds the file) uploads nothing
            var held = LocalFile("held.pptx");
            Open(held);
            // FileShare.Read lets others read the file but not write it, so the add-in's save of
            // held.pptx fails while this stream stays open.
            using (new FileStream(held, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                _host.Click(_ribbon, "SaveToCore");
                var page = await _host.Dialog<SavePage>();
                var saveOption = await HostSession.Request("/stub/save?name=held.pptx&parentId=2&overwrite=1", "");
                _host.Run(() => { ((PageCallback)_host.Page(page)).ResponseSuccess(saveOption.ToString()); return 0; });
                // A failed save gives the test nothing to wait on, so it pauses a fixed three
                // seconds and then closes the page itself.
                await Task.Delay(3000);
                _host.Run(() => { page.Close(); return 0; });
            }
            // The presentation stays the local file, and the store lists no held.pptx document.
            Assert.Equal(held, _app.Active.FullName);
            Assert.DoesNotContain((await HostSession.Request("/stub/store"))["documents"], d => (string)d["name"] == "held.pptx");
        }

        [Fact]
        public async Task InsertPictureFromCore_AddsToTheSlideOrInMasterViewToTheMaster()
        {
            int picture = await HostSession.DocumentId("picture.png");
            // Inserting needs an open presentation; this one sits in the cache under 1001/78.
            Open(CachedFile("1001/78", "pictures.pptx"));

            _host.Click(_ribbon, "InsertPictureFromCore");
            await _host.Choose<DownloadPage>("/stub/insert?ids=" + picture);
            await _host.Until(() => _app.Active.Pictures.Count == 1, "no picture was inserted");

            // Switching to slide master view sends the next insert to the master; ViewType is set
            // directly here, not through Run.
            _app.Active.ViewType = PpViewType.ppViewSlideMaster;
            _host.Click(_ribbon, "InsertPictureFromCoreBS");
            await _host.Choose<DownloadPage>("/stub/insert?ids=" + picture);
            await _host.Until(() => _app.Active.Pictures.Count == 2, "no picture was inserted in master view");

            // Entries are tagged by where they went, and SlideShapes staying at one shows that the
            // master insert added no slide shape.
            Assert.StartsWith("slide: ", _app.Active.Pictures[0]);
            Assert.StartsWith("master: ", _app.Active.Pictures[1]);
            Assert.EndsWith("picture.png", _app.Active.Pictures[1]);
            Assert.Equal(1, _app.Active.SlideShapes.Count);
        }

        /// <summary>
        /// Each row pairs a control id with the end of the page URI it opens; the document id 79
        /// comes from the cache folder 1001/79, and the metadata page takes it as a JSON array in
        /// resourceIDs.
        /// </summary>
        [Theory]
        [InlineData("CoreTags", "tags/#/?userID=1001&docID=79")]
        [InlineData("CoreCollaborators", "share/#/?userID=1001&docID=79")]
        [InlineData("CoreComments", "comments/#/?userID=1001&docID=79")]
        [InlineData("CoreMetaDataBS", "/metadata#/?resourceIDs=[\"79\"]")]
        public async Task InfoButtons_ShowTheirPageForACachedPresentation(string id, string page)
        {
            Open(CachedFile("1001/79", "info.pptx"));

            _host.Click(_ribbon, id);
            var dialog = await _host.Dialog<GenericBrowserHost>();

            Assert.EndsWith(page, dialog.URI.ToString());
            // The page answering close must hide the dialog, and the wait fails with its message
            // if the dialog stays visible.
            _host.Run(() => { ((PageCallback)_host.Page(dialog)).ResponseSuccess("close"); return 0; });
            await _host.Until(() => !dialog.Visible, "the page's close did not close the dialog");
        }

        [Fact]
        public async Task InfoButtons_ShowNoPageForLocalPresentationsNorMetadataWithoutADocumentId()
        {
            // The first two clicks must open nothing: CoreTags on a local file finds no ids, and
            // CoreMetaData on a cache path with only the user folder 1001 finds no document id.
            // CoreComments still opens, with an empty docID.
            Open(LocalFile("info.pptx"));
            _host.Click(_ribbon, "CoreTags");
            Open(CachedFile("1001", "nodoc.pptx"));
            _host.Click(_ribbon, "CoreMetaData");
            _host.Click(_ribbon, "CoreComments");

            var comments = await _host.Dialog<GenericBrowserHost>();
            Assert.EndsWith("comments/#/?userID=1001&docID=", comments.URI.ToString());
            // A single open browser form shows that the earlier clicks opened none.
            Assert.Single(_host.Run(() => System.Windows.Forms.Application.OpenForms.OfType<GenericBrowserHost>().ToList()));
            // Closed here because Dispose closes presentations, not forms, and later tests count
            // the open forms.
            _host.Run(() => { comments.Close(); return 0; });
        }

        [Fact]
        public async Task Flags_AreAskedAgainWhenAWindowIsActivated()
        {
            // The first presentation is kept so it can be activated after the second one has taken
            // focus.
            var first = Open(CachedFile("1001/80", "one.pptx"));
            Open(CachedFile("1001/81", "two.pptx"));
            // The pause lets refreshes from the two opens land before the count is taken, so only
            // the activation can raise it.
            await Task.Delay(1000);
            int invalidations = HostSession.Invalidations;

            // Activate takes the concrete PowerPointPresentation, hence the cast from the
            // interface that Open returns.
            _host.Run(() => { _app.Activate((PowerPointPresentation)first); return 0; });

            await _host.Until(() => HostSession.Invalidations > invalidations, "window activate did not refresh the ribbon");
        }

        [Fact]
        public async Task RecentFiles_LoseCachedPresentationsAfterOpen()
        {
            // the clean-up runs a second after its event: let earlier tests' runs end first
            await Task.Delay(1500);
            var local = LocalFile("recent.pptx");
            Open(local);
            var cached = CachedFile("1001/82", "recent.pptx");
            Open(cached);
            // Reads the recent paths. The first check runs right after the open, while the cached
            // path is still listed; the clean-up later drops it and keeps the local path.
            Func<string[]> recent = () => _app.RecentFiles.Cast<Microsoft.Office.Interop.PowerPoint.RecentFile>().Select(r => r.Path).ToArray();
            Assert.Contains(cached, _host.Run(recent));

            await _host.Until(() => !recent().Contains(cached), "the cached presentation stayed in the recent files");
            Assert.Contains(local, _host.Run(recent));
        }

        [Fact]
        public async Task FlagParsing_FollowsTheCompanionsAnswers()
        {
            // Flags are set on the companion before each call, and the finally block sets both
            // back to true so tests sharing the companion see allowed flags.
            int id = await HostSession.DocumentId("deck.pptx");
            try
            {
                await HostSession.Request("/stub/flags?allowApp=false", "");
                Assert.False(await CommandCallbackHandlerPPTBase.TestAppFlagAsync());
                await HostSession.Request("/stub/flags?allowApp=true", "");
                Assert.True(await CommandCallbackHandlerPPTBase.TestAppFlagAsync());

                await HostSession.Request("/stub/flags?id=" + id + "&canViewMetadata=0", "");
                // With an id and user 1001, the file flag follows canViewMetadata: 0 gives false
                // and 1 gives true.
                Assert.False(await CommandCallbackHandlerPPTBase.TestFileFlagAsync(id.ToString(), "1001"));
                // no document id keeps the last answer
                Assert.False(await CommandCallbackHandlerPPTBase.TestFileFlagAsync("", "1001"));
                await HostSession.Request("/stub/flags?id=" + id + "&canViewMetadata=1", "");
                Assert.True(await CommandCallbackHandlerPPTBase.TestFileFlagAsync(id.ToString(), "1001"));
            }
            finally
            {
                await HostSession.Request("/stub/flags?allowApp=true", "");
                await HostSession.Request("/stub/flags?id=" + id + "&canViewMetadata=1", "");
            }
        }
    }
}
