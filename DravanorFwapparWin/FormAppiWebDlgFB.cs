/*
 * Opens URL in an embedded browser when shown and checks each finished navigation for a return to
 * the target address over plain HTTP. When that address carries a code query parameter, its
 * unescaped value becomes AuthKey and the dialog closes. If the dialog is closed any other way,
 * AuthKey stays empty.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DravanorFwapparWin
{
    /// <summary>
    /// Facebook 認証画面
    /// 認証後に ATOM のページへ戻ったとき、アドレスの code= を認証キーとして受け取る
    /// </summary>
    public class FormAppiWebDlgFB : Form
    {
        private string m_strTargetIP;

        public FormAppiWebDlgFB(string strTargetIP)
        {
            InitializeComponent();
            m_strTargetIP = strTargetIP;
            URL = string.Empty;
            AuthKey = string.Empty;
        }

        /// <summary>開くアドレス</summary>
        public string URL { get; set; }

        /// <summary>認証キー（未取得は string.Empty）</summary>
        public string AuthKey { get; private set; }

        private void FormAppiWebDlgFB_Shown(object sender, EventArgs e)
        {
            wbexFB.Navigate(URL);
        }

        private void wbexFB_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            if (e.Url.Scheme == Uri.UriSchemeHttp && e.Url.Host == m_strTargetIP)
            {
                // Takes the first code value up to the next &. For example, the query
                // ?state=x&code=ab%2Bc yields ab+c after unescaping.
                Match match = Regex.Match(e.Url.Query, "[?&]code=([^&]+)");
                if (match.Success)
                {
                    AuthKey = Uri.UnescapeDataString(match.Groups[1].Value);
                    Close();
                }
            }
        }

        #region デザイナー

        private WebBrowserEx wbexFB;

        private void InitializeComponent()
        {
            this.wbexFB = new WebBrowserEx();
            this.SuspendLayout();
            // wbexFB
            this.wbexFB.Dock = DockStyle.Fill;
            this.wbexFB.IsWebBrowserContextMenuEnabled = false;
            this.wbexFB.Name = "wbexFB";
            this.wbexFB.ScriptErrorsSuppressed = true;
            this.wbexFB.Navigated += new WebBrowserNavigatedEventHandler(this.wbexFB_Navigated);
            // FormAppiWebDlgFB
            this.ClientSize = new Size(800, 600);
            this.Controls.Add(this.wbexFB);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormAppiWebDlgFB";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Facebook";
            this.Shown += new EventHandler(this.FormAppiWebDlgFB_Shown);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
