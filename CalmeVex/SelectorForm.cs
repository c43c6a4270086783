/*
 * Shows the devices found by a network search in a fixed-size list dialog and drives what happens
 * once one is chosen. Search results arrive from the parent object, often on other threads,
 * through AddDravanorList, AddDravanor and SearchForListView, and most public methods re-invoke
 * themselves on the UI thread before touching controls. Choosing a row (OK, a left double-click or
 * a serial-number match) copies it into selectInfo and asks the parent to check authentication.
 * While the modal CheckAuthForm is open, a background thread sends a keep-alive frame to the
 * device every ten seconds. SetParent must run before any path that reads mainClass, and the error
 * and retry methods reset the buttons that selection disabled.
 */
using System;
using System.Data;
using System.Drawing;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Net;
using System.Collections;
using System.Threading;
using System.Net.Sockets;

using System.Linq;
namespace CalmeVex
{
    //起動情報
    public struct DravanorEntry
    {
        /// <summary>
        /// The four strings map in order to the list's name, host name, IP and S/N columns
        /// (sub-item indexes 0 to 3), which LaunchDravanorApplication reads back by position.
        /// </summary>
        public string strDravanorName;
        public string strHostname;
        public string strIP;
        public string strSerialNo;

		/// <summary>
		/// Endpoint kept with the row and passed to the parent's CheckAuth and launch calls; it is
		/// not shown in the list.
		/// </summary>
		public IPEndPoint selectedEP;
        public bool isRestriction; // ニオイ要因等による使用制限フラグ

		/// <summary>
		/// Empties the four strings and clears the restriction flag; selectedEP keeps whatever
		/// value it had.
		/// </summary>
		public void Clear ( )
		{
			strDravanorName = "";
			strHostname = "";
			strIP = "";
			strSerialNo = "";
            isRestriction = false;
		}

	};

    // 状態アイコンの種類
    public enum IconType
    {
        /// <summary>
        /// Values 0 to 3 in declaration order; SetIcon switches on them as ints, and PRESET shows
        /// lastIcon rather than a fixed resource.
        /// </summary>
        SEARCH,
        FOUND,
        NOTFOUND,
        PRESET
    }

#region listViewItem生成クラス

/// <summary>
/// List row that carries the device's endpoint and restriction flag next to its visible columns;
/// LaunchDravanorApplication casts the selected row to this type, so every row added to
/// lvSelectTarget must be created as one, as AddDravanor and AddDravanorList do.
/// </summary>
class SelectorListViewItem : ListViewItem
    {
        public IPEndPoint hostIP;
        public bool isRestriction;
	}

# endregion

    //============================== クラス本体

    public partial class SelectorForm : Form
    {
        // 画面の状態（表示するアイコンを決める）
        public enum SelectorState
        {
            /// <summary>
            /// FIND maps to the search icon (0), while SELECT and LASTSELECT both map to PRESET
            /// (3), so those two compare equal and both make SetIcon show lastIcon.
            /// </summary>
            FIND = (int)IconType.SEARCH,
            SELECT = (int)IconType.PRESET,
            LASTSELECT = (int)IconType.PRESET
        }

        private static TraceSource tracelog = new TraceSource("CalmeVexFW");
        /// <summary>
        /// Port the keep-alive thread connects to, using the selected row's IP text as the host.
        /// </summary>
        public static int PORT_TCP_KEEPALIVE        = 50089;
        public static int PORT_TCP_LAUNCH_WS        = 50075;

        private CalmeVex mainClass;
        /// <summary>
        /// Set by LaunchDravanorApplication and reset to an empty string by SetErrorStatus;
        /// GetSelectedDravanor returns it as is.
        /// </summary>
        private string selectedDravanor = null;
        private IPEndPoint selectedEP = null;

        /// <summary>
        /// Static, so shared by every SelectorForm; the keep-alive thread polls it every 100 ms,
        /// LaunchDravanorApplication sets it true once the auth dialog closes, and volatile makes
        /// that write visible to the other thread.
        /// </summary>
        public static volatile bool m_bEndFlag = false;             // KeepAliveループ継続可否
        /// <summary>
        /// Set once a launch call returns 0 or 2; from then on AddDravanorList ignores new search
        /// results.
        /// </summary>
        private bool launchApp = false;

        /// <summary>
        /// Value and column index AddDravanorList uses to spot the previously chosen device;
        /// lastSelectType is cast straight to a sub-item index, so its values must stay within 0 to
        /// 3.
        /// </summary>
        private string lastSelectDravanor = null;
        private LastSelectType lastSelectType;
        /// <summary>
        /// Filled field by field from the selected row in LaunchDravanorApplication and returned by
        /// GetDravanorInfo as a copy of the struct.
        /// </summary>
        private DravanorEntry selectInfo;

        /// <summary>
        /// Bitmap shown for IconType.PRESET; null until SetLastIcon runs, in which case PRESET
        /// clears the picture.
        /// </summary>
        private Bitmap lastIcon = null;
        /// <summary>
        /// Font the selected row had before OnListClick made it bold; RetrySelector puts it back.
        /// </summary>
        private Font preFont;

        /// <summary>
        /// Handle to the running keep-alive thread, replaced each time authentication starts.
        /// </summary>
        private Thread thrdKeepAlive = null;
        /// <summary>
        /// Connection and stream owned by the keep-alive thread, which opens them and closes and
        /// nulls them when its loop ends.
        /// </summary>
        public TcpClient tcpclilv = null;
        public NetworkStream netStrmlv = null;
        /// <summary>
        /// Extra connection attempts allowed after the first failure: with 5, the thread tries six
        /// times, one second apart, before showing the lost-connection message.
        /// </summary>
        public int TCP_CON_RETRY_MAX = 5;

        /// <summary>
        /// Delegate types the methods below use to re-invoke themselves on the UI thread through
        /// Control.Invoke; each matches its method's signature.
        /// </summary>
        private delegate void SetIconDelegate(int iconType);
        private delegate void SetDescriptionDelegate(string description, string errmsg, string errmsg2 = "", Bitmap icon = null);
        private delegate void SetErrorStatusDelegate();
        private delegate void SetFormStyleDirectLaunchDelegate();
        private delegate void SetFormStyleDirectLaunchEndFailureDelegate();        
        private delegate void RetrySelectorDelegate();
        private delegate void AddDravanorListDelegate(ArrayList dravanorList);
        public delegate int SearchForListViewDelegate(string serialNum, ref int index);
        private delegate void FormCloseDelegate();
        private delegate void EnableReSearchDelegate();
        private delegate void EnableCancelDelegate();
        private delegate void EnableOKDelegate();
        private delegate void EnableUsbDelegate();

        /**
         * コンストラクタ
         */
        public SelectorForm()
        {
            InitializeComponent();
        }

        /**
         * 親インスタンスを設定
         * @param parent 親インスタンス
         */
        public void SetParent(CalmeVex parent){
            // Must run before any method that reads mainClass, such as AddDravanor,
            // CheckDravanorList or the button handlers.
            this.mainClass = parent;
        }


        /**
         * アイコンを変更する
         * @param iconType 変更後アイコンの種類
         */
		public void SetIcon(int iconType)
		{
            // Control.Invoke blocks until the UI thread has run this same overload with the same
            // argument, and this call then returns without touching the controls itself.
            if (this.InvokeRequired)
            {//別スレッドで動かしている可能性
                this.Invoke( new SetIconDelegate(SetIcon), new object[]{iconType} );
                return;
            }

			// Unknown values fall to default and leave the current image unchanged.
			switch (iconType) {

			case (int)IconType.SEARCH:
				pictureBox1.Image = Properties.Resources.palroledgr;
				break;

			case (int)IconType.FOUND:
				pictureBox1.Image = Properties.Resources.palroleds;
				break;

			case (int)IconType.NOTFOUND:
				pictureBox1.Image = Properties.Resources.palroled;
				break;
            case (int)IconType.PRESET:
                pictureBox1.Image = lastIcon;   // 前回使用したアバターを再設定
                break;

            default:
				break;
			}
		}

        /**
         * 画面の状態に合わせてアイコンを変更する
         * @param state 画面の状態
         */
        public void SetIcon(SelectorState state)
        {
            // Casts the state to its icon number: FIND becomes SEARCH, and both SELECT and
            // LASTSELECT become PRESET.
            SetIcon((int)state);
        }

        /**
         * 一覧画面のアイコンを設定
         * @param listIcon 一覧画面に使用するアイコン
         */
		public void SetListIcon( Bitmap listIcon )
		{
// 一覧画面用アイコン設定
            ImageList listImage = new ImageList();
			// Each call replaces any earlier list with a new one holding a single 32x32 image;
			// rows use ImageIndex 0, so they all show this icon.
			listImage.ImageSize = new Size ( 32,32 );
			listImage.ColorDepth = ColorDepth.Depth24Bit;
			listImage.Images.Add(listIcon);
			lvSelectTarget.SmallImageList = listImage;
		}

        /**
         * 説明文を変更
         * @param description メイン説明文
         * @param errmsg サブ説明文１
         * @param errmsg2 サブ説明文２
         * @param icon iconがnull以外の場合、見つかった画像を表示する
         */
		public void SetDescription(string description, string errmsg, string errmsg2="", Bitmap icon=null)
		{
            if (this.InvokeRequired)
            {//別スレッドで動かしている可能性
                this.Invoke(new SetDescriptionDelegate(SetDescription), new object[] { description, errmsg, errmsg2, icon });
                return;
            }

			label1.Text = description;
			label2.Text = errmsg;
			label3.Text = errmsg2;

			// The bitmap passed in is not drawn; any non-null value only switches the picture to
			// the found-device resource.
			if ( icon != null )
			{
				pictureBox1.Image = Properties.Resources.palroleds;
			}
		}

		/// <summary>
		/// Collapses the dialog for a direct launch by hiding the Cancel, OK, search and USB
		/// buttons and setting a short form size.
		/// </summary>
		public void SetFormStyleDirectLaunch()
		{
            if (this.InvokeRequired)
            {//別スレッドで動かしている可能性
                this.Invoke(new SetFormStyleDirectLaunchDelegate(SetFormStyleDirectLaunch), new object[] { });
                return;
            }

			//============================================
			// ボタン
			btnCancel.Visible = false;//0510無条件なので検索かUSBをしないと復活しない
			// Moves Cancel to the spot the search button occupies in the dialog layout (354, 71).
			btnCancel.Location = new Point (354, 71);

			//============================================
			// 再検索・USBメモリで操作する、OK
			btnOK.Visible = false;
			btnSearch.Visible = false;
			btnUsb.Visible = false;

			//============================================
			// フォームサイズ
			this.Size = new Size ( 443, 126 );
		}

		/// <summary>
		/// Puts the dialog into a failure state from which the user can search again, use USB or
		/// close.
		/// </summary>
		public void SetFormStyleDirectLaunchEndFailure()
		{
            if (this.InvokeRequired)
            {//別スレッドで動かしている可能性
                this.Invoke(new SetFormStyleDirectLaunchEndFailureDelegate(SetFormStyleDirectLaunchEndFailure), new object[] { });
                return;
            }

			// Runs first because SetErrorStatus disables search and USB; the lines after it
			// re-enable them, while OK and the list stay disabled.
			SetErrorStatus();

			//============================================
			// 再検索・USBメモリで操作する、OK
			btnSearch.Enabled = true;
			btnCancel.Visible = true;
			btnUsb.Enabled = true;
		}

        /**
         * ロボットリストの状態により、説明画面を切り替え
         */
		public void CheckDravanorList()
		{
            // The address-in-use case is checked first, so its message wins even when the list is
            // also empty; with a non-empty list and no address conflict nothing changes.
            if (mainClass.m_bAddressAlreadyInUse) {
                SetDescription(mainClass.notice_addr_use_01, mainClass.notice_addr_use_02, mainClass.notice_addr_use_03);
				SetFormStyleDirectLaunchEndFailure();
            }
            else if (lvSelectTarget.Items.Count == 0) {
                SetDescription(mainClass.notice_tout_01, mainClass.notice_tout_02, mainClass.notice_tout_03);
                SetFormStyleDirectLaunchEndFailure();
			}
		}

        /**
         * 一覧の末尾にロボットを追加
         * 本メソッドでは選択はしない
         * @param useIP IPアドレス
         * @param dravanorName 表示名
         * @param hostName
         * @param ipAddr
         * @param serialNum
         * @param isRestriction
         */
		public void AddDravanor( IPEndPoint useIP, string dravanorName, string hostName, string ipAddr, string serialNum, bool isRestriction )
		{
			// Has no Invoke check, so callers must already be on the UI thread, since it adds to
			// lvSelectTarget directly.
			SelectorListViewItem listItem = new SelectorListViewItem() ;

			listItem.ImageIndex = 0;
			listItem.Text = dravanorName;
			listItem.SubItems.Add( hostName );
			listItem.SubItems.Add( ipAddr );
			// Sub-item order name, host, IP, S/N gives indexes 0 to 3, which SearchForListView and
			// LaunchDravanorApplication read by number.
			listItem.SubItems.Add( serialNum );
			listItem.hostIP = useIP;
            listItem.isRestriction = isRestriction;

			lvSelectTarget.Items.Add(listItem);

            // The found-device text replaces the description each time a row is added.
            SetDescription(mainClass.notice_find_01, mainClass.notice_find_02, mainClass.notice_find_03);
        }

        /**
         * 一覧から対象のロボットを検索する
         * @param serialNum シリアルNo
         * @param index リストのIndexが返却される
         * @return 0(対象があった場合)/-1(対象がない場合)を返却
         */
		public int SearchForListView(string serialNum, ref int index)
		{
			// Result is the matched row's index, or -1 when no row's S/N column equals serialNum.
			int ret = -1;

			if (this.InvokeRequired)
			{//別スレッドで動かしている可能性
                ret = (int)this.Invoke(new SearchForListViewDelegate(SearchForListView), new object[] { serialNum, index });
				return ret;
			}

			foreach( ListViewItem item in lvSelectTarget.Items ) {
				// Column 3 is the S/N text; only the first exact match is selected and launched.
				if ( item.SubItems[3].Text == serialNum ) {
                    // 一致したらリスト反転表示してロボットを選択
					index = item.Index;
					lvSelectTarget.Items[item.Index].Selected = true;
					// Launches straight away, without the bold font and button disabling that
					// OnListClick applies.
					LaunchDravanorApplication();
					
					ret = index;
					break;
				}
			}
			
			return ret;
		}

		/**
         * 画面終了
         */
		public void FormClose()
		{
            if (this.InvokeRequired)
            {//別スレッドで動かしている可能性
                this.Invoke(new FormCloseDelegate(FormClose), new object[] { });
                return;
            }
            Close();
		}

		/**
         * 再検索ボタンを有効化
         */
		public void EnableReSearchBtn ()
		{
            if (this.InvokeRequired)
            {//別スレッドで動かしている可能性
                this.Invoke(new EnableReSearchDelegate(EnableReSearchBtn), new object[] { });
                return;
            }
            btnSearch.Enabled = true;
		}

		/**
         * Cancelボタンを有効化
         */
		public void EnableCancelBtn ()
		{
            if (this.InvokeRequired)
            {//別スレッドで動かしている可能性
                this.Invoke(new EnableCancelDelegate(EnableCancelBtn), new object[] { });
                return;
            }
			btnCancel.Enabled = true;
		}

		/**
         * OKボタンを有効
         */
		public void EnableOKBtn ()
		{
            if (this.InvokeRequired)
            {//別スレッドで動かしている可能性
                this.Invoke(new EnableOKDelegate(EnableOKBtn), new object[] { });
                return;
            }
			btnOK.Enabled = true;
		}

		/**
         * USBボタンを有効化
         */
		public void EnableUsbBtn ()
		{
            if (this.InvokeRequired)
            {//別スレッドで動かしている可能性
                this.Invoke(new EnableUsbDelegate(EnableUsbBtn), new object[] { });
                return;
            }
			btnUsb.Enabled = true;
		}

        /**
         * ロボットリストを一覧に追加し、
         * lastSelectPalroが一致したら先頭に挿入して自動選択
         * @param dravanorList ロボットリスト
         */
		public void AddDravanorList( ArrayList dravanorList )
		{
			// Checked before marshalling, so once a launch has begun, results are dropped on
			// whatever thread they arrive.
			if (launchApp) {
				return;
			}

            if (this.InvokeRequired)
            {//別スレッドで動かしている可能性
                this.Invoke(new AddDravanorListDelegate(AddDravanorList), new object[] { dravanorList });
                return;
            }

			// Each element must be a DravanorEntry; the foreach cast throws on any other element
			// type.
			foreach (DravanorEntry dravanorItem in dravanorList) {

				SelectorListViewItem listItem = new SelectorListViewItem() ;

				listItem.ImageIndex = 0;
				listItem.Text = dravanorItem.strDravanorName;
				listItem.SubItems.Add( dravanorItem.strHostname );
				listItem.SubItems.Add( dravanorItem.strIP );
				listItem.SubItems.Add( dravanorItem.strSerialNo );
				listItem.hostIP = dravanorItem.selectedEP;
                listItem.isRestriction = dravanorItem.isRestriction;

				// lastSelectType picks the column to compare; for example, a value of 2 compares
				// the IP text with lastSelectDravanor. A match goes to the top and is selected, so
				// with several matches the last one ends up at index 0.
				if (lastSelectDravanor == listItem.SubItems[(int)lastSelectType].Text) {
					lvSelectTarget.Items.Insert(0, listItem);
					lvSelectTarget.Items[0].Selected = true;
					btnOK.Enabled = true;
				}
				else {
					lvSelectTarget.Items.Add(listItem);
				}
			}

			// When bIsPreset is set, the text and picture are left as they were.
			if (lvSelectTarget.Items.Count > 0 && !mainClass.bIsPreset) {
                SetDescription(mainClass.notice_find_01, mainClass.notice_find_02, mainClass.notice_find_03);
				pictureBox1.Image = Properties.Resources.palroleds;
			}
		}

        /**
         * 自動選択対象を登録
         * @param type 選択時の判定タイプ（IPか、名前か、ホスト名か）
         * @param dravanorName 対象
         */
		public void SetDefaultDravanor( LastSelectType type, string dravanorName )
		{
			// Stored for AddDravanorList only; rows already in the list are not rechecked.
			lastSelectDravanor = dravanorName;
			lastSelectType = type;//どちらの値を使うか
		}

        /**
         * 画像ファイルの取得
         * @param lastBitmap 情報ファイルから抽出した画像ファイル
		 */
		public void SetLastIcon( Bitmap lastBitmap )
		{
			// Also stores the bitmap so that SetIcon with PRESET can bring it back after other
			// icons have been shown.
			pictureBox1.Image = lastBitmap;
			lastIcon = lastBitmap;
		}

        /**
         * 選択されたロボット名を返却
         * @return 選択されたロボット名
         */
        public string GetSelectedDravanor()
        {
            return selectedDravanor;
        }

        /**
         * 選択されたロボットのIPE.Pを返却
         * @return 選択されたロボットのIPE.P
         */
        public IPEndPoint GetEndPoint()
        {
            return selectedEP;
        }

        /**
         * 選択されたロボットの情報を返却
         * @return 選択されたロボットの情報(ロボット名、ホスト名、IP、シリアル番号、制限有無)
         */
        public DravanorEntry GetDravanorInfo()
        {
            return selectInfo;
        }

        /**
         * ロボット認証画面表示・各種対応
         */
        private void LaunchDravanorApplication()
        {
            // 選択されたロボット情報を保持
            SelectorListViewItem selectedItem = (SelectorListViewItem)lvSelectTarget.SelectedItems[0];
            // Copies every column of the selected row into selectInfo; this needs a selected row
            // and throws when SelectedItems is empty.
            selectInfo.strDravanorName = lvSelectTarget.SelectedItems[0].SubItems[0].Text;
            selectInfo.strHostname = lvSelectTarget.SelectedItems[0].SubItems[1].Text;
            // selectedDravanor holds the IP text, not the display name, and is the host the
            // keep-alive thread connects to.
            selectedDravanor = lvSelectTarget.SelectedItems[0].SubItems[2].Text;
            selectInfo.strIP = selectedDravanor;
            selectedEP = selectedItem.hostIP;
            selectInfo.selectedEP = selectedEP;
            selectInfo.strSerialNo = lvSelectTarget.SelectedItems[0].SubItems[3].Text;
            selectInfo.isRestriction = selectedItem.isRestriction;
            // Handed to the parent before the auth check runs.
            mainClass.dravanorFastInfo = GetDravanorInfo();

            // 認証有無
            int rc = mainClass.CheckAuth(selectedEP, selectedDravanor, selectInfo.strSerialNo);

            // CheckAuth result: 0 starts the keep-alive and shows the auth dialog, 1 closes this
            // form, 2 skips authentication and goes on to launch, and any other value returns the
            // form to a selectable state.
            if (rc == 0) {
                // KeepAlive開始
                if (thrdKeepAlive != null) {
                    // Stops a keep-alive thread left from an earlier selection before starting a
                    // new one, since both would share tcpclilv and netStrmlv.
                    thrdKeepAlive.Abort();
                    thrdKeepAlive = null;
                }

                // Cleared before the start, since an earlier run leaves it true and the new thread
                // would exit at its first poll.
                m_bEndFlag = false;
                thrdKeepAlive = new Thread(new ThreadStart(callback_KeepAlive));
                thrdKeepAlive.Start();

                // 認証画面表示
                DialogResult dialogRes = DialogResult.None;
                // ShowDialog blocks here while the keep-alive thread holds the device connection
                // open; the form is disposed when the block ends.
                using (CheckAuthForm formAuth = new CheckAuthForm()) {
                    formAuth.SetParent(this.mainClass);
                    formAuth.SetSendInfo(selectedEP, selectedDravanor, selectInfo.strSerialNo);
                    dialogRes = formAuth.ShowDialog();
                }

                // KeepAlive終了
                m_bEndFlag = true;

                // Only Cancel counts as failure; any other result falls through to the launch
                // request.
                if (dialogRes == DialogResult.Cancel) {
                    // 失敗時の処理
                    RetrySelector();
                    return;
                }
            } else if (rc == 1) {
                // デバイスがBusy状態or 初期セットアップ中の場合
                Close();
                return;
            } else if (rc == 2) {
                // セットアップ中ロボットの場合
                // データなしで認証終了
            } else {
                // APPINFO失敗の場合
                RetrySelector();
                return;
            }

            // 接続応答
            rc = mainClass.LaunchDravanorApplication(selectedEP, selectedDravanor, selectInfo.strSerialNo);
            // Launch result: 0 marks the app launched and hands over to AppWakeupReady, 1 closes
            // the form, 2 marks it launched without that hand-over, and any other value shows the
            // error state.
            if (rc == 0) {
                // 設定画面を起動
                launchApp = true;
                pictureBox1.Image = Properties.Resources.palroled;
                mainClass.AppWakeupReady(selectedEP, selectedDravanor);
            } else if (rc == 1) {
                // デバイスがBusy状態の場合
                Close();
                return;
            } else if (rc == 2) {
                // ファームウェアアップデート中ロボットの場合
                // 待ち受けを開始して、ATOM一覧画面の状態とは独立
                launchApp = true;
                pictureBox1.Image = Properties.Resources.palroled;
            } else {
                // ErrMsgの場合
                SetErrorStatus();
            }
        }

        /**
         * エラー画面表示・各種対応
         */

        public void SetErrorStatus()
		{
            if (this.InvokeRequired)
            {//別スレッドで動かしている可能性
                this.Invoke(new SetErrorStatusDelegate(SetErrorStatus), new object[] { });
                return;
            }
			//背景画像（赤）
			pictureBox1.Image = Properties.Resources.palroledgr;

			//ボタン表示
			lvSelectTarget.Enabled = false;
			// Only Cancel stays usable; the list is disabled on the line above.
			btnCancel.Enabled = true;
			btnOK.Enabled = false;
			btnSearch.Enabled = false;
			btnUsb.Enabled = false;

            // Clears the selection, so after an error GetSelectedDravanor returns an empty string
            // and GetEndPoint returns null.
            selectedDravanor = "";
            selectedEP = null;
        }

        /**
         * リトライ時
         */
        public void RetrySelector()
		{
            if (this.InvokeRequired)
            {//別スレッドで動かしている可能性
                this.Invoke(new RetrySelectorDelegate(RetrySelector), new object[] { });
                return;
            }
			// Leaves search, USB, Cancel and OK enabled and the list usable, so another device can
			// be picked.
			SetFormStyleDirectLaunchEndFailure();
			EnableOKBtn();
			lvSelectTarget.Enabled = true;
			// Expects a row to be still selected, since it indexes SelectedItems[0], and undoes
			// the bold font set by OnListClick.
			lvSelectTarget.SelectedItems[0].Font = preFont;
		}


        /// <summary>
        /// Shared by the OK button and a left double-click on the list.
        /// </summary>
        private void OnListClick(object sender, EventArgs e)
        {
            // 選択したロボットが太文字化
            if (lvSelectTarget.SelectedItems.Count > 0) {
                // Saves the plain font before building a bold copy, for RetrySelector to restore.
                preFont = lvSelectTarget.SelectedItems[0].Font;
                lvSelectTarget.SelectedItems[0].Font = new Font(lvSelectTarget.SelectedItems[0].Font, lvSelectTarget.SelectedItems[0].Font.Style | FontStyle.Bold);
                // ボタン無効化
                lvSelectTarget.Enabled = false;
                btnCancel.Enabled = false;
                btnOK.Enabled = false;
                btnSearch.Enabled = false;
                btnUsb.Enabled = false;
                picAppInformation.Enabled = false;

                // Stops the running search before launching, so no new rows arrive while the
                // choice is processed.
                mainClass.SearchCancel();

                // Index=0以外を選択できない
                // 一覧に１台しかない場合はそのロボットを選択
                if (lvSelectTarget.Items.Count > 1 && lvSelectTarget.SelectedItems.Count > 0) {
                    LaunchDravanorApplication();
                } else if (lvSelectTarget.Items.Count == 1) {
                    lvSelectTarget.Items[0].Selected = true;
                    LaunchDravanorApplication();
                }
            } else {
                // Reached when OK is pressed with no row selected.
                label1.Text = "接続する ATOM を選んでください。";
                label2.Text = "";
                label3.Text = "";
            }
        }

        private void OnColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
        {
            // Keeps the current width and cancels the change, so no column can be resized by
            // dragging and the zero-width IP column stays hidden.
            e.NewWidth = lvSelectTarget.Columns[e.ColumnIndex].Width;

            e.Cancel = true;        // リスト表示の変更を無効化
        }

        private void OnOkClick(object sender, EventArgs e)
        {
            OnListClick(sender, e);
        }

        private void OnCancelClick(object sender, EventArgs e)
        {
            // Stops the search before closing.
            mainClass.SearchCancel();

            this.Close();
        }

        private void OnSearchBtnClick(object sender, EventArgs e)
        {
            btnSearch.Enabled = false;
            btnCancel.Enabled = false;
            btnOK.Enabled = false;
            btnUsb.Enabled = false;
            lvSelectTarget.Enabled = true;

            // Empties the list before the new search, so its results replace the old ones; the
            // list is re-enabled because SetErrorStatus and OnListClick disable it.
            lvSelectTarget.Items.Clear();

            SetDescription("ATOM を探しています。", "", "");
            pictureBox1.Image = Properties.Resources.palroledgr;

            mainClass.SearchDravanor();
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            // Watch for the SC_CLOSE command.
            const int WM_SYSCOMMAND = 274;
            const int SC_CLOSE = 61536;
            if (m.Msg == WM_SYSCOMMAND)
            {
                // A WM_SYSCOMMAND (274) whose wParam, with its low four bits masked off, equals
                // SC_CLOSE (61536) is swallowed, so Alt+F4 cannot close the form; Close() calls
                // still work because they do not go through this message.
                if ((m.WParam.ToInt64() & 0xFFF0) == SC_CLOSE) return;//クローズ系OFF
            }
            base.WndProc(ref m);
        }

        private void lvSelectTarget_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Only the left button triggers a selection.
            if (e.Button == MouseButtons.Left)
            {
                OnListClick(sender, e);
            }
        }

        // KeepAliveスレッド
        private void callback_KeepAlive()
        {

            // TCP接続
            int errcnt = 0;
            // Connection loop: each failure below the retry limit waits one second and tries
            // again. With TCP_CON_RETRY_MAX at 5, errcnt counts 0 to 4 on the retries, and the
            // sixth failure reports the lost connection and ends the thread.
            while (true) {
                try {
                    tcpclilv = new TcpClient();

                    tcpclilv.ReceiveTimeout = 10000;
                    tcpclilv.SendTimeout = 10000;
                    tcpclilv.NoDelay = true;

                    // Connects by the IP text of the chosen row; the 10-second timeouts bound each
                    // send and receive.
                    tcpclilv.Connect(selectedDravanor, PORT_TCP_KEEPALIVE);
                    netStrmlv = tcpclilv.GetStream();

                } catch (Exception ex) {
                    Console.WriteLine(ex.Message);
                    Console.WriteLine("lv start failure.");
                    tcpclilv.Close();

                    if (errcnt < TCP_CON_RETRY_MAX) {
                        Thread.Sleep(1000);
                        errcnt++;
                        continue;
                    } else {
                        // リトライオーバー時はエラー画面出力
                        SetDescription(mainClass.notice_lost_01, mainClass.notice_lost_02, mainClass.notice_lost_03);
                        SetFormStyleDirectLaunchEndFailure();
                        return;
                    }
                }
                break;
            }

            // KeepAlive送受信ループ
            while (true)
            {
                // 10秒待ちを100msec単位で制御
                for (int i = 0; i < 100; i++) {
                    Application.DoEvents();

                    // Polling the end flag every 100 ms means the thread notices the auth dialog
                    // closing within about 100 ms rather than after the full 10 seconds (100 × 100
                    // ms).
                    if (m_bEndFlag == true)
                    {
                        Console.WriteLine("thrd keepaliveloop break1");
                        break;
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }
                }

                // 認証終了後はSocket通信しない
                if (m_bEndFlag == true) {
                    // This second check leaves the outer loop, since the break above only left the
                    // for loop.
                    Console.WriteLine("thrd keepaliveloop break2");
                    break;
                }

                string strSend = "REQ ALIVE";

                byte[] sendBts = Encoding.UTF8.GetBytes(strSend);
                // The frame is one byte holding the payload length plus 4, then three zero bytes,
                // then the payload. "REQ ALIVE" is 9 UTF-8 bytes, so the header is 13, 0, 0, 0 and
                // 13 bytes go out, the same count read as a little-endian 32-bit value. A payload
                // over 251 bytes would make Convert.ToByte throw.
                byte[] allBts = new byte[] {Convert.ToByte(sendBts.Length+4), 0, 0, 0}.Concat(sendBts).ToArray();

                // 送信処理
                try {
                    if (netStrmlv == null) {
                        Console.WriteLine("[TRC]KeepAlive    Write前確認でnetStrmlv == null");
                        return;
                    }
                    netStrmlv.Write(allBts, 0, allBts.Length);

                    Console.WriteLine("TR timer");

                } catch (Exception ex) {
                    // 部品取り外し時などを考慮して、共通エラーダイアログを出力
                    Console.WriteLine(ex.Message);
                    SetDescription(mainClass.notice_lost_01, mainClass.notice_lost_02, mainClass.notice_lost_03);
                    SetFormStyleDirectLaunchEndFailure();
                    // Uses break, not return, so the stream and client are closed below.
                    break;
                }

                // 受信処理
                byte[] sbts = new byte[0], dbts;
                int readResidueLength = 0, readBytes;
                netStrmlv.ReadTimeout = 10000;
                dbts = new byte[1024];
                try { 
                    Array.Clear(dbts, 0, dbts.Length);
                    if (netStrmlv == null) {
                        Console.WriteLine("[TRC]KeepAlive    Read前確認でnetStrmlv == null");
                        return;
                    }
                    // One read of up to 1024 bytes; the reply is only logged, not checked, and a
                    // timeout or read error is logged before the loop moves on to the next
                    // ten-second wait.
                    readBytes = netStrmlv.Read(dbts, 0, dbts.Length);
                    // sbts starts empty on each pass, so readResidueLength is 0 and sbts ends up
                    // holding exactly this read.
                    readResidueLength = sbts.Length;
                    Array.Resize( ref sbts, sbts.Length + readBytes );
                    Array.Copy( dbts, 0, sbts, readResidueLength, readBytes );
                } catch (Exception e) {
                    Console.WriteLine(e.Message);
                }
                Console.WriteLine(Encoding.UTF8.GetString(sbts));
            }

            // 終了処理
            if (netStrmlv != null) {
                // Reached when the end flag is set or a send fails; closes and nulls the shared
                // stream and client.
                netStrmlv.Close();
                netStrmlv.Dispose();
                netStrmlv = null;

                Console.WriteLine("[TRC]KeepAlive    stream終了");
            }
            if (tcpclilv != null) {
                tcpclilv.Close();
                tcpclilv = null;

                Console.WriteLine("[TRC]KeepAlive    TCP接続終了");
            }
        }

        // USBメモリ経由での準備
        private void btnUsb_Click(object sender, EventArgs e)
        {
            // Hands the USB setup path to the parent object.
            mainClass.ConnectUsbReady();
        }

        // APP情報の表示
        private void picAppInformation_Click(object sender, EventArgs e)
        {
            // Shows the information dialog modally and disposes it when it closes.
            AppInformationForm formAppInformation = new AppInformationForm();
            formAppInformation.ShowDialog();
            formAppInformation.Dispose();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
