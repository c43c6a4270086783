/*
 * Shows a fixed-size, always-on-top dialog whose read-only box holds the license texts stored in
 * the project resources. Enter, Esc or a click on the one button closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalmeVex
{
    /// <summary>
    /// アプリケーション情報（ライセンス表記）画面
    /// </summary>
    public class AppInformationForm : Form
    {
        /**
         * コンストラクタ
         */
        public AppInformationForm()
        {
            InitializeComponent();
            // The four resource texts are joined with two newlines, so one blank line separates
            // each license from the next.
            txtLicense.Text = string.Join(Environment.NewLine + Environment.NewLine, new string[] {
                Properties.Resources.jQuery_License,
                Properties.Resources.jQueryUI_License,
                Properties.Resources.jqueryeasiejs_License,
                Properties.Resources.ManagedWifi_License });
        }

        #region デザイナー

        private TextBox txtLicense;
        private Button btnClose;

        private void InitializeComponent()
        {
            this.txtLicense = new TextBox();
            this.btnClose = new Button();
            this.SuspendLayout();
            // txtLicense
            this.txtLicense.Location = new Point(12, 12);
            this.txtLicense.Multiline = true;
            this.txtLicense.Name = "txtLicense";
            this.txtLicense.ReadOnly = true;
            this.txtLicense.ScrollBars = ScrollBars.Vertical;
            this.txtLicense.Size = new Size(400, 260);
            this.txtLicense.TabStop = false;
            // btnClose
            this.btnClose.DialogResult = DialogResult.OK;
            this.btnClose.Location = new Point(337, 280);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.Text = "閉じる";
            // AppInformationForm
            this.AcceptButton = this.btnClose;
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(424, 315);
            this.Controls.Add(this.txtLicense);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AppInformationForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "アプリケーション情報";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
