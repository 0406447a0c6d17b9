/*
 * Turns Zing MP3 pages and the site's JSON endpoints into an Album of numbered Song entries,
 * reporting progress through AppManager.Instance.SetState. GetAlbum reads the album title from the
 * page and then fills songs from ListSongsV3. The other listers reach the same result by different
 * routes. ListSongsV1 follows a playlist URL found by regex in the page, and ListSongsV2 follows
 * the html5player element's data-xml attribute. ListSongs and Top100 gather song ids and resolve
 * each one through GetSong. GetSong asks the song-info API for a source URL and follows it to its
 * final address.
 */
using HtmlAgilityPack;
using Microsoft.JScript;
using Microsoft.JScript.Vsa;
using Newtonsoft.Json.Linq;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using LansaLix.Core;
using LansaLix.Core.HTML;
using LansaLix.Core.Language;
using LansaLix.Core.UI;
using LansaLix.Extension.AlbumDownloader.Entities;
namespace LansaLix.Extension.AlbumDownloader.Impl
{
    public class ZingDownloader : BaseAlbumDownloader
    {        
        public ZingDownloader()
            : base()
        {
           
        }

        public const string SiteName = "zingmp3.vn";
        /// <summary>
        /// Each letter of the host has its own upper/lower class, so any letter case matches. Group
        /// 1 captures the path segment after the slash, e.g. "ZingMp3.VN/album-x" captures
        /// "album-x".
        /// </summary>
        public const string UrlPattern = @"(?:[Zz][Ii][Nn][Gg][Mm][Pp][3]\.[Vv][Nn]/)(\w[\w|-]*)";

        protected override Album ResolveSongURL(ResourceLocation rl, string pageData)
        {
            return new Album();
        }

        /// <summary>
        /// The singer node is read into albumSinger, but only the name is stored on the album.
        /// State goes to the status string first, then to the album before songs are listed, and is
        /// reset to an empty string at the end.
        /// </summary>
        private Album GetAlbum(ResourceLocation rl, string pageData)
        {
            var album = new Album();
            AppManager.Instance.SetState(Res_Vi.GetSong);
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(pageData);
            string albumName = string.Empty;
            string albumSinger = string.Empty;
            HtmlNode albumNameNode = null;
            HtmlNode singerNode = null;
            
            albumNameNode = doc.DocumentNode.SelectSingleNode("//h1[@class='txt-primary']");
            singerNode = doc.DocumentNode.SelectSingleNode("//*[@itemprop='byArtist']/a");

            // A missing node leaves the name or singer as an empty string rather than null.
            if (albumNameNode != null)
            {
                albumName = albumNameNode.InnerText;
            }
            if (singerNode != null)
            {
                albumSinger = singerNode.InnerText;
            }
            album.Name = albumName;
            AppManager.Instance.SetState(album);
            if (rl.URL.IndexOf("/album/top100/") != -1)
            {
                var songs = ListSongsV3(rl.URL);
                album.Songs.AddRange(songs);
            }
            else
            {
                var songs = ListSongsV3(rl.URL);
                album.Songs.AddRange(songs);
            }
            AppManager.Instance.SetState("");
            return album;
        }
        /// <summary>
        /// Only the first regex match in the page is requested, with a fresh "s=&lt;guid&gt;;"
        /// string as TextUtil.DownloadString's second argument. Each entry of the returned "data"
        /// array becomes one song.
        /// </summary>
        private List<Song> ListSongsV1(string pageData)
        {
            List<Song> songs = new List<Song>();
            Regex geturl = new Regex("http://mp3\\.zing\\.vn/(.*)/get-source/playlist/[^\"]+");
            MatchCollection mc = geturl.Matches(pageData);
            if (mc.Count > 0)
            {
                string url_request = mc[0].Value;
                string enc = "s=" + Guid.NewGuid().ToString() + ";";
                JObject jParser = JObject.Parse(TextUtil.DownloadString(url_request, enc));
                if (jParser["data"] != null)
                {
                    JArray ja = JArray.Parse(jParser["data"].ToString());
                    if (ja.Count > 0)
                    {
                        for (int i = 0; i < ja.Count; i++)
                        {
                            string songName = ja[i]["name"].ToString();
                            string songSinger = ja[i]["artist"].ToString();
                            string songUrl = string.Empty;
                            JArray jsource = JArray.Parse((ja[i]["source_list"]).ToString());
                            if (jsource.Count > 0)
                            {
                                string s = string.Empty;
                                // When there are exactly two sources, the second is preferred
                                // unless it is empty. Any other non-zero count takes the first,
                                // and an empty list leaves the URL empty. For example, ["a","b"]
                                // gives "b", ["a",""] gives "a", and ["a","b","c"] gives "a".
                                if (jsource.Count == 2)
                                {
                                    s = jsource[1].ToString();
                                    if (string.IsNullOrEmpty(s))
                                    {
                                        s = jsource[0].ToString();
                                    }
                                }
                                else
                                {
                                    s = jsource[0].ToString();
                                }
                                songUrl = s;
                            }
                            Song song = new Song();
                            // Songs are numbered by their 1-based position in the JSON array.
                            string name = TextUtil.BuildSongName(i + 1, songName, songSinger);
                            song.Name = name;
                            song.Url = songUrl;
                            AppManager.Instance.SetState(song);
                            songs.Add(song);
                        }
                    }
                }
            }
            return songs;
        }
        /// <summary>
        /// The data-xml value is appended to the xhr base URL. Only each item's "128" source is
        /// used, and items without it are skipped.
        /// </summary>
        private List<Song> ListSongsV2(string pageData)
        {
            List<Song> songs = new List<Song>();
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(pageData);
            HtmlNode dataXmlMediaNode = doc.DocumentNode.SelectSingleNode("//*[@id='html5player']");
            if (dataXmlMediaNode != null)
            {
                HtmlAttribute attrUrl = dataXmlMediaNode.Attributes["data-xml"];
                if (attrUrl != null)
                {
                    string urlRquest = "http://mp3.zing.vn/xhr" + attrUrl.Value;
                    JToken list = JObject.Parse(GetPageData(ResourceLocation.FromURL(urlRquest)))["data"]["items"];
                    int order = 0;
                    foreach (var item in list)
                    {
                        string songName = item["name"].ToString();
                        var artists = item["artists"];
                        JToken urls = item["source"]["128"];
                        if (urls != null)
                        {
                            string strUrl = urls.ToString();
                            try
                            {
                                if (strUrl.StartsWith("//"))
                                {
                                    strUrl = "https:" + strUrl + "&filename=" + Guid.NewGuid().ToString() + ".mp3";
                                }
                                List<string> singer = new List<string>();
                                foreach (var at in artists)
                                {
                                    singer.Add(at["name"].ToString());
                                }
                                Song song = new Song();
                                // Artist names are joined with " - ", e.g. ["A","B"] gives "A -
                                // B".
                                string songSinger = string.Join(" - ", singer);
                                string name = TextUtil.BuildSongName(order + 1, songName, songSinger);
                                song.Name = name;
                                song.Url = strUrl;
                                AppManager.Instance.SetState(song);
                                songs.Add(song);
                                // order only advances after a song is added, so skipped or failed
                                // items leave no gaps in the numbering.
                                order++;
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                }
            }
            return songs;
        }
        private List<Song> ListSongsV3(string url)
        {
            List<Song> songs = new List<Song>();
            return songs;
        }
        /// <summary>
        /// The playlist list items are tried first, falling back to the topsong list. Each item's
        /// data-id goes to GetSong. A failed lookup is swallowed without advancing indexOrder.
        /// </summary>
        private List<Song> ListSongs(string pageData)
        {
            List<Song> songs = new List<Song>();
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(pageData);
            HtmlNodeCollection nodes = null;
            nodes = doc.DocumentNode.SelectNodes("//*[@class='playlist']/li");
            if (nodes == null)
            {
                nodes = doc.DocumentNode.SelectNodes("//*[@id='topsong']/ul/li");
            }
            if (nodes != null)
            {
                int indexOrder = 1;
                foreach (HtmlNode item in nodes)
                {
                    string dataid = item.Attributes["data-id"].Value;
                    try
                    {
                        Song song = GetSong(dataid, indexOrder.ToString());
                        songs.Add(song);
                        indexOrder++;
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            return songs;
        }
        /// <summary>
        /// The id is placed inside URL-encoded JSON (%22 is a double quote), so an id of 42 sends
        /// {"id":"42"}. Only the response's ResponseUri is read: it is the address finally reached
        /// after any redirects the request followed. The using block disposes the response.
        /// </summary>
        private Song GetSong(string dataid,string order)
        {
            Song song = new Song();
            string url = "http://api.mp3.zing.vn/api/mobile/song/getsonginfo?requestdata={%22id%22:%22" + dataid + "%22}";

            JObject json = JObject.Parse(GetPageData(ResourceLocation.FromURL(url)));
            // A missing 320 source reads as null and falls back to the 128 one.
            string url320 = (string)json["source"]["320"];
            if (string.IsNullOrEmpty(url320))
            {
                url320 = json["source"]["128"].ToString();
            }
            string songurl;
            using (var response = System.Net.WebRequest.Create(url320).GetResponse())
            {
                songurl = response.ResponseUri.ToString();
            }
            // An order of "3" and a title of "X" give "3 - X". An empty order gives the title
            // alone.
            Song s = new Song()
            {
                Name = string.IsNullOrEmpty(order) ? json["title"].ToString() : order + " - " + json["title"].ToString(),
                Url = songurl
            };
            return s;
        }
        /// <summary>
        /// The chart id is the last path segment up to its first dot, e.g. ".../Pop/ABC.html" gives
        /// "ABC". i takes the values 0, 20, 40, 60 and 80: five requests of 20 entries each, so up
        /// to 100 songs. Names use each entry's own "order" field. Unlike ListSongs, a GetSong
        /// failure here propagates to the caller.
        /// </summary>
        private List<Song> Top100(ResourceLocation rl)
        {
            List<Song> songs = new List<Song>();
            string[] arrUrl = rl.URL.Split('/');
            string id = arrUrl[arrUrl.Length - 1].Split('.')[0];
            for (int i = 0; i <= 80; i += 20)
            {
                string url = string.Format("http://mp3.zing.vn/xhr/song?op=get-top&start={0}&length=20&id={1}", i, id);
                JObject json = JObject.Parse(GetPageData(ResourceLocation.FromURL(url)));
                string s = json["data"].ToString();
                JArray ja = JArray.Parse(s);
                foreach (var item in ja)
                {
                    string dataid = item["id"].ToString();
                    string indexOrder = item["order"].ToString();
                    Song song = GetSong(dataid, indexOrder);                    
                    songs.Add(song);
                }
            }
            return songs;
        }
    }
}
