// Stand-in for the host program's window and controls (LansaLix.Core.UI and the DownloadManager
// extension), which are not here: only the members that the extension calls, and the main window
// laid out as AlbumDownloadExtension addresses it by index.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using LansaLix.Core.Extensions;
using LansaLix.Extension.DownloadManager.UI;

namespace LansaLix.Core.UI
{
    public class AppManager
    {
        private static readonly AppManager instance = new AppManager();

        public static AppManager Instance
        {
            get { return instance; }
        }

        public MainWindow Application { get; internal set; }

        /// <summary>
        /// Raised by SetState; the sender is the state.
        /// </summary>
        public event EventHandler StateChanged;

        public void SetState(object state)
        {
            var handler = StateChanged;
            if (handler != null)
                handler(state, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The host's main window, which is also the application object behind AppManager.
    /// </summary>
    public class MainWindow : Form
    {
        public MainWindow()
        {
            Text = "LansaLix";
            Size = new Size(800, 500);
            Extensions = new List<IExtension>();

            FileTooStripMenuItem = new ToolStripMenuItem("File");
            FileTooStripMenuItem.DropDownItems.Add("New Download", null, HostNewDownload);
            FileTooStripMenuItem.DropDownItems.Add(new ToolStripSeparator());
            FileTooStripMenuItem.DropDownItems.Add("Exit", null, (s, e) => Close());
            var tools = new ToolStripMenuItem("Tools");
            tools.DropDownItems.Add("Options");
            var help = new ToolStripMenuItem("Help");
            help.DropDownItems.Add("Update");
            help.DropDownItems.Add("About");
            MainMenuStrip = new MenuStrip();
            MainMenuStrip.Items.AddRange(new ToolStripItem[] { FileTooStripMenuItem, tools, help });

            MainToolStrip = new ToolStrip();
            foreach (var text in new[] { "New", "Save All", "-", "Start", "Start All", "Pause", "Pause All", "-", "Remove", "Remove All", "-", "Move Up", "Move Down" })
            {
                MainToolStrip.Items.Add(text == "-" ? (ToolStripItem)new ToolStripSeparator() : new ToolStripButton(text));
            }
            MainToolStrip.Items[0].Click += HostNewDownload;

            var downloadList = new DownloadList { Dock = DockStyle.Fill };
            downloadList.newDownloadToolStripMenuItem.Click += HostNewDownload;
            TabHome = new TabPage("Home");
            TabHome.Controls.Add(downloadList);
            var tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add(TabHome);

            Controls.Add(tabs);
            Controls.Add(MainToolStrip);
            Controls.Add(MainMenuStrip);
            AppManager.Instance.Application = this;
        }

        public Form MainForm
        {
            get { return this; }
        }

        public ToolStripMenuItem FileTooStripMenuItem { get; private set; }
        public ToolStrip MainToolStrip { get; private set; }
        public TabPage TabHome { get; private set; }
        public List<IExtension> Extensions { get; private set; }

        public IExtension GetExtensionByType(Type type)
        {
            return Extensions.FirstOrDefault(e => e.GetType() == type);
        }

        /// <summary>
        /// Stands in for the host's embedded browser running the music site's script: getPlaylistUrl
        /// and getSongUrl answer with the zingmp3.vn API address for the id; anything else with "".
        /// </summary>
        public string CallBrowserFunction(string script)
        {
            var match = Regex.Match(script, @"^get(Playlist|Song)Url\('([^']*)'\);$");
            if (!match.Success)
                return string.Empty;
            return match.Groups[1].Value == "Playlist"
                ? "http://zingmp3.vn/api/playlist/get-playlist-detail?id=" + match.Groups[2].Value
                : "http://zingmp3.vn/api/song/get-song-info?id=" + match.Groups[2].Value;
        }

        // The host's own New Download command, until an extension takes it over.
        private void HostNewDownload(object sender, EventArgs e)
        {
            Console.WriteLine("Host: New Download");
        }
    }

    public class WaitControl : Label
    {
    }

    public class DownloadFolder : UserControl
    {
        private readonly Label label = new Label { Dock = DockStyle.Top, Height = 16 };
        private readonly TextBox folder = new TextBox { Dock = DockStyle.Top };

        public DownloadFolder()
        {
            folder.Text = Settings.Default.DownloadFolder;
            Controls.Add(folder);
            Controls.Add(label);
        }

        public string LabelText
        {
            get { return label.Text; }
            set { label.Text = value; }
        }

        public string Folder
        {
            get { return folder.Text; }
        }
    }

    /// <summary>
    /// An address box, raising UrlChanged when its text changes, and an optional login.
    /// </summary>
    public class Location : UserControl
    {
        private readonly Label urlLabel = new Label { Location = new Point(0, 0), AutoSize = true };
        private readonly TextBox url = new TextBox { Location = new Point(0, 18), Width = 440 };
        private readonly CheckBox login = new CheckBox { Location = new Point(0, 46), Text = "Đăng nhập", Width = 90 };
        private readonly TextBox userName = new TextBox { Location = new Point(95, 46), Width = 150 };
        private readonly TextBox password = new TextBox { Location = new Point(255, 46), Width = 150, PasswordChar = '*' };

        public event EventHandler UrlChanged;

        public Location()
        {
            Controls.AddRange(new Control[] { urlLabel, url, login, userName, password });
            url.TextChanged += (s, e) =>
            {
                if (UrlChanged != null)
                    UrlChanged(this, e);
            };
        }

        public string UrlLabelTitle
        {
            get { return urlLabel.Text; }
            set { urlLabel.Text = value; }
        }

        public ResourceLocation ResourceLocation
        {
            get
            {
                var rl = ResourceLocation.FromURL(url.Text);
                rl.Authenticate = login.Checked;
                rl.Login = userName.Text;
                rl.Password = password.Text;
                return rl;
            }
            set
            {
                login.Checked = value.Authenticate;
                userName.Text = value.Login;
                password.Text = value.Password;
                url.Text = value.URL;
            }
        }
    }

    /// <summary>
    /// The shared icons of the file list; each folder state and extension gets a blank placeholder.
    /// </summary>
    public static class FileTypeImageList
    {
        private static readonly ImageList shared = new ImageList();

        public static ImageList GetSharedInstance()
        {
            return shared;
        }

        public static int GetImageIndexFromFolder(bool open)
        {
            return GetImageIndex(open ? "folder open" : "folder");
        }

        public static int GetImageIndexByExtention(string extension)
        {
            return GetImageIndex(extension.ToLowerInvariant());
        }

        private static int GetImageIndex(string key)
        {
            if (!shared.Images.ContainsKey(key))
                shared.Images.Add(key, new Bitmap(16, 16));
            return shared.Images.IndexOfKey(key);
        }
    }
}

namespace LansaLix.Extension.DownloadManager.UI
{
    public class DownloadList : UserControl
    {
        public ToolStripMenuItem newDownloadToolStripMenuItem = new ToolStripMenuItem("New Download");

        public DownloadList()
        {
            ContextMenuStrip = new ContextMenuStrip();
            ContextMenuStrip.Items.Add(newDownloadToolStripMenuItem);
        }

        // The host reads the list's saved columns here; the stand-in's list has none.
        public void LoadSettingsView()
        {
        }
    }
}

namespace LansaLix.Extension.DownloadManager.Controls
{
    public class CheckableTreeView : TreeView
    {
    }
}
