/*
 * Collects network settings for a system repair and writes them out through CWriteSettingFile.
 * Before showing the form, callers set the scanned SSID list and the CWifiManager. The SSID comes
 * from the combo box or, when no networks are listed or the other entry is picked, from the
 * free-text box. When security is left on the automatic entry, OK asks the Wi-Fi manager for the
 * chosen SSID's encryption and group values. The dialog closes with OK only if the write succeeds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DravanorFwapparWin
{
    /// <summary>
    /// システム修復の設定画面
    /// </summary>
    public class FormSystemRepair : Form
    {
        private CWifiManager m_wifiManager;

        public FormSystemRepair()
        {
            InitializeComponent();
            // The automatic entry is added first, so index 0 makes it the default choice.
            cmbSecurity.Items.Add(CWifiManager.SECURITY_AUTO);
            cmbSecurity.Items.AddRange(FormNetworkManual.SECURITY_LABELS);
            cmbSecurity.SelectedIndex = 0;
        }

        /// <summary>
        /// 表示するSSIDリストを設定（空なら手入力）
        /// </summary>
        public List<string> SetApList
        {
            set
            {
                cmbSsid.Items.Clear();
                cmbSsid.Items.AddRange(value.ToArray());
                // An empty list disables the combo box and leaves only the text box. A non-empty
                // list selects its first entry, which fires SelectedIndexChanged.
                cmbSsid.Enabled = 0 < value.Count;
                if (cmbSsid.Enabled)
                {
                    cmbSsid.SelectedIndex = 0;
                }
                // This runs after the selection handler and overrides it, so with a list of
                // networks the text box stays off even if the first entry is the other item.
                txtSsid.Enabled = !cmbSsid.Enabled;
            }
        }

        /// <summary>
        /// スキャンしたWifiManagerを設定（自動のセキュリティ取得用）
        /// </summary>
        public CWifiManager SetWifiManager
        {
            set { m_wifiManager = value; }
        }

        private void cmbSsid_SelectedIndexChanged(object sender, EventArgs e)
        {
            // その他...のときは手入力
            txtSsid.Enabled = CWifiManager.NETWORK_OTHER == (string)cmbSsid.SelectedItem;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            CSettingItem item = new CSettingItem();
            item.HostName = txtHostName.Text;
            // Whether the text box is enabled decides which SSID source applies; SetApList and the
            // selection handler keep that flag current.
            item.SSID = txtSsid.Enabled ? txtSsid.Text : (string)cmbSsid.SelectedItem;
            item.Security = (string)cmbSecurity.SelectedItem;
            item.Password = txtPassword.Text;
            item.IpAddr = txtIpAddr.Text;
            item.NetMask = txtNetMask.Text;
            item.GwAddr = txtGwAddr.Text;
            item.Dns = txtDns.Text;
            item.ProxyAddr = txtProxyAddr.Text;
            item.ProxyPort = txtProxyPort.Text;

            if (CWifiManager.SECURITY_AUTO == item.Security)
            {
                string strEnc = string.Empty;
                string strGrp = string.Empty;
                // This needs SetWifiManager to have been called whenever the automatic entry is
                // chosen, since m_wifiManager is otherwise null.
                m_wifiManager.GetSecurity(item.SSID, ref strEnc, ref strGrp);
                item.AutoEnc = strEnc;
                item.AutoGrp = strGrp;
            }

            // If Write returns false, DialogResult stays unset and the dialog remains open for
            // correction.
            if (new CWriteSettingFile(this).Write(FormDoor2.NETWORK_SETTING_MODE.SYSTEM_REPAIR, item))
            {
                this.DialogResult = DialogResult.OK;
            }
        }

        #region デザイナー

        private TextBox txtHostName;
        private ComboBox cmbSsid;
        private TextBox txtSsid;
        private ComboBox cmbSecurity;
        private TextBox txtPassword;
        private TextBox txtIpAddr;
        private TextBox txtNetMask;
        private TextBox txtGwAddr;
        private TextBox txtDns;
        private TextBox txtProxyAddr;
        private TextBox txtProxyPort;
        private Button btnOK;
        private Button btnCancel;

        /// <summary>
        /// 項目名と入力欄を1行追加する
        /// </summary>
        private void AddRow(int row, string strLabel, Control control)
        {
            Label label = new Label();
            // Rows are 28 pixels apart, and labels sit 3 pixels below their inputs so the text
            // lines up. For example, row 10 puts its label at y=295 and its control at y=292,
            // above the buttons at y=320.
            label.Location = new Point(12, 15 + row * 28);
            label.Size = new Size(150, 16);
            label.Text = strLabel;
            control.Location = new Point(168, 12 + row * 28);
            control.Size = new Size(220, 19);
            this.Controls.Add(label);
            this.Controls.Add(control);
        }

        private void InitializeComponent()
        {
            this.txtHostName = new TextBox();
            this.cmbSsid = new ComboBox();
            this.txtSsid = new TextBox();
            this.cmbSecurity = new ComboBox();
            this.txtPassword = new TextBox();
            this.txtIpAddr = new TextBox();
            this.txtNetMask = new TextBox();
            this.txtGwAddr = new TextBox();
            this.txtDns = new TextBox();
            this.txtProxyAddr = new TextBox();
            this.txtProxyPort = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.cmbSsid.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbSsid.SelectedIndexChanged += new EventHandler(this.cmbSsid_SelectedIndexChanged);
            this.cmbSecurity.DropDownStyle = ComboBoxStyle.DropDownList;
            this.txtPassword.UseSystemPasswordChar = true;
            AddRow(0, "ホスト名", this.txtHostName);
            AddRow(1, "ネットワーク名(SSID)", this.cmbSsid);
            AddRow(2, "SSID(手入力)", this.txtSsid);
            AddRow(3, "セキュリティ", this.cmbSecurity);
            AddRow(4, "パスワード", this.txtPassword);
            AddRow(5, "IPアドレス", this.txtIpAddr);
            AddRow(6, "サブネットマスク", this.txtNetMask);
            AddRow(7, "デフォルトゲートウェイ", this.txtGwAddr);
            AddRow(8, "DNSサーバー", this.txtDns);
            AddRow(9, "プロキシ アドレス", this.txtProxyAddr);
            AddRow(10, "プロキシ ポート", this.txtProxyPort);
            // btnOK
            this.btnOK.Location = new Point(232, 320);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // btnCancel
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(313, 320);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = "キャンセル";
            // FormSystemRepair
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(400, 355);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSystemRepair";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "システム修復";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
