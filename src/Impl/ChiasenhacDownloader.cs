/*
 * Turns a Chiasenhac album page into an Album with one song per track and offered quality.
 * ResolveSongURL gets the page text from BaseAlbumDownloader.GetSongs and reads the title and the
 * track list. It then fetches each track's download page through the inherited GetPageData and
 * keeps the links whose text names a known quality. Progress goes out through AppManager.SetState:
 * the album once it is named, each song as it is added, then an empty string at the end.
 */
using System.Linq;
using HtmlAgilityPack;
using LansaLix.Core;
using LansaLix.Core.UI;
using LansaLix.Extension.AlbumDownloader.Entities;

namespace LansaLix.Extension.AlbumDownloader.Impl
{
    /// <summary>
    /// Lists the album page's tracks, then reads each track's download page, where every link names
    /// its quality: one song per track and quality, the quality in its name.
    /// </summary>
    public class ChiasenhacDownloader : BaseAlbumDownloader
    {
        public const string SiteName = "Chiasenhac";
        /// <summary>
        /// Matches the host in any letter case and captures the first path segment after it: for
        /// chiasenhac.vn/nghe-album/abc.html, group 1 is "nghe-album".
        /// </summary>
        public const string UrlPattern = @"(?:[Cc][Hh][Ii][Aa][Ss][Ee][Nn][Hh][Aa][Cc]\.[Vv][Nn]/)(\w[\w|-]*)";
        // The labels of the form's quality filter.
        private static readonly string[] Qualities = { "128kbps", "320kbps", "500kbps", "Lossless" };

        protected override Album ResolveSongURL(ResourceLocation rl, string pageData)
        {
            var album = new Album();
            var doc = new HtmlDocument();
            doc.LoadHtml(pageData);
            var title = doc.DocumentNode.SelectSingleNode("//title");
            album.Name = title != null ? title.InnerText.Trim() : string.Empty;
            AppManager.Instance.SetState(album);

            var tracks = doc.DocumentNode.SelectNodes("//*[@class='track']");
            if (tracks != null)
            {
                int index = 1;
                // index counts tracks, not songs. Every quality of track 2 is numbered 2, and a
                // track whose download page yields nothing still uses up its number.
                foreach (var track in tracks)
                {
                    var link = track.SelectSingleNode(".//a[@class='musictitle']");
                    var artist = track.SelectSingleNode(".//*[@class='musicartist']");
                    // A track's download page is its page with "_download" before ".html".
                    var downloadUrl = link.GetAttributeValue("href", string.Empty).Replace(".html", "_download.html");
                    var downloadDoc = new HtmlDocument();
                    // A download page that fails to load comes back as "", so the document has no
                    // links and the track adds no song.
                    downloadDoc.LoadHtml(GetPageData(ResourceLocation.FromURL(downloadUrl)));
                    var downloads = downloadDoc.DocumentNode.SelectNodes("//a[@href]");
                    if (downloads != null)
                    {
                        foreach (var download in downloads)
                        {
                            // The first label in Qualities that the link text contains wins, and
                            // the match is case-sensitive. For "Download 320kbps MP3" it is
                            // "320kbps"; links with no label are skipped.
                            var quality = Qualities.FirstOrDefault(q => download.InnerText.Contains(q));
                            if (quality != null)
                            {
                                var song = new Song();
                                song.Name = TextUtil.BuildSongName(index, link.InnerText + " (" + quality + ")", artist != null ? artist.InnerText : string.Empty);
                                song.Url = download.GetAttributeValue("href", string.Empty);
                                AppManager.Instance.SetState(song);
                                album.Songs.Add(song);
                            }
                        }
                    }
                    index++;
                }
            }

            AppManager.Instance.SetState("");
            return album;
        }
    }
}
