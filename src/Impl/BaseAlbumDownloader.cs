using System;
using System.IO;
using System.Net;
using LansaLix.Core;
using LansaLix.Core.UI;
using LansaLix.Extension.AlbumDownloader.Entities;

namespace LansaLix.Extension.AlbumDownloader.Impl
{
    /// <summary>
    /// The base of every site downloader: reads the page, then lets the site's ResolveSongURL make
    /// the album of it.
    /// </summary>
    public abstract class BaseAlbumDownloader
    {
        /// <summary>
        /// When reading or resolving the page throws, the form is told to give its controls back
        /// and the album is empty.
        /// </summary>
        public Album GetSongs(ResourceLocation rl)
        {
            try
            {
                return ResolveSongURL(rl, GetPageData(rl));
            }
            catch (Exception)
            {
                AppManager.Instance.SetState(new Song { Url = "ENABLE_CONTROL_NEW_FORM" });
                return new Album();
            }
        }

        /// <summary>
        /// Returns the page's text, sending the location's login when it asks for one; "" when the
        /// request fails.
        /// </summary>
        public string GetPageData(ResourceLocation rl)
        {
            try
            {
                var request = WebRequest.Create(rl.URL);
                if (rl.Authenticate)
                {
                    request.Credentials = new NetworkCredential(rl.Login, rl.Password);
                }
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Asks for the file's headers and hands back the open response stream; throws when the
        /// request fails. A HEAD request carries no body, so an unread stream holds no connection.
        /// </summary>
        protected void GetFileInfo(ResourceLocation rl, out Stream stream)
        {
            var request = WebRequest.Create(rl.URL);
            request.Method = "HEAD";
            stream = request.GetResponse().GetResponseStream();
        }

        protected abstract Album ResolveSongURL(ResourceLocation rl, string pageData);
    }
}
