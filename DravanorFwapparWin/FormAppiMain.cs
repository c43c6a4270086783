/*
 * Lets the user pick which apps to reserve for a device reached over TCP at the IP passed to the
 * constructor. On load, backgroundWorker1 keeps the owner's wait form up while backgroundWorker2
 * runs RequestAppList, which sends GET_APP_LIST, parses the XML reply into arrApps and arrRsvd,
 * and fills the checkable list; then the wait form closes and this form is shown. Checking items
 * edits arrRsvd by index, and SendbackData sends INSTALL_APP plus reserve/cancel XML on that same
 * stream. A second connection gets "alive" every 30 seconds. The static flags bDataSend and
 * bIsErrorData decide whether closing still sends the choice.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Collections;
using System.Xml;

using System.Net.Sockets;

using System.Runtime.InteropServices;

namespace DravanorFwapparWin
{
	[ComVisible(true)]
	public partial class FormAppiMain : Form
	{
		/// <summary>
		/// HRESULT values; only S_FALSE is tested, as the end-of-enumeration result of
		/// IEnumTravelLogEntry.Next.
		/// </summary>
		private const int S_OK = 0;
		private const int S_FALSE = 1;

		/// <summary>
		/// アプリ情報
		/// </summary>
		public struct AppEntry
		{
			/// <summary>
			/// Each field is the inner text of the same-named child of one &lt;item&gt; in the list
			/// reply (id, name, version, icon, auth, desc, reldate, new, reserved); strIcon holds a
			/// base64 image and strDesc is opened as a URL in the browser pane.
			/// </summary>
			public string strID;
			public string strName;
			public string strVer;
			public string strIcon;
			public string strAuth;
			public string strDesc;
			public string strReldate;
			/// <summary>
			/// True only when the element's text is exactly "yes"; any other text, including "Yes",
			/// gives false.
			/// </summary>
			public bool bNew;
			public bool bReserved;
		}

		public static UdpClient cli;
		public static System.Collections.ArrayList arrip;

		/// <summary>
		/// arrApps holds AppEntry values and arrRsvd holds a bool per app, appended together in
		/// SetupData so that index i of each, and item i of lvList, refer to the same app.
		/// </summary>
		public ArrayList arrApps;
		public ArrayList arrRsvd;

		public TcpClient tcpcli;
		public NetworkStream netStrm;

		/// <summary>
		/// Port of the list/install connection; targetportApplv is the port of the keepalive
		/// connection opened in FormAppiMain_Shown.
		/// </summary>
		public static int targetportApp = 50074;
		public static int targetportApplv = 50084;		//Keepalive
		public static string tgtip;
		public string targetIP;

		/// <summary>
		/// Raw reply to GET_APP_LIST with trailing NUL and newline characters removed; SetupData
		/// parses it.
		/// </summary>
		public string sContentsXML;

		public ImageList ilHeadIcon;

		public TcpClient tcpclilv;
		public NetworkStream netStrmlv;

		/// <summary>
		/// bDataSend records that the reservation was written; bIsErrorData stops
		/// FormAppiMain_FormClosing from sending and makes ShowStartupDialog close the form;
		/// bIsNodata picks the "no apps" message.
		/// </summary>
		public static bool bDataSend;
		public static bool bIsErrorData;
		public static bool bIsNodata;

		public string sResultXml;

		/// <summary>
		/// The same GUID serves as both the service ID and the interface ID passed to QueryService
		/// in wbexDesc_Navigated.
		/// </summary>
		private static Guid SID_STravelLogCursor = new Guid("7EBFDD80-AD18-11d3-A4C5-00C04F72D6B8");
		private static Guid IID_ITravelLogStg = new Guid("7EBFDD80-AD18-11d3-A4C5-00C04F72D6B8");

		private System.ComponentModel.IContainer components;
		public WebBrowserEx wbexDesc;
		private System.Windows.Forms.ListView lvList;
		private System.Windows.Forms.ColumnHeader clmAppName;
		private System.Windows.Forms.ColumnHeader clmAppAuth;
		private System.Windows.Forms.Button btnSend;
		private System.Windows.Forms.ColumnHeader clmAppID;
		private System.Windows.Forms.ColumnHeader clmAppDesc;
		private System.Windows.Forms.ColumnHeader clmAppReldate;
		private System.Windows.Forms.ColumnHeader clmAppNew;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnInstall;
		private System.Windows.Forms.ColumnHeader clmAppVer;
		private System.Windows.Forms.Timer timer1;
		private System.ComponentModel.BackgroundWorker backgroundWorker1;
		private System.ComponentModel.BackgroundWorker backgroundWorker2;
		private System.Windows.Forms.Label label2;

		/// <summary>
		/// IEnumTravelLogEntry interface
		/// </summary>
		[ComImport, Guid("7EBFDD85-AD18-11d3-A4C5-00C04F72D6B8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		internal interface IEnumTravelLogEntry
		{
			/// <summary>
			/// Fetches up to cElt entries; wbexDesc_Navigated asks for one at a time and stops when
			/// this returns S_FALSE.
			/// </summary>
			int Next([MarshalAs(UnmanagedType.U4)] int cElt, [MarshalAs(UnmanagedType.Interface)] ref ITravelLogEntry rgElt, [MarshalAs(UnmanagedType.U4)] ref int pcEltFetched);
			int Skip([MarshalAs(UnmanagedType.U4)] int cElt);
			int Reset();
			int Clone([MarshalAs(UnmanagedType.Interface)] ref IEnumTravelLogEntry ppenum);
		}

		/// <summary>
		/// Provides a generic mechanism to query for other interfaces if the current interface is not specific about the interface you seek
		/// Source: http://forums.microsoft.com/MSDN/ShowPost.aspx?PostID=1616334&SiteID=1
		/// </summary>
		[ComImport, Guid("6d5140c1-7436-11ce-8034-00aa006009fa"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		internal interface IServiceProvider
		{
			/// <summary>
			/// Implemented by the browser's ActiveX instance; used to reach its travel log.
			/// </summary>
			[return: MarshalAs(UnmanagedType.I4)]
			int QueryService(ref Guid guidService, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppvObject);
		}

		/// <summary>
		/// ITravelLogEntry Interface
		/// Source: http://msdn.microsoft.com/en-us/library/aa753219.aspx
		/// </summary>
		[ComImport, Guid("7EBFDD87-AD18-11d3-A4C5-00C04F72D6B8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		internal interface ITravelLogEntry
		{
			[return: MarshalAs(UnmanagedType.I4)]
			int GetTitle(ref StringBuilder ppszTitle);

			[return: MarshalAs(UnmanagedType.I4)]
			int GetURL(ref StringBuilder ppszUrl);
		}

		/// <summary>
		/// TLEF_ABSOLUTE combines the first three flags: 1 | 16 | 32 = 49.
		/// </summary>
		[Flags]
		internal enum TLENUMF : int
		{
			TLEF_RELATIVE_INCLUDE_CURRENT = 1,
			TLEF_RELATIVE_BACK = 16,
			TLEF_RELATIVE_FORE = 32,
			TLEF_INCLUDE_UNINVOKEABLE = 64,
			TLEF_ABSOLUTE = TLEF_RELATIVE_INCLUDE_CURRENT | TLEF_RELATIVE_BACK | TLEF_RELATIVE_FORE,
		}

		[ComImport, Guid("7EBFDD80-AD18-11d3-A4C5-00C04F72D6B8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		internal interface ITravelLogStg
		{
			[return: MarshalAs(UnmanagedType.I4)]
			int CreateEntry(string pszUrl, string pszTitle, ITravelLogEntry ptleRelativeTo, bool fPrepend, ref ITravelLogEntry pptle);
			[return: MarshalAs(UnmanagedType.I4)]
			int TravelTo(ITravelLogEntry ptle);
			[return: MarshalAs(UnmanagedType.I4)]
			int EnumEntries(TLENUMF ptle, ref IEnumTravelLogEntry ppenum);
			[return: MarshalAs(UnmanagedType.I4)]
			int FindEntries(TLENUMF ptle, string pszUrl, ref IEnumTravelLogEntry ppenum);
			[return: MarshalAs(UnmanagedType.I4)]
			int GetCount(TLENUMF flags, ref int pcEntries);
			[return: MarshalAs(UnmanagedType.I4)]
			int RemoveEntry([MarshalAs(UnmanagedType.Interface)] ITravelLogEntry ptle);
			[return: MarshalAs(UnmanagedType.I4)]
			int GetRelativeEntry(int iOffset, out ITravelLogEntry ptle);
		}
		/// <summary>
		/// Stores the IP in the static tgtip, which both connections use; the form starts hidden
		/// and minimized until ShowForm makes it visible.
		/// </summary>
		public FormAppiMain(string IP)
		{
			InitializeComponent();
			tgtip = IP;
			this.Visible = false;
			this.WindowState = FormWindowState.Minimized;
		}

		private void FormAppiMain_Load(object sender, EventArgs e)
		{
			cli = null;
			arrip = new System.Collections.ArrayList();
			arrApps = new System.Collections.ArrayList();
			arrRsvd = new System.Collections.ArrayList();

			bDataSend = false;
			bIsErrorData = false;
			bIsNodata = false;

			// backgroundWorker1 shows the owner's wait form and runs until backgroundWorker2
			// cancels it after the list request.
			backgroundWorker1.RunWorkerAsync();

			backgroundWorker2.RunWorkerAsync();
			// Pumps messages only until backgroundWorker2 reports busy, then lets Load return.
			while (true)
			{
				if (backgroundWorker2.IsBusy == true)
				{
					break;
				}
				Application.DoEvents();
			}
		}

		private void FormAppiMain_Shown(object sender, EventArgs e)
		{
			// ソケット
			try
			{
				WriteTraceLog("[TRC]KeepAliveAPPI    TCP接続開始");
				// Opens the keepalive connection that timer1_Tick writes to; on failure netStrmlv
				// stays null and the form is closed.
				this.tcpclilv = new System.Net.Sockets.TcpClient();
				this.tcpclilv.Connect(tgtip, targetportApplv);
				this.netStrmlv = this.tcpclilv.GetStream();
			}
			catch (Exception a)
			{
				ShowErrDialog("アプリケーションインストールを起動できません。" + Environment.NewLine + "PALROのシステムソフトウェアのバージョンが" + Environment.NewLine + "最新になっているか確認してください。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				System.Console.WriteLine(a.Message);
				System.Console.WriteLine("lv start failure.");
				base.Close();
				WriteTraceLog("[TRC]KeepAliveAPPI    TCP接続開始");
			}
			this.timer1.Start();
		}

		public void RequestAppList()
		{

			// Read buffer; each read appends only nRead bytes to strDest, so stale bytes past
			// nRead are never copied.
			byte[] data = new byte[1024];
			byte[] results = new byte[1024];

			WriteTraceLog("[TRC]AccessServerAPPI TCP接続開始");
			// ソケット作成
			this.tcpcli = new System.Net.Sockets.TcpClient();
			// An unreachable port throws here; backgroundWorker2_DoWork catches it and reports it
			// as a data error.
			this.tcpcli.Connect(tgtip, targetportApp);
			this.netStrm = this.tcpcli.GetStream();

			WriteTraceLog("[TRC]AccessServerAPPI 送信[GET_APP_LIST]");
			// 処理依頼
			string sConnect_String = "GET_APP_LIST";
			byte[] cBuf = System.Text.Encoding.UTF8.GetBytes(sConnect_String);
			netStrm.Write(cBuf, 0, cBuf.Length);

			// 返答受信
			int nRead;
			byte[] strDest = new byte[0];

			// Reading ends when the peer closes (Read returns 0) or a read takes over 10 seconds
			// and throws; bytes received before either are kept and parsed.
			netStrm.ReadTimeout = 10000;
			try
			{
				while (true)
				{
					//受信バッファの初期化
					Array.Clear(data, 0, data.Length);
					//受信
					nRead = netStrm.Read(data, 0, data.Length);

					//受信件数が0件
					if (nRead == 0)
					{
						break;
					}

					//コピー位置トラッキング
					int destIndex = strDest.Length;
					//配列のリサイズ
					Array.Resize<byte>(ref strDest, strDest.Length + nRead);
					//配列のマージ
					Array.Copy(data, 0, strDest, destIndex, nRead);

				}
			}
			catch (Exception e)
			{
				System.Console.Write(e.Message);
				WriteTraceLog("[ERR]AccessServerAPPI Read失敗[" + e.Message + "]");
			}
			string retResult = System.Text.Encoding.UTF8.GetString(strDest);

			// NULs are trimmed before newlines, so "…\n\0\0" ends up with both removed.
			sContentsXML = retResult.TrimEnd('\0');
			sContentsXML = sContentsXML.TrimEnd('\n');

			long ret = SetupData();
			// An empty list counts as an error even when parsing succeeded; in that case bIsNodata
			// is also set so the "no apps" message is shown.
			if (arrApps.Count == 0)
			{
				bIsErrorData = true;
			}

			if (ret == 0)
			{
				if (arrApps.Count == 0)
				{
					bIsNodata = true;
				}
				update_MainList();
			}
			else
			{
				bIsErrorData = true;
			}

			// Does nothing when neither flag was set; otherwise shows the matching message and
			// closes the form.
			ShowStartupDialog();
		}

		/// <summary>
		/// XML > arrApps...
		/// </summary>
		public long SetupData()
		{
			// Returns 0 on success, -2 when the reply contains any <error> element, -1 when the
			// XML will not parse or an <item> lacks one of the child elements (the [0] lookup then
			// yields null and .InnerText throws).
			long ret = 0;
			try
			{

				this.arrApps.Clear();
				XmlDocument doc = new XmlDocument();

				//XMLを解析してドキュメントを構築
				doc.LoadXml(this.sContentsXML);
				// The loop body returns on the first match, so the loop only tests whether an
				// <error> element exists.
				foreach (object obj1 in doc.GetElementsByTagName("error"))
				{
					Console.Write("<error>検出");
					ret = -2;
					return ret;
				}
				foreach (object obj1 in doc.GetElementsByTagName("item"))
				{
					FormAppiMain.AppEntry ett;
					XmlElement xe1 = (XmlElement)obj1;
					ett.strID = xe1.GetElementsByTagName("id")[0].InnerText;
					ett.strName = xe1.GetElementsByTagName("name")[0].InnerText;
					ett.strVer = xe1.GetElementsByTagName("version")[0].InnerText;
					ett.strIcon = xe1.GetElementsByTagName("icon")[0].InnerText;
					ett.strAuth = xe1.GetElementsByTagName("auth")[0].InnerText;
					ett.strDesc = xe1.GetElementsByTagName("desc")[0].InnerText;
					ett.strReldate = xe1.GetElementsByTagName("reldate")[0].InnerText;
					ett.bNew = xe1.GetElementsByTagName("new")[0].InnerText == "yes";
					ett.bReserved = xe1.GetElementsByTagName("reserved")[0].InnerText == "yes";
					// Entries added before an exception stay in arrApps and arrRsvd.
					this.arrApps.Add(ett);
					this.arrRsvd.Add(ett.bReserved);
				}
			}
			catch (Exception ex)
			{
				ret = -1;
				Console.Write(ex.Message);
			}
			return ret;
		}
		internal void update_MainList()
		{
			try
			{
				// InvokeRequired required compares the thread ID of the 
				// calling thread to the thread ID of the creating thread. 
				// If these threads are different, it returns true. 
				if (this.InvokeRequired)
				{
					// Called from backgroundWorker2's thread, so the work is re-run on the UI
					// thread through Invoke.
					update_MainListCallback d = new update_MainListCallback(update_MainList);
					this.Invoke(d, new object[] { });
				}
				else
				{
					ilHeadIcon = new ImageList();

					lvList.Items.Clear();

					foreach (FormAppiMain.AppEntry ett in this.arrApps)
					{
						ListViewItem li = new ListViewItem();
						// Each item's image index equals its position, matching the icon appended
						// to ilHeadIcon in the same iteration.
						li.ImageIndex = lvList.Items.Count;
						li.Text = ett.strName;
						li.Checked = ett.bReserved;
						// SubItems[0] is the name, so these become indexes 1 to 6;
						// lvList_SelectedIndexChanged reads index 3, the description URL.
						li.SubItems.Add(ett.strAuth);
						li.SubItems.Add(ett.strID);
						li.SubItems.Add(ett.strDesc);
						li.SubItems.Add(ett.strReldate);
						li.SubItems.Add(ett.bNew.ToString());
						li.SubItems.Add(ett.strVer);
						lvList.Items.Add(li);

						// Invalid base64 or image data throws; the catch below leaves the list
						// filled up to that item.
						byte[] imgBytes = Convert.FromBase64String(ett.strIcon);

						Image img = Image.FromStream(new MemoryStream(imgBytes, 0, imgBytes.Length), true);
						ilHeadIcon.ImageSize = new Size(40, 40);
						ilHeadIcon.Images.Add(img);
					}
					lvList.SmallImageList = ilHeadIcon;
					// Selecting the first item loads its description page; with no items this
					// throws and the catch absorbs it.
					lvList.Items[0].Selected = true;
					lvList.Select();
				}
			}
			catch (Exception e)
			{
				Console.Write(e.Message);
			}
		}
		private void btnInstall_Click(object sender, EventArgs e)
		{
			// 送信
			if (SendbackData(true))
			{
				bDataSend = true;
			}
			else
			{
				ShowErrDialog("データが送信できませんでした。" + Environment.NewLine + "PALROがインターネットに接続できるかを確認して" + Environment.NewLine + "もう一度最初から実行してください。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			FormAppiWaitDlg fw = new FormAppiWaitDlg();
			DialogResult dr = fw.ShowDialog(this);
			fw.Dispose();
			if (dr == DialogResult.Cancel)
			{
				ShowErrDialog("データが受信できませんでした。" + Environment.NewLine + "PALROがインターネットに接続できるかを確認して" + Environment.NewLine + "もう一度最初から実行してください。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			// Unchecking raises lvList_ItemCheck for each item, which sets its arrRsvd entry to
			// false.
			foreach (ListViewItem li in lvList.CheckedItems)
			{
				li.Checked = false;
			}
			FormAppiResultDlg frd = new FormAppiResultDlg();
			dr = frd.ShowDialog(this);
			frd.Dispose();

			if (dr == DialogResult.Cancel)
			{
				ShowErrDialog("データが受信できませんでした。" + Environment.NewLine + "PALROがインターネットに接続できるかを確認して" + Environment.NewLine + "もう一度最初から実行してください。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
		}

		private void btnSend_Click(object sender, EventArgs e)
		{
			if (SendbackData(true))
			{
				bDataSend = true;
			}
			// Closes even when the send failed; bDataSend then stays false, so
			// FormAppiMain_FormClosing tries the send once more.
			Close();
		}

		/// <summary>
		/// Builds comma-separated ID lists from arrRsvd: apps A (reserved), B (not) and C
		/// (reserved) give reserve "A,C" and cancel "B". Writes to netStrm, the list connection, so
		/// it fails and returns false if that connection was never opened or has dropped.
		/// </summary>
		private bool SendbackData(bool bInstall)
		{
			string resString = "";
			string deleteString = "";

			int i;
			for (i = 0; i < this.arrApps.Count; i++)
			{
				if ((bool)this.arrRsvd[i])
				{
					resString = resString + (resString == "" ? "" : ",") + ((FormAppiMain.AppEntry)this.arrApps[i]).strID;
				}
				else
				{
					deleteString = deleteString + (deleteString == "" ? "" : ",") + ((FormAppiMain.AppEntry)this.arrApps[i]).strID;
				}
			}

			// Every app appears in exactly one of the two lists, so the reply states the full
			// choice, not just changes.
			string sSendXml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
							  "<a31>" +
							   "   <reserves>" +
							   "       <reserve>" + resString + "</reserve>" +
							   "   </reserves>" +
								"   <cancels>" +
								 "       <cancel>" + deleteString + "</cancel>" +
								  "   </cancels>" +
								   "   <install>" +
								   (bInstall ? "yes" : "no") +
								   "</install>" +
								   "</a31>";
			System.Console.Write(sSendXml);

			byte[] data = new byte[1024];
			try
			{
				// 処理依頼
				string sConnect_String = "INSTALL_APP";
				byte[] all_data = System.Text.Encoding.UTF8.GetBytes(sConnect_String);
				netStrm.Write(all_data, 0, all_data.Length);

				// 送信データ
				byte[] byteData = System.Text.Encoding.UTF8.GetBytes(sSendXml);

				int sendLen = 0;
				int sendCount = 0;
				// Writes in chunks of at most 1024 bytes: 2500 bytes go out as 1024, 1024 and 452.
				while (sendCount < byteData.Length)
				{
					Array.Clear(data, 0, data.Length);
					if (byteData.Length - sendCount > data.Length)
					{
						sendLen = data.Length;
					}
					else
					{
						sendLen = byteData.Length - sendCount;
					}

					Array.Copy(byteData, sendCount, data, 0, sendLen);
					netStrm.Write(data, 0, sendLen);

					sendCount += sendLen;
				}
			}
			catch (Exception e)
			{
				System.Console.Write(e.Message);
				WriteTraceLog("[ERR]AccessServerAPPI Write失敗[" + e.Message + "]");
				return false;
			}
			return true;
		}

		private void lvList_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (lvList.SelectedItems.Count <= 0)
			{
				return;
			}
			// Column 3 holds strDesc; text that is not an absolute URI makes the Uri constructor
			// throw.
			Uri _uri = new Uri(lvList.SelectedItems[0].SubItems[3].Text);
			wbexDesc.Navigate(_uri);
		}

		private void FormAppiMain_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Sends the current choice only if nothing was sent yet and the list loaded without
			// error, so closing after a failed load sends nothing.
			if (!bDataSend && !bIsErrorData)
			{
				if (SendbackData(true))
				{
					bDataSend = true;
				}
			}

			// Pauses 100 ms between the last write and closing the streams.
			System.Threading.Thread.Sleep(100);

			if (netStrm != null)
			{
				netStrm.Close();
				netStrm.Dispose();
				netStrm = null;
				WriteTraceLog("[TRC]AccessServerAPPI stream終了");
			}
			if (tcpcli != null)
			{
				tcpcli.Close();
				tcpcli = null;
				WriteTraceLog("[TRC]AccessServerAPPI TCP接続終了");
			}

			if (netStrmlv != null)
			{
				netStrmlv.Close();
				netStrmlv.Dispose();
				netStrmlv = null;
				WriteTraceLog("[TRC]KeepAliveAPPI    stream終了");
			}
			if (tcpclilv != null)
			{
				tcpclilv.Close();
				tcpclilv = null;
				WriteTraceLog("[TRC]KeepAliveAPPI    TCP接続終了");
			}
			if (Owner != null)
			{
				((FormMain)Owner).CloseWaitForm();
			}
		}

		/// <summary>
		/// Cancels every resize so the zero-width ID, description, date and flag columns stay
		/// hidden.
		/// </summary>
		private void lvList_ColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
		{

			e.NewWidth = this.lvList.Columns[e.ColumnIndex].Width;
			e.Cancel = true;
		}

		private void lvList_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			// ItemCheck fires before Checked changes, so the negated current state is the new one:
			// an unchecked item being checked stores true.
			this.arrRsvd[e.Index] = !this.lvList.Items[e.Index].Checked;
		}

		private void lvList_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			// ItemChecked fires after the change, so CheckedItems already includes it.
			this.btnInstall.Enabled = this.lvList.CheckedItems.Count != 0;
		}

		/// <summary>
		/// Removes entries behind the current page from the browser's travel log, at most nine per
		/// navigation, stopping early when the enumerator has no more entries or the browser can no
		/// longer go back.
		/// </summary>
		private void wbexDesc_Navigated(object sender, WebBrowserNavigatedEventArgs e)
		{
			FormAppiMain.IServiceProvider spExplorer = wbexDesc.ActiveXInstance as FormAppiMain.IServiceProvider;
			object objectTravelLogStg = new object();
			try
			{
				spExplorer.QueryService(ref SID_STravelLogCursor, ref IID_ITravelLogStg, out objectTravelLogStg);
				FormAppiMain.ITravelLogStg travelLogStg = objectTravelLogStg as FormAppiMain.ITravelLogStg;
				FormAppiMain.IEnumTravelLogEntry enumTravelLogEntry = null;
				try
				{
					travelLogStg.EnumEntries(FormAppiMain.TLENUMF.TLEF_RELATIVE_BACK, ref enumTravelLogEntry);
					for (int i = 0; i < 9; i++)
					{
						FormAppiMain.ITravelLogEntry travelLogEntry = null;
						try
						{
							int elementsFetched = 0;
							// S_FALSE means no more entries.
							if (enumTravelLogEntry.Next(1, ref travelLogEntry, ref elementsFetched) == S_FALSE)
							{
								break;
							}
							if (travelLogEntry != null)
							{
								travelLogStg.RemoveEntry(travelLogEntry);
								System.Console.WriteLine(wbexDesc.CanGoBack);
								if (!wbexDesc.CanGoBack)
								{
									break;
								}
							}
						}
						finally
						{
							if (travelLogEntry != null)
							{
								Marshal.ReleaseComObject(travelLogEntry);
							}
						}
					}
					// Returning from inside the try still runs both finally blocks, releasing the
					// enumerator and the travel log object.
					return;
				}
				finally
				{
					Marshal.ReleaseComObject(enumTravelLogEntry);
				}
			}
			finally
			{
				Marshal.ReleaseComObject(objectTravelLogStg);
			}
		}

		/// <summary>
		/// Runs every 30000 ms once FormAppiMain_Shown starts it.
		/// </summary>
		private void timer1_Tick(object sender, EventArgs e)
		{
			// Null when the keepalive connection in FormAppiMain_Shown failed, since the timer is
			// started regardless.
			if (netStrmlv == null)
			{
				return;
			}

			try
			{
				string sConnect_String = "alive";
				byte[] cBuf = System.Text.Encoding.UTF8.GetBytes(sConnect_String);
				netStrmlv.Write(cBuf, 0, cBuf.Length);

				System.Console.WriteLine("TR timer");
			}
			catch (Exception exp)
			{
				// FormMain.isShowErrMsg is shared, so only the first failed write shows the
				// message and closes this form and the owner's main form.
				if (FormMain.isShowErrMsg == false)
				{
					FormMain.isShowErrMsg = true;
					ShowErrDialog("ATOM との通信が切れました。" + Environment.NewLine + "ネットワークの状態を確認して" + Environment.NewLine + "もう一度最初からやり直してください。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					Close();
					((FormMain)this.Owner).CloseMainForm();
				}
				System.Console.Write(exp.Message);
			}
		}

		/// <summary>
		/// Keeps the owner's wait form up until backgroundWorker2_DoWork calls CancelAsync;
		/// backgroundWorker1_RunWorkerCompleted then closes it.
		/// </summary>
		private void backgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			((FormMain)this.Owner).ShowWaitForm();
			while (true)
			{
				if (backgroundWorker1.CancellationPending)
				{
					e.Cancel = true;
					return;
				}
				Application.DoEvents();
			}
		}

		private void backgroundWorker1_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			if (Owner != null)
			{
				((FormMain)this.Owner).CloseWaitForm();
			}
		}

		private void backgroundWorker2_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			try
			{
				RequestAppList();
			}
			catch (Exception exp)
			{
				// The list port cannot be reached: reported as data that could not be fetched.
				System.Console.Write(exp.Message);
				bIsErrorData = true;
				ShowStartupDialog();
			}
			// Cancels backgroundWorker1 whether or not the request succeeded, so the wait form is
			// always closed.
			backgroundWorker1.CancelAsync();
		}

		internal void ShowForm()
		{
			try
			{
				if (this.InvokeRequired)
				{
					ShowFormDelegate d = new ShowFormDelegate(ShowForm);
					this.Invoke(d, new object[] { });
				}
				else
				{
					this.Visible = true;
					this.WindowState = FormWindowState.Normal;
					// Centres on the owner: owner X 100, width 1000 and this width 883 give X =
					// 100 + 117 / 2 = 158 after integer division.
					this.Location = new System.Drawing.Point(
						Owner.Location.X + (Owner.Width - this.Width) / 2,
						Owner.Location.Y + (Owner.Height - this.Height) / 2);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}

		private void backgroundWorker2_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			// Runs after backgroundWorker2_DoWork ends, including when ShowStartupDialog has
			// already closed the form; the catch in ShowForm absorbs any resulting exception.
			ShowForm();
		}

		private static void WriteTraceLog(string msg)
		{
		}

		/// <summary>
		/// Marshals to the UI thread; with bIsErrorData false nothing happens and the list stays
		/// open.
		/// </summary>
		internal void ShowStartupDialog()
		{
			try
			{
				if (this.InvokeRequired)
				{
					ShowStartupDialogDelegate d = new ShowStartupDialogDelegate(ShowStartupDialog);
					this.Invoke(d, new object[] { });
				}
				else
				{
					if (bIsErrorData)
					{
						if (bIsNodata)
						{
							MessageBox.Show(this, "インストールできるアプリケーションがありません。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
						}
						else
						{
							MessageBox.Show(this, "データが取得できませんでした。" + Environment.NewLine + "ATOM Gardenへの登録が完了しているか" + Environment.NewLine + "PALROがインターネットに接続できるかを確認して" + Environment.NewLine + "もう一度実行してください。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
						}
						// bIsErrorData is set on this path, so FormAppiMain_FormClosing sends nothing.
						Close();
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}

		/// <summary>
		/// Marshals to the UI thread so worker threads can call it; the dialog is modal to this
		/// form.
		/// </summary>
		internal void ShowErrDialog(string strErrMsg, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			try
			{
				if (this.InvokeRequired)
				{
					ShowErrDialogDelegate d = new ShowErrDialogDelegate(ShowErrDialog);
					this.Invoke(d, new object[] { strErrMsg, caption, buttons, icon });
				}
				else
				{
					MessageBox.Show(this, strErrMsg, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}
		public delegate void ShowErrDialogDelegate(string strErrMsg, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
		private delegate void update_MainListCallback();
		private delegate void ShowFormDelegate();
		private delegate void ShowStartupDialogDelegate();
		#region Windows フォーム デザイナで生成されたコード

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The designer setup gives only the name and version columns a visible width, sets timer1
		/// to 30000 ms, and lets backgroundWorker1 accept cancellation.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormAppiMain));
			this.lvList = new System.Windows.Forms.ListView();
			this.clmAppName = new System.Windows.Forms.ColumnHeader();
			this.clmAppAuth = new System.Windows.Forms.ColumnHeader();
			this.clmAppID = new System.Windows.Forms.ColumnHeader();
			this.clmAppDesc = new System.Windows.Forms.ColumnHeader();
			this.clmAppReldate = new System.Windows.Forms.ColumnHeader();
			this.clmAppNew = new System.Windows.Forms.ColumnHeader();
			this.clmAppVer = new System.Windows.Forms.ColumnHeader();
			this.btnSend = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.btnInstall = new System.Windows.Forms.Button();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
			this.backgroundWorker2 = new System.ComponentModel.BackgroundWorker();
			this.wbexDesc = new DravanorFwapparWin.WebBrowserEx();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lvList
			// 
			this.lvList.CheckBoxes = true;
			this.lvList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.clmAppName,
            this.clmAppAuth,
            this.clmAppID,
            this.clmAppDesc,
            this.clmAppReldate,
            this.clmAppNew,
            this.clmAppVer});
			this.lvList.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lvList.FullRowSelect = true;
			this.lvList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvList.HideSelection = false;
			this.lvList.Location = new System.Drawing.Point(0, 42);
			this.lvList.MultiSelect = false;
			this.lvList.Name = "lvList";
			this.lvList.Size = new System.Drawing.Size(320, 416);
			this.lvList.TabIndex = 0;
			this.lvList.UseCompatibleStateImageBehavior = false;
			this.lvList.View = System.Windows.Forms.View.Details;
			this.lvList.ColumnWidthChanging += new System.Windows.Forms.ColumnWidthChangingEventHandler(this.lvList_ColumnWidthChanging);
			this.lvList.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lvList_ItemCheck);
			this.lvList.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lvList_ItemChecked);
			this.lvList.SelectedIndexChanged += new System.EventHandler(this.lvList_SelectedIndexChanged);
			// 
			// clmAppName
			// 
			this.clmAppName.Text = "特技";
			this.clmAppName.Width = 200;
			// 
			// clmAppAuth
			// 
			this.clmAppAuth.Text = "作者";
			this.clmAppAuth.Width = 0;
			// 
			// clmAppID
			// 
			this.clmAppID.Text = "ID";
			this.clmAppID.Width = 0;
			// 
			// clmAppDesc
			// 
			this.clmAppDesc.Text = "Desc";
			this.clmAppDesc.Width = 0;
			// 
			// clmAppReldate
			// 
			this.clmAppReldate.Text = "Reldate";
			this.clmAppReldate.Width = 0;
			// 
			// clmAppNew
			// 
			this.clmAppNew.Text = "New";
			this.clmAppNew.Width = 0;
			// 
			// clmAppVer
			// 
			this.clmAppVer.Text = "バージョン";
			this.clmAppVer.Width = 95;
			// 
			// btnSend
			// 
			this.btnSend.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.btnSend.Location = new System.Drawing.Point(747, 487);
			this.btnSend.Name = "btnSend";
			this.btnSend.Size = new System.Drawing.Size(127, 49);
			this.btnSend.TabIndex = 2;
			this.btnSend.Text = "予約して終了";
			this.btnSend.UseVisualStyleBackColor = true;
			this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.label1.Location = new System.Drawing.Point(3, 461);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(202, 16);
			this.label1.TabIndex = 4;
			this.label1.Text = "おぼえる特技を選んでください。";
			this.label1.Visible = false;
			// 
			// btnInstall
			// 
			this.btnInstall.Font = new System.Drawing.Font("MS UI Gothic", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.btnInstall.Location = new System.Drawing.Point(97, 487);
			this.btnInstall.Name = "btnInstall";
			this.btnInstall.Size = new System.Drawing.Size(127, 49);
			this.btnInstall.TabIndex = 1;
			this.btnInstall.Text = "おぼえる";
			this.btnInstall.UseVisualStyleBackColor = true;
			this.btnInstall.Visible = false;
			this.btnInstall.Click += new System.EventHandler(this.btnInstall_Click);
			// 
			// timer1
			// 
			this.timer1.Interval = 30000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// backgroundWorker1
			// 
			this.backgroundWorker1.WorkerSupportsCancellation = true;
			this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
			this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
			// 
			// backgroundWorker2
			// 
			this.backgroundWorker2.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker2_DoWork);
			this.backgroundWorker2.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker2_RunWorkerCompleted);
			// 
			// wbexDesc
			// 
			this.wbexDesc.AllowWebBrowserDrop = false;
			this.wbexDesc.IsWebBrowserContextMenuEnabled = false;
			this.wbexDesc.Location = new System.Drawing.Point(326, 0);
			this.wbexDesc.MinimumSize = new System.Drawing.Size(20, 20);
			this.wbexDesc.Name = "wbexDesc";
			this.wbexDesc.Size = new System.Drawing.Size(550, 458);
			this.wbexDesc.TabIndex = 3;
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.label2.Location = new System.Drawing.Point(3, 1);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(317, 39);
			this.label2.TabIndex = 5;
			this.label2.Text = "覚えさせたい特技を「予約」して、\r\nATOM Settingを終了してください。";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// FormAppiMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(877, 540);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.btnInstall);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnSend);
			this.Controls.Add(this.lvList);
			this.Controls.Add(this.wbexDesc);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(883, 568);
			this.MinimumSize = new System.Drawing.Size(883, 568);
			this.Name = "FormAppiMain";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ATOM Setting";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormAppiMain_FormClosing);
			this.Load += new System.EventHandler(this.FormAppiMain_Load);
			this.Shown += new System.EventHandler(this.FormAppiMain_Shown);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

	}
}
