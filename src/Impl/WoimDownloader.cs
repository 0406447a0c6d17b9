using System;
using HtmlAgilityPack;
using LansaLix.Core.UI;
using LansaLix.Extension.AlbumDownloader.Entities;
using LansaLix.Core;
using System.Text.RegularExpressions;
using System.Xml;

namespace LansaLix.Extension.AlbumDownloader.Impl
{
    /// <summary>
    /// For each track link on the page, calls the site gate with the track's sid and stt, then
    /// takes the song link from the XML playlist that the gate reply names.
    /// </summary>
    public class WoimDownloader : BaseAlbumDownloader
    {
        public const string SiteName = "woim.net";
        public const string UrlPattern = @"(?:[Ww][Oo][Ii][Mm]\.[Nn][Ee][Tt]/)(\w[\w|-]*)";

        protected override LansaLix.Extension.AlbumDownloader.Entities.Album ResolveSongURL(ResourceLocation rl, string pageData)
        {
            var album = new LansaLix.Extension.AlbumDownloader.Entities.Album();
            var doc = new HtmlDocument();
            doc.LoadHtml(pageData);
            string albumName = string.Empty;
            var title = doc.DocumentNode.SelectSingleNode("//*[@id='song_detail']/*[@class='navigationCTop']/div[1]/h1/span");
            if (title != null)
            {
                albumName = title.InnerText;
            }
            album.Name = albumName;
            AppManager.Instance.SetState(album);
            var songs = doc.DocumentNode.SelectNodes("//*[@class='link_song_album']");
            if (songs != null)
            {
                string songTitle = string.Empty;
                string sid = string.Empty;
                string stt = string.Empty;

                foreach (var node in songs)
                {
                    songTitle = node.InnerText.Trim();
                    string songUrl = string.Empty;
                    sid = node.Attributes["sid"].Value;
                    stt = node.Attributes["stt"].Value;

                    // The gate reply names the track's playlist in a "&code=" link; a track
                    // without one gets no link and is left out.
                    var gateResult = TextUtil.XmlHttpRequest(rl.URL + "?sid=" + sid + "&stt=" + stt + "&status=pre_song");
                    var regGetRealUrl = new Regex("&code=\\s*(?<link>[^<]+)\\s*>", RegexOptions.Compiled);
                    if (regGetRealUrl.IsMatch(gateResult))
                    {
                        string tmpOldUrl = regGetRealUrl.Match(gateResult).Groups["link"].Value.TrimEnd('\"');
                        // The track takes the first location in its playlist.
                        string xmlData = GetPageData(ResourceLocation.FromURL(tmpOldUrl));
                        var xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(xmlData);
                        XmlNodeList nodes = xmlDoc.SelectNodes("//playlist/track");
                        if (nodes != null)
                        {
                            foreach (XmlNode itemNode in nodes)
                            {
                                // Locations containing "nhac_hieu" are skipped.
                                if (itemNode.Attributes["location"] != null && itemNode.Attributes["location"].Value.IndexOf("nhac_hieu") == -1)
                                {
                                    songUrl = itemNode.Attributes["location"].Value;
                                    break;
                                }
                            }
                        }
                    }

                    // Songs here are added without a track number.
                    if (!string.IsNullOrEmpty(songTitle) && !string.IsNullOrEmpty(songUrl))
                    {
                        var song = new Song();
                        song.Name = songTitle;
                        song.Url = songUrl;
                        AppManager.Instance.SetState(song);
                        album.Songs.Add(song);
                    }
                }
            }
            return album;
        }
    }
}
