/*
 * Shows a fixed-size browser window that loads the store page from the device address in
 * FormMain.tgtip. The page loads once, when the form is first shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DravanorFwapparWin
{
    /// <summary>
    /// 機能ストア画面
    /// </summary>
    public class FormStoreWebDlg : Form
    {
        public FormStoreWebDlg()
        {
            InitializeComponent();
        }

        private void FormStoreWebDlg_Shown(object sender, EventArgs e)
        {
            // Navigating in Shown rather than in the constructor starts the load after the window
            // is visible; the ver query value is a fixed string.
            wbexStore.Navigate(string.Format("http://{0}/dravanor/?indi=store&ver={1}", FormMain.tgtip, "3.5.0.903"));
        }

        #region デザイナー

        private WebBrowserEx wbexStore;

        private void InitializeComponent()
        {
            this.wbexStore = new WebBrowserEx();
            this.SuspendLayout();
            // wbexStore
            this.wbexStore.Dock = DockStyle.Fill;
            this.wbexStore.IsWebBrowserContextMenuEnabled = false;
            this.wbexStore.Name = "wbexStore";
            this.wbexStore.ScriptErrorsSuppressed = true;
            // FormStoreWebDlg
            this.ClientSize = new Size(800, 600);
            this.Controls.Add(this.wbexStore);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormStoreWebDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "機能ストア";
            this.Shown += new EventHandler(this.FormStoreWebDlg_Shown);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
