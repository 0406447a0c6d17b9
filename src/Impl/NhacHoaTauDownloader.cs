/*
 * Turns a nhachoatau.info page into an Album from the playlist array written in its script.
 * ResolveSongURL gets the page text from BaseAlbumDownloader.GetSongs and names the album from the
 * title. It parses the array with Json.NET and makes one numbered song per element. Each song is
 * reported through AppManager.SetState between the album and a closing empty string.
 */
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using LansaLix.Core;
using LansaLix.Core.UI;
using LansaLix.Extension.AlbumDownloader.Entities;

namespace LansaLix.Extension.AlbumDownloader.Impl
{
    /// <summary>
    /// Reads the page title as the album name and the tracks from the player's playlist, a JSON
    /// array in the page script.
    /// </summary>
    public class NhacHoaTauDownloader : BaseAlbumDownloader
    {
        public const string SiteName = "nhachoatau.info";
        public const string UrlPattern = @"(?:[Nn][Hh][Aa][Cc][Hh][Oo][Aa][Tt][Aa][Uu]\.[Ii][Nn][Ff][Oo]/)(\w[\w|-]*)";

        protected override Album ResolveSongURL(ResourceLocation rl, string pageData)
        {
            var album = new Album();
            var doc = new HtmlDocument();
            doc.LoadHtml(pageData);
            var title = doc.DocumentNode.SelectSingleNode("//title");
            album.Name = title != null ? title.InnerText.Trim() : string.Empty;
            AppManager.Instance.SetState(album);

            var match = new Regex(@"playlist\s*=\s*(\[.*?\]);", RegexOptions.Singleline).Match(pageData);
            if (match.Success)
            {
                int index = 1;
                // Text that is not a JSON array throws, and GetSongs then returns an empty album.
                foreach (var item in JArray.Parse(match.Groups[1].Value))
                {
                    var song = new Song();
                    // An element missing title or artist gives a null token and throws here, as a
                    // missing mp3 does on the next line.
                    song.Name = TextUtil.BuildSongName(index, item["title"].ToString(), item["artist"].ToString());
                    song.Url = item["mp3"].ToString();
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
