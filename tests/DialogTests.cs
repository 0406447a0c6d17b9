/*
 * Drives the new-download dialog through its private controls, which Ui.Field reaches by
 * reflection, and checks what it lists, queues, saves and refuses for sample addresses. Each test
 * gets a fresh form that the constructor shows and Dispose releases. The shared Host collection
 * supplies the loaded extension and routes web requests through the proxy that HostFixture sets.
 * List sets an address and pumps messages until the OK button reads Res_Vi.Ok, which marks the
 * read as finished. Console output and message boxes are captured through the Ui helpers.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using LansaLix.Core;
using LansaLix.Core.Language;
using LansaLix.Core.UI;
using LansaLix.Extension.AlbumDownloader.Entities;
using LansaLix.Extension.AlbumDownloader.UI;
using Xunit;

namespace AlbumDownloader.Tests
{
    /// <summary>
    /// The new-download dialog as the program opens it, listing the site stand-in's sample albums.
    /// </summary>
    [Collection("Host")]
    public class DialogTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test starts with its own
        /// dialog. Dispose still runs when a test has already closed this one.
        /// </summary>
        private readonly NewDownloadForm form = new NewDownloadForm();

        public DialogTests()
        {
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        /// <summary>
        /// Ui.Field calls GetValue on the result of GetField, so a misspelt field name throws
        /// instead of returning a default.
        /// </summary>
        private T Control<T>(string name)
        {
            return Ui.Field<T>(form, name);
        }

        /// <summary>
        /// The nodes are copied into a new array on each access, so a read after the tree is
        /// rebuilt sees the new nodes.
        /// </summary>
        private TreeNode[] Nodes
        {
            get { return Control<TreeView>("checkableTreeView1").Nodes.Cast<TreeNode>().ToArray(); }
        }

        /// <summary>
        /// The pause test shows that OK reads Res_Vi.Pause while a read runs. Waiting up to ten
        /// seconds for Res_Vi.Ok therefore means the read has ended.
        /// </summary>
        private void List(ResourceLocation rl)
        {
            form.DownloadLocation = rl;
            Assert.True(Ui.WaitFor(() => Control<Button>("btnOK").Text == Res_Vi.Ok));
        }

        [Fact]
        public void OkQueuesTheCheckedTracksAndSavesTheLoginAndFolder()
        {
            // Authenticate, Login and Password come from this location. The end of the test checks
            // that they were written to Settings.Default.
            List(new ResourceLocation { URL = "http://www.nhaccuatui.com/playlist/nhac-trinh.Ab12Cd.html", Authenticate = true, Login = "an", Password = "mk" });
            // Single throws unless the folder control holds exactly one TextBox. Its text becomes
            // the root of the saved path.
            Control<DownloadFolder>("folderBrowser1").Controls.OfType<TextBox>().Single().Text = "Nhac";
            Control<CheckBox>("chkStartNow").Checked = true;
            // Only the second track is checked, so only it is queued, under the name "2 - Ru ta
            // ngam ngui - Hong Nhung" with its marks removed.
            Nodes[1].Checked = true;

            var output = Ui.Console(() => Control<Button>("btnOK").PerformClick());

            // The saved path is built from the folder, the album name without marks, then number -
            // title - artist and the link's extension.
            Assert.Equal("Queued: http://stream.nixcdn.com/ru-ta.mp3 -> Nhac\\Nhac Trinh\\2 - Ru ta ngam ngui - Hong Nhung.mp3" + Environment.NewLine
                + "Started: Nhac\\Nhac Trinh\\2 - Ru ta ngam ngui - Hong Nhung.mp3" + Environment.NewLine, output);
            // A successful OK closes and disposes the dialog.
            Assert.True(form.IsDisposed);
            Assert.Equal(new object[] { true, "an", "mk", "Nhac" }, new object[] { Settings.Default.IsLogin, Settings.Default.UserName, Settings.Default.Password, Settings.Default.DownloadFolder });
            // The next dialog shows the saved folder, and lists without the closed one in its way.
            using (var next = new NewDownloadForm())
            {
                next.Show();
                Assert.Equal("Nhac", Ui.Field<DownloadFolder>(next, "folderBrowser1").Folder);
                next.DownloadLocation = ResourceLocation.FromURL("http://nhachoatau.info/album/hoa-tau-guitar.html");
                // Two nodes is the guitar album's track count, as SiteTests lists it.
                Assert.True(Ui.WaitFor(() => Ui.Field<TreeView>(next, "checkableTreeView1").Nodes.Count == 2));
            }
        }

        [Fact]
        public void AnAddressWithoutProtocolIsRefusedAndTheDialogStaysOpen()
        {
            // The nhac.vn handler takes it, its read fails and gives the controls back.
            List(ResourceLocation.FromURL("nhac.vn/album/nhac-xuan-aBc12"));
            string output = null;

            // The Ui timer closes the message box while the click runs. The console is captured
            // inside the click to show that nothing was queued.
            var messages = Ui.ClosingMessageBoxes(() => output = Ui.Console(() => Control<Button>("btnOK").PerformClick()));

            Assert.Equal(new[] { Res_Vi.Invalid_Url }, messages);
            Assert.Equal(string.Empty, output);
            // A refusal leaves the form open, unlike the successful OK.
            Assert.True(form.Visible);
        }

        [Fact]
        public void AnAddressNoSiteTakesLeavesOkDisabled()
        {
            // List is not used here because no handler accepts this address (ExtensionTests shows
            // GetHandlerByURL returns null). No read starts, and the button is already disabled
            // right after the assignment.
            form.DownloadLocation = ResourceLocation.FromURL("http://example.com/album/1.html");

            Assert.False(Control<Button>("btnOK").Enabled);
        }

        [Fact]
        public void PauseStopsTheReaderAndGivesTheControlsBack()
        {
            // Port 0 picks a free loopback port. Nothing ever accepts or answers on it, so a
            // request sent through it blocks and the read stays in progress.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            // The proxy that HostFixture set is kept here and restored in finally, so later tests
            // in the collection still reach their pages.
            var sites = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)silent.LocalEndpoint).Port);
            try
            {
                form.DownloadLocation = ResourceLocation.FromURL("http://nhac.vn/album/nhac-xuan-aBc12");
                var ok = Control<Button>("btnOK");
                // While the read runs, OK shows Pause and the address control is disabled.
                Assert.Equal(Res_Vi.Pause, ok.Text);
                Assert.False(Control<LansaLix.Core.UI.Location>("locationMain").Enabled);

                // In this state the click pauses the read instead of confirming the dialog.
                ok.PerformClick();

                Assert.Equal(Res_Vi.Ok, ok.Text);
                Assert.True(Control<LansaLix.Core.UI.Location>("locationMain").Enabled);
                Assert.False(Control<WaitControl>("waitControl1").Visible);
                // The reader thread field is set back to null once the read is stopped.
                Assert.Null(Control<System.Threading.Thread>("readerThread"));
            }
            finally
            {
                WebRequest.DefaultWebProxy = sites;
                silent.Stop();
            }
        }

        [Fact]
        public void SendIdmRunsIdmForEachCheckedTrackThenOnceToStart()
        {
            // The book's appendix is a folder of two tracks.
            List(ResourceLocation.FromURL("http://khosachnoi.com/sach/dac-nhan-tam.html"));
            Control<CheckBox>("chkCheckAll").Checked = true;
            // The empty temp file is named through IDM_LOG, so the test can read back the
            // arguments of each call.
            var log = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("IDM_LOG", log);
            var send = Control<Button>("btnSendIDM");
            // Nothing covers the button, so a user can press it.
            Assert.Same(send, form.GetChildAtPoint(new System.Drawing.Point(send.Left + 5, send.Top + 5)));
            try
            {
                // The path points to a file that does not exist. The click must show one message
                // and leave the log empty.
                Settings.Default.IDMPath = log + ".missing";
                Assert.Equal(new[] { "Bạn chưa cài đặt IDM hoặc đường dẫn chưa đúng, vui lòng vào phần cấu hình để cập nhật." }, Ui.ClosingMessageBoxes(send.PerformClick));
                Assert.Equal(string.Empty, File.ReadAllText(log));

                // The script path is resolved four levels up from the test output directory.
                Settings.Default.IDMPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/idm/idm.sh"));
                Assert.Equal(new[] { "Đã gửi IDM thành công" }, Ui.ClosingMessageBoxes(send.PerformClick));
                // Six lines are expected: five checked tracks, counting the two children of Phụ
                // lục, then one final call.
                Assert.True(Ui.WaitFor(() => File.ReadAllLines(log).Length == 6));
                var lines = File.ReadAllLines(log);
                // The expected folder is the download folder plus the book name without marks,
                // with forward slashes turned into backslashes to match the arguments.
                var folder = Path.Combine(Settings.Default.DownloadFolder, "Dac nhan tam").Replace('/', '\\');
                Assert.EndsWith("/a /n /q /d http://khosachnoi.com/audio/dac-nhan-tam-1.mp3 /p " + folder + " /f \\Phan 1.mp3", lines[0]);
                // Contains is used instead of EndsWith because the file-name part of a nested
                // track is not pinned down here.
                Assert.Contains("/a /n /q /d http://khosachnoi.com/audio/phu-luc-2.mp3 /p " + folder + " /f ", lines[3]);
                Assert.EndsWith("/a /n /q /d http://khosachnoi.com/audio/loi-ket.mp3 /p " + folder + " /f \\Loi ket.mp3", lines[4]);
                // The last call passes only /s, after every track has been sent.
                Assert.Equal("/s", lines[5]);
            }
            finally
            {
                // Runs whatever happened above: IDMPath goes back to empty and the log file is
                // removed.
                Settings.Default.IDMPath = string.Empty;
                File.Delete(log);
            }
        }

        [Fact]
        public void TheQualityFilterKeepsItsTracksAndCheckAllChecksEveryNode()
        {
            List(ResourceLocation.FromURL("http://chiasenhac.vn/nghe-album/mua-thu-ha-noi~xvs3.html"));
            var type = Control<ComboBox>("cmbType");

            // Selecting a quality narrows the nodes to the tracks of that quality. Of the five
            // tracks, only one is 320kbps.
            type.SelectedItem = "320kbps";
            Assert.Equal(new[] { "1 - Thu Hà Nội (320kbps) - Hồng Nhung" }, Nodes.Select(n => n.Text));
            type.SelectedItem = "Lossless";
            Assert.Equal(new[] { "1 - Thu Hà Nội (Lossless) - Hồng Nhung" }, Nodes.Select(n => n.Text));
            // The all option brings back all five tracks.
            type.SelectedItem = "Tất cả";
            Assert.Equal(5, Nodes.Length);

            var all = Control<CheckBox>("chkCheckAll");
            // Check all sets, and later clears, Checked on every top-level node.
            all.Checked = true;
            Assert.All(Nodes, n => Assert.True(n.Checked));
            all.Checked = false;
            Assert.All(Nodes, n => Assert.False(n.Checked));

            // The filter then takes the next address's tracks alone.
            List(ResourceLocation.FromURL("http://nhachoatau.info/album/hoa-tau-guitar.html"));
            type.SelectedItem = "320kbps";
            // None of the guitar album's tracks carries a quality, so the 320kbps filter leaves
            // nothing.
            Assert.Empty(Nodes);
            type.SelectedItem = "Tất cả";
            // Two nodes, not seven, shows that the previous album's five tracks are gone.
            Assert.Equal(2, Nodes.Length);
        }

        [Fact]
        public void ATrackFolderIsListedFilteredAndQueued()
        {
            List(ResourceLocation.FromURL("http://khosachnoi.com/sach/dac-nhan-tam.html"));
            // Checks the four top-level items and the two children under Phụ lục.
            Action listed = () =>
            {
                Assert.Equal(new[] { "Phần 1", "Phần 2", "Phụ lục", "Lời kết" }, Nodes.Select(n => n.Text));
                Assert.Equal(new[] { "Bài 1", "Bài 2" }, Nodes[2].Nodes.Cast<TreeNode>().Select(n => n.Text));
            };
            listed();
            var type = Control<ComboBox>("cmbType");
            type.SelectedItem = "128kbps";
            // Pending messages are pumped before the tree is read.
            Application.DoEvents();
            // No track in this folder carries a quality, so 128kbps empties the tree.
            Assert.Empty(Nodes);
            type.SelectedItem = "Tất cả";
            Application.DoEvents();
            listed();

            Control<CheckBox>("chkCheckAll").Checked = true;
            string output = null;
            Assert.Empty(Ui.ClosingMessageBoxes(() => output = Ui.Console(() => Control<Button>("btnOK").PerformClick())));

            // The link sits between the 8-character "Queued: " prefix and " -> ".
            var queued = output.Split('\n').Where(l => l.StartsWith("Queued: ")).Select(l => l.Substring(8, l.IndexOf(" -> ") - 8));
            // Five links are expected in tree order, with the folder's two children in place of
            // the folder itself.
            Assert.Equal(new[] { "dac-nhan-tam-1", "dac-nhan-tam-2", "phu-luc-1", "phu-luc-2", "loi-ket" }.Select(f => "http://khosachnoi.com/audio/" + f + ".mp3"), queued);
        }
    }
}
