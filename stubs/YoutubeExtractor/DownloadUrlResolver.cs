// Small working replacement for the YoutubeExtractor library, which no registry serves here, written
// from its one caller (YouTubeDownloader): it reads a watch page and lists the formats of its stream map.
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace YoutubeExtractor
{
    public enum VideoType
    {
        Unknown,
        Mp4
    }

    public class VideoInfo
    {
        public int Resolution { get; set; }
        public VideoType VideoType { get; set; }
        public string DownloadUrl { get; set; }
        public string Title { get; set; }
    }

    public static class DownloadUrlResolver
    {
        /// <summary>
        /// One VideoInfo for each entry of the page's "url_encoded_fmt_stream_map": a comma-separated
        /// list of url-encoded queries, each with url, type (its mime type) and quality (such as hd720).
        /// </summary>
        public static IEnumerable<VideoInfo> GetDownloadUrls(string videoUrl)
        {
            string page;
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                page = client.DownloadString(videoUrl);
            }
            string title = HttpUtility.HtmlDecode(Regex.Match(page, "<title>([^<]*)</title>").Groups[1].Value);
            string map = Regex.Match(page, "\"url_encoded_fmt_stream_map\":\\s*\"([^\"]*)\"").Groups[1].Value;
            var videos = new List<VideoInfo>();
            foreach (string entry in map.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                var values = HttpUtility.ParseQueryString(entry);
                string resolution = Regex.Match(values["quality"] ?? string.Empty, @"\d+").Value;
                videos.Add(new VideoInfo
                {
                    Resolution = resolution.Length > 0 ? int.Parse(resolution) : 0,
                    VideoType = (values["type"] ?? string.Empty).StartsWith("video/mp4") ? VideoType.Mp4 : VideoType.Unknown,
                    DownloadUrl = values["url"],
                    Title = title
                });
            }
            return videos;
        }
    }
}
