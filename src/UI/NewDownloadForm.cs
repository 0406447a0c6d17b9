/*
 * Lets the user enter an album address, shows the album's songs in a checkable tree, and hands the
 * checked songs either to the core download manager or to an external IDM executable. A new
 * address clears the recorded song list and then loads songs one of two ways: addresses matching
 * ZingDownloader.UrlPattern are read on the UI thread through browser script calls and JSON pages,
 * and any other address is read on a background thread by the handler type's GetSongs. Songs and
 * album names arrive as senders of AppManager.Instance.StateChanged, and Instance_StateChanged
 * places them on the tree. DisplaySongOnTree records each song in songs while isFirst holds, so
 * the type filter can later rebuild the tree and prune it. While the background reader runs, OK
 * shows the pause text, and pressing it stops the thread.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;

using LansaLix.Core;
using LansaLix.Core.Common;
using LansaLix.Core.UI;

using LansaLix.Extension.AlbumDownloader.Entities;
using LansaLix.Extension.AlbumDownloader.Impl;
using System.IO;
using LansaLix.Extension.DownloadManager.Controls;
using System.Linq;
using LansaLix.Extension.DownloadManager.UI;
using System.Drawing;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace LansaLix.Extension.AlbumDownloader.UI
{
    public class NewDownloadForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Set by LoadSongs from the address; its Type is instantiated on the reader thread.
        /// </summary>
        private AlbumDownloadHandler handler;
        private AlbumDownloadExtension extension;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private LansaLix.Core.UI.WaitControl waitControl1;
        private System.ComponentModel.BackgroundWorker backgroundWorkerRetriveZIPInformation;
        private System.Windows.Forms.Button btnSendIDM;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.CheckBox chkCheckAll;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private LansaLix.Extension.DownloadManager.Controls.CheckableTreeView checkableTreeView1;
        private LansaLix.Core.UI.DownloadFolder folderBrowser1;
        private System.Windows.Forms.CheckBox chkStartNow;
        private LansaLix.Core.UI.Location locationMain;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.ComboBox cmbType;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Every song shown for the current address, in arrival order; cmbType_SelectedIndexChanged
        /// rebuilds the tree from this list before filtering.
        /// </summary>
        private System.Collections.Generic.List<Song> songs = new System.Collections.Generic.List<Song>();
        /// <summary>
        /// True while songs is still collecting; the type filter sets it false so that redrawing
        /// from songs does not append the same entries again.
        /// </summary>
        private bool isFirst = true;
        public NewDownloadForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Album and Song objects published as state arrive here; the subscription is removed
            // again in Dispose.
            AppManager.Instance.StateChanged += new System.EventHandler(this.Instance_StateChanged);
            extension = (AlbumDownloadExtension)AppManager.Instance.Application.GetExtensionByType(typeof(AlbumDownloadExtension));
            locationMain.UrlChanged += new System.EventHandler(this.locationMain_UrlChanged);
            this.Text = LansaLix.Core.Language.Res_Vi.New_Download;
            tabPage1.Text = LansaLix.Core.Language.Res_Vi.Menu_About;
            folderBrowser1.LabelText = LansaLix.Core.Language.Res_Vi.SaveTo;
            chkStartNow.Text = LansaLix.Core.Language.Res_Vi.StartNow;
            this.waitControl1.Text = LansaLix.Core.Language.Res_Vi.Waiting;
            this.chkCheckAll.Text = LansaLix.Core.Language.Res_Vi.CheckUncheckAll;
            this.checkableTreeView1.ImageList = FileTypeImageList.GetSharedInstance();
            // Turns off the WinForms check on cross-thread control access for this form, so
            // control properties set from the reader thread's callbacks do not raise the
            // framework's cross-thread exception.
            CheckForIllegalCrossThreadCalls = false;
            // Raises cmbType_SelectedIndexChanged once; songs is still empty and index 0 is the
            // unfiltered item, so the tree is left unchanged.
            cmbType.SelectedIndex = 0;
        }

        /// <summary>
        /// Dispatches on the sender's runtime type: an Album only renames the tree, and a Song is
        /// either a control signal or a song to show.
        /// </summary>
        private void Instance_StateChanged(object sender, EventArgs e)
        {
            if (sender != null)
            {
                Album album = sender as Album;
                Song item = sender as Song;
                if (album != null)
                {
                    // The tree's Tag holds the album name that AddDownloads and btnSendIDM_Click
                    // later read as the folder name, optionally in the form "folder|sub".
                    checkableTreeView1.Tag = album.Name;
                }
                if (item != null)
                {
                    // A Song whose Url equals this marker carries no song; it only re-enables the
                    // form's controls.
                    if (item.Url == "ENABLE_CONTROL_NEW_FORM")
                    {
                        DisableEnableControl(true);
                    }
                    else
                    {
                        DisplaySongOnTree(item);
                    }
                }
            }
        }

        /// <summary>
        /// Runs whenever the address control reports a change, so every edit restarts the load for
        /// the new address.
        /// </summary>
        void locationMain_UrlChanged(object sender, EventArgs e)
        {
            try
            {
                // A new address starts a new list of songs for the type filter.
                songs.Clear();
                // Resetting isFirst lets DisplaySongOnTree record the songs of the new address.
                isFirst = true;
                string url = DownloadLocation.URL;
                // The Zing path runs synchronously on the UI thread, so the form does not respond
                // until it returns; other addresses load on the reader thread.
                if (LoadZing(url))
                {
                    LoadZingSongs(url);
                }
                else
                {
                    LoadSongs();
                }
            }
            catch (System.Exception ex)
            {
                // Any failure while loading is shown as its raw message, and the form stays open.
                MessageBox.Show(ex.Message);
            }
        }

        public LansaLix.Core.ResourceLocation DownloadLocation
        {
            get { return locationMain.ResourceLocation; }
            set { locationMain.ResourceLocation = value; }
        }
        public LansaLix.Core.ResourceLocation[] Mirrors
        {
            get
            {
                return new LansaLix.Core.ResourceLocation[0];
            }
        }
        /// <summary>
        /// PathHelper.GetWithBackslash is applied to the chosen folder, and AddDownloads appends
        /// the built file part to it by plain concatenation.
        /// </summary>
        public string LocalFile
        {
            get { return PathHelper.GetWithBackslash(folderBrowser1.Folder); }
        }
        public bool StartNow
        {
            get { return chkStartNow.Checked; }
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The button text doubles as the state flag: LoadSongs sets it to the pause text
                // while the reader thread runs, so a press then stops loading instead of queuing
                // downloads.
                if (btnOK.Text == Core.Language.Res_Vi.Pause)
                {
                    btnOK.Text = Core.Language.Res_Vi.Ok;
                    DisableEnableControl(true);
                    // Aborts the reader if it is alive; songs already placed on the tree stay
                    // there and can still be queued.
                    ReleaseThread();
                }
                else
                {
                    // Validate download location
                    LansaLix.Core.ResourceLocation source;

                    source = this.DownloadLocation;
                    // Either the source or the mirrors have an invalid URL
                    source.BindProtocolProviderType();
                    if (source.ProtocolProviderType == null)
                    {
                        System.Windows.Forms.MessageBox.Show(
                            LansaLix.Core.Language.Res_Vi.Invalid_Url, AppManager.Instance.Application.MainForm.Text, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        // Resetting DialogResult to None keeps a modal dialog open after the error
                        // message.
                        this.DialogResult = System.Windows.Forms.DialogResult.None;
                        return;
                    }
                    // The same mirror array is passed to DownloadManager.Instance.Add for every
                    // queued song.
                    LansaLix.Core.ResourceLocation[] mirrors = this.Mirrors;
                    if (mirrors != null && mirrors.Length > 0)
                    {
                        foreach (LansaLix.Core.ResourceLocation url in mirrors)
                        {
                            url.BindProtocolProviderType();
                            if (url.ProtocolProviderType == null)
                            {
                                System.Windows.Forms.MessageBox.Show(
                                    LansaLix.Core.Language.Res_Vi.Invalid_Url, AppManager.Instance.Application.MainForm.Text, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                this.DialogResult = System.Windows.Forms.DialogResult.None;
                                return;
                            }
                        }
                    }

                    // Throws if the tree's Tag was never set, because no album state arrived; the
                    // catch below then reports an unknown error and keeps the form open.
                    AddDownloads(checkableTreeView1.Tag.ToString(), checkableTreeView1.Nodes, mirrors);
                    // Save Login Information
                    if (source.Authenticate)
                    {
                        Settings.Default.IsLogin = source.Authenticate;
                        Settings.Default.UserName = source.Login;
                        Settings.Default.Password = source.Password;
                        Settings.Default.Save();
                    }
                    else
                    {
                        Settings.Default.IsLogin = false;
                        Settings.Default.UserName = string.Empty;
                        Settings.Default.Password = string.Empty;
                        Settings.Default.Save();
                    }
                    SaveFolderLocation();
                    // Closing happens only after every checked song has been queued and the
                    // settings have been saved; an exception before this point leaves the form
                    // open.
                    this.Close();
                }
            }
            catch (System.Exception)
            {
                this.DialogResult = System.Windows.Forms.DialogResult.None;
                System.Windows.Forms.MessageBox.Show(
                    LansaLix.Core.Language.Res_Vi.UnknowError, AppManager.Instance.Application.MainForm.Text, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Queues one download per checked song node, including song nodes nested under folder
        /// nodes; unchecked songs and folder nodes are skipped.
        /// </summary>
        private void AddDownloads(string albumName, System.Windows.Forms.TreeNodeCollection nodes, LansaLix.Core.ResourceLocation[] mirrors)
        {
            // Songs inside folder nodes are queued too; a folder node holds no song itself.
            List<TreeNode> songNodes = SongNodes(nodes);
            for (int i = 0; i < songNodes.Count; i++)
            {
                if (songNodes[i].Checked)
                {
                    Song song = (Song)songNodes[i].Tag;
                    LansaLix.Core.ResourceLocation url = LansaLix.Core.ResourceLocation.FromURL(song.Url);
                    string folderName = albumName;
                    string subName = string.Empty;
                    // An album name "Best Of|Disc 1" gives folderName "Best Of" and subName "Disc
                    // 1"; a name without '|' keeps subName empty. Any parts after a second '|' are
                    // ignored.
                    if (albumName.IndexOf("|") != -1)
                    {
                        string[] temp = albumName.Split('|');
                        folderName = temp[0];
                        subName = temp[1];
                    }
                    // TextUtil.BuildFolder turns the folder, song name, sub-name and URL into the
                    // path part that follows LocalFile.
                    string saveOption = TextUtil.BuildFolder(folderName, song.Name, subName, song.Url);
                    
                    // set local file
                    string fullFilePath = this.LocalFile + saveOption;
                    // Passes 1 as the fourth argument to DownloadManager.Instance.Add; when
                    // StartNow is set, the returned downloader is started right away.
                    LansaLix.Core.Downloader downloader = LansaLix.Core.DownloadManager.Instance.Add(url, mirrors, fullFilePath, 1, StartNow);

                    if (StartNow)
                        downloader.Start();
                }
            }
        }

        /// <summary>
        /// The song nodes of the tree in tree order, those inside folder nodes included.
        /// </summary>
        private static List<TreeNode> SongNodes(TreeNodeCollection nodes)
        {
            List<TreeNode> songNodes = new List<TreeNode>();
            foreach (TreeNode node in nodes)
            {
                if (node.Tag is Song)
                    songNodes.Add(node);
                else
                    songNodes.AddRange(SongNodes(node.Nodes));
            }
            return songNodes;
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Resolves the folder part of a song's slash-separated name and returns the deepest folder
        /// node, creating missing ones. For "CD1/Track.mp3", displayName is "Track.mp3" and the
        /// result is the top-level "CD1" node. A name without '/' gives a null node, which means
        /// the song goes at the root.
        /// </summary>
        private TreeNode GetNodeFromPath(string path, out string displayName)
        {
            string[] arrPaths = path.Split('/');

            //if path is null or "", then return null
            if (arrPaths.Length == 0)
            {
                displayName = null;
                return null;
            }
            //if there are nodes within this path, then add them to the level
            TreeNode node = null;
            TreeNodeCollection nodes = checkableTreeView1.Nodes;

            displayName = arrPaths[arrPaths.Length - 1];
            // The last segment is the song's own name, so only the segments before it are matched
            // or created as folders.
            for (int i = 0; i < arrPaths.Length - 1; i++)
            {
                TreeNode childNode = null;
                for (int ite = 0; ite < nodes.Count; ite++)
                {
                    // Folder names match case-insensitively, so "cd1" and "CD1" share one node;
                    // the first match in the current level wins.
                    if (string.Equals(nodes[ite].Text, arrPaths[i],
                                               StringComparison.OrdinalIgnoreCase))
                    {
                        childNode = nodes[ite];
                        break;
                    }
                }
                //if no node was found
                if (childNode == null)
                {
                    node = new TreeNode(arrPaths[i]);
                    node.ImageIndex = FileTypeImageList.GetImageIndexFromFolder(false);
                    node.SelectedImageIndex = FileTypeImageList.GetImageIndexFromFolder(true);
                    // The new folder is attached on the UI thread before its Nodes collection is
                    // used as the next level.
                    this.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                    {
                        nodes.Add(node);
                    }));
                }
                else
                {
                    node = childNode;
                }
                nodes = node.Nodes;
            }

            return node;
        }

        /// <summary>
        /// The only background loader; LoadSongs and ReleaseThread both replace or stop it, so at
        /// most one reader runs.
        /// </summary>
        System.Threading.Thread readerThread;
        /// <summary>
        /// Called before each new load, on pause and on closing; it also hides the wait indicator
        /// even when no thread was running.
        /// </summary>
        private void ReleaseThread()
        {
            if (readerThread != null)
            {
                if (readerThread.IsAlive)
                {
                    // Thread.Abort raises ThreadAbortException inside the reader, so its
                    // BeginInvoke completion block does not run; the caller restores the buttons
                    // itself.
                    readerThread.Abort();
                    readerThread = null;
                }
            }
            waitControl1.Visible = false;
        }

        private void LoadSongs()
        {
            checkableTreeView1.Nodes.Clear();
            btnOK.Text = Core.Language.Res_Vi.Pause;

            LansaLix.Core.ResourceLocation rl = this.DownloadLocation;
            // Credentials saved by an earlier OK are applied to the new address before its handler
            // reads it.
            if (Settings.Default.IsLogin)
            {
                rl.Authenticate = Settings.Default.IsLogin;
                rl.Login = Settings.Default.UserName;
                rl.Password = Settings.Default.Password;
            }
            ReleaseThread();

            // No matching handler leaves the tree empty and disables OK, so nothing can be queued
            // for this address.
            handler = extension.GetHandlerByURL(rl.URL);
            if (handler == null)
            {
                btnOK.Enabled = false;
                return;
            }
            else
                btnOK.Enabled = true;
            chkCheckAll.Checked = false;
            // Only the Type crosses to the thread; the downloader instance is created there with
            // Activator, so it needs a public parameterless constructor.
            Type type = handler.Type;
            // Start reader & waiting thread
            readerThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart((state) =>
            {
                object[] objects = (object[])state;
                LansaLix.Core.ResourceLocation rl2 = (LansaLix.Core.ResourceLocation)objects[0];
                BaseAlbumDownloader albumDownloader = (BaseAlbumDownloader)Activator.CreateInstance((Type)objects[1]);
                // GetSongs is expected to publish what it finds; this thread adds nothing to the
                // tree itself.
                albumDownloader.GetSongs(rl2);
                // After done
                this.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
                {
                    waitControl1.Visible = false;
                    DisableEnableControl(true);
                    btnOK.Text = LansaLix.Core.Language.Res_Vi.Ok;
                    locationMain.Focus();
                }));
            }));

            waitControl1.Visible = true;
            DisableEnableControl(false);
            // OK stays pressable as the pause button while the reader runs.
            btnOK.Enabled = true;
            // The address and handler type travel as an object array and are unpacked by index
            // inside the thread.
            readerThread.Start(new object[] { rl, type });
        }

        /// <summary>
        /// Clears the tree and adds every song of the album through DisplaySongOnTree; a null or
        /// empty album leaves the tree empty and its Tag unchanged.
        /// </summary>
        private void DisplayOnTree(Album album)
        {
            checkableTreeView1.ImageList = FileTypeImageList.GetSharedInstance();
            checkableTreeView1.Nodes.Clear();

            if (album != null && album.Songs.Count > 0)
            {
                checkableTreeView1.Tag = album.Name;
                foreach (LansaLix.Extension.AlbumDownloader.Entities.Song item in album.Songs)
                {
                    DisplaySongOnTree(item);
                }
            }
        }
        /// <summary>
        /// Called both from the reader thread (through state events) and from the UI thread;
        /// InvokeRequired decides whether the node is added through Invoke or directly.
        /// </summary>
        private void DisplaySongOnTree(LansaLix.Extension.AlbumDownloader.Entities.Song item)
        {
            TreeNode newNd;
            TreeNode parentNd;
            if (item != null)
            {
                // Songs are recorded until the filter first redraws the tree from this list; isFirst
                // is then false, so entries are not added twice. A new address records again.
                if(isFirst==true)
                {
                    songs.Add(item);
                }
                string name;
                // GetNodeFromPath may create the folder nodes before the song node exists, so a
                // folder can be left on the tree if the song node is later skipped as a duplicate.
                parentNd = GetNodeFromPath(item.Name, out name);
                string fileExtension = string.Empty;
                fileExtension = TextUtil.GetUrlExtension(item.Url);
                
                newNd = new TreeNode(name);
                newNd.Tag = item;
                // The icon comes from the URL's extension, not from the displayed name.
                newNd.ImageIndex = FileTypeImageList.GetImageIndexByExtention(fileExtension);
                newNd.SelectedImageIndex = newNd.ImageIndex;
                if (parentNd == null)
                {
                    if (this.checkableTreeView1.InvokeRequired)
                    {
                        this.checkableTreeView1.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                        {
                            // The duplicate test compares song URLs among top-level nodes only,
                            // and only on this Invoke path; the UI-thread path and songs inside
                            // folders are added without it.
                            if (this.checkableTreeView1.Nodes.Count > 0)
                            {
                                bool hasUrl = false;
                                foreach (TreeNode node in this.checkableTreeView1.Nodes)
                                {
                                    if (node != null)
                                    {
                                        // A folder node holds no song.
                                        Song song = node.Tag as Song;
                                        if (song != null && song.Url == item.Url)
                                        {
                                            hasUrl = true;
                                            break;
                                        }
                                    }
                                }
                                if (!hasUrl)
                                {
                                    this.checkableTreeView1.Nodes.Add(newNd);
                                }
                            }
                            else
                            {
                                this.checkableTreeView1.Nodes.Add(newNd);
                            }
                        }));
                    }
                    else
                    {
                        this.checkableTreeView1.Nodes.Add(newNd);
                    }

                }
                else
                {
                    if (this.checkableTreeView1.InvokeRequired)
                    {
                        this.checkableTreeView1.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                        {
                            parentNd.Nodes.Add(newNd);
                        }));
                    }
                    else
                    {
                        parentNd.Nodes.Add(newNd);
                    }
                }
            }
        }

        /// <summary>
        /// Stops a running reader so it does not keep publishing songs after the form is gone.
        /// </summary>
        private void NewDownloadForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            ReleaseThread();
        }

        #region "Check uncheck all"
        private void chkCheckAll_CheckedChanged(object sender, EventArgs e)
        {
            // A check applies to every node, folders included; AddDownloads later skips the folder
            // nodes.
            if (chkCheckAll.Checked)
                this.CheckAllNodes(this.checkableTreeView1.Nodes);
            else
                this.UncheckAllNodes(this.checkableTreeView1.Nodes);
        }

        public void CheckAllNodes(TreeNodeCollection nodes)
        {

            foreach (TreeNode node in nodes)
            {
                node.Checked = true;
                this.CheckChildren(node, true);
            }
        }

        public void UncheckAllNodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                node.Checked = false;
                this.CheckChildren(node, false);
            }
        }

        /// <summary>
        /// Sets each subtree's deeper levels before the node itself, so all descendants end up with
        /// the same value.
        /// </summary>
        private void CheckChildren(TreeNode rootNode, bool isChecked)
        {
            foreach (TreeNode node in rootNode.Nodes)
            {
                CheckChildren(node, isChecked);
                node.Checked = isChecked;
            }
        }
        #endregion "Check uncheck all"

        /// <summary>
        /// For each checked song, runs the configured IDM executable once and waits for it to exit,
        /// so songs are handed over one at a time; the call after the loop passes " /s " once.
        /// </summary>
        private void btnSendIDM_Click(object sender, EventArgs e)
        {
            string IDMPath = LansaLix.Core.Settings.Default.IDMPath;
            if (!System.IO.File.Exists(IDMPath))
            {
                // A missing file at the configured path stops the handler before any control is
                // disabled.
                MessageBox.Show("Bạn chưa cài đặt IDM hoặc đường dẫn chưa đúng, vui lòng vào phần cấu hình để cập nhật.");
                return;
            }
            DisableEnableControl(false);
            // Throws if no album state set the tree's Tag; unlike btnOK_Click, this handler has no
            // catch, and the controls are disabled at this point.
            string albumName = checkableTreeView1.Tag.ToString();
            // Songs inside folder nodes are sent too; a folder node holds no song itself.
            List<TreeNode> nodes = SongNodes(checkableTreeView1.Nodes);
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].Checked)
                {
                    Song song = (Song)nodes[i].Tag;
                    string folderName = albumName;
                    string subName = string.Empty;
                    if (albumName.IndexOf("|") != -1)
                    {
                        string[] temp = albumName.Split('|');
                        folderName = temp[0];
                        subName = temp[1];
                    }
                    // An empty folder argument is passed here because the album folder goes into
                    // the /p path instead.
                    string saveOption = TextUtil.BuildFolder(string.Empty, song.Name, subName, song.Url);
                    // set local file
                    string[] strArray = { this.LocalFile, TextUtil.ConvertTVCoDauSangKhongDau(folderName) };
                    string localFolder = String.Join(@"\", strArray);
                    System.Diagnostics.Process process = new System.Diagnostics.Process();
                    process.StartInfo.FileName = IDMPath;
                    // The argument string begins with the quoted executable path, followed by the
                    // switches; /d carries the song URL, /p the folder (with every run of four
                    // backslashes cut to one) and /f the file name. Each value has its double
                    // quotes stripped so it cannot close its surrounding quotes.
                    process.StartInfo.Arguments = "\"" + IDMPath + "\" /a /n /q /d \"" + RemoveQuotes(song.Url) + "\" /p \"" + RemoveQuotes(localFolder.Replace(@"\\\\", @"\")) + "\" /f \"" + RemoveQuotes(saveOption) + "\"";
                    process.Start();
                    // Waiting for each process to exit blocks the UI thread until every checked
                    // song has been handed over.
                    process.WaitForExit(); // Waits here for the process to exit.
                    process.Dispose();
                }
            }
            System.Diagnostics.Process.Start(IDMPath, " /s ")?.Dispose();
            MessageBox.Show("Đã gửi IDM thành công");
            DisableEnableControl(true);
        }

        /// <summary>
        /// Null stays null; otherwise every double quote is dropped, so "a\"b" becomes "ab".
        /// </summary>
        private static string RemoveQuotes(string value)
        {
            return value == null ? null : value.Replace("\"", string.Empty);
        }

        /// <summary>
        /// OK and IDM share this switch with the address, folder and check boxes; LoadSongs
        /// re-enables only OK afterwards so it can act as the pause button.
        /// </summary>
        private void DisableEnableControl(bool enable)
        {
            locationMain.Enabled = enable;
            folderBrowser1.Enabled = enable;
            btnSendIDM.Enabled = enable;
            chkCheckAll.Enabled = enable;
            chkStartNow.Enabled = enable;
            btnOK.Enabled = enable;
        }

        #region Save download folder
        private void SaveFolderLocation()
        {
            // Saved only on a successful OK, so a cancelled dialog leaves the previous folder
            // setting in place.
            Settings.Default.DownloadFolder = folderBrowser1.Folder;
            Settings.Default.Save();
        }
        #endregion

        #region zing
        private bool LoadZing(string url)
        {
            // IgnorePatternWhitespace makes the regex engine ignore unescaped spaces in
            // UrlPattern, and Multiline lets ^ and $ match at line breaks in the address.
            RegexOptions options = RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace;
            Regex mainRegex = new Regex(ZingDownloader.UrlPattern, options);
            if (mainRegex.IsMatch(url))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the album's playlist through the browser's getPlaylistUrl script, then runs one
        /// getSongUrl script and one page request per song. The album and each song are published
        /// as state; this method adds no tree node itself.
        /// </summary>
        private void LoadZingSongs(string url)
        {
            // Captures the path segment that ends in ".html": "/album/Name/ABC123.html" gives
            // "ABC123". An address without such a segment skips loading and only re-enables the
            // controls.
            Regex rx = new Regex(@"/([^\/\.]+).html");
            Match myMatch = rx.Match(url);
            if (myMatch.Success)
            {

                string id = myMatch.Groups[1].Value;
                //Get URL
                string script = "getPlaylistUrl('" + id + "');";
                string requestUrl = AppManager.Instance.Application.CallBrowserFunction(script);

                Album album = new Album();
                ZingDownloader zingDownloader = new ZingDownloader();
                dynamic result = JsonConvert.DeserializeObject<dynamic>(zingDownloader.GetPageData(Core.ResourceLocation.FromURL(requestUrl)));
                if (result.data != null)
                {
                    album.Name = (string)result.data.title;
                    // A link starting with '/' is relative, so the site root is prefixed to it;
                    // any other link is kept as is.
                    album.Url = (string)(result.data.link.Value.StartsWith("/") ? "https://zingmp3.vn" + result.data.link : result.data.link);
                    album.Songs = new List<Song>();
                    // Publishing the album first lets the tree's Tag hold its name before any song
                    // node arrives.
                    AppManager.Instance.SetState(album);

                    dynamic ids = result.data.song.items;
                    // index increases only when a song's info loads, so songs that fail leave no
                    // gap in the numbers passed to BuildSongName.
                    int index = 1;
                    foreach (dynamic x in ids)
                    {
                        //Request
                        script = "getSongUrl('{0}');";
                        script = string.Format(script, x.id);
                        requestUrl = AppManager.Instance.Application.CallBrowserFunction(script);
                        dynamic infoResult = JsonConvert.DeserializeObject<dynamic>(zingDownloader.GetPageData(Core.ResourceLocation.FromURL(requestUrl)));
                        if (infoResult.data != null)
                        {
                            string songName = TextUtil.BuildSongName(index, x.title.ToString(), x.artists_names.Value.ToString());
                            // Always takes the "128" entry under streaming["default"], whichever
                            // type is selected in cmbType.
                            string songLink = infoResult.data.streaming["default"]["128"].ToString();
                            if (songLink.StartsWith("//"))
                            {
                                songLink = string.Format("https:{0}", songLink);
                            }

                            index++;
                            Song song = new Song();
                            song.Name = songName;
                            song.Url = songLink;
                            AppManager.Instance.SetState(song);
                            album.Songs.Add(song);
                        }
                    }
                }
            }
            // Runs on every path through the method, so the controls are enabled even when nothing
            // loaded.
            DisableEnableControl(true);
        }
        #endregion

        /// <summary>
        /// Rebuilds the tree from songs on every change and then, unless the first item is
        /// selected, removes the leaves whose text lacks the chosen type, matched without regard to
        /// case.
        /// </summary>
        private void cmbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if(songs.Count>0)
            {
                // Set before the rebuild so the redraw does not append songs to the list it is
                // reading.
                isFirst = false;
                this.checkableTreeView1.Nodes.Clear();
                for (int i = 0; i < songs.Count; i++)
                {
                    Song song = songs[i];
                    DisplaySongOnTree(song);
                }
            }
            if (cmbType.SelectedItem.ToString() != "Tất cả")
            {

                // Walks the root nodes from the last to the first, because NodeFiltering may
                // remove the node at the current index.
                for (int i = checkableTreeView1.Nodes.Count; i > 0; i--)
                {
                    NodeFiltering(checkableTreeView1.Nodes[i - 1], cmbType.SelectedItem.ToString());
                }
            }
        }

        /// <summary>
        /// Returns whether Nodo stays. A leaf stays if its text contains Texto, ignoring case, and
        /// is otherwise removed. A node with children stays if at least one child stays; for
        /// example, a folder with "A 128kbps" and "B 320kbps" under filter "320kbps" keeps only B
        /// and stays.
        /// </summary>
        bool NodeFiltering(TreeNode Nodo, string Texto)
        {
            bool Hayalgun = false;
            if (Nodo.Nodes.Count == 0)
            {
                if (Nodo.Text.ToUpper().Contains(Texto.ToUpper()))
                    return true;
                else
                {
                    Nodo.Remove();
                    return false;
                }
            }
            else
            {

                // Every child is visited even after a match, so each non-matching leaf is removed;
                // the walk goes backwards because removals shift later indices.
                for (int i = Nodo.Nodes.Count; i > 0; i--)
                {
                    if (NodeFiltering(Nodo.Nodes[i - 1], Texto))
                        Hayalgun = true;
                }
                if (Hayalgun == false)
                {
                    Nodo.Remove();
                    return false;
                }
                else
                    return true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // A closed dialog must not take the next dialog's states.
            AppManager.Instance.StateChanged -= new System.EventHandler(this.Instance_StateChanged);
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// cmbType's item order matters: index 0 is the unfiltered choice that
        /// cmbType_SelectedIndexChanged compares against, and the constructor selects it.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.waitControl1 = new LansaLix.Core.UI.WaitControl();
            this.backgroundWorkerRetriveZIPInformation = new System.ComponentModel.BackgroundWorker();
            this.btnSendIDM = new System.Windows.Forms.Button();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.chkCheckAll = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.checkableTreeView1 = new LansaLix.Extension.DownloadManager.Controls.CheckableTreeView();
            this.folderBrowser1 = new LansaLix.Core.UI.DownloadFolder();
            this.chkStartNow = new System.Windows.Forms.CheckBox();
            this.locationMain = new LansaLix.Core.UI.Location();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbType = new System.Windows.Forms.ComboBox();
            this.tabPage1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnOK.Location = new System.Drawing.Point(327, 499);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(408, 499);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // waitControl1
            // 
            this.waitControl1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.waitControl1.Location = new System.Drawing.Point(8, 502);
            this.waitControl1.Name = "waitControl1";
            this.waitControl1.Size = new System.Drawing.Size(232, 16);
            this.waitControl1.TabIndex = 3;
            this.waitControl1.Text = "Loading zip contents...";
            this.waitControl1.Visible = false;
            // 
            // btnSendIDM
            // 
            this.btnSendIDM.Location = new System.Drawing.Point(246, 499);
            this.btnSendIDM.Name = "btnSendIDM";
            this.btnSendIDM.Size = new System.Drawing.Size(75, 23);
            this.btnSendIDM.TabIndex = 5;
            this.btnSendIDM.Text = "Gửi IDM";
            this.btnSendIDM.UseVisualStyleBackColor = true;
            this.btnSendIDM.Click += new System.EventHandler(this.btnSendIDM_Click);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.cmbType);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.chkCheckAll);
            this.tabPage1.Controls.Add(this.flowLayoutPanel1);
            this.tabPage1.Controls.Add(this.locationMain);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(465, 462);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "General";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // chkCheckAll
            // 
            this.chkCheckAll.AutoSize = true;
            this.chkCheckAll.Location = new System.Drawing.Point(8, 70);
            this.chkCheckAll.Name = "chkCheckAll";
            this.chkCheckAll.Size = new System.Drawing.Size(120, 17);
            this.chkCheckAll.TabIndex = 2;
            this.chkCheckAll.Text = "Check/Uncheck All";
            this.chkCheckAll.UseVisualStyleBackColor = true;
            this.chkCheckAll.CheckedChanged += new System.EventHandler(this.chkCheckAll_CheckedChanged);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.checkableTreeView1);
            this.flowLayoutPanel1.Controls.Add(this.folderBrowser1);
            this.flowLayoutPanel1.Controls.Add(this.chkStartNow);
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(6, 88);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(455, 338);
            this.flowLayoutPanel1.TabIndex = 1;
            // 
            // checkableTreeView1
            // 
            this.checkableTreeView1.CheckBoxes = true;
            this.checkableTreeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkableTreeView1.FullRowSelect = true;
            this.checkableTreeView1.Location = new System.Drawing.Point(3, 3);
            this.checkableTreeView1.Name = "checkableTreeView1";
            this.checkableTreeView1.Size = new System.Drawing.Size(447, 261);
            this.checkableTreeView1.TabIndex = 2;
            // 
            // folderBrowser1
            // 
            this.folderBrowser1.LabelText = "Save to:";
            this.folderBrowser1.Location = new System.Drawing.Point(3, 270);
            this.folderBrowser1.Name = "folderBrowser1";
            this.folderBrowser1.Size = new System.Drawing.Size(447, 42);
            this.folderBrowser1.TabIndex = 3;
            // 
            // chkStartNow
            // 
            this.chkStartNow.Location = new System.Drawing.Point(3, 318);
            this.chkStartNow.Name = "chkStartNow";
            this.chkStartNow.Size = new System.Drawing.Size(447, 17);
            this.chkStartNow.TabIndex = 4;
            this.chkStartNow.Text = "Start Now";
            this.chkStartNow.UseVisualStyleBackColor = true;
            // 
            // locationMain
            // 
            this.locationMain.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.locationMain.Location = new System.Drawing.Point(8, 3);
            this.locationMain.Name = "locationMain";
            this.locationMain.Size = new System.Drawing.Size(452, 85);
            this.locationMain.TabIndex = 0;
            this.locationMain.UrlLabelTitle = "URL";
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Location = new System.Drawing.Point(8, 8);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(473, 488);
            this.tabControl1.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(231, 433);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(54, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Loại nhạc";
            // 
            // cmbType
            // 
            this.cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbType.FormattingEnabled = true;
            this.cmbType.Items.AddRange(new object[] {
            "Tất cả",
            "128kbps",
            "320kbps",
            "500kbps",
            "Lossless"});
            this.cmbType.Location = new System.Drawing.Point(306, 430);
            this.cmbType.Name = "cmbType";
            this.cmbType.Size = new System.Drawing.Size(150, 21);
            this.cmbType.TabIndex = 4;
            this.cmbType.SelectedIndexChanged += new System.EventHandler(this.cmbType_SelectedIndexChanged);
            // 
            // NewDownloadForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(488, 528);
            this.Controls.Add(this.waitControl1);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSendIDM);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewDownloadForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "New Download";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NewDownloadForm_FormClosing);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
