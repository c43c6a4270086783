/*
 * When first shown, the main window lets the user pick a device through the CalmeVex selector. It
 * records the device's address, MAC and connection flags in instance, static and CGlobalValue
 * fields, then hosts the menu form as a child control. Child forms are forgotten when they leave
 * Controls, so each selection builds a fresh menu. ShowWaitForm and CloseWaitForm manage one
 * shared loading box and can be called from any thread.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DravanorFwapparWin
{
    /// <summary>
    /// メイン画面
    /// ATOM を選んでもらい、メニュー(FormDoor2)とコントロールパネル(FormCP)を内側に表示する
    /// </summary>
    public class FormMain : Form
    {
        #region グローバル変数

        /// <summary>選択された ATOM の IPアドレス</summary>
        public static string tgtip = string.Empty;
        /// <summary>選択された ATOM の MACアドレス</summary>
        public static string tgtmac = string.Empty;
        /// <summary>通信エラーを表示済みか</summary>
        public static bool isShowErrMsg = false;

        public string targetIP = string.Empty;
        public FormAppiMain formAppi;
        public FormDoor2 formDoor2;
        public FormCP formCP;
        public FormAppiWebDlgFB formWebDlgFb;

        #endregion

        #region ローカル変数

        private FormCPLoadingDlg m_formWait;
        private string m_strQuery = string.Empty;

        private delegate void WaitFormDelegate();

        #endregion

        public FormMain()
        {
            InitializeComponent();
        }

        #region イベント処理

        private void FormMain_Shown(object sender, EventArgs e)
        {
            SelectDravanor();
        }

        /// <summary>
        /// 閉じられたメニュー・パネルを忘れる（次の表示で作りなおす）
        /// </summary>
        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);
            // Clearing the fields makes later code see null rather than a removed form, so the
            // next selection creates new forms.
            if (e.Control == formCP)
            {
                formCP = null;
            }
            if (e.Control == formDoor2)
            {
                formDoor2 = null;
            }
        }

        #endregion

        /// <summary>
        /// ATOM を選んでメニューを表示する。選ばれなければ終了する
        /// </summary>
        private void SelectDravanor()
        {
            CalmeVex.CalmeVex calmeVex = new CalmeVex.CalmeVex();
            calmeVex.SetApplicationPort(FormCP.targetportApp);
            calmeVex.SetReadyMsg("ATOM Setting を準備しています。");
            // Returns the chosen device's IP address, or an empty string when none was picked over
            // the network. A USB connection still counts as a choice, even with an empty address.
            string strIP = calmeVex.ShowSelector(this, "REQ LAUNCH CTRP");

            // An empty address with no USB connection means nothing was chosen, so the application
            // closes.
            if (strIP.Length == 0 && !calmeVex.IsConnectUsb())
            {
                Close();
                return;
            }

            targetIP = strIP;
            tgtip = strIP;
            CGlobalValue.g_bIsConnectUsb = calmeVex.IsConnectUsb();
            CGlobalValue.g_bIsRestriction = calmeVex.IsRestriction();
            // On a USB connection strIP is empty, so the MAC is empty too.
            tgtmac = GetMacAddress(strIP);

            formDoor2 = new FormDoor2();
            formDoor2.Owner = this;
            // A Form must have TopLevel false before it can be added to Controls; it then draws
            // inside this window.
            formDoor2.TopLevel = false;
            Controls.Add(formDoor2);
            formDoor2.Show();
        }

        /// <summary>
        /// ARPテーブルから MACアドレスを取得する
        /// </summary>
        /// <param name="strIP">IPアドレス</param>
        /// <returns>MACアドレス（なければ空文字）</returns>
        private static string GetMacAddress(string strIP)
        {
            if (strIP.Length == 0)
            {
                return string.Empty;
            }
            try
            {
                // Runs the system arp tool for this one address without a window. The shell is
                // bypassed because output redirection requires that.
                ProcessStartInfo info = new ProcessStartInfo("arp", "-a " + strIP);
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;
                info.CreateNoWindow = true;
                using (Process proc = Process.Start(info))
                {
                    // Reading all the output before WaitForExit stops a full output pipe from
                    // stalling the child process.
                    string strOut = proc.StandardOutput.ReadToEnd();
                    proc.WaitForExit();
                    // Takes the first six hex pairs joined by colons or dashes, for example
                    // 0a-1b-2c-3d-4e-5f, keeping the separator and letter case that arp printed.
                    Match match = Regex.Match(strOut, "([0-9A-Fa-f]{2}[:-]){5}[0-9A-Fa-f]{2}");
                    return match.Success ? match.Value : string.Empty;
                }
            }
            catch (Exception e)
            {
                // If arp cannot start or fails, the result is an empty MAC instead of an error.
                Console.WriteLine(e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// 待ち画面を表示する（どのスレッドからでも呼べる）
        /// </summary>
        public void ShowWaitForm()
        {
            // Invoke blocks until the UI thread has run this same method, so callers on other
            // threads return only after the box has been shown.
            if (this.InvokeRequired)
            {
                this.Invoke(new WaitFormDelegate(ShowWaitForm));
                return;
            }
            // Only one loading box exists at a time; repeated calls show the same instance again.
            if (m_formWait == null)
            {
                m_formWait = new FormCPLoadingDlg();
                m_formWait.Owner = this;
            }
            m_formWait.Show();
        }

        /// <summary>
        /// 待ち画面を閉じる
        /// </summary>
        public void CloseWaitForm()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new WaitFormDelegate(CloseWaitForm));
                return;
            }
            // Calling this with no box open does nothing. After disposal the field is nulled, so
            // the next ShowWaitForm creates a new box.
            if (m_formWait != null)
            {
                m_formWait.Close();
                m_formWait.Dispose();
                m_formWait = null;
            }
        }

        /// <summary>
        /// メイン画面を閉じる（アプリケーション終了）
        /// </summary>
        public void CloseMainForm()
        {
            Close();
        }

        /// <summary>
        /// USBメモリーでシステムを初期化する
        /// </summary>
        public void StartSystemInit()
        {
            // Needs a menu to be present; formDoor2 is null before the first selection and after
            // the menu is removed from Controls.
            formDoor2.SystemRepair();
        }

        /// <summary>
        /// メニューの終了：ATOM を選びなおす
        /// </summary>
        public void ReShown()
        {
            // Dropping the reference first means SelectDravanor always builds a new menu.
            formDoor2 = null;
            SelectDravanor();
        }

        /// <summary>
        /// コントロールパネルで表示するページの指示詞を保持する
        /// </summary>
        /// <param name="query">指示詞</param>
        public void SetQueryParam(string query)
        {
            m_strQuery = query;
        }

        #region デザイナー

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Mono はメニューを隠したままパネルを外すと次の選択先を探し続けるため、閉じる前にメニューを戻す
            if (disposing && formDoor2 != null)
            {
                formDoor2.Visible = true;
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // FormMain
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1024, 704);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ATOM Setting";
            this.Shown += new System.EventHandler(this.FormMain_Shown);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
