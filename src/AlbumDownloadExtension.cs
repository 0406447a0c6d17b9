/*
 * Keeps an ordered table of per-site handlers, each pairing a site name, a URL regular expression
 * and a downloader type, and returns the first handler whose pattern matches a given URL. When the
 * host calls Init, it changes the host's main window: it sets the title, relabels menus and
 * toolbar buttons with Vietnamese resource strings, and removes two toolbar buttons. It then
 * strips the existing click handlers from the "new download" menu, toolbar and list items and
 * points all three at one dialog. Init relies on the host having already built its main form,
 * menus, toolbar and home tab at the positions indexed below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LansaLix.Core.Extensions;
using LansaLix.Core.UI;
using LansaLix.Extension.AlbumDownloader.UI;
using LansaLix.Extension.DownloadManager.UI;
using LansaLix.Core.Language;
using LansaLix.Extension.AlbumDownloader.Impl;

namespace LansaLix.Extension.AlbumDownloader
{
    public class AlbumDownloadExtension : IExtension, IInitializable
    {
        /// <summary>
        /// Order matters: GetHandlerByURL returns the first match, so when two patterns could match
        /// one URL, the handler added earlier wins.
        /// </summary>
        private List<AlbumDownloadHandler> handlers;

        public AlbumDownloadExtension()
        {
            handlers = new List<AlbumDownloadHandler>();
            handlers.Add(new AlbumDownloadHandler(ChiasenhacDownloader.SiteName, ChiasenhacDownloader.UrlPattern, typeof(ChiasenhacDownloader)));
            handlers.Add(new AlbumDownloadHandler(NhacCuaTuiDownloader.SiteName, NhacCuaTuiDownloader.UrlPattern, typeof(NhacCuaTuiDownloader)));
            handlers.Add(new AlbumDownloadHandler(NhacVuiDownloader.SiteName, NhacVuiDownloader.UrlPattern, typeof(NhacVuiDownloader)));
            handlers.Add(new AlbumDownloadHandler(NhacHoaTauDownloader.SiteName, NhacHoaTauDownloader.UrlPattern, typeof(NhacHoaTauDownloader)));
            handlers.Add(new AlbumDownloadHandler(ZingDownloader.SiteName, ZingDownloader.UrlPattern, typeof(ZingDownloader)));
            handlers.Add(new AlbumDownloadHandler(RadioZingDownloader.SiteName, RadioZingDownloader.UrlPattern, typeof(RadioZingDownloader)));
            handlers.Add(new AlbumDownloadHandler(NhacVNDownloader.SiteName, NhacVNDownloader.UrlPattern, typeof(NhacVNDownloader)));
            handlers.Add(new AlbumDownloadHandler(ZingTVDownloader.SiteName, ZingTVDownloader.UrlPattern, typeof(ZingTVDownloader)));
            handlers.Add(new AlbumDownloadHandler(SachNoiDownloader.SiteName, SachNoiDownloader.UrlPattern, typeof(SachNoiDownloader)));
            handlers.Add(new AlbumDownloadHandler(YouTubeDownloader.SiteName, YouTubeDownloader.UrlPattern, typeof(YouTubeDownloader)));
            handlers.Add(new AlbumDownloadHandler(Htv3TVDownloader.SiteName, Htv3TVDownloader.UrlPattern, typeof(Htv3TVDownloader)));
            handlers.Add(new AlbumDownloadHandler(NhacSoDownloader.SiteName, NhacSoDownloader.UrlPattern, typeof(NhacSoDownloader)));
            handlers.Add(new AlbumDownloadHandler(WoimDownloader.SiteName, WoimDownloader.UrlPattern, typeof(WoimDownloader)));
        }
        #region IExtension Members

        public string Name
        {
            get { return "Album Downloader"; }
        }

        public IUIExtension UIExtension
        {
            get { return null; }
        }

        /// <summary>
        /// Scans handlers in insertion order and returns null when no pattern matches; a null url
        /// makes Regex.IsMatch throw ArgumentNullException.
        /// </summary>
        public AlbumDownloadHandler GetHandlerByURL(string url)
        {
            for (int i = 0; i < handlers.Count; i++)
            {
                if (handlers[i].Matchs(url))
                    return handlers[i];
            }
            return null;
        }

        /// <summary>
        /// Returns the live list rather than a copy, so callers that add or remove entries change
        /// what GetHandlerByURL searches.
        /// </summary>
        public List<AlbumDownloadHandler> Handlers
        {
            get { return handlers; }
        }

        #endregion

        #region Utilities
        /// <summary>
        /// Every menu and toolbar slot is reached by a fixed index, so a change in the host's item
        /// order relabels or rewires the wrong item, or throws ArgumentOutOfRangeException.
        /// </summary>
        private void LoadDownloadControl()
        {
            // main form
            var cext = AppManager.Instance.Application.Extensions.Where(e => e.Name == this.Name).FirstOrDefault();
            if (cext != null)
            {
                // The title takes the assembly version of the extension instance found by Name in
                // the host's list, not necessarily this object's own assembly.
                AppManager.Instance.Application.MainForm.Text = this.Name + " - Phiên bản: " + cext.GetType().Assembly.GetName().Version.ToString();
            }                

            // menu

            AppManager.Instance.Application.MainMenuStrip.Items[0].Text = Res_Vi.Menu_File;
            // Hard cast: throws InvalidCastException if the first top-level menu item is not a
            // ToolStripMenuItem.
            ToolStripMenuItem fileMenu = (ToolStripMenuItem)AppManager.Instance.Application.MainMenuStrip.Items[0];
            fileMenu.DropDownItems[0].Text = Res_Vi.New_Download;
            fileMenu.DropDownItems[2].Text = Res_Vi.Menu_Exit;
            AppManager.Instance.Application.MainMenuStrip.Items[1].Text = Res_Vi.Menu_Tool;
            ((ToolStripMenuItem)AppManager.Instance.Application.MainMenuStrip.Items[1]).DropDownItems[0].Text = Res_Vi.Menu_Options;
            AppManager.Instance.Application.MainMenuStrip.Items[2].Text = Res_Vi.Menu_Help;
            ((ToolStripMenuItem)AppManager.Instance.Application.MainMenuStrip.Items[2]).DropDownItems[0].Text = Res_Vi.Update;
            ((ToolStripMenuItem)AppManager.Instance.Application.MainMenuStrip.Items[2]).DropDownItems[1].Text = Res_Vi.Menu_About;

            // tool

            var dropDownItems = AppManager.Instance.Application.FileTooStripMenuItem.DropDownItems;
            var toolItems = AppManager.Instance.Application.MainToolStrip.Items;
            var menuNewItem = dropDownItems[0];
            // Handlers are cleared before newDownloadToolStripMenuItem_Click is attached below, so
            // a click opens only this extension's dialog and not the host's original action.
            DetachEvents(menuNewItem);
            var toolNewItem = toolItems[0];
            toolNewItem.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            toolNewItem.Text = Res_Vi.New_Download;
            DetachEvents(toolNewItem);
            var saveAllItem = toolItems[1];
            // Removing an item shifts every later toolbar index down by one, so the indices that
            // follow count positions after this removal: toolItems[2] here is the item that was
            // originally fourth.
            toolItems.Remove(saveAllItem);
            var toolStartItem = toolItems[2];
            toolStartItem.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            toolStartItem.Text = Res_Vi.Start;
            var removeAllItem = toolItems[3];
            // After this second removal, later indices sit two below their original positions:
            // toolItems[3] is originally index 5, and toolItems[9] and [10] are originally 11 and
            // 12.
            toolItems.Remove(removeAllItem);
            var toolStopItem = toolItems[3];
            toolStopItem.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            toolStopItem.Text = Res_Vi.Pause;
            var toolStopAllItem = toolItems[4];
            toolStopAllItem.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            toolStopAllItem.Text = Res_Vi.PauseAll;
            var toolRemoveItem = toolItems[6];
            toolRemoveItem.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            toolRemoveItem.Text = Res_Vi.Remove;
            var toolRemoveAllItem = toolItems[7];
            // Unlike its neighbours, this button keeps its existing DisplayStyle and only gets new
            // text.
            toolRemoveAllItem.Text = Res_Vi.RemoveAll;
            var toolMoveUpItem = toolItems[9];
            toolMoveUpItem.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            toolMoveUpItem.Text = Res_Vi.MoveUp;
            var toolMoveDownItem = toolItems[10];
            toolMoveDownItem.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            toolMoveDownItem.Text = Res_Vi.MoveDown;

            // Assumes the first control on the home tab is a DownloadList; any other control makes
            // this cast throw.
            DownloadList ctrl = (DownloadList)AppManager.Instance.Application.TabHome.Controls[0];
            ctrl.LoadSettingsView();
            DetachEvents(ctrl.newDownloadToolStripMenuItem);
            // All three entry points end up on the same handler, so the list menu, the File menu
            // and the toolbar open the same dialog.
            ctrl.newDownloadToolStripMenuItem.Click += new EventHandler(newDownloadToolStripMenuItem_Click);
            menuNewItem.Click += new EventHandler(newDownloadToolStripMenuItem_Click);
            toolNewItem.Click += new EventHandler(newDownloadToolStripMenuItem_Click);           
        }

        /// <summary>
        /// Builds a fresh instance of obj's type with its public parameterless constructor and
        /// reads the non-public Events list of both objects. It copies obj's handlers into the new
        /// instance's list, then disposes obj's list, which empties it. The returned list holds the
        /// old handlers on a discarded object. Handlers subscribed to obj after this call are the
        /// only ones it keeps. A type without a parameterless constructor makes GetConstructor
        /// return null and the Invoke call throw.
        /// </summary>
        public System.ComponentModel.EventHandlerList DetachEvents(System.ComponentModel.Component obj)
        {
            System.ComponentModel.EventHandlerList newList = null;
            var curListInst = obj.GetType().GetConstructor(Type.EmptyTypes).Invoke(new object[] { });
            System.Reflection.PropertyInfo propEvents = obj.GetType().GetProperty("Events", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            System.ComponentModel.EventHandlerList curList = (System.ComponentModel.EventHandlerList)propEvents.GetValue(obj, null);
            newList = (System.ComponentModel.EventHandlerList)propEvents.GetValue(curListInst, null);
            newList.AddHandlers(curList);
            curList.Dispose();
            return newList;
        }

        void newDownloadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The dialog is modal; its result is ignored, and the using block disposes the form
            // once it closes.
            using (NewDownloadForm frm = new NewDownloadForm())
            {
                frm.ShowDialog();
            }
        }
        #endregion

        #region IInitializable Members

        public void Init()
        {
            LoadDownloadControl();
        }

        #endregion
    }

    /// <summary>
    /// CreateSettingsView returns null and PersistSettings does nothing, so no settings controls
    /// are built or saved.
    /// </summary>
    public class AlbumDownloadUIExtension
    {
        public Control[] CreateSettingsView()
        {
            return null;
        }
        public void PersistSettings(Control[] settingsView)
        {
        }
    }

    /// <summary>
    /// Binds a site name and downloader type to a URL pattern whose regex is compiled once in the
    /// constructor.
    /// </summary>
    public class AlbumDownloadHandler
    {
        private string urlRegExpr;
        private string name;
        private System.Type type;
        System.Text.RegularExpressions.Regex reg = null;

        public AlbumDownloadHandler(string name, string regExp, System.Type type)
        {
            this.Name = name;
            this.UrlRegExpr = regExp;
            this.Type = type;
            // IgnoreCase matches URLs regardless of letter case; IgnorePatternWhitespace means
            // unescaped spaces and # in a pattern are ignored rather than matched, so patterns
            // must escape them.
            var options = System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace;
            reg = new System.Text.RegularExpressions.Regex(UrlRegExpr, options);
        }

        public string Name { get { return this.name; } set { this.name = value; } }
        /// <summary>
        /// Setting UrlRegExpr after construction does not rebuild reg, so Matchs keeps testing the
        /// pattern given to the constructor.
        /// </summary>
        public string UrlRegExpr { get { return this.urlRegExpr; } set { this.urlRegExpr = value; } }
        public System.Type Type { get { return this.type; } set { this.type = value; } }

        public bool Matchs(string url)
        {
            // IsMatch succeeds if the pattern matches anywhere in the URL unless the pattern
            // itself is anchored.
            return this.reg.IsMatch(url);
        }

        public override string ToString()
        {
            // Anything that shows a handler as text displays its site name.
            return Name;
        }
    }
}
