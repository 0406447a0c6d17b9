/*
 * Builds an album from a nhac.vn page. The page title becomes the album name. A JSON array in the
 * page text, found by its leading [{"sources": text, gives one song per entry, with a numbered
 * name and the file URL of the entry's first source. Progress goes to
 * AppManager.Instance.SetState: first the album, then each song as it is added, and last an empty
 * string.
 */
using System;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LansaLix.Core.UI;
using LansaLix.Extension.AlbumDownloader.Entities;
using LansaLix.Core;
using System.Text.RegularExpressions;

namespace LansaLix.Extension.AlbumDownloader.Impl
{
    public class NhacVNDownloader : BaseAlbumDownloader
    {
        public const string SiteName = "nhac.vn";
        public const string UrlPattern = @"(?:[Nn][Hh][Aa][Cc]\.[Vv][Nn]/)(\w[\w|-]*)";

        protected override Album ResolveSongURL(ResourceLocation rl, string pageData)
        {
            var album = new Album();
            var doc = new HtmlDocument();
            doc.LoadHtml(pageData);
            var title = doc.DocumentNode.SelectSingleNode("html/head/title");
            if (title != null)
            {
                album.Name = title.InnerText;
            }

            AppManager.Instance.SetState(album);
            // The match runs to the end of its line, because . does not cross a newline, so any
            // text after the array on that line is included.
            var reg = new Regex("\\[\\{\"sources\":(.*)");
            var match = reg.Match(pageData);
            if (match.Success)
            {
                string value = match.Groups[0].Value;
                // Drops the last character after trimming: a line ending in }]; loses the ;, which
                // leaves text JArray.Parse can read. A parse failure is not caught here.
                int length = value.Trim().Length - 1;
                string s = value.Substring(0, length);
                var obj = JArray.Parse(s);
                int index = 1;
                foreach (var item in obj)
                {
                    var file = item["sources"][0]["file"];
                    var mediaTitle = item["media_title"];
                    var mediaDesc = item["media_desc"];
                    var song = new Song();
                    var songName = TextUtil.BuildSongName(index, mediaTitle.ToString(), mediaDesc.ToString());
                    song.Name = songName;
                    // Only a URL that contains ?v= is cut at its first ?, so .../a.mp3?v=2 becomes
                    // .../a.mp3.
                    if (file.ToString().IndexOf("?v=") != -1)
                    {
                        song.Url = file.ToString().Split('?')[0];
                    }
                    else
                    {
                        song.Url = file.ToString();
                    }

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
