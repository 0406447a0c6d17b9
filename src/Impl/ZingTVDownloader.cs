/*
 * Builds an Album of episode videos from a Zing TV page. The album is named after the page title,
 * and the player node's series and media ids are used to fetch the series' episode list. Each
 * listed episode page is then downloaded, its title is taken, and its first media link is
 * rewritten into a video URL. Progress goes through AppManager.Instance.SetState, which ends
 * cleared to an empty string.
 */
using HtmlAgilityPack;
using System;
using System.Text.RegularExpressions;
using LansaLix.Core;
using LansaLix.Core.Language;
using LansaLix.Core.UI;
using LansaLix.Extension.AlbumDownloader.Entities;

namespace LansaLix.Extension.AlbumDownloader.Impl
{
    public class ZingTVDownloader : BaseAlbumDownloader
    {
        public const string SiteName = "tv.zing.vn";
        /// <summary>
        /// Matches the host in any letter case. Group 1 captures the path segment after the slash.
        /// </summary>
        public const string UrlPattern = @"(?:[Tt][Vv]\.[Zz][Ii][Nn][Gg]\.[Vv][Nn]/)(\w[\w|-]*)";

        protected override Album ResolveSongURL(ResourceLocation rl, string pageData)
        {
            var album = new Album();
            AppManager.Instance.SetState(Res_Vi.GetVideo);

            HtmlDocument html = new HtmlDocument();
            html.LoadHtml(pageData);
            album.Name = GetVideoTitle(pageData);
            AppManager.Instance.SetState(album);

            var nodePlayer = html.DocumentNode.SelectSingleNode("//*[@id='_playSuggest']");
            if (nodePlayer != null)
            {
                var seriesId = nodePlayer.Attributes["seriesid"].Value;
                var mediaId = nodePlayer.Attributes["mediaid"].Value;

                var url = string.Format(@"http://tv.zing.vn/xhr/video/get-video-of-series?seriesId={0}&mediaId={1}&itemPerPage=6&type=media", seriesId, mediaId);

                // Every "(" and ")" is removed before parsing, so a response wrapped as "({...})"
                // parses as "{...}".
                var data = Newtonsoft.Json.Linq.JObject.Parse(GetPageData(ResourceLocation.FromURL(url)).Replace("(", "").Replace(")", ""));
                if (data != null)
                {
                    var markup = data["html"].ToString();
                    // The same HtmlDocument is reloaded with the returned markup, which replaces
                    // the original page.
                    html.LoadHtml(markup);
                    var nodeLinks = html.DocumentNode.SelectNodes("//*[@id='_page_suggest_play']/div/div/a");
                    if (nodeLinks != null)
                    {
                        foreach (var link in nodeLinks)
                        {
                            var urlRequest = "http://tv.zing.vn" + link.Attributes["href"].Value;
                            var markup2 = GetPageData(ResourceLocation.FromURL(urlRequest));
                            var title = GetVideoTitle(markup2);


                            // Group 1 is the text between "zingtv-video-" and the next ".zadn.vn"
                            // (the unescaped dots match any character). Group 2 is the rest up to
                            // the first double quote.
                            Regex getUrl = new Regex(@"http://zingtv-video-(.+?).zadn.vn(.+?)""");
                            // An episode page without a media link, or one that failed to load, is
                            // skipped.
                            if (!getUrl.IsMatch(markup2))
                            {
                                continue;
                            }
                            string videoUrl = string.Format("http://{0}.tv.zdn.vn{1}", getUrl.Match(markup2).Result("$1"), getUrl.Match(markup2).Result("$2"));
                            Song s = new Song();
                            s.Name = title;
                            s.Url = videoUrl;
                            AppManager.Instance.SetState(s);
                            album.Songs.Add(s);
                        }

                    }
                }
            }
            AppManager.Instance.SetState("");
            return album;
        }        
        /// <summary>
        /// Returns the head title text up to its first "|", e.g. "Ep 1 | Site" gives "Ep 1 " with
        /// the trailing space kept. Empty input or a page with no title gives "".
        /// </summary>
        private string GetVideoTitle(string html)
        {
            string s = string.Empty;
            if (!string.IsNullOrEmpty(html))
            {
                var doc = new HtmlAgilityPack.HtmlDocument();
                doc.LoadHtml(html);
                var node = doc.DocumentNode.SelectSingleNode("//head/title");
                if (node != null)
                {
                    s = node.InnerText;
                    if (s.IndexOf("|") != -1)
                    {
                        s = s.Substring(0, s.IndexOf("|"));
                    }
                }
            }
            return s == null ? "" : s;
        }
    }
}
