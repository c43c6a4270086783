/*
 * Shows a menu page loaded from local HTML files beside the entry executable and exposes its ext*
 * methods, getIP and getMAC to that page's script. Most buttons hand a fixed page key to
 * LaunchCTRPPage, which shows a FormCP as a child of the owning FormMain and hides this form. When
 * connected over USB, the network and initialize buttons instead run local Wi-Fi setup or repair
 * dialogs and then reload the USB page. Load resets the WinINet proxy and picks the start page
 * from the USB and restriction flags in CGlobalValue. A static count of Navigated events leaves
 * visibility unchanged until the second navigation. Owner must be a FormMain before LaunchCTRPPage
 * or extLaunchTerm runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using System.IO;

namespace DravanorFwapparWin
{
    /// <summary>
    /// ComVisible is needed for ObjectForScripting, through which the local page calls the ext*
    /// methods, getIP and getMAC.
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class FormDoor2 : Form
    {
        //グローバル変数
        private static int loadcount;

        #region インポート

        /// <summary>
        /// Values run NONE=0, NORMAL=1, MANUAL=2, WPS=3 and SYSTEM_REPAIR=4; NetworkSetting
        /// compares the mode returned by FormNetworkAP against MANUAL.
        /// </summary>
        public enum NETWORK_SETTING_MODE : int
        {
            NONE = 0,
            NORMAL,
            MANUAL,
            WPS,
            SYSTEM_REPAIR
        }

        /// <summary>
        /// Same layout as FormCP.INTERNET_PROXY_INFO, and filled the same way by
        /// RefreshProxySettings below.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct INTERNET_PROXY_INFO
        {
            public int dwAccessType;
            public IntPtr proxy;
            public IntPtr proxyBypass;
        };

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int lpdwBufferLength);
        #endregion

        public FormDoor2()
        {
            InitializeComponent();
            // Exposes this form to page script.
            this.wbexDoor2.ObjectForScripting = this;
            this.Visible = true;
            // Resetting the shared counter here ties it to the newest FormDoor2, so that
            // instance's first Navigated is the one that is skipped.
            loadcount = 0;
            this.picGradation.Dock = DockStyle.Fill;
        }

        #region updateJs

        /// <summary>
        /// 情報を見るボタンが押されました
        /// </summary>
        public void extLaunchInfo()
        {
            // Each button method passes a fixed page key. LaunchCTRPPage stores the key as
            // FormCP.targetQuery, and FormCP sends it as the indi query parameter.
            LaunchCTRPPage("config_info");
        }

        /// <summary>
        /// 接続先を設定するボタンが押されました
        /// </summary>
        public void extLaunchNetwork()
        {
            // USB接続時
            if (CGlobalValue.g_bIsConnectUsb)
            {
                // With USB, network setup runs locally through NetworkSetting, and the method
                // returns before any control-panel page opens.
                NetworkSetting();
                return;
            }
            LaunchCTRPPage("config_network");
        }

        /// <summary>
        /// メール転送設定ボタンが押されました
        /// </summary>
        public void extLaunchMail()
        {
            LaunchCTRPPage("config_mail");
        }

        /// <summary>
        /// 基本設定ボタンが押されました
        /// </summary>
        public void extLaunchBase()
        {
            LaunchCTRPPage("config_base");
        }

        /// <summary>
        /// PAPI入力ボタンが押されました
        /// </summary>
        public void extLaunchPAPIEntry()
        {
            LaunchCTRPPage("papientry");
        }

        /// <summary>
        /// 初期化ボタンが押されました
        /// </summary>
        public void extLaunchInitialize()
        {
            if (CGlobalValue.g_bIsConnectUsb)
            {
                // In the same way, initialization over USB becomes the local SystemRepair flow.
                SystemRepair();
                return;
            }
            LaunchCTRPPage("initialize");
        }

        /// <summary>
        /// アプリ設定ボタンが押されました
        /// </summary>
        public void extLaunchListApp()
        {
            LaunchCTRPPage("list_app");
        }

        /// <summary>
        /// 再生リスト作成が押されました
        /// </summary>
        public void extLaunchPromise()
        {
            LaunchCTRPPage("config_promise");
        }

        /// <summary>
        /// 終了が押されました
        /// </summary>
        public void extLaunchTerm()
        {
            ((FormMain)this.Owner).ReShown();
            // The owner is asked to reshow first, then this form closes and disposes itself, so
            // nothing may use this instance afterward.
            Close();
            Dispose();
        }

        #endregion

        #region プロキシ設定

        /// <summary>
        /// プロキシ設定を反映する
        /// </summary>
        /// <param name="strProxy"></param>
        public static void RefreshProxySettings(string strProxy)
        {
            // Same steps as FormCP.RefreshProxySettings: marshal the struct with the given proxy
            // and the "local" bypass, apply it to the whole process, then free all three unmanaged
            // blocks.
            INTERNET_PROXY_INFO proxyInfo;
            proxyInfo.dwAccessType = 3; // INTERNET_OPEN_TYPE_PROXY
            proxyInfo.proxy = Marshal.StringToHGlobalAnsi(strProxy);
            proxyInfo.proxyBypass = Marshal.StringToHGlobalAnsi("local");
            // Allocate a block of memory sufficient to hold the
            // INTERNET_PROXY_INFO structure and fill the structure
            IntPtr proxyInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(proxyInfo));
            Marshal.StructureToPtr(proxyInfo, proxyInfoPtr, true);

            // Proxy指示
            InternetSetOption(IntPtr.Zero, 38, proxyInfoPtr, Marshal.SizeOf(proxyInfo));

            // InternetSetOption keeps its own copy, so the buffers are freed here.
            Marshal.FreeCoTaskMem(proxyInfoPtr);
            Marshal.FreeHGlobal(proxyInfo.proxy);
            Marshal.FreeHGlobal(proxyInfo.proxyBypass);
        }

        #endregion

        public void PageNavigate(string uri)
        {
            // The date is joined with '?', so uri must not already contain a query; callers pass
            // local file paths. The log formats its own timestamp, so the logged text can differ
            // by a second from the navigated URL.
            wbexDoor2.Navigate(uri + "?date=" + DateTime.Now.ToString("yyyyMMddHHmmss"));
            System.Console.WriteLine(uri + "?date=" + DateTime.Now.ToString("yyyyMMddHHmmss"));
        }

        #region イベント処理
        /// <summary>
        /// FORMLOAD
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormDoor2_Load(object sender, EventArgs e)
        {
            this.wbexDoor2.ScrollBarsEnabled = false;

            try
            {
                // The proxy is reset before the first navigation, as FormCP does before its own.
                RefreshProxySettings(""); // do操作でのバグ対策

                string targetURL = string.Empty;

                // USB未接続の場合
                if (!CGlobalValue.g_bIsConnectUsb)
                {
                    if(!CGlobalValue.g_bIsRestriction)
                    {
                        targetURL = "/html/main_id0.html";
                    }
                    else
                    {
                        targetURL = "/html/main_id3.html";
                    }
                    
                }
                else
                {
                    targetURL = "/html/main_id2.html";
                }


                // Navigates without a date query, unlike PageNavigate. Any exception in this
                // block, including one from the proxy call, is shown in a message box instead of
                // ending Load.
                wbexDoor2.Navigate(System.IO.Path.GetDirectoryName(
                    Assembly.GetEntryAssembly().Location) + targetURL);
            }
            catch (Exception Err)
            {
                MessageBox.Show(Err.Message);
            }
        }

        #endregion

        /// <summary>
        /// ダイアログを開く
        /// </summary>
        /// <param name="query">開くページの指示詞</param>
        private void LaunchCTRPPage(string query)
        {
            // FormCP is created once, hosted as a non-top-level child of the owner, and reused by
            // later calls. targetQuery is set before Show because Shown, which builds the URL from
            // it, is raised only the first time a form is displayed.
            if (((FormMain)this.Owner).formCP == null)
            {
                ((FormMain)this.Owner).formCP = new FormCP();
                ((FormMain)this.Owner).formCP.Owner = ((FormMain)this.Owner);
                ((FormMain)this.Owner).formCP.TopLevel = false;
                ((FormMain)this.Owner).Controls.Add(((FormMain)this.Owner).formCP);
            }

            ((FormMain)this.Owner).formCP.targetQuery = query;
            ((FormMain)this.Owner).formCP.Show();
            ((FormMain)this.Owner).SetQueryParam(query);
            // This form is hidden rather than closed, so the instance survives while the control
            // panel is shown.
            this.Visible = false;
        }

        private void wbexDoor2_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            System.Console.WriteLine("wbexDoor2_Navigated[{0}]", loadcount);
            // Example: after construction loadcount is 0, so the first Navigated only raises it to
            // 1. The second, such as the page FormCP.extTerm requests, makes the form visible.
            if (loadcount != 0)
            {
                this.Visible = true;
            }
            loadcount++;
        }

        /// <summary>
        /// DocumentCompleted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void wbexDoor2_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // pbDmy sits above the browser in z-order because controls added earlier are in front,
            // so hiding it on the first completed document reveals the page.
            pbDmy.Visible = false;
        }

        #region JS公開メソッド

        /// <summary>
        /// ターゲットのIPアドレスを取得する
        /// </summary>
        /// <returns>IPアドレス</returns>
        public string getIP()
        {
            // Returns the owner's static target address string unchanged to script.
            return (FormMain.tgtip);
        }

        /// <summary>
        /// ターゲットのmacアドレスを取得する
        /// </summary>
        /// <returns>MACアドレス</returns>
        public string getMAC()
        {
            return (FormMain.tgtmac);
        }

        #endregion


        /// <summary>
        /// ネットワーク設定
        /// </summary>
        private void NetworkSetting()
        {
            // Scans Wi-Fi first. If any access points are found, one extra entry is appended and
            // the picker decides the mode; otherwise the manual dialog opens directly. For
            // example, three found networks give a four-item list.
            DialogResult ret = DialogResult.None;

            List<string> apList = new List<string>();
            NETWORK_SETTING_MODE mode = NETWORK_SETTING_MODE.NONE;

            //  Wifi設定
            Cursor.Current = Cursors.WaitCursor;
            CWifiManager wifiManager = new CWifiManager();
            wifiManager.ScanWifi();
            apList = wifiManager.GetApList;

            // 普通モード
            if (0 < apList.Count)
            {
                apList.Add("その他..."); // その他を加える
                using (FormNetworkAP formAp = new FormNetworkAP())
                {
                    formAp.Owner = this;
                    formAp.SetApList = apList;
                    ret = formAp.ShowDialog();
                    mode = formAp.GetSettingMode;
                }
            }
            else if (0 >= apList.Count)
            {
                mode = NETWORK_SETTING_MODE.MANUAL;
            }

            // [キャンセル]は無視
            if (DialogResult.Cancel != ret)
            {
                // 手動モード
                if (NETWORK_SETTING_MODE.MANUAL == mode)
                {
                    // Cancel in the picker skips this dialog. With no networks found, ret is still
                    // None, so the manual dialog opens in that case.
                    using (FormNetworkManual formManual = new FormNetworkManual())
                    {
                        formManual.Owner = this;
                        ret = formManual.ShowDialog();
                    }
                }
            }

            // Whatever the dialogs return, the USB page main_id2 is reloaded with a fresh date
            // query.
            string targetURL = "/html/main_id2.html";
            
            // デフォルト
            PageNavigate(System.IO.Path.GetDirectoryName(
                Assembly.GetEntryAssembly().Location) + targetURL);
        }

        /// <summary>
        /// システム修復
        /// </summary>
        internal void SystemRepair()
        {
            // Unlike NetworkSetting, this opens the repair dialog even when no networks are found.
            // The dialog then gets the list without the extra entry, together with the scanning
            // manager itself.
            List<string> apList = new List<string>();

            //  Wifi設定
            Cursor.Current = Cursors.WaitCursor;
            CWifiManager wifiManager = new CWifiManager();
            wifiManager.ScanWifi();
            apList = wifiManager.GetApList;

            if (0 < apList.Count)
            {
                apList.Add("その他..."); // その他を加える
            }

            using (FormSystemRepair formRepair = new FormSystemRepair())
            {
                formRepair.Owner = this;
                formRepair.SetApList = apList;
                formRepair.SetWifiManager = wifiManager;
                formRepair.ShowDialog();
            }

            string targetURL = "/html/main_id2.html";

            // デフォルト
            PageNavigate(System.IO.Path.GetDirectoryName(
                Assembly.GetEntryAssembly().Location) + targetURL);
        }


        /// <summary>
        /// グラデーション
        /// </summary>
        /// <param name="back_color"></param>
        private void StartGradation(ref Color back_color)
        {
            // Saves the overlay's current color through ref so EndGradation can restore it;
            // DoEvents lets the overlay paint before the caller's work continues.
            back_color = picGradation.BackColor;

            // 最前面へ移動し、見えるようにする
            this.picGradation.BringToFront();
            this.picGradation.Visible = true;

            // 連続描画
            Application.DoEvents();
        }

        /// <summary>
        /// グラデーション
        /// </summary>
        /// <param name="back_color"></param>
        private void EndGradation(Color back_color)
        {
            // Clearing the color and pumping messages repaints the overlay as transparent before
            // it is hidden. Then the saved color is restored and the overlay is sent behind the
            // other controls.
            picGradation.BackColor = Color.Transparent;

            // 連続描画
            Application.DoEvents();

            this.picGradation.Visible = false;
            this.picGradation.BackColor = back_color;

            // 最後面へ移動
            this.picGradation.SendToBack();
        }

        #region デザイナー

        private System.ComponentModel.IContainer components = null;
        private WebBrowserEx wbexDoor2;
        private System.Windows.Forms.PictureBox pbDmy;
        /// <summary>
        /// Its designer color has alpha 100 out of 255, which is about 39 percent opaque black.
        /// </summary>
        private CTransparentLabel picGradation;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Controls added first are in front, so picGradation is frontmost, then pbDmy, with
        /// wbexDoor2 at the back.
        /// </summary>
        private void InitializeComponent()
        {
            this.pbDmy = new System.Windows.Forms.PictureBox();
            this.picGradation = new CTransparentLabel();
            this.wbexDoor2 = new WebBrowserEx();
            ((System.ComponentModel.ISupportInitialize)(this.pbDmy)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picGradation)).BeginInit();
            this.SuspendLayout();
            // pbDmy
            this.pbDmy.Image = global::DravanorFwapparWin.Properties.Resources.bg;
            this.pbDmy.Location = new System.Drawing.Point(0, 0);
            this.pbDmy.MaximumSize = new System.Drawing.Size(1024, 704);
            this.pbDmy.MinimumSize = new System.Drawing.Size(1024, 704);
            this.pbDmy.Name = "pbDmy";
            this.pbDmy.Size = new System.Drawing.Size(1024, 704);
            this.pbDmy.TabIndex = 1;
            this.pbDmy.TabStop = false;
            // picGradation
            this.picGradation.AllowTransparency = true;
            this.picGradation.BackColor = System.Drawing.Color.FromArgb(100, 0, 0, 0);
            this.picGradation.Location = new System.Drawing.Point(10, 5);
            this.picGradation.Name = "picGradation";
            this.picGradation.Size = new System.Drawing.Size(199, 100);
            this.picGradation.TabIndex = 122;
            this.picGradation.TabStop = false;
            this.picGradation.Visible = false;
            // wbexDoor2
            this.wbexDoor2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wbexDoor2.IsWebBrowserContextMenuEnabled = false;
            this.wbexDoor2.Location = new System.Drawing.Point(0, 0);
            this.wbexDoor2.Margin = new System.Windows.Forms.Padding(0);
            this.wbexDoor2.MaximumSize = new System.Drawing.Size(1024, 704);
            this.wbexDoor2.MinimumSize = new System.Drawing.Size(1024, 704);
            this.wbexDoor2.Name = "wbexDoor2";
            this.wbexDoor2.ScriptErrorsSuppressed = true;
            this.wbexDoor2.ScrollBarsEnabled = false;
            this.wbexDoor2.Size = new System.Drawing.Size(1024, 704);
            this.wbexDoor2.TabIndex = 0;
            this.wbexDoor2.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.wbexDoor2_DocumentCompleted);
            this.wbexDoor2.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.wbexDoor2_Navigated);
            // FormDoor2
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1024, 704);
            this.Controls.Add(this.picGradation);
            this.Controls.Add(this.pbDmy);
            this.Controls.Add(this.wbexDoor2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximumSize = new System.Drawing.Size(1024, 704);
            this.MinimumSize = new System.Drawing.Size(1024, 704);
            this.Name = "FormDoor2";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "FormDoor2";
            this.Load += new System.EventHandler(this.FormDoor2_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbDmy)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picGradation)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
