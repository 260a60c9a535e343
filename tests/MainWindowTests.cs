/*
 * Drives the main window through its menus in a throwaway working folder: its title and menus, the
 * download worker against a local board server reached through a counting proxy, saving marked
 * pictures into dated folders, opening the full-size viewer, and the options dialog round trip.
 * Each test finds menu items by their exact text and controls by name. It then pumps the message
 * loop until background results appear. The download test starts its worker before the server is
 * up, so it depends on the worker retrying on its own. The save and options tests read back files
 * the window wrote into the temporary folder.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ThumbViewerControl;
using WebImageLib;
using Xunit;

namespace NijiView.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void StartShowsTheMainWindowWithItsIconAndMenus()
        {
            using (new TempWorkingFolder())
            using (Form1 form = new Form1())
            {
                form.Show();
                // The four top-level menus must appear in this order, and ClickMenu in the other
                // tests finds items by these exact texts.
                Assert.Equal("NijiConn.", form.Text);
                Assert.NotNull(form.Icon);
                Assert.Equal(new[] { "ファイル(&F)", "編集(&E)", "表示(&V)", "ツール(&T)" },
                    form.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
            }
        }

        [Fact]
        public void DownloadAddsEachReachablePictureOfTheThreadOnce()
        {
            // Walks up from the test binary's folder until a parent holds a stubs folder, where
            // the board server script lives.
            string stubs = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(stubs, "stubs"))) stubs = Path.GetDirectoryName(stubs);
            // Binding port 0 lets the system pick a free port; the listener is stopped at once so
            // the server script can bind that same port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The script gets the port as its argument; standard output is redirected so the test
            // can wait for its first line as a readiness signal.
            ProcessStartInfo start = new ProcessStartInfo("python3",
                "\"" + Path.Combine(stubs, "stubs", "board_server.py") + "\" " + port);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            // The current default proxy is kept so the finally block can restore it, since the
            // counter replaces it for the whole process.
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            ThreadReadCounter counter = new ThreadReadCounter(port);
            Process server = null;
            using (new TempWorkingFolder())
            using (Form1 form = new Form1())
            {
                try
                {
                    // From here every request the program makes goes to the local port, and each
                    // .dat request bumps the counter.
                    WebRequest.DefaultWebProxy = counter;
                    form.Show();
                    ThumbViewer viewer = UI.Find<ThumbViewer>(form, "thumbViewer1");
                    // Reading the private worker thread lets the test tell whether a second start
                    // reuses it and when it has ended.
                    FieldInfo workerField = typeof(Form1).GetField("workerThread", BindingFlags.NonPublic | BindingFlags.Instance);
                    // Before the board answers, passes find nothing and the worker goes on.
                    UI.ClickMenu(form, "編集(&E)", "ダウンロードスタート");
                    Thread worker = (Thread)workerField.GetValue(form);
                    // Waiting for a second read, not just the first, shows another pass followed
                    // the failed one.
                    Assert.True(UI.PumpUntil(() => counter.Reads >= 2, 10000));
                    server = Process.Start(start);
                    // Blocks until the script prints its first line, so the window is only asked
                    // again once the server can answer.
                    server.StandardOutput.ReadLine();
                    UI.ClickMenu(form, "編集(&E)", "ダウンロードスタート");
                    // Starting while a worker runs must leave the same Thread in place instead of
                    // launching a second one.
                    Assert.Same(worker, workerField.GetValue(form));
                    // Waits for three pictures, the count the final assertion expects from the
                    // server's thread.
                    Assert.True(UI.PumpUntil(() => viewer.getWebImage().Length >= 3, 30000));
                    // Later passes reread the thread meanwhile, a second apart.
                    int reads = counter.Reads;
                    UI.PumpUntil(() => false, 2000);
                    // At one pass per second a 2-second pump gives about 2 reads; the range 1 to 6
                    // allows timing jitter yet fails if the worker stops or loops without pausing.
                    Assert.InRange(counter.Reads - reads, 1, 6);
                    UI.ClickMenu(form, "編集(&E)", "ダウンロードストップ");
                    // The stop item must actually end the worker within 10 seconds.
                    Assert.True(UI.PumpUntil(() => !worker.IsAlive, 10000));
                    // A new worker skips what the first one added.
                    UI.ClickMenu(form, "編集(&E)", "ダウンロードスタート");
                    // Gives the new worker time to reread the same thread before it is stopped.
                    UI.PumpUntil(() => false, 1500);
                    UI.ClickMenu(form, "編集(&E)", "ダウンロードストップ");
                    // The field now holds the second worker, which is the one awaited here.
                    worker = (Thread)workerField.GetValue(form);
                    Assert.True(UI.PumpUntil(() => !worker.IsAlive, 10000));

                    // Exactly these three addresses in this order show that neither the rereads
                    // nor the second worker added a duplicate.
                    Assert.Equal(new[] {
                        "http://pic.uploader.example/up/sample.gif",
                        "http://img.nijiup.example/src/1217856222.png",
                        "http://img.nijiup.example/src/1217856100.jpg" },
                        viewer.getWebImage().Select(w => w.getImageURL()));
                    // The status text pairs the three pictures added with a count of four.
                    Assert.Equal("Images : 3/4", UI.Find<StatusBar>(form, "statusBar").Text);
                    // Closing after the worker has ended raises nothing.
                    Exception closing = null;
                    // Exceptions raised on the UI thread during Close reach
                    // Application.ThreadException, so the handler captures one instead of letting
                    // it surface.
                    ThreadExceptionEventHandler seen = delegate(object sender, ThreadExceptionEventArgs e) { closing = e.Exception; };
                    Application.ThreadException += seen;
                    form.Close();
                    // Detached right after closing so the handler does not outlive this test.
                    Application.ThreadException -= seen;
                    Assert.Null(closing);
                }
                finally
                {
                    WebRequest.DefaultWebProxy = proxy;
                    // Runs even when an assertion fails, so the server process does not outlive
                    // the test.
                    if (server != null) server.Kill();
                }
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SaveWritesTheMarkedPictureIntoTheDateFolder(bool rootAndDaySet)
        {
            using (TempWorkingFolder folder = new TempWorkingFolder())
            {
                // With saved settings the root is a pictures folder; without them the window is
                // expected to use img under the working folder.
                string root = Path.Combine(folder.Path, rootAndDaySet ? "pictures" : "img");
                if (rootAndDaySet)
                {
                    OptionForm options = new OptionForm();
                    Settings settings = new Settings();
                    settings.rootPath = root;
                    // saveDirUnit 0 gives one folder per day, matching the yyyyMMdd name expected
                    // below; the options test shows the day radio button also stores 0.
                    settings.saveDirUnit = 0;
                    options.setSettingInstance(settings);
                    // Written before the window exists, so the window can read these settings.
                    options.saveSetting();
                }
                // Only this 20×50 picture is marked, so it is the one both JPEG files must match.
                WebImage marked = UI.Picture("http://a.example/2.png", 20, 50);
                using (Form1 form = new Form1())
                {
                    form.Show();
                    ThumbViewer viewer = UI.Find<ThumbViewer>(form, "thumbViewer1");
                    viewer.Add(UI.Picture("http://a.example/1.png", 40, 30));
                    viewer.Add(marked);
                    marked.setSavePic(true);
                    UI.ClickMenu(form, "編集(&E)", "画像の保存");
                    // The mark survives the first save, since the second click writes a file too.
                    UI.ClickMenu(form, "編集(&E)", "画像の保存");
                }

                // With settings a save lands in pictures/yyyyMMdd/testPic0.jpg; without them in
                // img/yyyyMM/testPic0.jpg, both named from today's date.
                string saved = Path.Combine(root, DateTime.Now.ToString(rootAndDaySet ? "yyyyMMdd" : "yyyyMM"), "testPic0.jpg");
                // The second save keeps the first one's file.
                Assert.Equal(new[] { saved, Path.Combine(Path.GetDirectoryName(saved), "testPic1.jpg") },
                    Directory.GetFiles(folder.Path, "*.jpg", SearchOption.AllDirectories).OrderBy(f => f));
                // Image.FromFile keeps the file open, so the using block releases it before the
                // temporary folder is deleted.
                using (Image image = Image.FromFile(saved))
                {
                    Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
                    // The saved size equals the marked picture's 20×50, so it is stored without
                    // scaling.
                    Assert.Equal(new Size(20, 50), image.Size);
                }
            }
        }

        [Fact]
        public void OriginalViewerMenuOpensTheSelectedPicture()
        {
            using (new TempWorkingFolder())
            using (Form1 form = new Form1())
            {
                form.Show();
                ThumbViewer viewer = UI.Find<ThumbViewer>(form, "thumbViewer1");
                viewer.Add(UI.Picture("http://a.example/1.png", 40, 30));
                viewer.Add(UI.Picture("http://a.example/2.png", 20, 50));
                UI.ClickMenu(form, "表示(&V)", "オリジナルビューア(&O)");
                // Before any selection the item opens nothing.
                Assert.Empty(Application.OpenForms.OfType<OriginalViewForm>());

                viewer.changeSelectedImage(1);
                UI.ClickMenu(form, "表示(&V)", "オリジナルビューア(&O)");
                // Single asserts exactly one viewer window opened for index 1.
                OriginalViewForm original = Application.OpenForms.OfType<OriginalViewForm>().Single();
                original.Close();
                // The title joins the selected picture's address with its width×height.
                Assert.Equal("NijiConn. - http://a.example/2.png (20×50)", original.Text);
            }
        }

        [Fact]
        public void OptionsOkWritesTheSettingsThatTheWindowReadsBack()
        {
            using (new TempWorkingFolder())
            {
                // The fresh folder has no settings file yet, so loading returns null.
                Assert.Null(new OptionForm().loadSetting());
                string shownPath = null;
                bool shownMonth = false;
                using (Form1 form = new Form1())
                using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
                {
                    form.Show();
                    timer.Interval = 50;
                    // The menu click below does not return until the dialog closes, so the dialog
                    // is driven from a timer that ticks inside the dialog's message loop every 50
                    // ms.
                    timer.Tick += delegate
                    {
                        OptionForm dialog = Application.OpenForms.OfType<OptionForm>().FirstOrDefault();
                        // Ticks that come before the dialog opens do nothing.
                        if (dialog == null) return;
                        // Stopped first so a later tick cannot act on the dialog again while OK is
                        // handled.
                        timer.Stop();
                        TextBox path = UI.Find<TextBox>(dialog, "textBoxSavePath");
                        shownPath = path.Text;
                        shownMonth = UI.Find<RadioButton>(dialog, "radioFolderMonth").Checked;
                        path.Text = "/home/user/pictures";
                        UI.Find<RadioButton>(dialog, "radioFolderDay").Checked = true;
                        // OK is what writes the settings file read back below.
                        UI.Find<Button>(dialog, "buttonOK").PerformClick();
                    };
                    timer.Start();
                    UI.ClickMenu(form, "ツール(&T)", "オプション(&O)...");
                }

                // With no file the window fell back to new Settings(): no root, month folders.
                Assert.Equal("", shownPath);
                Assert.True(shownMonth);
                Settings loaded = new OptionForm().loadSetting();
                Assert.Equal("/home/user/pictures", loaded.rootPath);
                // The day radio button is stored as saveDirUnit 0.
                Assert.Equal(0, loaded.saveDirUnit);
            }
        }
    }
}
