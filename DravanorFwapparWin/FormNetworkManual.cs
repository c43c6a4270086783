/*
 * Manual network entry: the user types an SSID, picks a security method and types a password, and
 * OK writes them as a MANUAL setting. The dialog closes with OK only if that write succeeds, and
 * otherwise stays open for correction. Cancel closes it without writing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DravanorFwapparWin
{
    /// <summary>
    /// 接続先の手動設定画面
    /// </summary>
    public class FormNetworkManual : Form
    {
        /// <summary>
        /// 手で選べるセキュリティ方式（自動は含まない）
        /// </summary>
        internal static readonly object[] SECURITY_LABELS = new object[] {
            CWifiManager.SECURITY_NONE,
            CWifiManager.SECURITY_WEP64,
            CWifiManager.SECURITY_WEP128,
            CWifiManager.SECURITY_WPA_TKIP,
            CWifiManager.SECURITY_WPA_AES,
            CWifiManager.SECURITY_WPA2_TKIP,
            CWifiManager.SECURITY_WPA2_AES };

        public FormNetworkManual()
        {
            InitializeComponent();
            // Items follow SECURITY_LABELS order, so index 0 preselects SECURITY_NONE. The
            // drop-down list style lets only these entries be chosen.
            cmbSecurity.Items.AddRange(SECURITY_LABELS);
            cmbSecurity.SelectedIndex = 0;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            CSettingItem item = new CSettingItem();
            item.SSID = txtSsid.Text;
            // Stores the selected label string itself, which is one of the SECURITY_LABELS
            // constants.
            item.Security = (string)cmbSecurity.SelectedItem;
            item.Password = txtPassword.Text;
            if (new CWriteSettingFile(this).Write(FormDoor2.NETWORK_SETTING_MODE.MANUAL, item))
            {
                this.DialogResult = DialogResult.OK;
            }
        }

        #region デザイナー

        private Label lblSsid;
        private TextBox txtSsid;
        private Label lblSecurity;
        private ComboBox cmbSecurity;
        private Label lblPassword;
        private TextBox txtPassword;
        private Button btnOK;
        private Button btnCancel;

        private void InitializeComponent()
        {
            this.lblSsid = new Label();
            this.txtSsid = new TextBox();
            this.lblSecurity = new Label();
            this.cmbSecurity = new ComboBox();
            this.lblPassword = new Label();
            this.txtPassword = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // lblSsid
            this.lblSsid.Location = new Point(12, 15);
            this.lblSsid.Name = "lblSsid";
            this.lblSsid.Size = new Size(110, 16);
            this.lblSsid.Text = "ネットワーク名(SSID)";
            // txtSsid
            this.txtSsid.Location = new Point(128, 12);
            this.txtSsid.Name = "txtSsid";
            this.txtSsid.Size = new Size(244, 19);
            // lblSecurity
            this.lblSecurity.Location = new Point(12, 45);
            this.lblSecurity.Name = "lblSecurity";
            this.lblSecurity.Size = new Size(110, 16);
            this.lblSecurity.Text = "セキュリティ";
            // cmbSecurity
            this.cmbSecurity.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbSecurity.Location = new Point(128, 42);
            this.cmbSecurity.Name = "cmbSecurity";
            this.cmbSecurity.Size = new Size(244, 20);
            // lblPassword
            this.lblPassword.Location = new Point(12, 75);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new Size(110, 16);
            this.lblPassword.Text = "パスワード";
            // txtPassword
            this.txtPassword.Location = new Point(128, 72);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new Size(244, 19);
            this.txtPassword.UseSystemPasswordChar = true;
            // btnOK
            this.btnOK.Location = new Point(216, 104);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // btnCancel
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(297, 104);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = "キャンセル";
            // FormNetworkManual
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(384, 139);
            this.Controls.Add(this.lblSsid);
            this.Controls.Add(this.txtSsid);
            this.Controls.Add(this.lblSecurity);
            this.Controls.Add(this.cmbSecurity);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormNetworkManual";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "接続先の設定（手動）";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
