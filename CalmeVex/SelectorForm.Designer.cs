using System.Drawing;
namespace CalmeVex
{
    partial class SelectorForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.clmSerialNo = new System.Windows.Forms.ColumnHeader();
            this.clmIP = new System.Windows.Forms.ColumnHeader();
            this.btnSearch = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.clmHostname = new System.Windows.Forms.ColumnHeader();
            this.label1 = new System.Windows.Forms.Label();
            this.clmDravanorName = new System.Windows.Forms.ColumnHeader();
            this.btnOK = new System.Windows.Forms.Button();
            this.lvSelectTarget = new System.Windows.Forms.ListView();
            this.label2 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label3 = new System.Windows.Forms.Label();
            this.btnUsb = new System.Windows.Forms.Button();
            this.picAppInformation = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picAppInformation)).BeginInit();
            this.SuspendLayout();
            // 
            // clmSerialNo
            // 
            this.clmSerialNo.DisplayIndex = 1;
            this.clmSerialNo.Text = "S/N";
            this.clmSerialNo.Width = 105;
            // 
            // clmIP
            // 
            this.clmIP.DisplayIndex = 3;
            this.clmIP.Text = "IPアドレス";
            this.clmIP.Width = 0;
            // 
            // btnSearch
            // 
            this.btnSearch.Enabled = false;
            this.btnSearch.Location = new System.Drawing.Point(354, 71);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(75, 23);
            this.btnSearch.TabIndex = 17;
            this.btnSearch.Text = "再検索(&S)";
            this.btnSearch.UseVisualStyleBackColor = true;
            this.btnSearch.Click += new System.EventHandler(this.OnSearchBtnClick);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Enabled = false;
            this.btnCancel.Location = new System.Drawing.Point(354, 340);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 16;
            this.btnCancel.Text = "閉じる";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.OnCancelClick);
            // 
            // clmHostname
            // 
            this.clmHostname.DisplayIndex = 2;
            this.clmHostname.Text = "ホスト名";
            this.clmHostname.Width = 140;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label1.Location = new System.Drawing.Point(128, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(180, 15);
            this.label1.TabIndex = 12;
            this.label1.Text = "XXXXXXXを準備しています。";
            // 
            // clmDravanorName
            // 
            this.clmDravanorName.Text = "名前";
            this.clmDravanorName.Width = 150;
            // 
            // btnOK
            // 
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(273, 340);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 15;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.OnOkClick);
            // 
            // lvSelectTarget
            // 
            this.lvSelectTarget.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.clmDravanorName,
            this.clmHostname,
            this.clmIP,
            this.clmSerialNo});
            this.lvSelectTarget.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lvSelectTarget.FullRowSelect = true;
            this.lvSelectTarget.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvSelectTarget.HideSelection = false;
            this.lvSelectTarget.Location = new System.Drawing.Point(8, 101);
            this.lvSelectTarget.MultiSelect = false;
            this.lvSelectTarget.Name = "lvSelectTarget";
            this.lvSelectTarget.Size = new System.Drawing.Size(421, 233);
            this.lvSelectTarget.TabIndex = 14;
            this.lvSelectTarget.UseCompatibleStateImageBehavior = false;
            this.lvSelectTarget.View = System.Windows.Forms.View.Details;
            this.lvSelectTarget.ColumnWidthChanging += new System.Windows.Forms.ColumnWidthChangingEventHandler(this.OnColumnWidthChanging);
            this.lvSelectTarget.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lvSelectTarget_MouseDoubleClick);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label2.Location = new System.Drawing.Point(128, 40);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(67, 15);
            this.label2.TabIndex = 13;
            this.label2.Text = "ＸＸＸＸＸＸ";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::CalmeVex.Properties.Resources.palroledgr;
            this.pictureBox1.Location = new System.Drawing.Point(29, 21);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(89, 69);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 11;
            this.pictureBox1.TabStop = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label3.Location = new System.Drawing.Point(128, 55);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(67, 15);
            this.label3.TabIndex = 13;
            this.label3.Text = "ＸＸＸＸＸＸ";
            // 
            // btnUsb
            // 
            this.btnUsb.Enabled = false;
            this.btnUsb.Location = new System.Drawing.Point(8, 340);
            this.btnUsb.Name = "btnUsb";
            this.btnUsb.Size = new System.Drawing.Size(140, 23);
            this.btnUsb.TabIndex = 18;
            this.btnUsb.Text = "USBメモリで設定する(&U)";
            this.btnUsb.UseVisualStyleBackColor = true;
            this.btnUsb.Click += new System.EventHandler(this.btnUsb_Click);
            // 
            // picAppInformation
            // 
            this.picAppInformation.Image = global::CalmeVex.Properties.Resources.AppInfo;
            this.picAppInformation.Location = new System.Drawing.Point(409, 12);
            this.picAppInformation.Name = "picAppInformation";
            this.picAppInformation.Size = new System.Drawing.Size(20, 20);
            this.picAppInformation.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picAppInformation.TabIndex = 40;
            this.picAppInformation.TabStop = false;
            this.picAppInformation.Click += new System.EventHandler(this.picAppInformation_Click);
            // 
            // SelectorForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(436, 370);
            this.ControlBox = false;
            this.Controls.Add(this.picAppInformation);
            this.Controls.Add(this.btnUsb);
            this.Controls.Add(this.btnSearch);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lvSelectTarget);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(442, 398);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(442, 398);
            this.Name = "SelectorForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ATOM 一覧";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picAppInformation)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        //listviewの列設定
        private System.Windows.Forms.ColumnHeader clmSerialNo;
        private System.Windows.Forms.ColumnHeader clmIP;
        private System.Windows.Forms.Button btnSearch;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ColumnHeader clmHostname;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ColumnHeader clmDravanorName;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.ListView lvSelectTarget;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnUsb;
        private System.Windows.Forms.PictureBox picAppInformation;
    }
}
