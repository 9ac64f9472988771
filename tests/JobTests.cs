/*
 * End-to-end xUnit tests that drive the mindmap application through real WinForms windows, each
 * rooted in a random temp folder. Start initializes the database service and saves a "Plan"
 * mindmap with a 4×3 PNG thumbnail, which stays in memory until a test commits it, and ReadBack
 * reloads the committed file. Modal dialogs are answered by Application.Idle handlers that
 * WhenIdle registers before the blocking call. Parallel runs are off because the session cache,
 * connection manager and splash screen are process-wide statics.
 */
using DevExpress.Xpo;
using DevExpress.XtraSplashScreen;
using MindmapXtreme.UI.BusinessObjects;
using MindmapXtreme.UI.Services;
using MindmapXtreme.UI.ViewModels;
using QuabeRa.Core.Configuration;
using QuabeRa.Data;
using QuabeRa.Diagram.BusinessObjects;
using QuabeRa.Diagram.Core.BusinessObjects;
using QuabeRa.Diagram.Documents.Enums;
using QuabeRa.Modules.Mindmap.BusinessObjects;
using QuabeRa.ModuleBase.Controls;
using QuabeRa.Xtreme.Common.BusinessObjects;
using QuabeRa.Xtreme.Common.Controls;
using QuabeRa.Xtreme.Common.Modules;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MindmapXtreme.UI.Tests
{
    public class JobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds one class instance per test, so each test gets its own folder and database
        /// files.
        /// </summary>
        private readonly string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly MindmapMainForm form = new MindmapMainForm();
        /// <summary>
        /// Holds only the most recently registered idle handler, which Dispose unhooks if its
        /// action never returned true.
        /// </summary>
        private EventHandler idle;

        private SoftwareConfiguration Config => new SoftwareConfiguration(Path.Combine(home, "MindmapXtreme"));

        /// <summary>
        /// StorageDirectory creates the folder, so an old database can be written there before any
        /// service has run.
        /// </summary>
        private string OldPath => Path.Combine(Config.StorageDirectory(), "extreme.mapx");

        private TabControl Tabs => form.Controls.OfType<TabControl>().Single();

        public void Dispose()
        {
            Application.Idle -= idle;
            form.Dispose();
        }

        /// <summary>
        /// PNG bytes of a blank 4×3 bitmap; the print and viewer tests expect an image of exactly
        /// that size back.
        /// </summary>
        private static byte[] Thumbnail()
        {
            var stream = new MemoryStream();
            new Bitmap(4, 3).Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            return stream.ToArray();
        }

        /// <summary>
        /// Initializes the database service, then saves a mindmap named Plan with one child
        /// document per given content type through a session from the shared connection manager;
        /// Save only adds it to the in-memory list, so nothing reaches disk until a caller commits.
        /// </summary>
        private MainMindmapObject Start(params ContentTypeEnum[] documents)
        {
            new MindmapDatabaseService(Config, new VersionConfiguration()).Initialize();
            var mindmap = new MainMindmapObject(DefaultConnectionManager.Instance.GetSession()) { Name = "Plan", Thumbnail = Thumbnail() };
            mindmap.Children.AddRange(documents.Select(type => new DocumentObject(mindmap.Session) { Parent = mindmap, Name = type.ToString(), ContentType = type }));
            mindmap.Save();
            return mindmap;
        }

        /// <summary>
        /// Runs act on each Application.Idle until it returns true, then unhooks itself; modal
        /// dialog loops raise Idle too, so act can work a dialog while the test waits in
        /// ShowDialog.
        /// </summary>
        private void WhenIdle(Func<bool> act)
        {
            EventHandler handler = null;
            handler = (sender, e) =>
            {
                if (act())
                {
                    Application.Idle -= handler;
                }
            };
            Application.Idle += idle = handler;
        }

        /// <summary>
        /// Types the name into the open NameEditDialog and presses OK or Cancel; while no such
        /// dialog is open, Any returns false, so the handler stays registered and tries again.
        /// </summary>
        private void Answer(string name, bool accept = true) => WhenIdle(() => Application.OpenForms.OfType<NameEditDialog>().Any(dialog =>
        {
            dialog.Controls.OfType<TextBox>().Single().Text = name;
            ((Button)(accept ? dialog.AcceptButton : dialog.CancelButton)).PerformClick();
            return true;
        }));

        /// <summary>
        /// Close drops the cached object list for the path, so the collection reloads the file and
        /// sees only committed data.
        /// </summary>
        private List<MainMindmapObject> ReadBack()
        {
            var session = new Session(Config.DatabasePath);
            session.Close();
            return new XPCollection<MainMindmapObject>(session);
        }

        [Fact]
        public void StartShowsTheMainWindowWithTheMindmapList()
        {
            Start();
            // On Unix, .NET resolves the application-data folder from this variable, so the
            // program's storage folder becomes the one Start used.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            string shown = null;
            WhenIdle(() =>
            {
                var main = Application.OpenForms.OfType<MindmapMainForm>().Single();
                // A bound ListBox selects its first item, so its Text is the first mindmap's name,
                // giving the caption followed by Plan.
                shown = main.Text + " " + main.Controls.OfType<TabControl>().Single().TabPages[0].Controls[0].Controls.OfType<ListBox>().Single().Text;
                main.Close();
                return true;
            });
            typeof(MindmapMainForm).Assembly.EntryPoint.Invoke(null, null);
            Assert.Equal("MindmapXtreme Plan", shown);
        }

        [Fact]
        public void OpenShowsOnlyMapxFilesAndTheFileInTheViewer()
        {
            // Committed so the database exists as a file that the open dialog can accept and the
            // viewer can read.
            Start().Session.CommitTransaction();
            form.Show();
            string[] fileTypes = null;
            WhenIdle(() =>
            {
                // Polls until the last opened form shows combo boxes, then reads the file types
                // from the first and types the database path into the second before accepting.
                var boxes = Application.OpenForms.Cast<Form>().Last().Controls.OfType<ComboBox>().ToList();
                if (boxes.Any())
                {
                    fileTypes = boxes[0].Items.Cast<object>().Select(type => type.ToString()).ToArray();
                    boxes[1].Text = Config.DatabasePath;
                    ((Button)boxes[1].FindForm().AcceptButton).PerformClick();
                }
                return boxes.Any();
            });
            // Items[0] is the Open... button; its dialog blocks here until the idle handler
            // accepts, and after that the viewer form is open.
            form.Controls.OfType<ToolStrip>().Single().Items[0].PerformClick();
            var viewer = Application.OpenForms.OfType<MindmapViewerForm>().Single();
            var shown = $"{viewer.Text} {viewer.Controls.OfType<ListBox>().Single().Text} {viewer.Controls.OfType<PictureBox>().Single().Image.Size}";
            viewer.Close();
            Assert.Equal(new[] { "Mindmap Files (*.mapx)" }, fileTypes);
            Assert.Equal("MindmapXtreme Viewer Plan {Width=4, Height=3}", shown);
        }

        [Fact]
        public void FirstRunMigratesTheOldDatabaseThenDeletesIt()
        {
            // Builds an old-format database with two mindmaps, one of them with a child document,
            // a search item and a system record whose preset Oid of 42 Save keeps because it is
            // not zero.
            var old = new Session(OldPath);
            var trip = new OldMainMindmapObject(old) { Name = "Trip", Category = "Home", Description = "Summer", Thumbnail = Thumbnail() };
            trip.Children.Add(new DocumentObject(old) { Parent = trip, Name = "Route", ContentType = ContentTypeEnum.Research });
            trip.Save();
            new OldMainMindmapObject(old) { Name = "Work" }.Save();
            new SearchItem(old) { Text = "beach" }.Save();
            new SystemObject(old) { Oid = 42, Attempts = 3, Email = "a@b.c", LastDate = new DateTime(2026, 1, 2), TrialPeriod = 30 }.Save();
            old.CommitTransaction();
            // Disposing drops the cached list, so the migration has to read the old database from
            // disk.
            old.Dispose();
            // Opened so that the progress text the migration sends can be read back from the
            // splash label.
            SplashScreenManager.ShowForm(typeof(SplashScreenFormBase));

            new MindmapDatabaseService(Config, new VersionConfiguration()).Initialize();

            Assert.Equal("Please wait while software is updated.", Application.OpenForms.OfType<SplashScreenFormBase>().Single().Controls[0].Text);
            SplashScreenManager.CloseForm();
            Assert.False(File.Exists(OldPath));
            var mindmaps = ReadBack();
            // Null fields are filtered out, so Trip gives "Trip Home Summer Route Research", while
            // Work, with no category, description or children, gives just "Work".
            Assert.Equal("Trip Home Summer Route Research, Work", string.Join(", ", mindmaps.Select(mindmap => string.Join(" ", new[] { mindmap.Name, mindmap.Category, mindmap.Description }.Concat(mindmap.Children.Select(document => document.Name + " " + document.ContentType)).Where(text => text != null)))));
            Assert.Equal(trip.Thumbnail, mindmaps[0].Thumbnail);
            var database = mindmaps[0].Session;
            var system = database.FindObject<SystemObject>(null);
            Assert.Equal("beach 42 3 a@b.c 2026-01-02 30", $"{database.FindObject<SearchItem>(null).Text} {system.Oid} {system.Attempts} {system.Email} {system.LastDate:yyyy-MM-dd} {system.TrialPeriod}");
        }

        [Fact]
        public void FirstRunSkipsTheMigrationWhenTheNewDatabaseExists()
        {
            // The new database is on disk first, so initialization must leave the old file and its
            // Trip mindmap alone.
            Start().Session.CommitTransaction();
            var old = new Session(OldPath);
            new OldMainMindmapObject(old) { Name = "Trip" }.Save();
            old.CommitTransaction();

            new MindmapDatabaseService(Config, new VersionConfiguration()).Initialize();

            Assert.True(File.Exists(OldPath));
            Assert.Equal("Plan", ReadBack().Single().Name);
        }

        [Fact]
        public void BrandUpdateRunsOutsideTheProgramFolder()
        {
            var trace = new StringWriter();
            Trace.Listeners.Add(new TextWriterTraceListener(trace));
            Start();
            Trace.Flush();
            Assert.Contains("UpdateBrand", trace.ToString());
        }

        [Fact]
        public void ListSaveAsCopiesTheSelectedMindmapWithItsDocumentsUnderTheTypedName()
        {
            var mindmap = Start(ContentTypeEnum.Mindmap, ContentTypeEnum.Research);
            var list = new MindmapListViewModel { SelectedItem = mindmap };
            form.ShowModule(list);
            // Registered before SaveAs so that the name dialog it shows is answered with Copy.
            Answer("Copy");
            list.SaveAs();
            Assert.Equal("Plan Copy", string.Join(" ", list.Items.Select(item => item.Name)));
            // ReadBack sees only committed data, so this also checks that the copy was committed
            // with both documents.
            Assert.Equal("Mindmap Research", string.Join(" ", ReadBack().Single(item => item.Name == "Copy").Children.Select(document => document.Name)));
        }

        [Fact]
        public void ListCommandsWithNothingSelectedDoNothing()
        {
            Start();
            // No selection and no idle handler, so a command that opened a modal dialog here would
            // block the test.
            var list = new MindmapListViewModel();
            form.ShowModule(list);
            list.SaveAs();
            list.Print();
            list.Open();
            Assert.Single(list.Items);
            Assert.Equal(1, Tabs.TabCount);
        }

        [Fact]
        public void ListPrintShowsTheThumbnail()
        {
            var mindmap = Start();
            var list = new MindmapListViewModel { SelectedItem = mindmap };
            form.ShowModule(list);
            // Print has to return while the preview is still open, so the preview cannot be modal.
            list.Print();
            var preview = Application.OpenForms.Cast<Form>().Single(window => window.Controls.OfType<PrintControl>().Any());
            var size = preview.Controls[0].Controls.OfType<PictureBox>().Single().Image.Size;
            preview.Close();
            Assert.Equal(new Size(4, 3), size);
        }

        [Fact]
        public void ListOpenShowsTheSelectedMindmapInADocumentTab()
        {
            var mindmap = Start(ContentTypeEnum.Mindmap);
            var list = new MindmapListViewModel { SelectedItem = mindmap };
            form.ShowModule(list);
            form.Show();
            list.Open();
            // The tab is titled with the module's type name, and its list shows the mindmap's
            // document names, here the single Mindmap child.
            Assert.Equal("MainModuleViewModel Mindmap", Tabs.SelectedTab.Text + " " + Tabs.SelectedTab.Controls[0].Controls.OfType<ListBox>().Single().Text);
        }

        [Fact]
        public void DocumentEditRenamesTheMindmapAndCancelKeepsTheName()
        {
            var document = new MainModuleViewModel(Start());
            form.ShowModule(document);
            Answer("Renamed");
            document.Edit();
            // Cancel closes the dialog without the OK handler that copies the text into the name,
            // so Renamed stays.
            Answer("Other", false);
            document.Edit();
            Assert.Equal("Renamed", document.DiagramData.Name);
        }

        [Fact]
        public void DocumentSaveAsProjectCommitsACopyUnderTheTypedName()
        {
            var document = new MainModuleViewModel(Start(ContentTypeEnum.Mindmap));
            form.ShowModule(document);
            Answer("Project");
            document.SaveAsProject();
            Assert.Equal("Mindmap", ReadBack().Single(mindmap => mindmap.Name == "Project").Children.Single().Name);
        }

        /// <summary>
        /// A merge tab is added only when the mindmap has a Mindmap-type document, and it lists
        /// only those documents, so with none both the merged and the expected sequences are empty.
        /// </summary>
        [Theory]
        [InlineData(new[] { ContentTypeEnum.Mindmap, ContentTypeEnum.Research }, 2)]
        [InlineData(new[] { ContentTypeEnum.Research }, 1)]
        [InlineData(new ContentTypeEnum[0], 1)]
        public void DocumentShowMergeDocumentsOpensOnlyWithMindmapDocuments(ContentTypeEnum[] documents, int tabs)
        {
            var document = new MainModuleViewModel(Start(documents));
            form.ShowModule(document);
            document.ShowMergeDocuments();
            Assert.Equal(tabs, Tabs.TabCount);
            var merged = Tabs.TabPages.Cast<TabPage>().SelectMany(page => page.Controls.OfType<DocumentMergeModule>()).SelectMany(module => (IEnumerable<DocumentObject>)((ListBox)module.Controls[0]).DataSource);
            Assert.Equal(documents.Where(type => type == ContentTypeEnum.Mindmap), merged.Select(merge => merge.ContentType));
        }
    }
}
