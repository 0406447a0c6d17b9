/*
 * Builds an album from a nhac.vui.vn page using two requests. The page gives the album name from
 * its nghenhac-baihat div, and an id taken from the page URL selects an RSS feed from the site's
 * asx2.php, whose items give the songs. A URL containing playlist uses type 4 and the playlist id
 * pattern; any other URL uses type 3 and the album pattern. Each usable item becomes a title, an
 * artist cut from its description and a stream URL with no query or playlist suffix, and each is
 * reported through SetState as it is added.
 */
using System;
using HtmlAgilityPack;
using LansaLix.Core.UI;
using LansaLix.Extension.AlbumDownloader.Entities;
using LansaLix.Core;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.JScript;
using Newtonsoft.Json;
using LansaLix.Extension.AlbumDownloader;

namespace LansaLix.Extension.AlbumDownloader.Impl
{
    public class NhacVuiDownloader : BaseAlbumDownloader
    {
        public const string SiteName = "nhac.vui.vn";
        public const string UrlPattern = @"(?:[Nn][Hh][Aa][Cc]\.[Vv][Uu][Ii]\.[Vv][Nn]/)(\w[\w|-]*)";
        protected override LansaLix.Extension.AlbumDownloader.Entities.Album ResolveSongURL(ResourceLocation rl, string pageData)
        {
            var album = new LansaLix.Extension.AlbumDownloader.Entities.Album();
            var doc = new HtmlDocument();
            doc.LoadHtml(pageData);
            string albumName = string.Empty;
            var title = doc.DocumentNode.SelectSingleNode("//div[@class='nghenhac-baihat']");
            if (title != null)
            {
                albumName = title.InnerText;
            }
            album.Name = albumName;
            AppManager.Instance.SetState(album);

            string albumRegex = "";
            string type = "";
            if (rl.URL.IndexOf("album") != -1)
            {
                // The id is a run of digits plus at least one more character, ending just before
                // the next p. For a12345p, \d+ gives back its last digit to [^/] so that a p can
                // still follow, which yields 12345.
                albumRegex = @"a(?<id>\d+[^/].*?)p";
                type = "3";
            }
            else if (rl.URL.IndexOf("playlist") != -1)
            {
                albumRegex = @"playlist(?<id>\d+[^/].*?).html";
                type = "4";
            }
            else
            {
                albumRegex = @"a(?<id>\d+[^/].*?)p";
                type = "3";
            }

            var regex = new Regex(albumRegex, RegexOptions.Compiled);
            if (regex.IsMatch(rl.URL))
            {
                MatchCollection mc = regex.Matches(rl.URL);
                if (mc.Count > 0)
                {
                    string songId = "";
                    // Only the first match is used; the loop breaks after reading its id group.
                    foreach (Match match in mc)
                    {
                        songId = match.Groups["id"].Value;
                        break;
                    }
                    // An empty id skips the feed request and leaves the album without songs.
                    if(songId != "")
                    {
                        var xmlData = GetPageData(ResourceLocation.FromURL("http://nhac.vui.vn/asx2.php?type=" + type + "&id=" + songId));
                         if (xmlData != "")
                         {
                             var xmlDoc = new XmlDocument();
                             // Nothing here catches a LoadXml failure, so a reply that is not
                             // well-formed XML throws to the caller.
                             xmlDoc.LoadXml(xmlData);
                             var regexFolder = new Regex("http://static-mp3.nhac.vui.vn/" + @"([^/]+)/");
                             var matchFolder = regexFolder.Match(xmlData);
                             string folderURL = string.Empty;
                             if (matchFolder != null)
                             {
                                 folderURL = matchFolder.Groups[0].Value;
                             }
                             XmlNodeList itemNodes = xmlDoc.DocumentElement.SelectNodes("/rss/channel/item");
                             int i = 1;
                             foreach (XmlNode itemNode in itemNodes)
                             {
                                 // An item counts only if it has a title element and its last
                                 // child node has text; an item failing either test is skipped and
                                 // uses no number.
                                 if (itemNode.SelectSingleNode("title") != null && !string.IsNullOrEmpty(itemNode.LastChild.InnerText))
                                 {
                                     string songName = itemNode.SelectSingleNode("title").InnerText;
                                     string description = itemNode.SelectSingleNode("description").InnerText;
                                     string url = string.Empty;

                                     foreach (XmlNode node in itemNode.ChildNodes)
                                     {
                                         if (node.Name == "jwplayer:file")
                                         {
                                             url = node.InnerText;
                                             if (url.IndexOf('?') != -1)
                                             {
                                                 url = url.Substring(0, url.IndexOf('?'));
                                             }
                                             else if (url.IndexOf("/playlist.m3u8") != -1)
                                             {
                                                 url = url.Substring(0, url.IndexOf("/playlist.m3u8"));
                                             }
                                             break;
                                         }
                                     }
                                     if (!string.IsNullOrEmpty(songName) && !string.IsNullOrEmpty(url) && url.StartsWith("http://"))
                                     {
                                         var song = new Song();
                                         string artist = string.Empty;
                                         // Hien thị tên nghệ sĩ 
                                         // A description without "label: name" gives no artist.
                                         artist = description.IndexOf(':') != -1 ? description.Split(':')[1] : string.Empty;
                                         // Split(':')[1] keeps only the text between the first and
                                         // second colon, so "Ca si: X" gives " X", which
                                         // BuildSongName trims.
                                         var songName1 = TextUtil.BuildSongName(i, songName, artist);
                                         song.Name = songName1;
                                         song.Url = url;
                                         AppManager.Instance.SetState(song);
                                         album.Songs.Add(song);
                                         i++;
                                     }
                                 }
                             }
                         }
                    }
                }
            }
            // The empty state is sent on every path, including when no id or no feed was found.
            AppManager.Instance.SetState("");
            return album;
        }
    }
}
