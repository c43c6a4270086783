/*
 * Asks for the code the device displays and checks it through the parent's RequestAuth. SetParent
 * and SetSendInfo must both run before the dialog is shown, because both button handlers pass the
 * stored parent, endpoint, address and serial number on. A wrong code keeps the dialog open for
 * another try. Any other outcome sets DialogResult, which closes the modal dialog.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace CalmeVex
{
    /// <summary>
    /// 認証コード入力画面
    /// ATOM が示す認証コードを入力させ、REQUESTAUTH で確かめる
    /// </summary>
    public class CheckAuthForm : Form
    {
        private CalmeVex mainClass;
        private IPEndPoint useEP;
        private string dravanorIP;
        private string serialNum;

        /**
         * コンストラクタ
         */
        public CheckAuthForm()
        {
            InitializeComponent();
        }

        /**
         * 親インスタンスを設定
         * @param parent 親インスタンス
         */
        public void SetParent(CalmeVex parent)
        {
            this.mainClass = parent;
        }

        /**
         * 送信先を設定
         * @param useEP 送信元のIPE.P
         * @param dravanorIP ATOMのIPアドレス
         * @param serialNum シリアルNo
         */
        public void SetSendInfo(IPEndPoint useEP, string dravanorIP, string serialNum)
        {
            this.useEP = useEP;
            this.dravanorIP = dravanorIP;
            this.serialNum = serialNum;
        }

        private void OnOkClick(object sender, EventArgs e)
        {
            int rc = mainClass.RequestAuth(useEP, dravanorIP, serialNum, txtAuthCode.Text);
            // A return of 0 or 1 counts as accepted and 2 as a wrong code; every other value
            // closes the dialog as cancelled.
            if (rc == 0 || rc == 1) {
                this.DialogResult = DialogResult.OK;
            } else if (rc == 2) {
                // 認証コード違い：入力しなおし
                lblMessage.Text = "認証コードが違います。もう一度入力してください。";
                txtAuthCode.SelectAll();
                txtAuthCode.Focus();
            } else {
                this.DialogResult = DialogResult.Cancel;
            }
        }

        private void OnCancelClick(object sender, EventArgs e)
        {
            // The parent hears about the abandoned check before the dialog closes. With ControlBox
            // off and no CancelButton, this button is the only way out besides OK.
            mainClass.CancelAuth(useEP, dravanorIP, serialNum);
            this.DialogResult = DialogResult.Cancel;
        }

        #region デザイナー

        private Label lblMessage;
        private TextBox txtAuthCode;
        private Button btnOK;
        private Button btnCancel;

        private void InitializeComponent()
        {
            this.lblMessage = new Label();
            this.txtAuthCode = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // lblMessage
            this.lblMessage.Location = new Point(12, 12);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(330, 36);
            this.lblMessage.Text = "ATOM が示す認証コードを入力してください。";
            // txtAuthCode
            this.txtAuthCode.Location = new Point(12, 52);
            this.txtAuthCode.Name = "txtAuthCode";
            this.txtAuthCode.Size = new Size(330, 19);
            this.txtAuthCode.TabIndex = 0;
            // btnOK
            this.btnOK.Location = new Point(186, 84);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.OnOkClick);
            // btnCancel
            this.btnCancel.Location = new Point(267, 84);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.Click += new EventHandler(this.OnCancelClick);
            // CheckAuthForm
            this.AcceptButton = this.btnOK;
            this.ClientSize = new Size(354, 119);
            this.ControlBox = false;
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.txtAuthCode);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimumSize = new Size(360, 147);
            this.Name = "CheckAuthForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ATOM 認証";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
