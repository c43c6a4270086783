/*
 * Shows a control-panel page served from the owner's target IP in an embedded browser that fills a
 * fixed 1024x704 borderless form, and exposes its public ext* methods to that page's script.
 * Showing the form, or calling Reshow, resets the WinINet proxy, and then PageNavigate opens a
 * loading dialog and starts the navigation. DocumentCompleted disposes that dialog, Navigated
 * trims the back history through the COM travel-log interfaces, and NavigateError offers system
 * init. The script-facing methods open child dialogs kept in fields of the owning FormMain, open
 * external URLs, or return to a FormDoor2 page and dispose this form. Most paths cast Owner to
 * FormMain, so Owner must be set before the form is shown.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Permissions;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DravanorFwapparWin
{
    /// <summary>
    /// ComVisible lets the browser control accept this form as its ObjectForScripting, which is
    /// what makes the public ext* methods callable from page script.
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class FormCP : Form
    {
        #region インポート

        /// <summary>
        /// Sequential layout keeps the field order of the native proxy-info structure, so
        /// StructureToPtr writes an access type followed by two pointers to ANSI strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct INTERNET_PROXY_INFO
        {
            public int dwAccessType;
            public IntPtr proxy;
            public IntPtr proxyBypass;
        };

        #endregion

        #region 定数

        const int S_OK = 0;
        /// <summary>
        /// Compared with the return value of IEnumTravelLogEntry.Next to detect the end of the
        /// travel-log enumeration.
        /// </summary>
        const int S_FALSE = 1;
        #endregion

        #region 内部メソッド

        /// <summary>
        /// Called with IntPtr.Zero as the handle, so the option applies to the whole process rather
        /// than to one WinINet session.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int lpdwBufferLength);

        #endregion

        #region ローカル変数

        /// <summary>
        /// Static, so one query is shared by every FormCP instance; targetQuery reads and writes
        /// this field, and a value set through one instance is seen by any other.
        /// </summary>
        static string query;
        const string strTitle = "ATOM コントロールパネル";
        #endregion

        #region グローバル変数

        /// <summary>
        /// Created lazily by PageNavigate and disposed and set to null by wbexCP_DocumentCompleted,
        /// so it normally exists only while a page is loading.
        /// </summary>
        public FormCPLoadingDlg formCPLoading;
        /// <summary>
        /// Created on the first extStoreWindow call and reused on each later call.
        /// </summary>
        public FormStoreWebDlg formStoreWebDlg;

        #endregion

        #region プロパティ

        /// <summary>
        /// クエリストリング登録
        /// </summary>
        public string targetQuery
        {
            get { return query; }
            set { query = value; }
        }

        #endregion

        #region コンストラクタ

        public FormCP()
        {
            System.Console.WriteLine("FormCP");
            InitializeComponent();
            // Exposes this instance to page script, so the page can call extTerm, extWebWindow and
            // the other public methods.
            this.wbexCP.ObjectForScripting = this;

            // NavigateError is an event of WebBrowserEx and is wired here rather than in
            // InitializeComponent.
            this.wbexCP.NavigateError += WbexCP_NavigateError;
        }

        /// <summary>
        /// A failed navigation offers the system-init dialog. Cancel hands control back to the
        /// FormDoor2 page through extTerm, which closes and disposes this form. Any other result
        /// asks the owner to start system init and then closes the owner after a 1.5-second sleep
        /// on the UI thread.
        /// </summary>
        private void WbexCP_NavigateError(object sender, WebBrowserNavigateErrorEventArgs e)
        {
            using (FormSystemInit form = new FormSystemInit())
            {
                // モーダルダイアログを表示
                if (DialogResult.Cancel == form.ShowDialog(this))
                {
                    extTerm();
                }
                else
                {
                    ((FormMain)this.Owner).StartSystemInit();
                    extCloseWindow(1500);
                }
            }
        }

        #endregion

        #region イベント処理

        /// <summary>
        /// FORMLOAD
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormCP_Load(object sender, EventArgs e)
        {
            System.Console.WriteLine("FormCP_Load");
        }

        #region プロキシ設定

        /// <summary>
        /// プロキシ設定を反映する
        /// </summary>
        /// <param name="strProxy"></param>
        public static void RefreshProxySettings(string strProxy)
        {
            // The struct itself lives on the stack; only the two strings and the unmanaged copy of
            // the struct are allocated. All three are freed after the call, and the return value
            // of InternetSetOption is ignored.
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

        /// <summary>
        /// SHOW
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormCP_Shown(object sender, EventArgs e)
        {
            // The proxy is reset before navigating, the same order Reshow follows, so both entry
            // points load the page under the same WinINet proxy state.
            System.Console.WriteLine("FormCP_Shown");

            // do操作でのバグ対策
            RefreshProxySettings("");

            PageNavigate(string.Format("http://{0}/dravanor/?indi={1}&ver={2}", ((FormMain)this.Owner).targetIP, query, "3.5.0.903"));
            // The log line leaves out the ver parameter, so it does not match the navigated URL
            // exactly.
            System.Console.WriteLine("Navigate[http://{0}/dravanor/?indi={1}]", ((FormMain)this.Owner).targetIP, query);
        }

        /// <summary>
        /// ページ遷移
        /// </summary>
        /// <param name="uri"></param>
        public void PageNavigate(string uri, string message = "")
        {
            // The loading dialog is owned by this form and made top-level, so it can float above
            // this form even when this form is hosted as a non-top-level child of FormMain.
            if (this.formCPLoading == null)
            {
                this.formCPLoading = new FormCPLoadingDlg();
                this.formCPLoading.Owner = this;
                this.formCPLoading.TopLevel = true;
            }

            // Only messages of two or more characters replace the label. The default empty message
            // shows the default text.
            if (message.Length > 1)
            {
                this.formCPLoading.SetLabel(message);
            }
            else
            {
                this.formCPLoading.ResetLabel();
            }

            // The dialog is shown before Navigate so that it is visible for the whole load;
            // wbexCP_DocumentCompleted disposes it.
            this.formCPLoading.Show();

            // The date parameter is joined with '&', so uri must already contain a query string,
            // as both URLs built in this class do. The 14-digit local timestamp changes once per
            // second, so calls within the same second produce identical URLs.
            wbexCP.Navigate(uri + "&date=" + DateTime.Now.ToString("yyyyMMddHHmmss"));
        }

        #region JavaScript

        /// <summary>
        /// アプリ開発を呼び出す
        /// </summary>
        public void extTest()
        {
            // The application-development form is stored on the owner. It is built with the
            // owner's target IP on first use, shown modally, and then disposed and cleared, so the
            // next call builds a fresh one.
            if (((FormMain)this.Owner).formAppi == null)
            {
                // アプリ開発
                ((FormMain)this.Owner).formAppi = new FormAppiMain(((FormMain)this.Owner).targetIP);
                ((FormMain)this.Owner).formAppi.Owner = ((FormMain)this.Owner);
                ((FormMain)this.Owner).formAppi.TopLevel = true;
            }
            // アプリ開発を起動
            ((FormMain)this.Owner).formAppi.ShowDialog();
            // This is checked again after the modal dialog returns, so the cleanup neither casts a
            // null Owner nor disposes a form reference that has already been cleared.
            if (this.Owner != null && ((FormMain)this.Owner).formAppi != null)
            {
                ((FormMain)this.Owner).formAppi.Dispose();
                ((FormMain)this.Owner).formAppi = null;
            }
        }

        /// <summary>
        /// 終了画面に戻す
        /// </summary>
        public void extTerm()
        {
            // FormDoor2 is hosted as a non-top-level child control of the owner and is created
            // only if the owner has none.
            if (((FormMain)this.Owner).formDoor2 == null)
            {
                ((FormMain)this.Owner).formDoor2 = new FormDoor2();
                ((FormMain)this.Owner).formDoor2.Owner = ((FormMain)this.Owner);
                ((FormMain)this.Owner).formDoor2.TopLevel = false;
                ((FormMain)this.Owner).Controls.Add(((FormMain)this.Owner).formDoor2);
            }

            ((FormMain)this.Owner).formDoor2.Show();

            // ロード時内部タイミング補正
            ((FormMain)this.Owner).formDoor2.Visible = false;

            // Show raises FormDoor2's Load, which starts its own navigation, and the form is then
            // hidden. FormDoor2's Navigated counter makes it visible again from its second
            // navigation onward, normally the one for the page requested below.
            string strURL = string.Empty;

            // Page choice: without USB and without restriction main_id1, without USB but
            // restricted main_id4, and with USB main_id2. The path is appended to the entry
            // assembly's folder, which gives a local file that FormDoor2.PageNavigate loads with a
            // date query.
            if (!CGlobalValue.g_bIsConnectUsb)
            {
                if(!CGlobalValue.g_bIsRestriction)
                {
                    strURL = "/html/main_id1.html";
                }
                else
                {
                    strURL = "/html/main_id4.html";
                }
            }
            else
            {
                strURL = "/html/main_id2.html";
            }


            ((FormMain)this.Owner).formDoor2.PageNavigate(System.IO.Path.GetDirectoryName(
                System.Reflection.Assembly.GetEntryAssembly().Location) + strURL);

            // After Close and Dispose this instance must not be used again, so extTerm has to be
            // the last call a caller makes on it; NavigateError's Cancel branch does nothing
            // afterwards.
            Close();
            Dispose();
        }

        /// <summary>
        /// 機能ストアを表示
        /// </summary>
        public void extStoreWindow()
        {
            if (this.formStoreWebDlg == null)
            {
                this.formStoreWebDlg = new FormStoreWebDlg();
            }

            // ShowDialog is modal, so the script call into extStoreWindow does not return until
            // the store dialog closes.
            this.formStoreWebDlg.ShowDialog();
        }

        /// <summary>
        /// コントロールパネル終了
        /// </summary>
        /// <param name="nSleep"></param>
        public void extCloseWindow(int nSleep = 5000)
        {
            // Thread.Sleep blocks the UI thread for nSleep milliseconds (5000 by default, 1500
            // from NavigateError), so nothing repaints or responds before the owner closes.
            System.Threading.Thread.Sleep(nSleep);

            ((FormMain)this.Owner).Close();
        }

        /// <summary>
        /// URLを開く
        /// </summary>
        /// <param name="url">起動URL</param>
        public void extWebWindow(String url)
        {
            // URLs containing the checked domain go to an owned authentication dialog, and
            // anything else goes to the default browser; bIsWindow records which path applies.
            bool bIsWindow = false;

            // facebook
            if (-1 != url.IndexOf("facebook.com"))
            {
                bIsWindow = true;
            }

            if (bIsWindow)
            {
                // URL is set only when the dialog is created. Because the dialog is disposed and
                // cleared after each use below, a new dialog with the current URL is normally
                // built on every call.
                if (((FormMain)this.Owner).formWebDlgFb == null)
                {
                    ((FormMain)this.Owner).formWebDlgFb = new FormAppiWebDlgFB(((FormMain)this.Owner).targetIP);
                    ((FormMain)this.Owner).formWebDlgFb.Owner = ((FormMain)this.Owner);
                    ((FormMain)this.Owner).formWebDlgFb.TopLevel = true;
                    // FB認証画面起動
                    ((FormMain)this.Owner).formWebDlgFb.URL = url;
                }

                // FB認証画面起動
                ((FormMain)this.Owner).formWebDlgFb.ShowDialog();

                if (this.Owner != null)
                {
                    // The key is read before the dialog is disposed. A non-empty key is passed to
                    // page script through JSSetFacebookAuthKey, and an empty one sends nothing.
                    string sFBAuthKey = ((FormMain)this.Owner).formWebDlgFb.AuthKey;

                    if (sFBAuthKey != string.Empty)
                    {
                        object[] args = { sFBAuthKey };
                        wbexCP.Document.InvokeScript("JSSetFacebookAuthKey", args);
                    }

                    if (((FormMain)this.Owner).formWebDlgFb != null)
                    {
                        ((FormMain)this.Owner).formWebDlgFb.Dispose();
                        ((FormMain)this.Owner).formWebDlgFb = null;
                    }
                }
            }
            else
            {
                try
                {
                    // 既定のブラウザでURLを開く
                    Uri webUri;
                    // CR and LF are stripped before parsing, and only absolute http or https URLs
                    // are started. A relative path, a file URL or any other scheme throws and
                    // lands in the catch below.
                    if (!Uri.TryCreate(url.Replace("\r", "").Replace("\n", ""), UriKind.Absolute, out webUri) ||
                        (webUri.Scheme != Uri.UriSchemeHttp && webUri.Scheme != Uri.UriSchemeHttps))
                    {
                        throw new ArgumentException("Unsupported URL: " + url);
                    }
                    // AbsoluteUri is the normalized form of the parsed URL, which the shell opens
                    // in the default browser.
                    System.Diagnostics.Process.Start(webUri.AbsoluteUri);
                }
                catch (Exception error)
                {
                    System.Console.WriteLine(error.Message);
                    // Parent is the owning FormMain, because FormCP is added to its Controls as a
                    // non-top-level child, so the owner's title heads the error box.
                    MessageBox.Show("ブラウザを起動することができませんでした。", this.Parent.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

#endregion
        #endregion

        #region ユーザー処理

        private void wkbexCP_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            System.Console.WriteLine("wkbexCP_Navigated");
            this.BringToFront();
        }

        /// <summary>
        /// Guid values cannot be const, and QueryService takes both of these by ref, so they are
        /// held in static fields.
        /// </summary>
        private static Guid SID_STravelLogCursor = new Guid("7EBFDD80-AD18-11d3-A4C5-00C04F72D6B8");
        private static Guid IID_ITravelLogStg = new Guid("7EBFDD80-AD18-11d3-A4C5-00C04F72D6B8");

        public static int selfport = 50073;
        public static int targetport = 50070;
        public static int targetportApp = 50072;

        /// <summary>
        /// COM binds these members by vtable slot, so their order must match the native interface;
        /// reordering or removing a member would call the wrong native method.
        /// </summary>
        [ComImport, Guid("7EBFDD80-AD18-11d3-A4C5-00C04F72D6B8"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface ITravelLogStg
        {
            int CreateEntry(
                string pszUrl,
                string pszTitle,
                ITravelLogEntry ptleRelativeTo,
                Boolean fPrepend,
                ref ITravelLogEntry pptle);

            int TravelTo(ITravelLogEntry ptle);

            int EnumEntries(TLENUMF ptle, ref IEnumTravelLogEntry ppenum);
            /*
            {
               dwFlags    
               Specifies the type of IEnumTravelLogEntry to be returned. 
               Such an IEnumTravelLogEntry will include references only to entries of the requested type. The possible values must be bitwised OR'd 
               together and can include: 

              TLEF_RELATIVE_INCLUDE_CURRENT Include the entry that is the current position in the traveling list. 
              TLEF_RELATIVE_BACK Include the entries preceding the current position. 
              TLEF_RELATIVE_FORE Include the entries following the current position. 
              TLEF_INCLUDE_UNINVOKEABLE Include individual entries that cannot be invoked in a single call. 

              The following values are bitmask combinations of the individual values listed above. 

              TLEF_ABSOLUTE Include all entries 
            */

            int FindEntries(TLENUMF ptle, string pszUrl, ref IEnumTravelLogEntry ppenum); // unused; 

            int GetCount(TLENUMF flags, ref int pcEntries); // unused;   

               int RemoveEntry([MarshalAs(UnmanagedType.Interface)]ITravelLogEntry ptle);
               int GetRelativeEntry(int iOffset, out ITravelLogEntry ptle); // unused; 
           }
        [ComImport, Guid("7EBFDD87-AD18-11d3-A4C5-00C04F72D6B8"),
         InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface ITravelLogEntry
        {
            /*        
             Retrieves information about a log entry.

             string GetTitle Adds the title of this log entry to a StringBuilder object. 
             As this method returns, the string containing the title is copied to the ppszTitle parameter. 
             Note that this method returns the single-byte character (ANSI) representation of the title. 
             The Unicode version returns the Unicode representation. 
             string GetURL Adds the URL of this log entry to a StringBuilder object. 
             As this method returns, the string containing the URL is copied to the ppszUrl parameter. 
             Note that this method returns the single-byte character (ANSI) representation of the URL. 
             The Unicode version returns the Unicode representation.
           */

            int GetTitle(ref StringBuilder ppszTitle);
            int GetURL(ref StringBuilder ppszUrl);
        }

        #region COM

        [ComImport, Guid("7EBFDD85-AD18-11d3-A4C5-00C04F72D6B8"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IEnumTravelLogEntry
        {
            /// <summary>
            /// Called with cElt set to 1, so each call fetches one entry into rgElt and the fetched
            /// count into pcEltFetched.
            /// </summary>
            int Next(
                [MarshalAs(UnmanagedType.U4)] int cElt,
                [MarshalAs(UnmanagedType.Interface)] ref ITravelLogEntry rgElt,
                [MarshalAs(UnmanagedType.U4)] ref Int32 pcEltFetched);

            int Skip([MarshalAs(UnmanagedType.U4)] int cElt);

            int Reset();

            int Clone([MarshalAs(UnmanagedType.Interface)] ref IEnumTravelLogEntry ppenum);
        }

        /// <summary>
        /// This nested COM declaration hides System.IServiceProvider inside FormCP, so the cast in
        /// wbexCP_Navigated targets the COM interface.
        /// </summary>
        [ComImport, Guid("6d5140c1-7436-11ce-8034-00aa006009fa"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IServiceProvider
        {
            [return: MarshalAs(UnmanagedType.I4)]
            int QueryService(ref Guid guidService, ref Guid riid,
              [MarshalAs(UnmanagedType.Interface)] out Object ppvObject);
        }

        /// <summary>
        /// TLEF_ABSOLUTE is 0x01 | 0x10 | 0x20 = 0x31, meaning current, back and forward entries,
        /// without TLEF_INCLUDE_UNINVOKEABLE (0x40).
        /// </summary>
        [Flags]
        internal enum TLENUMF : int
        {
            TLEF_RELATIVE_INCLUDE_CURRENT = 0x00000001, // Include the entry that is the current position in the traveling list.
            TLEF_RELATIVE_BACK = 0x00000010, // Include the entries preceding the current position.
            TLEF_RELATIVE_FORE = 0x00000020, // Include the entries following the current position.
            TLEF_INCLUDE_UNINVOKEABLE = 0x00000040, // Include individual entries that cannot be invoked in a single call.
            TLEF_ABSOLUTE = 0x00000031, // Include all entries.    
        }

        #endregion

        /// <summary>
        /// After each navigation the travel log is fetched from the browser's ActiveX instance and
        /// up to nine back entries are removed. The loop stops early when Next reports S_FALSE or
        /// when CanGoBack becomes false.
        /// </summary>
        private void wbexCP_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            IServiceProvider sp = this.wbexCP.ActiveXInstance as IServiceProvider;
            object sl = new object();
            try
            {
                sp.QueryService(ref SID_STravelLogCursor, ref IID_ITravelLogStg, out sl);
                ITravelLogStg itlsl = sl as ITravelLogStg;
                IEnumTravelLogEntry itlel = null;
                try
                {
                    itlsl.EnumEntries(TLENUMF.TLEF_RELATIVE_BACK, ref itlel); // or TLEF_RELATIVE_FORE to go forward
                    // Example with two back entries: the first pass removes one entry. If
                    // CanGoBack is then false, the handler returns. Otherwise the second pass
                    // removes the other entry, and the third pass gets S_FALSE from Next and
                    // returns.
                    for (int i = 0; i < 9; i++) // delete back 9 entries from happening again
                    {
                        ITravelLogEntry itle = null;
                        try
                        {
                            Int32 fetched = 0;
                            // A return here still runs every finally block below, which releases
                            // itle, itlel and sl in reverse order of acquisition.
                            if (S_FALSE == itlel.Next(1, ref itle, ref fetched)) return; // no more entries
                            if (null != itle)
                            {
                                itlsl.RemoveEntry(itle);
                                System.Console.WriteLine(this.wbexCP.CanGoBack);
                                if (!this.wbexCP.CanGoBack) return; // until no more back
                            }
                        }
                        finally
                        {
                            if (null != itle)
                            {
                                Marshal.ReleaseComObject(itle);
                            }
                        }
                    }
                }
                finally
                {
                    Marshal.ReleaseComObject(itlel);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(sl);
            }
        }

        /// <summary>
        /// DocumentCompleted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void wbexCP_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // DocumentCompleted can be raised more than once for one load, for example once per
            // frame, and the null check makes every raise after the first do nothing.
            if(formCPLoading != null)
            {
                formCPLoading.Dispose();
                formCPLoading = null;
            }
        }

        public delegate void ReshowDelegate(string query);
        /// <summary>
        /// Callable from a worker thread: Invoke re-enters Reshow on the UI thread and waits for
        /// it. Any exception from that call is rethrown here and only logged to the console.
        /// </summary>
        public void Reshow(string query)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    //FormがUIスレッドで作られたかどうか調べる
                    //別スレッドから呼び出された時は、trueとなる
                    //他スレッドから呼び出された場合、  
                    //デリゲートを作成してForm.Invokeメソッドを呼び出す
                    this.Invoke(new ReshowDelegate(Reshow), query);
                }
                else
                {
                    // This writes the static query shared by all FormCP instances, then follows
                    // the same proxy reset and URL pattern as FormCP_Shown.
                    targetQuery = query;

                    // do操作でのバグ対策
                    RefreshProxySettings("");

                    string targetURL = string.Format("http://{0}/dravanor/?indi={1}&ver={2}", ((FormMain)this.Owner).targetIP, query, "3.5.0.903");

                    PageNavigate(targetURL);
                    System.Console.WriteLine("Navigate[http://{0}/dravanor/?indi={1}]", ((FormMain)this.Owner).targetIP, query);
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
        }

        #endregion

        #region デザイナー

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The browser is fixed at 1024x704 by equal minimum and maximum sizes, matching the form's
        /// own client size.
        /// </summary>
        private WebBrowserEx wbexCP;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The designer wires DocumentCompleted and Navigated; NavigateError is added by the
        /// constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.wbexCP = new WebBrowserEx();
            this.SuspendLayout();
            // wbexCP
            this.wbexCP.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wbexCP.IsWebBrowserContextMenuEnabled = false;
            this.wbexCP.Location = new System.Drawing.Point(0, 0);
            this.wbexCP.Margin = new System.Windows.Forms.Padding(0);
            this.wbexCP.MaximumSize = new System.Drawing.Size(1024, 704);
            this.wbexCP.MinimumSize = new System.Drawing.Size(1024, 704);
            this.wbexCP.Name = "wbexCP";
            this.wbexCP.ScriptErrorsSuppressed = true;
            this.wbexCP.ScrollBarsEnabled = false;
            this.wbexCP.Size = new System.Drawing.Size(1024, 704);
            this.wbexCP.TabIndex = 0;
            this.wbexCP.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.wbexCP_DocumentCompleted);
            this.wbexCP.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.wbexCP_Navigated);
            // FormCP
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1024, 704);
            this.Controls.Add(this.wbexCP);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximumSize = new System.Drawing.Size(1024, 704);
            this.MinimumSize = new System.Drawing.Size(1024, 704);
            this.Name = "FormCP";
            this.Text = "FormCP";
            this.Load += new System.EventHandler(this.FormCP_Load);
            this.Shown += new System.EventHandler(this.FormCP_Shown);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
