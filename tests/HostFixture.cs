using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using LansaLix.Core.UI;
using LansaLix.Extension.AlbumDownloader;
using Sites;
using Xunit;

namespace AlbumDownloader.Tests
{
    /// <summary>
    /// The program as the start joins it: the host stand-in's window with the extension loaded and
    /// initialised, and every web request going through the site stand-in.
    /// </summary>
    public class HostFixture : IDisposable
    {
        public readonly MainWindow Window = new MainWindow();
        public readonly AlbumDownloadExtension Extension = new AlbumDownloadExtension();
        private readonly SiteServer sites = new SiteServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pages"), 0);

        public HostFixture()
        {
            Window.Extensions.Add(Extension);
            Extension.Init();
            sites.Start();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", sites.Port);
        }

        public void Dispose()
        {
            sites.Stop();
            Window.Dispose();
        }
    }

    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }

    public static class Ui
    {
        /// <summary>
        /// What the action writes on the console.
        /// </summary>
        public static string Console(Action action)
        {
            var output = new StringWriter();
            var console = System.Console.Out;
            System.Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                System.Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// Runs the action, closing each message box it shows; returns their texts.
        /// </summary>
        public static string[] ClosingMessageBoxes(Action action)
        {
            var texts = new System.Collections.Generic.List<string>();
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.Close();
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }
            return texts.ToArray();
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Pumps messages until the condition holds or ten seconds pass.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return condition();
        }
    }
}
