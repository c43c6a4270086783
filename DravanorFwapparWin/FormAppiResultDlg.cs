/*
 * Displays the result text held by the owning form in a read-only box. It must be shown with a
 * FormAppiMain as Owner, because Load casts Owner to that type to read sResultXml.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DravanorFwapparWin
{
    /// <summary>
    /// インストール結果画面（親の sResultXml を表示する）
    /// </summary>
    public class FormAppiResultDlg : Form
    {
        public FormAppiResultDlg()
        {
            InitializeComponent();
        }

        private void FormAppiResultDlg_Load(object sender, EventArgs e)
        {
            txtResult.Text = ((FormAppiMain)this.Owner).sResultXml;
        }

        #region デザイナー

        private TextBox txtResult;
        private Button btnOK;

        private void InitializeComponent()
        {
            this.txtResult = new TextBox();
            this.btnOK = new Button();
            this.SuspendLayout();
            // txtResult
            this.txtResult.Location = new Point(12, 12);
            this.txtResult.Multiline = true;
            this.txtResult.Name = "txtResult";
            this.txtResult.ReadOnly = true;
            this.txtResult.ScrollBars = ScrollBars.Vertical;
            this.txtResult.Size = new Size(376, 150);
            // btnOK
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(313, 170);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = "OK";
            // FormAppiResultDlg
            this.AcceptButton = this.btnOK;
            this.ClientSize = new Size(400, 205);
            this.Controls.Add(this.txtResult);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormAppiResultDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "ATOM Setting";
            this.Load += new EventHandler(this.FormAppiResultDlg_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
