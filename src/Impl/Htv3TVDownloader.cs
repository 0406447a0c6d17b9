/*
 * Turns an htv3tv.com show page into an Album of its episodes' video files. ResolveSongURL gets
 * the page text from BaseAlbumDownloader.GetSongs and reads the title and the episode links. It
 * then loads each episode page with GetPageData and takes the first video source on it. It reports
 * through AppManager.SetState in this order: a status text, the named album, each song, then an
 * empty string.
 */
using HtmlAgilityPack;
using LansaLix.Core;
using LansaLix.Core.Language;
using LansaLix.Core.UI;
using LansaLix.Extension.AlbumDownloader.Entities;

namespace LansaLix.Extension.AlbumDownloader.Impl
{
    /// <summary>
    /// Reads the show page's title as the album name and its episode list; each episode's page holds
    /// its video file.
    /// </summary>
    public class Htv3TVDownloader : BaseAlbumDownloader
    {
        public const string SiteName = "htv3tv.com";
        public const string UrlPattern = @"(?:[Hh][Tt][Vv][3][Tt][Vv]\.[Cc][Oo][Mm]/)(\w[\w|-]*)";

        protected override Album ResolveSongURL(ResourceLocation rl, string pageData)
        {
            var album = new Album();
            AppManager.Instance.SetState(Res_Vi.GetVideo);
            var doc = new HtmlDocument();
            doc.LoadHtml(pageData);
            var title = doc.DocumentNode.SelectSingleNode("//title");
            album.Name = title != null ? title.InnerText.Trim() : string.Empty;
            AppManager.Instance.SetState(album);

            var episodes = doc.DocumentNode.SelectNodes("//ul[@class='episodes']/li/a");
            if (episodes != null)
            {
                foreach (var episode in episodes)
                {
                    // Episode links may be relative to the show page.
                    var episodeUrl = new System.Uri(new System.Uri(rl.URL), episode.GetAttributeValue("href", string.Empty));
                    var episodeDoc = new HtmlDocument();
                    episodeDoc.LoadHtml(GetPageData(ResourceLocation.FromURL(episodeUrl.ToString())));
                    var video = episodeDoc.DocumentNode.SelectSingleNode("//video/source");
                    // An episode whose page has no video/source element adds no song, and that
                    // includes pages that failed to load. Song names are the link text, untrimmed
                    // and unnumbered.
                    if (video != null)
                    {
                        var song = new Song();
                        song.Name = episode.InnerText;
                        song.Url = video.GetAttributeValue("src", string.Empty);
                        AppManager.Instance.SetState(song);
                        album.Songs.Add(song);
                    }
                }
            }

            AppManager.Instance.SetState("");
            return album;
        }
    }
}
