/*
 * Builds an album from a khosachnoi.com page. The page title names the album, and the first JSON
 * array of objects in the page text lists the tracks. Each entry's title is HTML that is parsed
 * down to plain text, and its mp3 field becomes the song URL. Tracks are added without numbers.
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
    public class SachNoiDownloader : BaseAlbumDownloader
    {
        public const string SiteName = "khosachnoi.com";
        public const string UrlPattern = @"(?:[Kk][Hh][Oo][Ss][Aa][Cc][Hh][Nn][Oo][Ii]\.[Cc][Oo][Mm])";

        protected override Album ResolveSongURL(ResourceLocation rl, string pageData)
        {
            var album = new Album();
            var doc = new HtmlDocument();
            doc.LoadHtml(pageData);
            var title = doc.DocumentNode.SelectSingleNode("//title");
            album.Name = title != null ? title.InnerText : string.Empty;
            AppManager.Instance.SetState(album);

            // The lazy pattern spans from the first "[{" to the next "}]", so later such text in
            // the page stays out of the match.
            var reg = new Regex("\\[\\{(.*?)\\}\\]");
            var match = reg.Match(pageData);
            if (match.Success)
            {
                string value = match.Groups[0].Value;
                // Deserializing text that begins with [ gives a JArray; text that is not valid
                // JSON throws here and is not caught.
                var obj = (JArray)JsonConvert.DeserializeObject(value);
                if (obj != null)
                {
                    foreach (var item in obj)
                    {
                        if (item != null)
                        {
                            var doc2 = new HtmlDocument();
                            doc2.LoadHtml(item["title"].ToString());
                            var songName = doc2.DocumentNode.InnerText;
                            var songUrl = (string)item["mp3"];
                            var song = new Song();
                            // Only entries whose mp3 value contains .mp3 are added; otherwise the
                            // Song created above is discarded.
                            if (!string.IsNullOrEmpty(songUrl) && songUrl.IndexOf(".mp3") != -1)
                            {
                                song.Name = songName;
                                song.Url = songUrl;
                                AppManager.Instance.SetState(song);
                                album.Songs.Add(song);
                            }
                        }
                    }
                }
            }

            AppManager.Instance.SetState("");
            return album;
        }
    }
}
