/*
 * Builds an album from a radio.zing.vn page. The active link in the category navigation names the
 * album, and GetRadio supplies the songs. GetRadio finds the first radio XML feed URL in the page
 * text and fetches it. For each feed item it requests the item's source, and the final address
 * after redirects becomes the song URL. Songs are numbered from 1 with BuildSongName and reported
 * through SetState as they are found, and both methods end by sending an empty state.
 */
using System;
using System.IO;
using HtmlAgilityPack;
using LansaLix.Core.UI;
using System.Collections.Generic;
using System.Net;
using LansaLix.Extension.AlbumDownloader.Entities;
using LansaLix.Core;
using System.Text.RegularExpressions;
using System.Xml;

namespace LansaLix.Extension.AlbumDownloader.Impl
{
    public class RadioZingDownloader : BaseAlbumDownloader
    {
        public const string SiteName = "radio.zing.vn";
        public const string UrlPattern = @"(?:[Rr][Aa][Dd][Ii][Oo]\.[Zz][Ii][Nn][Gg]\.[Vv][Nn]/)(\w[\w|-]*)";

        protected override LansaLix.Extension.AlbumDownloader.Entities.Album ResolveSongURL(ResourceLocation rl, string pageData)
        {
            var album = new LansaLix.Extension.AlbumDownloader.Entities.Album();
            var doc = new HtmlDocument();
            doc.LoadHtml(pageData);
            string albumName = string.Empty;
            HtmlNode title = null;
            // The class test includes a trailing space, so contains() matches only class
            // attributes where fn-nav-cat is followed by a space.
            title = doc.DocumentNode.SelectSingleNode("//*[contains(@class, 'fn-nav-cat ')]/ul/li/a[contains(@class, 'active')]");
            if (title != null)
            {
                albumName = title.InnerText;
            }

            album.Name = albumName;
            AppManager.Instance.SetState(album);
            var songs = GetRadio(rl, pageData);
            album.Songs.AddRange(songs);
            AppManager.Instance.SetState("");
            return album;
        }

        private List<Song> GetRadio(ResourceLocation rl, string pageData)
        {
            List<Song> songs = new List<Song>();
            // Matches the feed URL up to any query string or the quote that ends it, so the fetched
            // feed has no parameters.
            Regex r = new Regex(@"http://radio.zing.vn/xml/radio/([^?""]+)");
            if (r.IsMatch(pageData))
            {
                Match first = r.Match(pageData);
                // Only the first feed URL in the page is fetched, and an empty reply yields no
                // songs.
                var data = GetPageData(ResourceLocation.FromURL(first.Groups[0].ToString()));
                if (data != "")
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(data);
                    XmlNodeList itemNodes = xmlDoc.DocumentElement.SelectNodes("//item");
                    int index = 1;
                    Stream fi;

                    // Each item costs one HTTP request. A missing source, title or performer
                    // element, or a failed request, throws inside the try, and that item is
                    // skipped.
                    foreach (XmlNode itemNode in itemNodes)
                    {
                        WebResponse response = null;
                        try
                        {
                            string url = itemNode["source"].InnerText;
                            if (!url.StartsWith("http://"))
                                url = "http://radio.zing.vn" + url;
                            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                            // HttpWebRequest follows redirects by default, so ResponseUri is the
                            // address the source finally led to, and that address is what gets
                            // stored.
                            response = webRequest.GetResponse();
                            string filename = itemNode["title"].InnerText;
                            string realUrl = response.ResponseUri.ToString();
                            string performer = itemNode["performer"].InnerText;
                            if (!string.IsNullOrEmpty(filename) && !string.IsNullOrEmpty(realUrl))
                            {
                                // GetFileInfo is called with the resolved URL before the song is
                                // built; an exception from it also skips the item.
                                this.GetFileInfo(ResourceLocation.FromURL(realUrl), out fi);

                                var song = new Song();
                                string songName = TextUtil.BuildSongName(index, filename, performer);
                                song.Name = songName;
                                song.Url = realUrl;
                                AppManager.Instance.SetState(song);
                                songs.Add(song);
                                // index advances only for added songs, so skipped items leave no
                                // gaps in the numbering.
                                index++;
                            }
                            response.Close();
                        }
                        catch { }
                        finally
                        {
                            // A failed item's response is closed too.
                            if (response != null)
                                response.Close();
                        }
                    }
                }
            }
            AppManager.Instance.SetState("");
            return songs;
        }
    }
}
