/*
 * Plain data holders for the downloaders' results. An Album carries a name, URL, singer and a list
 * of Song entries, and each Song is a display name plus a download URL.
 */
using System.Collections.Generic;
using LansaLix.Core;
using LansaLix.Extension.AlbumDownloader.Impl;

namespace LansaLix.Extension.AlbumDownloader.Entities
{
    public class Album
    {
        private string _name;
        private string _url;
        private string _singer;
        private List<Song> _songs;
        public string Name {
            get { return _name; }
            set { _name = value; }
        }
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
        public string Singer
        {
            get { return _singer; }
            set { _singer = value; }
        }
        public List<Song> Songs
        {
            get { return _songs; }
            set { _songs = value; }
        }
        /// <summary>
        /// Creating the list here lets callers use Songs.Add and AddRange at once. The setter can
        /// still replace it with null.
        /// </summary>
        public Album()
        {
            Songs = new List<Song>();
        }
    };
    public class Song
    {
        private string _name;
        private string _url;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }       
    }
}
