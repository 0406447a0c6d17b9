/*
 * Checks what the extension's Init did to the shared host window, and how addresses are matched to
 * handlers. HostFixture ran Init once when the collection started, so these assertions see the
 * window as it stands after that.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using LansaLix.Core.Language;
using LansaLix.Extension.AlbumDownloader.Impl;
using LansaLix.Extension.AlbumDownloader.UI;
using Xunit;

namespace AlbumDownloader.Tests
{
    [Collection("Host")]
    public class ExtensionTests
    {
        private readonly HostFixture host;

        public ExtensionTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void InitRelabelsTheHostAndOpensTheDialogOnEveryNewDownload()
        {
            // Init sets the window title.
            Assert.StartsWith("Album Downloader - Phiên bản: ", host.Window.Text);
            var menus = host.Window.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text);
            Assert.Equal(new[] { Res_Vi.Menu_File, Res_Vi.Menu_Tool, Res_Vi.Menu_Help }, menus);
            Assert.Equal(new[] { Res_Vi.New_Download, "", Res_Vi.Menu_Exit }, host.Window.FileTooStripMenuItem.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
            var tools = host.Window.MainToolStrip.Items.Cast<ToolStripItem>().Where(i => !(i is ToolStripSeparator)).Select(i => i.Text);
            Assert.Equal(new[] { Res_Vi.New_Download, Res_Vi.Start, Res_Vi.Pause, Res_Vi.PauseAll, Res_Vi.Remove, Res_Vi.RemoveAll, Res_Vi.MoveUp, Res_Vi.MoveDown }, tools);

            var list = (LansaLix.Extension.DownloadManager.UI.DownloadList)host.Window.TabHome.Controls[0];
            // Three entry points are tested: the File menu's first item, the toolbar's first
            // button and the download list's menu item.
            var commands = new ToolStripItem[] { host.Window.FileTooStripMenuItem.DropDownItems[0], host.Window.MainToolStrip.Items[0], list.newDownloadToolStripMenuItem };
            var output = Ui.Console(() =>
            {
                foreach (var command in commands)
                {
                    NewDownloadForm opened = null;
                    // The 50 ms timer ticks while the click runs its message loop. It finds the
                    // dialog among the open forms and closes it, so PerformClick can return. If no
                    // dialog appears, opened stays null.
                    var timer = new Timer { Interval = 50 };
                    timer.Tick += (s, e) =>
                    {
                        opened = Application.OpenForms.OfType<NewDownloadForm>().FirstOrDefault();
                        if (opened != null)
                        {
                            timer.Stop();
                            opened.Close();
                        }
                    };
                    timer.Start();
                    command.PerformClick();
                    timer.Dispose();
                    Assert.NotNull(opened);
                }
            });
            // None of the clicks writes the host's own new-download line.
            Assert.DoesNotContain("Host: New Download", output);
        }

        [Fact]
        public void TheFirstMatchingHandlerTakesAnAddress()
        {
            // The first handler whose address pattern matches is returned. An address that no
            // handler accepts gives null.
            Assert.Equal(typeof(ChiasenhacDownloader), host.Extension.GetHandlerByURL("http://chiasenhac.vn/nghe-album/a~1.html").Type);
            Assert.Equal(typeof(NhacVNDownloader), host.Extension.GetHandlerByURL("http://nhac.vn/album/a").Type);
            Assert.Null(host.Extension.GetHandlerByURL("http://example.com/album/a"));
        }
    }
}
