// Stand-in for the host program's core (LansaLix.Core), which is not here: only the members that the
// extension calls. It queues no real download: DownloadManager prints what it is given.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Xml.Serialization;

namespace LansaLix.Core
{
    public class ResourceLocation
    {
        public string URL { get; set; }
        public bool Authenticate { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public Type ProtocolProviderType { get; private set; }

        public static ResourceLocation FromURL(string url)
        {
            return new ResourceLocation { URL = url };
        }

        /// <summary>
        /// http and https addresses get the HTTP provider, ftp the FTP one; anything else none.
        /// </summary>
        public void BindProtocolProviderType()
        {
            Uri uri;
            ProtocolProviderType = null;
            if (Uri.TryCreate(URL, UriKind.Absolute, out uri))
            {
                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    ProtocolProviderType = typeof(HttpWebRequest);
                else if (uri.Scheme == Uri.UriSchemeFtp)
                    ProtocolProviderType = typeof(FtpWebRequest);
            }
        }
    }

    public class DownloadManager
    {
        private static readonly DownloadManager instance = new DownloadManager();

        public static DownloadManager Instance
        {
            get { return instance; }
        }

        public Downloader Add(ResourceLocation rl, ResourceLocation[] mirrors, string localFile, int segments, bool autoStart)
        {
            Console.WriteLine("Queued: {0} -> {1}", rl.URL, localFile);
            return new Downloader(localFile);
        }
    }

    public class Downloader
    {
        private readonly string localFile;

        public Downloader(string localFile)
        {
            this.localFile = localFile;
        }

        public void Start()
        {
            Console.WriteLine("Started: {0}", localFile);
        }
    }

    /// <summary>
    /// The host's user settings. Save keeps them in a file beside the program's config file, where
    /// the program's appSettings may give IDMPath.
    /// </summary>
    public class Settings
    {
        private static readonly string file = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile + ".settings.xml";
        private static readonly Settings defaultInstance = Load();

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        public bool IsAlbumNumber { get; set; } = true;
        public bool IsLogin { get; set; }
        public string UserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string DownloadFolder { get; set; } = "Downloads";
        public string IDMPath { get; set; } = ConfigurationManager.AppSettings["IDMPath"] ?? string.Empty;

        public void Save()
        {
            using (var stream = File.Create(file))
            {
                new XmlSerializer(typeof(Settings)).Serialize(stream, this);
            }
        }

        private static Settings Load()
        {
            if (!File.Exists(file))
                return new Settings();
            using (var stream = File.OpenRead(file))
            {
                return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
            }
        }
    }
}

namespace LansaLix.Core.Common
{
    public static class PathHelper
    {
        public static string GetWithBackslash(string path)
        {
            return path.EndsWith("\\") ? path : path + "\\";
        }
    }
}

namespace LansaLix.Core.Extensions
{
    public interface IExtension
    {
        string Name { get; }
        IUIExtension UIExtension { get; }
    }

    public interface IInitializable
    {
        void Init();
    }

    public interface IUIExtension
    {
    }
}

namespace LansaLix.Core.HTML
{
    // The extension names this namespace in a using line and calls nothing in it.
    internal static class NamespaceHolder
    {
    }
}

namespace LansaLix.Core.Language
{
    public static class Res_Vi
    {
        public const string Menu_File = "Tệp";
        public const string New_Download = "Tải mới";
        public const string Menu_Exit = "Thoát";
        public const string Menu_Tool = "Công cụ";
        public const string Menu_Options = "Tùy chọn";
        public const string Menu_Help = "Trợ giúp";
        public const string Update = "Cập nhật";
        public const string Menu_About = "Giới thiệu";
        public const string Start = "Bắt đầu";
        public const string Pause = "Tạm dừng";
        public const string PauseAll = "Tạm dừng tất cả";
        public const string Remove = "Xóa";
        public const string RemoveAll = "Xóa tất cả";
        public const string MoveUp = "Lên";
        public const string MoveDown = "Xuống";
        public const string GetVideo = "Đang lấy video...";
        public const string GetSong = "Đang lấy bài hát...";
        public const string SaveTo = "Lưu vào:";
        public const string StartNow = "Tải ngay";
        public const string Waiting = "Đang đọc trang...";
        public const string CheckUncheckAll = "Chọn/Bỏ chọn tất cả";
        public const string Ok = "Đồng ý";
        public const string Invalid_Url = "Địa chỉ không hợp lệ.";
        public const string UnknowError = "Đã có lỗi không xác định.";
    }
}
