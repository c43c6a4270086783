/*
 * A modal wait dialog that, once shown, reads the owner's reply on a background thread and then
 * closes itself. The owner must be a FormAppiMain with an open netStrm, and the decoded reply is
 * stored in the owner's sResultXml. The OK or Cancel outcome goes back to the UI thread through
 * BeginInvoke before DialogResult is set.
 */
using System;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace DravanorFwapparWin
{
    /// <summary>
    /// インストール結果待ち画面
    /// 親(FormAppiMain)の netStrm から応答を読み、sResultXml に入れる
    /// </summary>
    public class FormAppiWaitDlg : Form
    {
        private delegate void EndWaitDelegate(DialogResult result);

        public FormAppiWaitDlg()
        {
            InitializeComponent();
        }

        private void FormAppiWaitDlg_Shown(object sender, EventArgs e)
        {
            FormAppiMain owner = (FormAppiMain)this.Owner;
            Thread thread = new Thread(() =>
            {
                DialogResult result = DialogResult.Cancel;
                try
                {
                    byte[] data = new byte[4096];
                    // This is a single Read of at most 4096 bytes. If it returns zero bytes or
                    // throws, the result stays Cancel and sResultXml is left untouched.
                    int nRead = owner.netStrm.Read(data, 0, data.Length);
                    if (nRead > 0)
                    {
                        // Trailing NUL characters are removed from the decoded UTF-8 text.
                        owner.sResultXml = Encoding.UTF8.GetString(data, 0, nRead).TrimEnd('\0');
                        result = DialogResult.OK;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                this.BeginInvoke(new EndWaitDelegate(EndWait), result);
            });
            // Marked as background so a Read that is still blocked does not keep the process alive
            // at exit.
            thread.IsBackground = true;
            thread.Start();
        }

        private void EndWait(DialogResult result)
        {
            this.DialogResult = result;
        }

        #region デザイナー

        private Label lblMessage;

        private void InitializeComponent()
        {
            this.lblMessage = new Label();
            this.SuspendLayout();
            // lblMessage
            this.lblMessage.Dock = DockStyle.Fill;
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Text = "ATOM からの応答を待っています。しばらくお待ちください。";
            this.lblMessage.TextAlign = ContentAlignment.MiddleCenter;
            // FormAppiWaitDlg
            this.ClientSize = new Size(360, 80);
            this.ControlBox = false;
            this.Controls.Add(this.lblMessage);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "FormAppiWaitDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "ATOM Setting";
            this.Shown += new EventHandler(this.FormAppiWaitDlg_Shown);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
