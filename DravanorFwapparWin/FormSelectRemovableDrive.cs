/*
 * Shows a modal list of drives and returns the root directory of the one picked. The caller
 * assigns DriveInfoList, which fills the list box with drive names in the same order as the stored
 * list, so a list index maps straight back to its DriveInfo. OK stores that drive's root in
 * SavePath and closes with DialogResult.OK, while Cancel closes with SavePath still empty.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace DravanorFwapparWin
{
    /// <summary>
    /// 保存先 USBメモリー の選択画面
    /// </summary>
    public class FormSelectRemovableDrive : Form
    {
        private List<DriveInfo> m_lstDriveInfo = new List<DriveInfo>();
        private string m_strSavePath = string.Empty;

        public FormSelectRemovableDrive()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 選べるドライブを設定
        /// </summary>
        public List<DriveInfo> DriveInfoList
        {
            set
            {
                m_lstDriveInfo = value;
                lstDrive.Items.Clear();
                foreach (DriveInfo info in m_lstDriveInfo)
                {
                    lstDrive.Items.Add(info.Name);
                }
                // The caller must pass at least one drive, because setting index 0 on an empty
                // list box throws; with drives present, OK always has a valid selection.
                lstDrive.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 選ばれたドライブのルート（キャンセル時は空文字）
        /// </summary>
        public string SavePath
        {
            get { return m_strSavePath; }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The index is valid for m_lstDriveInfo because the list box holds one item per
            // DriveInfo in the same order; picking the item "E:\" yields that drive's root full
            // name, "E:\".
            m_strSavePath = m_lstDriveInfo[lstDrive.SelectedIndex].RootDirectory.FullName;
            // btnOK has no DialogResult of its own, so the path is stored first and setting
            // DialogResult here then closes the modal form.
            this.DialogResult = DialogResult.OK;
        }

        #region デザイナー

        private Label lblMessage;
        private ListBox lstDrive;
        private Button btnOK;
        private Button btnCancel;

        private void InitializeComponent()
        {
            this.lblMessage = new Label();
            this.lstDrive = new ListBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // lblMessage
            this.lblMessage.Location = new Point(12, 12);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(300, 16);
            this.lblMessage.Text = "保存する USBメモリー を選んでください。";
            // lstDrive
            this.lstDrive.Location = new Point(12, 32);
            this.lstDrive.Name = "lstDrive";
            this.lstDrive.Size = new Size(300, 100);
            // btnOK
            this.btnOK.Location = new Point(156, 140);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // btnCancel
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(237, 140);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = "キャンセル";
            // FormSelectRemovableDrive
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(324, 175);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.lstDrive);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSelectRemovableDrive";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "USBメモリーの選択";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
