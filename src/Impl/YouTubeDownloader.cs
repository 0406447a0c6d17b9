/*
 * Turns a YouTube watch URL into a one-song album. The album name is read from the page's title
 * meta tag. YoutubeExtractor's DownloadUrlResolver lists the video's formats, and the
 * highest-resolution MP4 is chosen from them. That format's title and download URL form the single
 * song, which is reported through SetState.
 */
using HtmlAgilityPack;
using LansaLix.Core.UI;
using System.Linq;
using System.Collections.Generic;
using LansaLix.Extension.AlbumDownloader.Entities;
using LansaLix.Core;
using YoutubeExtractor;
using System.IO;

namespace LansaLix.Extension.AlbumDownloader.Impl
{
    public class YouTubeDownloader : BaseAlbumDownloader
    {
        public const string SiteName = "You Tube";
        public const string UrlPattern = @"(?:[Yy][Oo][Uu][Tt][Uu][Bb][Ee]\.[Cc][Oo][Mm]/watch\?v=)(\w[\w|-]*)";
        #region IAlbumDownloader Members

        protected override Album ResolveSongURL(ResourceLocation rl, string pageData)
        {
            var album = new Album();
            string name = TextUtil.JustAfter(pageData, @"<meta name=""title"" content=""", @""">");
            album.Name = name;
            AppManager.Instance.SetState(album);
            IEnumerable<VideoInfo> videoInfos = DownloadUrlResolver.GetDownloadUrls(rl.URL);
            // Takes the highest resolution among the MP4 formats; Max throws when there is no MP4.
            int resolution = videoInfos.Where(y => y.VideoType == VideoType.Mp4).Max(y => y.Resolution);
            // When several MP4s share that resolution, First takes the earliest one listed.
            // GetFileInfo is then called on its download URL before the song is built.
            VideoInfo videoInfo = videoInfos.First(info => info.VideoType == VideoType.Mp4 &&
                                                            info.Resolution == resolution);
            Stream fi;
            this.GetFileInfo(ResourceLocation.FromURL(videoInfo.DownloadUrl), out fi);

            var song = new Song();
            song.Name = videoInfo.Title;
            song.Url = videoInfo.DownloadUrl;
            AppManager.Instance.SetState(song);
            album.Songs.Add(song);

            return album;
            
        }
        #endregion
    }
}
