/*
 * Checks TextUtil's naming helpers: song names under the album-number setting, the extension taken
 * from a link, and names turned into file paths without marks.
 */
using LansaLix.Core;
using LansaLix.Extension.AlbumDownloader.Impl;
using Xunit;

namespace AlbumDownloader.Tests
{
    [Collection("Host")]
    public class TextUtilTests
    {
        [Fact]
        public void ATrackNameIsNumberedOnlyWhenAlbumNumbersAreOn()
        {
            try
            {
                Settings.Default.IsAlbumNumber = true;
                // A slash becomes "-" and the spaces around the title and artist are trimmed, so "
                // Mưa/Nắng " gives "Mưa-Nắng".
                Assert.Equal("3 - Mưa-Nắng - Mỹ Tâm", TextUtil.BuildSongName(3, " Mưa/Nắng ", "Mỹ Tâm "));
                Settings.Default.IsAlbumNumber = false;
                Assert.Equal("Mưa-Nắng - Mỹ Tâm", TextUtil.BuildSongName(3, " Mưa/Nắng ", "Mỹ Tâm "));
            }
            finally
            {
                // Numbering is switched back on because other tests expect numbered names.
                Settings.Default.IsAlbumNumber = true;
            }
        }

        /// <summary>
        /// The query string is ignored for ordinary links. A mime=video%2Fwebm parameter gives
        /// .webm, a googlevideo link without a mime parameter gives .mp4, and other links without
        /// an extension give .mp3.
        /// </summary>
        [Theory]
        [InlineData("http://nhac.vn/media/xuan.mp3?v=2", ".mp3")]
        [InlineData("http://r1.googlevideo.com/videoplayback?id=1&mime=video%2Fwebm", ".webm")]
        [InlineData("http://r1.googlevideo.com/videoplayback?id=1", ".mp4")]
        [InlineData("http://data.chiasenhac.com/2/m4a/pho.m4a?vgcode=7", ".m4a")]
        [InlineData("http://data.chiasenhac.com/2/m4a/pho.m4a?st=1&vgcode=7", ".m4a")]
        [InlineData("http://radio.zing.vn/download/song/ZW61", ".mp3")]
        public void TheSavedExtensionFollowsTheLink(string url, string extension)
        {
            Assert.Equal(extension, TextUtil.GetUrlExtension(url));
        }

        [Fact]
        public void SavedNamesLoseMarksAndCharactersFilesCannotHold()
        {
            Assert.Equal("Doi da vang 1", TextUtil.ConvertTVCoDauSangKhongDau("Đời đá vàng: \"1\"?"));
            // The path is the album folder, then title and artist, then the link's extension. An
            // empty artist drops the " - artist" part.
            Assert.Equal("Nhac Trinh\\1 - Diem xua - Khanh Ly.flac", TextUtil.BuildFolder("Nhạc Trịnh", "1 - Diễm xưa", "Khánh Ly", "http://x.vn/diem-xua.flac"));
            Assert.Equal("Nhac Trinh\\1 - Diem xua.mp3", TextUtil.BuildFolder("Nhạc Trịnh", "1 - Diễm xưa", "", "http://x.vn/diem-xua"));
            // A backslash or an entity in a name from the web makes no folder of its own.
            Assert.Equal("ACDC\\1 - Back in Black Live.mp3", TextUtil.BuildFolder("AC\\DC", "1 - Back in Black &#47;Live&#47;", "", "http://x.vn/b"));
        }
    }
}
