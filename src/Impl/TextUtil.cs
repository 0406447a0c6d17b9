/*
 * Static helpers used by the site downloaders: case-insensitive substring extraction, HTTP fetches
 * with cookies or an XMLHttpRequest header, and text shaping for songs and files. BuildSongName
 * forms the numbered display names the downloaders give songs. BuildFolder turns album, title and
 * singer into an unaccented relative path, with the extension taken from the song URL by
 * GetUrlExtension. Most network helpers swallow failures and return an empty result, so callers
 * test for "" rather than catching. DownloadString with a CookieCollection is the exception and
 * lets errors propagate.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Security;
using System.Web;
using System.Collections.Specialized;

namespace LansaLix.Extension.AlbumDownloader.Impl
{
	public class TextUtil
	{
		/// <summary>
		/// Finds Seq case-insensitively and returns the original-case text before it, so
		/// ("Song.MP3&amp;x=1", "&amp;") gives "Song.MP3". When Seq is absent, IndexOf gives -1,
		/// Substring throws, and the result is "".
		/// </summary>
		internal static string JustBefore(string Str, string Seq)
		{
			string text = Str;
			string result;
			try
			{
				Str = Str.ToLower();
				Seq = Seq.ToLower();
				result = text.Substring(0, Str.Length - (Str.Length - Str.IndexOf(Seq)));
			}
			catch (Exception)
			{
				result = "";
			}
			return result;
		}

		internal static string GetDomain(string URL)
		{
			return URL.Substring(0, URL.LastIndexOf("/"));
		}

		/// <summary>
		/// Starts two characters past the last slash, dropping the slash and the character after
		/// it, so x/ab.mp3 gives b.mp3. It then keeps only the part before any &amp;.
		/// </summary>
		internal static string GetFilename(string URL)
		{
			string text = URL.Substring(URL.LastIndexOf("/") + 2, URL.Length - URL.LastIndexOf("/") - 2);
			string result;
			if (text.IndexOf("&") != -1)
			{
				result = TextUtil.JustBefore(text, "&");
			}
			else
			{
				result = text;
			}
			return result;
		}

		/// <summary>
		/// Returns the original-case text between the first case-insensitive match of Seq and the
		/// next SeqEnd, or up to the end when SeqEnd is absent. Gives null when Seq is missing and
		/// "" on an exception. SeqEnd is not lowered, so it is searched as given in the lowered
		/// text: ("&lt;b&gt;Abc&lt;/b&gt;", "&lt;B&gt;", "&lt;") finds &lt;b&gt; at 0, starts at 3,
		/// finds &lt; at 6 and gives "Abc".
		/// </summary>
		internal static string JustAfter(string Str, string Seq, string SeqEnd)
		{
			string text = Str;
			string result;
			try
			{
				Str = Str.ToLower();
				Seq = Seq.ToLower();
				int start = Str.IndexOf(Seq);
				if (start < 0)
				{
					result = null;
				}
				else
				{
					start += Seq.Length;
					int end = Str.IndexOf(SeqEnd, start);
					int length;
					// An index of 0 cannot occur after start, so "> 0" acts as "found".
					if (end > 0)
					{
						length = end - start;
					}
					else
					{
						length = Str.Length - start;
					}
					result = text.Substring(start, length);
				}
			}
			catch (Exception)
			{
				result = "";
			}
			return result;
		}

		/// <summary>
		/// Uses the same search as the three-argument form but returns the whole rest of the string
		/// after Seq, so ("Title: X", "title: ") gives "X".
		/// </summary>
		internal static string JustAfter(string Str, string Seq)
		{
			string text = Str;
			string result;
			try
			{
				Str = Str.ToLower();
				Seq = Seq.ToLower();
				int start = Str.IndexOf(Seq);
				if (start < 0)
				{
					result = null;
				}
				else
				{
					start += Seq.Length;
					result = text.Substring(start, Str.Length - start);
				}
			}
			catch (Exception)
			{
				result = "";
			}
			return result;
		}

        /// <summary>
        /// Connect to server to received cookie values for request.
        /// </summary>
        /// <param name="urlLogin">Url request login.</param>
        /// <param name="method">Methods request.</param>
        /// <param name="postData">Parameters request.</param>
        public static CookieCollection GetCookies(string urlLogin, string method, string postData)
        {
            HttpWebRequest request;
            HttpWebResponse res;

            // The request gets a new empty CookieContainer, which collects the cookies the server
            // sets in its reply.
            request = (HttpWebRequest)WebRequest.Create(urlLogin);
            request.UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 6.1; en-GB; rv:1.9.1.8) Gecko/20100202 Firefox/3.5.8 GTBDFff GTB7.0";
            request.CookieContainer = new CookieContainer();
            request.Method = method;
            request.Accept = " text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8, */*";
            request.KeepAlive = true;
            request.ContentType = "application/x-www-form-urlencoded";

            CookieCollection cookies = new CookieCollection();
            if (cookies != null && cookies.Count > 0)
                request.CookieContainer.Add(cookies);

            if (!string.IsNullOrEmpty(postData))
            {
                try
                {
                    // The form body is encoded with code page 1252, and its byte count is set as
                    // ContentLength before the stream is written. A failure while writing is
                    // ignored and the request is still sent.
                    byte[] bytes = System.Text.Encoding.GetEncoding(1252).GetBytes(postData);
                    request.ContentLength = bytes.Length;

                    System.IO.Stream userInfo = request.GetRequestStream();
                    userInfo.Write(bytes, 0, bytes.Length);
                    userInfo.Close();
                }
                catch { }
            }

            res = null;
            try
            {
                // GetResponse throws on a failed request or an error status. That leaves res null,
                // and the method returns the collection unchanged.
                res = (HttpWebResponse)request.GetResponse();
            }
            catch { }

            if (res != null && res.StatusCode == HttpStatusCode.OK)
            {
                // Reads back the cookies the container stored for the request URI. Each one
                // replaces the value of a same-named cookie in the result or is added to it.
                res.Cookies = request.CookieContainer.GetCookies(request.RequestUri);
                if (res.Cookies.Count > 0)
                {
                    if (cookies == null)
                    {
                        cookies = res.Cookies;
                    }
                    else
                    {
                        foreach (Cookie c in res.Cookies)
                        {
                            bool found = false;
                            foreach (Cookie oldCookie in cookies)
                            {
                                if (oldCookie.Name == c.Name)
                                {
                                    oldCookie.Value = c.Value;
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                                cookies.Add(c);
                        }
                    }
                }
            }
            if (res != null)
            {
                res.Close();
            }
            return cookies;
        }

        /// <summary>
        /// Sends the given cookies with a browser-like user agent and returns the body. There is no
        /// catch, so a failed request throws, and a null cookies collection throws in the loop.
        /// </summary>
        public static string DownloadString(string url, CookieCollection cookies)
        {
            String result = "";
            HttpWebRequest request;

            request = (HttpWebRequest)WebRequest.Create(url);
            request.UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 6.1; en-GB; rv:1.9.1.8) Gecko/20100202 Firefox/3.5.8 GTBDFff GTB7.0";
            request.CookieContainer = new CookieContainer();
            foreach (Cookie c in cookies)
            {
                request.CookieContainer.Add(c);
            }
            request.Accept = " text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8, */*";
            request.KeepAlive = true;
            request.ContentType = "application/x-www-form-urlencoded";

            using (Stream data = request.GetResponse().GetResponseStream())
            using (TextReader tr = new StreamReader(data))
            {
                result = tr.ReadToEnd();
            }

            return result;
        }

        /// <summary>
        /// Load web sites with cookie.
        /// </summary>
        /// <param name="url">URL parse.</param>
        /// <param name="cookies">Cookie of request.</param>
        /// <returns></returns>
        public static string DownloadString(string url, String cookies)
        {
            String result = "";

            // The cookies string is sent as-is in the Cookie header, and gzip or deflate replies
            // are unpacked. Any failure returns "".
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
                request.Headers.Add("Cookie", cookies);
                request.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;

                using (StreamReader sr = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    result = sr.ReadToEnd();
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Produces an unaccented, file-name-safe form of Vietnamese text. Quotes and the
        /// characters \ / : * ? " &lt; &gt; | are removed, FormD splits each accented letter into
        /// its base letter and combining marks, and the marks are deleted. đ and Đ do not
        /// decompose, so they are mapped to d and D directly. Tình Yêu: Đẹp gives Tinh Yeu Dep, and
        /// null or empty input gives "".
        /// </summary>
        public static string ConvertTVCoDauSangKhongDau(string accented)
		{
            string output = "";

            if (!string.IsNullOrEmpty(accented))
            {
                accented = accented.Replace("\"", "");
                Regex regex = new Regex("\\p{IsCombiningDiacriticalMarks}");
                // HTML entities are decoded before the character filter, backslash included, so no
                // decoded entity brings back a removed character.
                string source = Regex.Replace(HttpUtility.HtmlDecode(accented), "[\\\\/:*?\"<>|]", "").Normalize(NormalizationForm.FormD);
                // Each run of three spaces becomes one space; shorter runs stay as they are.
                output = regex.Replace(source, string.Empty).Replace('đ', 'd').Replace('Đ', 'D').Replace("   ", " ").Trim();
            }
            
			return output;
		}

		public static string BuildLocalFolder(string albumName, string songTitle, string singer, string songUrl)
		{
			return string.Empty;
		}

        public static string BuildFolder(string albumName, string songTitle, string singer, string songUrl)
        {
            string extension = string.Empty;
            albumName = TextUtil.ConvertTVCoDauSangKhongDau(albumName);
            songTitle = TextUtil.ConvertTVCoDauSangKhongDau(songTitle);
            singer = TextUtil.ConvertTVCoDauSangKhongDau(singer);
            string singerPart = string.Empty;
            if (!string.IsNullOrEmpty(singer))
            {
                singerPart = " - " + singer;
            }
            extension = TextUtil.GetUrlExtension(songUrl);

            return string.Format("{0}\\{1}{2}{3}",
				albumName.Replace("\"", ""),
				songTitle,
				singerPart,
				extension);
        }

        /// <summary>
        /// Picks the extension by URL kind. A googlevideo.com URL uses the subtype of its mime
        /// query value, so video/webm gives .webm, or .mp4 when there is none. Other URLs use
        /// Path.GetExtension with any query cut off, so a.mp3?x=1 gives .mp3.
        /// </summary>
        public static string GetUrlExtension(string url)
        {
            string ext = string.Empty;

            NameValueCollection values = HttpUtility.ParseQueryString(url);
            var mime = values["mime"];

            if (url.IndexOf("googlevideo.com") != -1)
            {
                if (mime != null)
                    ext = "." + mime.Split('/')[1];
                else
                    ext = ".mp4";
            }
            else if (url.IndexOf("vgcode") != -1)
            {
                // Cuts at the query before taking the extension, so the query is not part of it.
                url = url.Split('?')[0];
                ext = Path.GetExtension(url);
            }
            else
            {
                ext = Path.GetExtension(url);
                if (ext.IndexOf("?") != -1)
                {
                    ext = ext.Substring(0, ext.IndexOf("?"));
                }
            }

            // Song is video
            if (ext.IndexOf(".com") != -1)
                ext = ".mp4";
            else if (string.IsNullOrEmpty(ext)) // Song is music
                ext = ".mp3";

            // By the checks above, a .com extension, as from a URL that ends in a host name,
            // becomes .mp4, and an empty extension becomes .mp3.
            return ext;
        }

        /// <summary>
        /// XML Http Request 
        /// </summary>
        public static string XmlHttpRequest(string urlString)
        {
            var responseFromServer = string.Empty;

            HttpWebRequest httpWReq = null;
            HttpWebResponse response = null;
            httpWReq = (HttpWebRequest)HttpWebRequest.Create(urlString);

            try
            {
                httpWReq.Method = "GET";
                httpWReq.ContentType ="text/html; encoding='utf-8'";
                httpWReq.Headers.Add("X-Requested-With", "XMLHttpRequest");
                response = (HttpWebResponse)httpWReq.GetResponse();

                // Only a 200 reply yields a body. GetResponse throws on error statuses, and any
                // exception leaves the result as "".
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    using (Stream dataStream = response.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(dataStream))
                        {
                            responseFromServer = sr.ReadToEnd();
                        }
                    }
                }

                response.Close();
            }
            catch
            {
            }
            finally
            {
                if (response != null)
                    response.Close();
                response = null;
                httpWReq = null;
            }

            return responseFromServer;
        }

        /// <summary>
        /// Slashes become hyphens so the name holds no slash, and &amp;amp; in the artist becomes "
        /// &amp; ". The parts are joined with " - ", led by the index when
        /// Settings.Default.IsAlbumNumber is set. (3, "A/B", "X&amp;amp;Y") gives "3 - A-B - X
        /// &amp; Y". An empty artist leaves a trailing " - ", and a null title or artist throws.
        /// </summary>
        public static string BuildSongName(int index, string title, string artist)
        {
            artist = artist.Replace("/", "-").Replace("&amp;", " & ").Trim();
            title = title.Replace("/", "-").Trim();
            string songName = string.Empty;

            if (LansaLix.Core.Settings.Default.IsAlbumNumber)
                songName = string.Join(" - ", index.ToString(), title, artist);
            else
                songName = string.Join(" - ", title, artist);
            return songName;
        }
    }
}
