// The start: does the host program's part. It makes the host stand-in's main window, puts the
// Album Downloader extension among its extensions, calls Init() and runs the window.
using System;
using System.Windows.Forms;
using LansaLix.Core.UI;
using LansaLix.Extension.AlbumDownloader;

namespace Host
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var window = new MainWindow();
            var extension = new AlbumDownloadExtension();
            window.Extensions.Add(extension);
            extension.Init();
            Application.Run(window);
        }
    }
}
