/*
 * A borderless, always-on-top white box showing one centered message. SetLabel replaces the text,
 * and ResetLabel restores DEFAULT_LABEL, which is also the starting text. FormMain keeps at most
 * one instance and reuses it until CloseWaitForm disposes it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DravanorFwapparWin
{
    /// <summary>
    /// 読み込み中画面
    /// </summary>
    public class FormCPLoadingDlg : Form
    {
        private const string DEFAULT_LABEL = "読み込み中です。しばらくお待ちください。";

        public FormCPLoadingDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 表示文字列を設定する
        /// </summary>
        public void SetLabel(string strLabel)
        {
            lblMessage.Text = strLabel;
        }

        /// <summary>
        /// 表示文字列を既定に戻す
        /// </summary>
        public void ResetLabel()
        {
            lblMessage.Text = DEFAULT_LABEL;
        }

        #region デザイナー

        private Label lblMessage;

        private void InitializeComponent()
        {
            this.lblMessage = new Label();
            this.SuspendLayout();
            // lblMessage
            this.lblMessage.Dock = DockStyle.Fill;
            this.lblMessage.Font = new Font("MS UI Gothic", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Text = DEFAULT_LABEL;
            this.lblMessage.TextAlign = ContentAlignment.MiddleCenter;
            // FormCPLoadingDlg
            this.BackColor = Color.White;
            this.ClientSize = new Size(360, 80);
            this.Controls.Add(this.lblMessage);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "FormCPLoadingDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.ResumeLayout(false);
        }

        #endregion
    }
}
