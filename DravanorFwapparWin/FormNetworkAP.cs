/*
 * Lets the user pick an SSID from a list and enter its password, then save a normal setting,
 * choose WPS, or switch to manual entry. GetSettingMode reports which path closed the dialog with
 * OK, and it stays NONE after Cancel. A failed write leaves the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DravanorFwapparWin
{
    /// <summary>
    /// 接続先（アクセスポイント）選択画面
    /// </summary>
    public class FormNetworkAP : Form
    {
        private FormDoor2.NETWORK_SETTING_MODE m_mode = FormDoor2.NETWORK_SETTING_MODE.NONE;

        public FormNetworkAP()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 表示するSSIDリストを設定
        /// </summary>
        public List<string> SetApList
        {
            // The list must hold at least one entry, because the first item is selected right
            // away.
            set
            {
                lstSsid.Items.Clear();
                lstSsid.Items.AddRange(value.ToArray());
                lstSsid.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 選ばれた設定モードを取得
        /// </summary>
        public FormDoor2.NETWORK_SETTING_MODE GetSettingMode
        {
            get { return m_mode; }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Choosing the special other-network entry writes nothing and closes with OK and mode
            // MANUAL.
            if (CWifiManager.NETWORK_OTHER == (string)lstSsid.SelectedItem)
            {
                m_mode = FormDoor2.NETWORK_SETTING_MODE.MANUAL;
                this.DialogResult = DialogResult.OK;
                return;
            }

            CSettingItem item = new CSettingItem();
            item.SSID = (string)lstSsid.SelectedItem;
            item.Password = txtPassword.Text;
            // The mode is recorded and the dialog closed only when Write reports success;
            // otherwise the user can retry or cancel.
            if (new CWriteSettingFile(this).Write(FormDoor2.NETWORK_SETTING_MODE.NORMAL, item))
            {
                m_mode = FormDoor2.NETWORK_SETTING_MODE.NORMAL;
                this.DialogResult = DialogResult.OK;
            }
        }

        private void btnWps_Click(object sender, EventArgs e)
        {
            // WPS needs no SSID or password, so only the mode is passed to Write.
            if (new CWriteSettingFile(this).Write(FormDoor2.NETWORK_SETTING_MODE.WPS))
            {
                m_mode = FormDoor2.NETWORK_SETTING_MODE.WPS;
                this.DialogResult = DialogResult.OK;
            }
        }

        #region デザイナー

        private Label lblSsid;
        private ListBox lstSsid;
        private Label lblPassword;
        private TextBox txtPassword;
        private Button btnOK;
        private Button btnWps;
        private Button btnCancel;

        private void InitializeComponent()
        {
            this.lblSsid = new Label();
            this.lstSsid = new ListBox();
            this.lblPassword = new Label();
            this.txtPassword = new TextBox();
            this.btnOK = new Button();
            this.btnWps = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // lblSsid
            this.lblSsid.Location = new Point(12, 12);
            this.lblSsid.Name = "lblSsid";
            this.lblSsid.Size = new Size(360, 16);
            this.lblSsid.Text = "ATOM をつなぐネットワーク(SSID)を選んでください。";
            // lstSsid
            this.lstSsid.Location = new Point(12, 32);
            this.lstSsid.Name = "lstSsid";
            this.lstSsid.Size = new Size(360, 160);
            // lblPassword
            this.lblPassword.Location = new Point(12, 200);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new Size(360, 16);
            this.lblPassword.Text = "パスワード";
            // txtPassword
            this.txtPassword.Location = new Point(12, 220);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new Size(360, 19);
            this.txtPassword.UseSystemPasswordChar = true;
            // btnOK
            this.btnOK.Location = new Point(135, 252);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // btnWps
            this.btnWps.Location = new Point(216, 252);
            this.btnWps.Name = "btnWps";
            this.btnWps.Size = new Size(75, 23);
            this.btnWps.Text = "WPS";
            this.btnWps.Click += new EventHandler(this.btnWps_Click);
            // btnCancel
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(297, 252);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = "キャンセル";
            // FormNetworkAP
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(384, 287);
            this.Controls.Add(this.lblSsid);
            this.Controls.Add(this.lstSsid);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnWps);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormNetworkAP";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "接続先の設定";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
