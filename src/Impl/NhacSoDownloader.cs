/*
 * Builds an Album from an album or playlist page URL. It takes the text between the first two dots
 * of the URL's last path segment as an id and fetches JSON details from an ajax endpoint. The
 * endpoint is chosen by whether the URL contains "nghe-playlist" or "nghe-album". The album and
 * each song go to AppManager's SetState as they are made, and songs are numbered in the order the
 * JSON lists them.
 */
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using LansaLix.Core;
using LansaLix.Core.UI;
using LansaLix.Extension.AlbumDownloader.Entities;

namespace LansaLix.Extension.AlbumDownloader.Impl
{
    /// <summary>
    /// Class handling downloading of Nhacso music.
    /// </summary>
    public class NhacSoDownloader : BaseAlbumDownloader
    {
        /// <summary>
        /// The site name.
        /// </summary>
        public const string SiteName = "nhacso.net";
        /// <summary>
        /// The url pattern.
        /// </summary>
        public const string UrlPattern = @"(?:[Nn][Hh][Aa][Cc][Ss][Oo]\.[Nn][Ee][Tt]/)(\w[\w|-]*)";

        protected override Album ResolveSongURL(ResourceLocation rl, string pageData)
        {
            // Find the album name and list of songs.
            var album = new Album();
            var name = rl.URL;
            name = name.Substring(name.LastIndexOf("/") + 1);

            // The lazy group stops at the second dot, so a segment "abc.XY=.html" yields "XY=".
            var albumIdDataSource = new Regex("\\.(.+?)\\.", RegexOptions.IgnoreCase).Match(name).Groups[1].Value;
            // The id goes into a query string, so "XY=" becomes "XY%3D".
            albumIdDataSource = albumIdDataSource.Replace("=", "%3D");

            var urlToGetInfo = string.Empty;
            if (rl.URL.IndexOf("nghe-playlist") != -1)
            {
                urlToGetInfo = $"http://nhacso.net/playlists/ajax-get-detail-playlist?dataId={albumIdDataSource}";
            }
            else if (rl.URL.IndexOf("nghe-album") != -1)
            {
                urlToGetInfo = $"http://nhacso.net/albums/ajax-get-detail-album?dataId={albumIdDataSource}";
            }

            // The JSON must carry object_name and a songs array whose items have link_mp3 and
            // name.
            dynamic dataObject = JsonConvert.DeserializeObject(GetPageData(ResourceLocation.FromURL(urlToGetInfo)));
            album.Name = System.Net.WebUtility.HtmlDecode(dataObject.object_name.ToString());
            AppManager.Instance.SetState(album);
            dynamic songs = dataObject.songs;
            if (songs.Count > 0)
            {
                var index = 1;
                var songIndex = 0;
                // index is the 1-based number shown in the name while songIndex is the 0-based
                // array position, so the third song becomes "3 - name".
                while (index <= songs.Count)
                {
                    string objectLink = songs[songIndex].link_mp3;
                    var nameSong = System.Net.WebUtility.HtmlDecode(songs[songIndex].name.ToString());
                    var song = new Song { Name = index + " - " + nameSong, Url = objectLink };
                    AppManager.Instance.SetState(song);
                    album.Songs.Add(song);
                    index += 1;
                    songIndex += 1;
                }
            }

            return album;
        }
    }
}
