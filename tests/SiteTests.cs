/*
 * Reads each site's sample album along the same route the dialog takes, then compares the album
 * name and the track name|link pairs. List asks the extension for the address's handler, creates a
 * new downloader of that type by reflection and calls GetSongs. Expected names carry album
 * numbers, the setting TextUtilTests leaves on. One test goes through the dialog itself. Another
 * listens to AppManager's StateChanged event to see which failing reads signal the dialog.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using LansaLix.Core;
using LansaLix.Core.Language;
using LansaLix.Extension.AlbumDownloader.Entities;
using LansaLix.Extension.AlbumDownloader.Impl;
using LansaLix.Extension.AlbumDownloader.UI;
using Xunit;

namespace AlbumDownloader.Tests
{
    /// <summary>
    /// Each site's sample album, read as the dialog reads it: the handler for the address, a new
    /// downloader of its type, GetSongs.
    /// </summary>
    [Collection("Host")]
    public class SiteTests
    {
        private readonly HostFixture host;

        public SiteTests(HostFixture host)
        {
            this.host = host;
        }

        private Album List(string url)
        {
            // A null handler would make the next line throw. Every sample address used here has a
            // handler.
            var handler = host.Extension.GetHandlerByURL(url);
            // Activator needs a public parameterless constructor on the handler's type. Each read
            // gets its own downloader instance.
            var downloader = (BaseAlbumDownloader)Activator.CreateInstance(handler.Type);
            return downloader.GetSongs(ResourceLocation.FromURL(url));
        }

        /// <summary>
        /// Each row gives an address, the expected album name, then the tracks as name|link in
        /// order. In the chiasenhac row each quality is a separate track, so track 1 appears three
        /// times: 128kbps, 320kbps and Lossless.
        /// </summary>
        [Theory]
        [InlineData("http://chiasenhac.vn/nghe-album/mua-thu-ha-noi~xvs3.html", "Mùa thu Hà Nội",
            "1 - Thu Hà Nội (128kbps) - Hồng Nhung|http://data.chiasenhac.com/1/128/Thu%20Ha%20Noi.mp3",
            "1 - Thu Hà Nội (320kbps) - Hồng Nhung|http://data.chiasenhac.com/1/320/Thu%20Ha%20Noi.mp3",
            "1 - Thu Hà Nội (Lossless) - Hồng Nhung|http://data.chiasenhac.com/1/flac/Thu%20Ha%20Noi.flac",
            "2 - Phố mùa đông (128kbps) - Bích Phương|http://data.chiasenhac.com/2/128/Pho%20Mua%20Dong.mp3",
            "2 - Phố mùa đông (500kbps) - Bích Phương|http://data.chiasenhac.com/2/m4a/Pho%20Mua%20Dong.m4a")]
        [InlineData("http://www.nhaccuatui.com/playlist/nhac-trinh.Ab12Cd.html", "Nhạc Trịnh",
            "1 - Diễm xưa - Khánh Ly|http://stream.nixcdn.com/diem-xua.mp3",
            "2 - Ru ta ngậm ngùi - Hồng Nhung|http://stream.nixcdn.com/ru-ta.mp3")]
        [InlineData("http://nhac.vui.vn/tinh-ca-album-a1234p1.html", "Tình ca",
            "1 - Tình ca - Mỹ Tâm|http://static-mp3.nhac.vui.vn/a1/tinh-ca.mp3",
            "2 - Hà Nội - Tùng Dương|http://static-mp3.nhac.vui.vn/a1/ha-noi.mp3",
            "3 - Mùa thu - |http://static-mp3.nhac.vui.vn/a1/mua-thu.mp3")]
        [InlineData("http://nhachoatau.info/album/hoa-tau-guitar.html", "Hòa tấu guitar",
            "1 - Đêm đông - Guitar|http://nhachoatau.info/mp3/dem-dong.mp3",
            "2 - Lặng lẽ nơi này - Guitar|http://nhachoatau.info/mp3/lang-le.mp3")]
        [InlineData("http://radio.zing.vn/chuong-trinh/nhac-tre.html", "Nhạc trẻ",
            "1 - Nắng ấm xa dần - Sơn Tùng|http://radio.zing.vn/download/nang-am.mp3",
            "2 - Em của ngày hôm qua - Sơn Tùng|http://radio.zing.vn/download/em-cua-ngay-hom-qua.mp3")]
        [InlineData("http://nhac.vn/album/nhac-xuan-aBc12", "Nhạc xuân",
            "1 - Xuân yêu thương - Hồ Ngọc Hà|http://nhac.vn/media/xuan-yeu-thuong.mp3",
            "2 - Ngày Tết quê em - Tốp ca|http://nhac.vn/media/ngay-tet.mp3")]
        [InlineData("http://tv.zing.vn/video/Tap-1.html", "Tập 1 ",
            "Tập 1 |http://3.tv.zdn.vn/2014/hoa-hong-tap-1.mp4",
            "Tập 2 |http://5.tv.zdn.vn/2014/hoa-hong-tap-2.mp4")]
        [InlineData("http://khosachnoi.com/sach/dac-nhan-tam.html", "Đắc nhân tâm",
            "Phần 1|http://khosachnoi.com/audio/dac-nhan-tam-1.mp3",
            "Phần 2|http://khosachnoi.com/audio/dac-nhan-tam-2.mp3",
            "Phụ lục/Bài 1|http://khosachnoi.com/audio/phu-luc-1.mp3",
            "Phụ lục/Bài 2|http://khosachnoi.com/audio/phu-luc-2.mp3",
            "Lời kết|http://khosachnoi.com/audio/loi-ket.mp3")]
        [InlineData("http://www.youtube.com/watch?v=hn9mt", "Hà Nội mùa thu",
            "Hà Nội mùa thu|http://r1.googlevideo.com/videoplayback?id=hn720&mime=video%2Fmp4")]
        [InlineData("http://htv3tv.com/show/tay-du-ky.html", "Tây du ký",
            "Tập 1|http://media.htv3tv.com/tay-du-ky-1.mp4",
            "Tập 2|http://media.htv3tv.com/tay-du-ky-2.mp4")]
        [InlineData("http://nhacso.net/nghe-album/tinh-khuc-vu-thanh-an.X1ZYbw==.html", "Tình khúc Vũ Thành An",
            "1 - Bài không tên số 1|http://st01.nhacso.net/bai-khong-ten-1.mp3",
            "2 - Đời đá vàng|http://st01.nhacso.net/doi-da-vang.mp3")]
        // The second track's gate reply has no link, so it is left out.
        [InlineData("http://woim.net/album/3810/nhac-khong-loi.html", "Nhạc không lời",
            "Hạ trắng|http://s1.woim.net/ha-trang.mp3",
            "Mưa hồng|http://s1.woim.net/mua-hong.mp3")]
        public void EachSiteListsItsSampleAlbum(string url, string albumName, params string[] tracks)
        {
            var album = List(url);

            Assert.Equal(albumName, album.Name);
            // The order of tracks matters because Equal compares the sequences element by element.
            // A track inside a folder is named parent/child.
            Assert.Equal(tracks, album.Songs.Select(s => s.Name + "|" + s.Url));
        }

        [Fact]
        public void ZingListsThroughTheDialogAndTheHostBrowser()
        {
            using (var form = new NewDownloadForm())
            {
                form.Show();
                // The tree is read straight after the assignment, with no wait, so listing is
                // expected to be finished by then.
                form.DownloadLocation = ResourceLocation.FromURL("http://zingmp3.vn/album/Ban-Tinh-Ca-Mua-Dong/ZWZB9WAB.html");
                var tree = Ui.Field<TreeView>(form, "checkableTreeView1");

                // The tree's Tag holds the album name, and each node's Tag holds its Song.
                Assert.Equal("Bản tình ca mùa đông", tree.Tag);
                Assert.Equal(new[] { "1 - Mùa đông - Hà Anh Tuấn|https://mp3-s1-zmp3.zadn.vn/a1/mua-dong.mp3", "2 - Tháng mười hai - Lê Hiếu|https://mp3-s1-zmp3.zadn.vn/a2/thang-muoi-hai.mp3" },
                    tree.Nodes.Cast<TreeNode>().Select(n => n.Text + "|" + ((Song)n.Tag).Url));
            }
        }

        [Fact]
        public void AMissingPageGivesAnEmptyAlbum()
        {
            Song signal = null;
            // Keeps the last sender that is a Song; any other sender leaves signal unchanged.
            EventHandler listen = (sender, e) => signal = sender as Song ?? signal;
            // Unsubscribed in finally so the handler does not outlive the test on the shared
            // AppManager instance.
            LansaLix.Core.UI.AppManager.Instance.StateChanged += listen;
            try
            {
                // nhac.vn reads nothing from an empty page.
                Assert.Empty(List("http://nhac.vn/album/missing").Songs);
                Assert.Null(signal);
                // YouTube throws on it: the dialog is told to give its controls back.
                Assert.Empty(List("http://www.youtube.com/watch?v=missing").Songs);
                // The signal is a Song whose Url carries the command name instead of a link.
                Assert.Equal("ENABLE_CONTROL_NEW_FORM", signal.Url);
            }
            finally
            {
                LansaLix.Core.UI.AppManager.Instance.StateChanged -= listen;
            }
        }
    }
}
