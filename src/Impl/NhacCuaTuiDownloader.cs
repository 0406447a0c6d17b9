/*
 * Turns a nhaccuatui.com album page into an Album by reading the player's XML playlist.
 * ResolveSongURL gets the page text from BaseAlbumDownloader.GetSongs and takes the page title as
 * the album name. It finds the playlist address in the page and loads it through GetPageData. Each
 * track element becomes a numbered song, reported by AppManager.SetState after the album and
 * before the closing empty string.
 */
using System.Text.RegularExpressions;
using System.Xml;
using HtmlAgilityPack;
using LansaLix.Core;
using LansaLix.Core.UI;
using LansaLix.Extension.AlbumDownloader.Entities;

namespace LansaLix.Extension.AlbumDownloader.Impl
{
    /// <summary>
    /// Reads the page title as the album name and the tracks from the player's XML playlist, whose
    /// address the page script names.
    /// </summary>
    public class NhacCuaTuiDownloader : BaseAlbumDownloader
    {
        public const string SiteName = "nhaccuatui.com";
        public const string UrlPattern = @"(?:[Nn][Hh][Aa][Cc][Cc][Uu][Aa][Tt][Uu][Ii]\.[Cc][Oo][Mm]/)(\w[\w|-]*)";

        protected override Album ResolveSongURL(ResourceLocation rl, string pageData)
        {
            var album = new Album();
            var doc = new HtmlDocument();
            doc.LoadHtml(pageData);
            var title = doc.DocumentNode.SelectSingleNode("//title");
            album.Name = title != null ? title.InnerText.Trim() : string.Empty;
            AppManager.Instance.SetState(album);

            var match = new Regex(@"http://(?:www\.)?nhaccuatui\.com/flash/xml\?key1=\w+").Match(pageData);
            if (match.Success)
            {
                var xmlDoc = new XmlDocument();
                // An empty or non-XML answer makes LoadXml throw, so GetSongs returns an empty
                // album instead.
                xmlDoc.LoadXml(GetPageData(ResourceLocation.FromURL(match.Value)));
                int index = 1;
                foreach (XmlNode track in xmlDoc.SelectNodes("//tracklist/track"))
                {
                    var song = new Song();
                    // A track without a title or creator child element throws here, which also
                    // ends in an empty album from GetSongs.
                    song.Name = TextUtil.BuildSongName(index, track["title"].InnerText, track["creator"].InnerText);
                    song.Url = track["location"].InnerText.Trim();
                    AppManager.Instance.SetState(song);
                    album.Songs.Add(song);
                    index++;
                }
            }

            AppManager.Instance.SetState("");
            return album;
        }
    }
}
