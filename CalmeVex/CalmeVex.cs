/*
 * Finds devices on the local network over UDP, lets the user pick one in a modal SelectorForm, and
 * then runs the command exchanges with the chosen device. ShowSelector starts SearchDravanor on a
 * background thread, which broadcasts a request from each unicast address of each usable
 * interface, gathers valid replies into dravanorList with one entry per serial number, and hands
 * the list to the form while the dialog is open. Once the dialog closes, the caller passes the
 * local endpoint and address that found the device to CheckAuth, RequestAuth, CancelAuth and
 * LaunchDravanorApplication. Each of these sends a command to dravanorPort and waits for the
 * device's reply on selectorPort, trying up to three times. AppWakeupReady then waits on another
 * thread for the device's ready request and answers it. Every receive opens its own UdpClient on
 * selectorPort and closes it afterwards, so the search, the exchanges and the ready threads must
 * not overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using System.Diagnostics;

namespace CalmeVex
{

    // 未設定表示タイプ
    public enum LastSelectType
    {
        /// <summary>
        /// These values are only passed on to the form by SetDefaultDravanor; nothing in this class
        /// branches on them.
        /// </summary>
        DravanorName,
        DravanorHostName,
        DravanorIpAddr,
        DravanorSerial
    }

    /// <summary>
    /// Holds the form, the search results and the state that the public calls share. The setters,
    /// ShowSelector, and then the exchange calls are meant to be used in that order on one
    /// instance.
    /// </summary>
    public class CalmeVex
    {
        /// <summary>
        /// Only the search writes to this trace source, logging each responding address. The
        /// finalizer flushes it.
        /// </summary>
        static TraceSource tracelog = new TraceSource("pplog");
        
        
        /// <summary>
        /// Used as the receive timeout for every unicast address in the search. The wait on an
        /// address ends once this many milliseconds pass with no datagram.
        /// </summary>
        private int broadcastTimeout = 2000;                // ブロードキャストのタイムアウト(ms)
        /// <summary>
        /// The destination port for the broadcast and for every command. LoopInterface also binds
        /// its local send socket to this same port number, and that endpoint is the useEP handed
        /// back to the exchange calls.
        /// </summary>
        private int dravanorPort = 50070;                      // パロの接収受付ポート
        /// <summary>
        /// Every reply is read on this port. The search, each exchange, AppWakeupReceive and
        /// SendLaunchResult each bind a new UdpClient to it, so only one of them can hold it at a
        /// time.
        /// </summary>
        private int selectorPort = 50071;                   // こっちの受取ポート
        private string broadcastAddr = "255.255.255.255";   // ブロードキャストアドレス
        /// <summary>
        /// LoopInterface adds a timestamp to this before sending it.
        /// </summary>
        private string broadcastMsg = "MFA REQ HOSTNAME2";  // 送信データ
        private string checkauthMsg = "REQ CHECKAUTH";      // 認証チェック問い合わせ
        /// <summary>
        /// The trailing space separates the verb from the auth code, which RequestAuth appends
        /// directly.
        /// </summary>
        private string authMsg = "REQ REQUESTAUTH ";        // 認証問い合わせ
        private string cancelauthMsg = "REQ CANCELAUTH";    // 認証キャンセル

        /// <summary>
        /// Copied from the form after the dialog closes. It is the local endpoint the chosen device
        /// was found through.
        /// </summary>
        private IPEndPoint usedNetEP;
        /// <summary>
        /// Shown in the preset dialog's first description and again after a successful launch
        /// reply. It is null until SetReadyMsg is called.
        /// </summary>
        private string readyMsg;
        private Thread dravanorSearch;
        /// <summary>
        /// Set only by AppWakeupReady. The finalizer joins it.
        /// </summary>
        private Thread launchResultRecv;

        private SelectorForm mainForm;                      // 自分のメインフォーム
        private Bitmap listIcon;
        private Bitmap lastIcon;
        private int appPort;
        private string launcherCmd;
        private string dravanorSerial;
        /// <summary>
        /// Filled from the form when ShowSelector returns. The Get… accessors read it, so they need
        /// a completed ShowSelector call.
        /// </summary>
        private DravanorEntry dravanorInfo;
        public  DravanorEntry dravanorFastInfo;
        public string serialNoPreset;
        /// <summary>
        /// Set to true by the four-argument ShowSelector and to false by the three-argument one. At
        /// the end of the search, the search thread reads it to decide whether to look up
        /// serialNoPreset.
        /// </summary>
        public bool bIsPreset;

        /// <summary>
        /// Each notice comes in groups of three lines, passed together to SetDescription. They are
        /// public, so callers can replace the text before the methods that show them run.
        /// </summary>
        public string notice_find_01 = "ATOM を見つけました。";
        public string notice_find_02 = "接続する ATOM を選んでください。";
        public string notice_find_03 = "";
        public string notice_tout_01 = "ATOM が見つかりませんでした。";
        public string notice_tout_02 = "ネットワークの状態を確認してください。";
        public string notice_tout_03 = "";
        public string notice_busy_01 = "ATOM が忙しいようなので実行できません。";
        public string notice_busy_02 = "しばらくしてからもう一度実行してください。";
        public string notice_busy_03 = "";
        public string notice_lost_01 = "ATOM が見つからないため実行できません。";
        public string notice_lost_02 = "ネットワークの状態を確認し、";
        public string notice_lost_03 = "もう一度実行してください。";
        public string notice_olds_01 = "システムソフトウェアのバージョンが";
        public string notice_olds_02 = "対応していません。ATOM を";
        public string notice_olds_03 = "最新の状態にして、お使いください。";
        public string notice_addr_use_01 = "ATOM ガジェットで、ATOM を探しています。";
        public string notice_addr_use_02 = "しばらくしてからもう一度実行してください。";
        public string notice_addr_use_03 = "";

        /// <summary>
        /// Cleared at the start of each search and set by SearchCancel. The search thread checks it
        /// between receives, after each address and after each interface.
        /// </summary>
        private bool loopCancel;
        /// <summary>
        /// Set only by the finalizer. SendLaunchResult loops while it is false, so that loop
        /// otherwise ends only when a receive throws, usually on its timeout.
        /// </summary>
        private bool selectorEnd;
        /// <summary>
        /// When true, and when the serial number matches the one given to SetDefaultDravanor, all
        /// four exchange calls return 1 without any network traffic.
        /// </summary>
        private bool noLauncher;

        /// <summary>
        /// Holds DravanorEntry items, with at most one per strSerialNo. It is cleared when a search
        /// starts and passed to the form when the search ends.
        /// </summary>
        public ArrayList dravanorList;

        public CalmeVex()
        {
            // The form is created here, so SetDefaultDravanor, SetLastIcon and SetDialogTitle can
            // already reach it before ShowSelector.
            mainForm = new SelectorForm();
            indifunc = null;
            dravanorList = new ArrayList();

            // The search's Debug.WriteLine calls go to this file listener. AutoFlush writes each
            // line straight away.
            TextWriterTraceListener myWriter = new TextWriterTraceListener("c:\\garnero\\text.log", "LogFile");
            Debug.Listeners.Add(myWriter);
            Debug.AutoFlush = true;
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the object. It stops SendLaunchResult's
        /// loop and gives the launch thread up to five seconds to end.
        /// </summary>
        ~CalmeVex()
        {
            selectorEnd = true;
            if (launchResultRecv != null)
            {
                launchResultRecv.Join(5000);
            }
            tracelog.Flush();
        }

        public delegate void CallbackMethod();
        /// <summary>
        /// Called just before the final "ready" message in both launch paths, and from
        /// ConnectUsbReady. From AppWakeupReceive it runs on that background thread, not the UI
        /// thread.
        /// </summary>
        public        CallbackMethod indifunc;

        public void SetCallback(CallbackMethod func)
        {
            indifunc = func;
        }
        
        // ----------------
        // 探して選ぶ
        // ----------------
        public string ShowSelector(Form appForm, string appLauncherCmd)
        {
            // Uses the non-preset path with noLauncher false.
            return ShowSelector(appForm, appLauncherCmd, false);
        }

        // ----------------
        // 探して選ぶ
        // ----------------
        public string ShowSelector(Form appForm, string appLauncherCmd, bool noLauncher, string serialNo)
        {

            // Takes the preset path: the search thread later selects serialNo in the list, or
            // shows the lost notice if the search did not find it.
            serialNoPreset = serialNo;
            bIsPreset = true;

            string selectDravanorIp = "";

            this.noLauncher = noLauncher;
            if (bIsPreset)
            {
                mainForm.SetFormStyleDirectLaunch();
            }

            // The search starts before the dialog opens. Its results arrive through the form while
            // ShowDialog blocks here.
            SearchDravanor();
            mainForm.SetParent(this);
            mainForm.SetDescription(readyMsg, "", "", null);
            mainForm.SetIcon(SelectorForm.SelectorState.SELECT);
            if (listIcon == null)
            {
                mainForm.SetListIcon(global::CalmeVex.Properties.Resources.dravanorIcon);
            }
            else
            {
                mainForm.SetListIcon(listIcon);
            }
            this.launcherCmd = appLauncherCmd;
            // Blocks until the form closes, for example through FormClose from a launch path or
            // from ConnectUsbReady. Only after that are the selection and the endpoint read.
            mainForm.ShowDialog(appForm);
            // A null selection, such as after a cancel, is turned into an empty string, so callers
            // never get null from ShowSelector.
            selectDravanorIp = mainForm.GetSelectedDravanor();
            usedNetEP = mainForm.GetEndPoint();
            dravanorInfo = mainForm.GetDravanorInfo();
            if (selectDravanorIp == null)
            {
                selectDravanorIp = "";
            }
            return selectDravanorIp;
        }

        // ----------------
        // 探して選ぶ
        // ----------------
        public string ShowSelector(Form appForm, string appLauncherCmd, bool noLauncher)
        {
            // Same flow as the preset overload, but it opens in the FIND state with a searching
            // message instead of readyMsg.
            string selectDravanorIp = "";

            this.noLauncher = noLauncher;
            bIsPreset = false;

            SearchDravanor();
            mainForm.SetParent(this);
            mainForm.SetDescription("ATOM を探しています。", "", "", null);
            mainForm.SetIcon(SelectorForm.SelectorState.FIND);
            if (listIcon == null)
            {
                mainForm.SetListIcon(global::CalmeVex.Properties.Resources.dravanorIcon);
            }
            else
            {
                mainForm.SetListIcon(listIcon);
            }
            this.launcherCmd = appLauncherCmd;
            mainForm.ShowDialog(appForm);
            selectDravanorIp = mainForm.GetSelectedDravanor();
            usedNetEP = mainForm.GetEndPoint();
            dravanorInfo = mainForm.GetDravanorInfo();
            if (selectDravanorIp == null)
            {
                selectDravanorIp = "";
            }
            return selectDravanorIp;
        }

        /// <summary>
        /// These getters are valid only after ShowSelector has returned; dravanorInfo is copied from
        /// the form at that point.
        /// </summary>
        public string GetSerialNum() { return dravanorInfo.strSerialNo; }
        /// <summary>
        /// Each of these throws if ShowSelector has not set dravanorInfo, or has set it to null.
        /// </summary>
        public string GetHostName()  { return dravanorInfo.strHostname; }
        public string GetDravanorName() { return dravanorInfo.strDravanorName; }
        public string GetIpAddress() { return dravanorInfo.strIP; }
        public bool   IsRestriction() { return dravanorInfo.isRestriction; }

        /// <summary>
        /// dravanorFastInfo is public and is never assigned in this class; its getters return whatever
        /// the caller stored there.
        /// </summary>
        public string GetFastSerialNum() { return dravanorFastInfo.strSerialNo; }
        /// <summary>
        /// These read dravanorFastInfo directly and do no network work.
        /// </summary>
        public string GetFastHostName()  { return dravanorFastInfo.strHostname; }
        public string GetFastDravanorName() { return dravanorFastInfo.strDravanorName; }
        public string GetFastIpAddress() { return dravanorFastInfo.strIP; }
        public bool IsFastRestriction() { return dravanorFastInfo.isRestriction; }

        public void SetListIcon(Bitmap icon)
        {
            listIcon = icon;
        }

		/// <summary>
		/// The value is also kept as dravanorSerial, which the no-launcher shortcut in the auth and
		/// launch methods compares with the serial number.
		/// </summary>
		public void SetDefaultDravanor(LastSelectType type, string dravanorName)
		{
		    // Stored before it is handed to the form, so the no-launcher shortcut works even when
		    // the form is never shown.
		    this.dravanorSerial = dravanorName;
		    this.mainForm.SetDefaultDravanor(type, dravanorName);
		}

        public void SetLastIcon(Bitmap lastBitmap)
        {
            this.lastIcon = lastBitmap;
            mainForm.SetLastIcon(lastBitmap);
        }

        public void SetApplicationPort(int port)
        {
            // SendLaunchResult sends its acknowledgement to this port on the selected device. It
            // is 0 until it is set.
            appPort = port;
        }

        public void SetReadyMsg(string msg)
        {
            readyMsg = msg;
        }

        public void SetDialogTitle(string title)
        {
            mainForm.Text = title;
        }

        
        // ----------------
        // privates
        // ----------------

        private DravanorEntry ParseDravanorData(IPEndPoint ipdp, Byte[] data, ref bool bIsValidData)
        {
            // Every field starts empty, so a rejected reply still returns an entry with no nulls
            // in its strings. Callers must check bIsValidData before using it.
            DravanorEntry pe = new DravanorEntry();
            pe.strDravanorName = "";
            pe.strHostname = "";
            pe.strIP = "";
            pe.strSerialNo = "";
            pe.selectedEP = null;
            pe.isRestriction = false;
 
            bIsValidData = false;

            string retString = Encoding.UTF8.GetString(data);
            // A reply is split on single spaces and must have exactly six fields. For example,
            // "ACK HOSTNAME2 h1 n1 S1 GROWN" gives hostname h1, name n1, serial S1 and
            // isRestriction false. Two spaces in a row create an empty field, which makes the
            // count wrong, so that reply is rejected.
            string[] resultArray = retString.Split(' ');
            Console.WriteLine(retString);
            if ((resultArray.Count() == 6) && (resultArray[0] == "ACK") && (resultArray[1] == "HOSTNAME2"))
            {
                // The address comes from the sender of the datagram, not from the reply text.
                pe.strIP = ipdp.Address.ToString();
                Console.WriteLine(pe.strIP);
                tracelog.TraceInformation(pe.strIP);
                pe.strHostname = resultArray[2];
                pe.strDravanorName = resultArray[3];
                pe.strSerialNo = resultArray[4];
                // Only the exact text GROWN in the sixth field clears the restriction. Any other
                // text, including GROWN followed by extra characters, sets it.
                pe.isRestriction = (resultArray[5] == "GROWN") ? false : true;
                bIsValidData = true;
            }
            return pe;
        }

        // 指定アドレスから届いたデータのみ受け取る
        private static byte[] ReceiveFrom(UdpClient u, IPAddress expected)
        {
            // Datagrams from other senders are dropped and the loop reads again. The only ways out
            // are a return, or the exception that Receive throws on its timeout. The timeout
            // therefore counts per datagram, so traffic from other hosts keeps restarting the
            // wait.
            while (true)
            {
                IPEndPoint remoteEP = null;
                byte[] result = u.Receive(ref remoteEP);
                if (remoteEP != null && remoteEP.Address.Equals(expected))
                {
                    return result;
                }
            }
        }

        // 交換に使ったソケットを閉じる（作られたものだけ）
        private static void CloseExchange(Socket mysocket, UdpClient u)
        {
            // Either argument may be null, which happens when creation failed part way through or
            // when the caller has no send socket.
            if (mysocket != null)
            {
                mysocket.Close();
            }
            if (u != null)
            {
                u.Close();
            }
        }

        // インターフェイスをループさせる
        private void LoopInterface(NetworkInterface ni)
        {
            // Cleared for each interface, so after a search it reflects only the last interface
            // tried. SearchDravanorTask reads it to decide whether to run a second pass.
            m_bAddressAlreadyInUse = false;
            
            // The broadcast is sent from one socket bound to a single local address. That socket
            // is rebuilt after each address, because a socket can be bound only once.
            Socket mainsocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            int szBuf_TrueValue = 1;
            mainsocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, szBuf_TrueValue);
            
            mainsocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
            IPInterfaceProperties ipip = ni.GetIPProperties();
            IPAddress bcip = IPAddress.Parse(broadcastAddr);
            Byte[] sData = Encoding.UTF8.GetBytes(broadcastMsg);
            IPEndPoint targetIDP = new IPEndPoint(bcip, dravanorPort);
            DateTime dt = DateTime.Now;
            // The timestamp is appended after the request text as a space, a comma and a date-time
            // in year/month/day hour:minute:second form.
            String timestamp = dt.ToString(" ,yyyy/MM/dd HH:mm:ss");
        
            byte[] bytestamp = System.Text.Encoding.ASCII.GetBytes(timestamp);
        
            // データをコピー
            List<byte> tmp = new List<byte>(sData.Length + bytestamp.Length);
        
            tmp.AddRange(sData);
            tmp.AddRange(bytestamp);
        
            sData = tmp.ToArray();
            
            // Every unicast address of the interface is tried in turn. An address the IPv4 socket
            // cannot bind, such as an IPv6 address, fails in the inner catch and the loop moves on
            // to the next one.
            foreach (UnicastIPAddressInformation ip in ipip.UnicastAddresses)
            {
                IPEndPoint mydp = new IPEndPoint(ip.Address, dravanorPort);

                try
                {
                    // A new receiver is created for each address, and it must exist before the
                    // broadcasts go out so that no early reply is missed. If the port is already
                    // taken, this throws into the SocketException handler below.
                    UdpClient u = new UdpClient(selectorPort);
                    u.DontFragment = true;
                    u.Client.ReceiveTimeout = broadcastTimeout;

                    try
                    {
                        // This local endpoint, the address with dravanorPort, is stored on each
                        // entry found through it as selectedEP.
                        mainsocket.Bind(mydp);
                        Debug.WriteLine("接続待ち開始：" + mydp.Address.ToString());

                        // ブロードキャスト送信
                        int i = 0;
                        // Ten broadcasts are sent 100 ms apart, so each address spends about one
                        // second sending before it starts listening.
                        for (i = 0; i < 10; i++)
                        {
                            System.Threading.Thread.Sleep(100);
                            mainsocket.SendTo(sData, targetIDP);
                        }

                        // 受取り
                        while (loopCancel != true)
                        {
                            try
                            {
                                DravanorEntry p = new DravanorEntry();
                                IPEndPoint remoteEP = null;

                                Byte[] data = u.Receive(ref remoteEP);
                                if (data.Length == 0)
                                {
                                    // 取れなかったら、終わり
                                    Debug.WriteLine("タイムアウト：" + mydp.Address.ToString());
                                    break;
                                }
                                Boolean bOK = false;
                                // Replies that do not parse are ignored, and reading goes on.
                                p = ParseDravanorData(remoteEP, data, ref bOK);
                                if (bOK)
                                {
                                    p.selectedEP = mydp;
                                    Boolean bAlreadyUse = false;
                                    // A serial number already in the list is skipped, so the first
                                    // interface and address that hear a device decide its
                                    // selectedEP.
                                    foreach (DravanorEntry one in dravanorList)
                                    {
                                        if (one.strSerialNo == p.strSerialNo)
                                        {
                                            bAlreadyUse = true;
                                            break;
                                        }
                                    }
                                    // すでにリストにあれば追加しない
                                    if (bAlreadyUse != true)
                                    {
                                        dravanorList.Add(p);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e.Message);

                                // ソケットが閉じられた場合はここにくる
                                Debug.WriteLine("受け取り失敗："+ mydp.Address.ToString());
                                break;
                            }
                        }

                        // A cancel closes the receiver and leaves the whole interface through the
                        // break. The send socket is left for the Dispose at the end.
                        if (loopCancel == true)
                        {
                            u.Close();
                            break;
                        }

                        // Closing the send socket here is what lets the next address bind
                        // dravanorPort again.
                        mainsocket.Close();

                        Debug.WriteLine("mainsocket.Close();：" + mydp.Address.ToString());

                        // A socket binds only once: the next address gets a new send socket.
                        mainsocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        mainsocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, szBuf_TrueValue);
                        mainsocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        Debug.WriteLine("ソケットバインド失敗：" + mydp.Address.ToString());
                    }
                    u.Close();
                }
                catch (SocketException e)
                {
                    // Error code 10048 from the receiver or the bind is treated as the port being
                    // in use. It stops this interface and sets the flag that suppresses the second
                    // search pass. Any other socket error moves on to the next address.
                    Console.WriteLine(e.ErrorCode + ":" + e.Message);

                    // 10048 は、アドレス使用中として終わる
                    // 10048 以外は、次のアドレスを試す
                    if (e.ErrorCode == 10048)
                    {
                        m_bAddressAlreadyInUse = true;
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    continue;
                }

                // キャンセルだったらここで
                if (loopCancel == true)
                {
                    break;
                }
            }
            // Disposes whichever send socket is current: the one created at the start, or the last
            // one rebuilt.
            mainsocket.Dispose();
        }

        public void SearchDravanor()
        {
            // The form's window is made first: the thread's reports then go through Invoke and
            // wait for the dialog, also when a busy port ends the search at once.
            IntPtr hWnd = mainForm.Handle;
            // Runs on a background thread, so it does not keep the process alive if the caller
            // exits while a search is running.
            dravanorSearch = new Thread(new ThreadStart( SearchDravanorTask ));
            dravanorSearch.IsBackground = true;
            dravanorSearch.Start();
        }

        /// <summary>
        /// Set by ConnectUsbReady. Nothing in this class clears it, so it stays true for the life
        /// of the instance.
        /// </summary>
        public bool m_bIsConnectUsb;
        public bool m_bAddressAlreadyInUse;

        // ATOMを探すタスク
        private void SearchDravanorTask()
        {
            // ネットワークインターフェイスを取得する
            NetworkInterface[] ni = NetworkInterface.GetAllNetworkInterfaces();

            // リストを作る
            dravanorList.Clear();

            // キャンセル判定ＯＦＦ
            loopCancel = false;

            // Only interfaces that are up and are neither loopback nor tunnel are searched. The
            // order is the order GetAllNetworkInterfaces returns.
            foreach (NetworkInterface one in ni)
            {
                if (one.OperationalStatus == OperationalStatus.Up &&
                    one.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                    one.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                {
                    LoopInterface(one);
                }

                Debug.WriteLine("LoopInterface(one); END" + one.Name);
                
                // キャンセルだったらここで
                if (loopCancel == true)
                {
                    Debug.WriteLine("SearchDravanorTask END 2 -----------");
                    break;
                }
            }

            // 検索が終了したときの処理

            if (m_bAddressAlreadyInUse == false && dravanorList.Count == 0)
            {
                // The second pass repeats the same walk over the interfaces. It runs only when the
                // first pass found nothing and the last interface tried did not report the port in
                // use. For example, one interface and no replies give two full passes of about
                // three seconds per address each.
                foreach (NetworkInterface one in ni)
                {
                    if (one.OperationalStatus == OperationalStatus.Up &&
                        one.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                        one.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    {
                        LoopInterface(one);
                    }

                    Debug.WriteLine("LoopInterface(one); END(2nd) " + one.Name);

                    // キャンセルだったらここで
                    if (loopCancel == true)
                    {
                        break;
                    }
                }
            }
           // The list is handed to the form even after a cancel, so the form always receives the
           // final results.
           mainForm.AddDravanorList(dravanorList);

            // The buttons are enabled and the list is checked only when the search ran to
            // completion.
            if (loopCancel == false)
            {
                mainForm.EnableReSearchBtn();
                mainForm.EnableCancelBtn();
                mainForm.EnableOKBtn();
                mainForm.EnableUsbBtn();
                mainForm.CheckDravanorList();
            }

            // プリセットでシリアル指定の場合
            if (bIsPreset)
            {
                // The index stays -1 if the preset serial is not in the list, or if the form's
                // lookup returns -1. Either way, the lost notice and failure style are shown.
                int selectIdx = -1;

                // リストにATOMがあるかどうか
                foreach (DravanorEntry one in dravanorList)
                {
                    if (one.strSerialNo == serialNoPreset)
                    {
                        selectIdx = mainForm.SearchForListView(serialNoPreset, ref selectIdx);
                        break;
                    }
                }
                if (selectIdx == -1)
                {
                    mainForm.SetDescription(notice_lost_01, notice_lost_02, notice_lost_03, null);
                    mainForm.SetFormStyleDirectLaunchEndFailure();
                }
            }
        }

        /// <summary>
        /// Waits until the search thread ends. The current receive can take up to broadcastTimeout
        /// before the flag is seen. Messages are pumped meanwhile, since the thread's last steps
        /// update the form through Invoke. SearchDravanor must have run first, because
        /// dravanorSearch is null until then.
        /// </summary>
        public void SearchCancel()
        {
            // SearchCancel sets the flag first, so the search thread can see it while this method
            // waits.
            loopCancel = true;
            while (dravanorSearch.Join(100) == false)
            {
                Application.DoEvents();
            }
        }

        // 認証済みかのチェック(有無のみ。)
        public int CheckAuth(IPEndPoint useEP, string dravanorIP, string serialNum)
        {
            // Returns 1 for the no-launcher shortcut, 2 for AUTHED, 0 for UNAUTH or any other
            // status word, 3 for AUTHCANCEL, and -1 if no matching reply came or setup threw.
            int iLoopCount = 0;
            int retValue = -1;

            // サーバで、launch requestを受けた場合は、
            // アプリケーションソフトからのログイン通知を待たずにサーバ側 で
            //志望を検知したタイミングでuserPluginのCheckAuthとRequestAuthを呼んでしまう。
            if (noLauncher == true && dravanorSerial == serialNum)
            {
                return 1;
            }

            UdpClient u = null;
            Socket mysocket = null;
            try
            {
                // Each try waits up to 60 seconds per datagram, so three silent tries take about
                // three minutes.
                u = new UdpClient(selectorPort);
                u.DontFragment = true;
                u.Client.ReceiveTimeout = 60000;
                mysocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                mysocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);

                Byte[] sData = Encoding.UTF8.GetBytes(checkauthMsg);
                IPEndPoint targetIDP = new IPEndPoint(IPAddress.Parse(dravanorIP), dravanorPort);

                // The command goes out from the same local endpoint the search used to find the
                // device.
                mysocket.Bind(useEP);

                // パロのIPに向けて送信
                for (iLoopCount = 0; iLoopCount < 3; iLoopCount++)
                {
                    try
                    {
                        Console.WriteLine("認証有無チェック. 送信=" + checkauthMsg);
                        mysocket.SendTo(sData, targetIDP);

                        // 受取り
                        byte[] result = ReceiveFrom(u, targetIDP.Address);
                        string retString = Encoding.UTF8.GetString(result);
                        string[] resultArray = retString.Split(' ');
                        // A reply from the device with a different shape does not end the loop.
                        // The command is sent again on the next try.
                        if ((resultArray.Count() == 3)
                            && (resultArray[1] == "CHECKAUTH")
                            && (resultArray[0] == "ACK"))
                        {
                            if (resultArray[2] == "AUTHED")
                            {
                                retValue = 2;    // 認証的にはＯＫだけど、起動は失敗
                                Console.WriteLine("[" + retString + "]認証要求：認証済み");
                            }
                            else if (resultArray[2] == "UNAUTH")
                            {
                                retValue = 0;
                                Console.WriteLine("[" + retString + "]認証要求：認証していない");
                            }
                            else if (resultArray[2] == "AUTHCANCEL")
                            {
                                retValue = 3;
                                mainForm.SetDescription(notice_busy_01, notice_busy_02, notice_busy_03, null);
                                mainForm.SetFormStyleDirectLaunchEndFailure();
                                Console.WriteLine("[" + retString + "]起動失敗：忙しい");
                            }
                            else
                            {
                                // AUTHED / UNAUTH こっち以外が返ってきても、認証は続けてみる
                                // 未認証と捉えて
                                retValue = 0;
                                Console.WriteLine("[" + retString + "]認証要求：認証していない");
                            }
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        // A receive timeout lands here, and the loop goes on to its next try.
                        Console.WriteLine(e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // Reached only when setup before the loop throws, for example when selectorPort is
                // busy or useEP cannot be bound. iLoopCount is then still 0, so the check below
                // adds no second notice.
                mainForm.SetDescription(notice_tout_01, notice_tout_02, notice_tout_03, null);
                mainForm.SetFormStyleDirectLaunchEndFailure();
            }
            // Closed whether the exchange ended or threw, so selectorPort is free for the next one.
            CloseExchange(mysocket, u);

            // iLoopCount reaches 3 only when all three tries ended without a matching reply.
            if (iLoopCount == 3)
            {
                mainForm.SetDescription(notice_tout_01, notice_tout_02, notice_tout_03, null);
                mainForm.SetFormStyleDirectLaunchEndFailure();
            }

            Console.WriteLine("認証有無チェック. ret=" + retValue);
            return retValue;
        }

        // 認証リクエスト
        public int RequestAuth(IPEndPoint useEP, string dravanorIP, string serialNum, string authCode)
        {
            // Returns 1 for the no-launcher shortcut, 0 for AUTHOK, 2 for any other status in a
            // well-formed reply, and -1 if no reply matched or setup threw.
            int iLoopCount = 0;
            int retValue = -1;

            // サーバで、launch requestを受けた場合は、
            // アプリケーションソフトからのログイン通知を待たずにサーバ側 で
            // 志望を検知したタイミングでuserPluginのCheckAuthとRequestAuthを呼んでしまう。
            if (noLauncher == true && dravanorSerial == serialNum)
            {
                return 1;
            }

            UdpClient u = null;
            Socket mysocket = null;
            try
            {
                u = new UdpClient(selectorPort);
                u.DontFragment = true;
                u.Client.ReceiveTimeout = 60000;
                mysocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                mysocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);

                // The code is sent as the text after the verb. An empty code still sends the verb
                // with its trailing space.
                Byte[] sData = Encoding.UTF8.GetBytes(authMsg + authCode);
                IPEndPoint targetIDP = new IPEndPoint(IPAddress.Parse(dravanorIP), dravanorPort);

                mysocket.Bind(useEP);

                // パロのIPに向けて送信
                for (iLoopCount = 0; iLoopCount < 3; iLoopCount++)
                {
                    try
                    {
                        Console.WriteLine("認証チェック. 送信=" + authMsg + authCode);
                        mysocket.SendTo(sData, targetIDP);

                        // 受取り
                        byte[] result = ReceiveFrom(u, targetIDP.Address);
                        string retString = Encoding.UTF8.GetString(result);
                        string[] resultArray = retString.Split(' ');
                        if ((resultArray.Count() == 3)
                            && (resultArray[1] == "REQUESTAUTH")
                            && (resultArray[0] == "ACK"))
                        {
                            if (resultArray[2] == "AUTHOK")
                            {
                                retValue = 0;
                                Console.WriteLine("[" + retString + "]認証：OK");
                            }
                            else
                            {
                                // AUTHNG こっち以外が返ってきても、AUTHNGと捉えてNGを返す
                                retValue = 2;
                                Console.WriteLine("[" + retString + "]認証：NG");
                            }
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                mainForm.SetDescription(notice_tout_01, notice_tout_02, notice_tout_03, null);
                mainForm.SetFormStyleDirectLaunchEndFailure();
            }
            // Closed whether the exchange ended or threw, so selectorPort is free for the next one.
            CloseExchange(mysocket, u);

            if (iLoopCount == 3)
            {
                mainForm.SetDescription(notice_tout_01, notice_tout_02, notice_tout_03, null);
                mainForm.SetFormStyleDirectLaunchEndFailure();
            }

            Console.WriteLine("認証チェック. ret=" + retValue);
            return retValue;
        }

        // 認証キャンセル
        public int CancelAuth(IPEndPoint useEP, string dravanorIP, string serialNum)
        {
            // Returns 1 for the no-launcher shortcut, 0 when a reply arrived, and -1 otherwise.
            // Each try waits only 3 seconds, so failure takes about nine seconds.
            int iLoopCount = 0;
            int retValue = -1;

            // サーバで、launch requestを受けた場合は、
            // アプリケーションソフトからのログイン通知を待たずにサーバ側 で
            // 志望を検知したタイミングでuserPluginのCheckAuthとRequestAuthを呼んでしまう。
            if (noLauncher == true && dravanorSerial == serialNum)
            {
                return 1;
            }

            UdpClient u = null;
            Socket mysocket = null;
            try
            {
                u = new UdpClient(selectorPort);
                u.DontFragment = true;
                u.Client.ReceiveTimeout = 3000;
                mysocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                mysocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);

                Byte[] sData = Encoding.UTF8.GetBytes(cancelauthMsg);
                IPEndPoint targetIDP = new IPEndPoint(IPAddress.Parse(dravanorIP), dravanorPort);

                mysocket.Bind(useEP);

                // パロのIPに向けて送信
                for (iLoopCount = 0; iLoopCount < 3; iLoopCount++)
                {
                    try
                    {
                        Console.WriteLine("認証キャンセル. 送信=" + cancelauthMsg);
                        mysocket.SendTo(sData, targetIDP);

                        // 受取り
                        byte[] result = ReceiveFrom(u, targetIDP.Address);
                        string retString = Encoding.UTF8.GetString(result);
                        string[] resultArray = retString.Split(' ');
                        // Any reply with two fields whose second field is CANCELAUTH counts,
                        // whatever its first field says.
                        if ((resultArray.Count() == 2)
                            && (resultArray[1] == "CANCELAUTH"))
                        {
                            Console.WriteLine("[" + retString + "]認証キャンセル");
                            retValue = 0;
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                mainForm.SetDescription(notice_tout_01, notice_tout_02, notice_tout_03, null);
                mainForm.SetFormStyleDirectLaunchEndFailure();
            }
            // Closed whether the exchange ended or threw, so selectorPort is free for the next one.
            CloseExchange(mysocket, u);

            if (iLoopCount == 3)
            {
                mainForm.SetDescription(notice_tout_01, notice_tout_02, notice_tout_03, null);
                mainForm.SetFormStyleDirectLaunchEndFailure();
            }


            return retValue;
        }

        // ランチャーコード発行
        public int LaunchDravanorApplication(IPEndPoint useEP, string dravanorIP, string serialNum)
        {
            // Returns 1 for the no-launcher shortcut, 2 when there is no launcher command, 0 only
            // for an ACK reply with four fields, and -1 for every failure, including the
            // old-version and busy replies.
            int iLoopCount = 0;
            int retValue = -1;

            // サーバで、launch requestを受けた場合は、
            // アプリケーションソフトからのログイン通知を待たずに サーバ側で
            // 志望を検知したタイミングでuserPluginのCheckAuthとRequestAuthを呼んでしまう。
            if (noLauncher == true && dravanorSerial == serialNum)
            {
                return 1;
            }

            // 送信文字列が無ければ、庸技っとした挙動をする
            if (launcherCmd == "")
            {
                // コールバック
                if (indifunc != null)
                {
                    // With an empty command, nothing is sent. The callback runs, the final message
                    // shows for three seconds on the caller's thread, and then the form is closed.
                    indifunc();
                }

                mainForm.SetDescription("準備ができました。", "", "", lastIcon);
                mainForm.SetIcon(SelectorForm.SelectorState.LASTSELECT);

                // Pumps messages once so the new text and icon are drawn before the sleep blocks
                // the thread.
                Application.DoEvents();

                Thread.Sleep(3000);
                mainForm.FormClose();
                retValue = 2;

                return retValue;
            }
            UdpClient u = null;
            Socket mysocket = null;
            try
            {
                u = new UdpClient(selectorPort);
                u.DontFragment = true;
                u.Client.ReceiveTimeout = 3000;
                mysocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                mysocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);

                // A null launcherCmd makes GetBytes throw into the outer catch, so it is reported
                // as a timeout.
                Byte[] sData = Encoding.UTF8.GetBytes(launcherCmd);
                IPEndPoint targetIDP = new IPEndPoint(IPAddress.Parse(dravanorIP), dravanorPort);

                mysocket.Bind(useEP);

                // パロのIPに向けて送信

                for (iLoopCount = 0; iLoopCount < 3; iLoopCount++)
                {
                    try
                    {
                        mysocket.SendTo(sData, targetIDP);

                        // 受取り
                        byte[] result = ReceiveFrom(u, targetIDP.Address);
                        string retString = Encoding.UTF8.GetString(result);
                        string[] resultArray = retString.Split(' ');
                        // Replies with three, four or five fields are handled below, each only
                        // when its second and third fields are LAUNCH and CTRP. Any other reply is
                        // ignored, and the command is sent again.
                        if (resultArray.Count() == 3)
                        {
                            // A three-field reply, whether ACK or NAK, is treated as the device
                            // being too old.
                            if (resultArray[1] == "LAUNCH" && resultArray[2] == "CTRP" && resultArray[0] == "ACK")
                            {
                                mainForm.SetDescription(notice_olds_01, notice_olds_02, notice_olds_03, null);
                                mainForm.SetFormStyleDirectLaunchEndFailure();
                                Console.WriteLine("[" + retString + "]起動失敗：古い");
                                break;
                            }
                            if (resultArray[1] == "LAUNCH" && resultArray[2] == "CTRP" && resultArray[0] == "NAK")
                            {
                                mainForm.SetDescription(notice_olds_01, notice_olds_02, notice_olds_03, null);
                                mainForm.SetFormStyleDirectLaunchEndFailure();
                                Console.WriteLine("[" + retString + "]起動失敗：古い");
                                break;
                            }
                        }
                        // A four-field ACK carries a version as its fourth field. For example,
                        // "ACK LAUNCH CTRP 2" logs version 2 and returns 0. A four-field NAK is
                        // ignored and the command is retried.
                        if (resultArray.Count() == 4)
                        {
                            if (resultArray[1] == "LAUNCH" && resultArray[2] == "CTRP")
                            {
                                // バージョン取得
                                String sapieVersion = resultArray[3];
                                Console.WriteLine("SapieVersion["+ sapieVersion+"]");

                                if (resultArray[0] == "ACK")
                                {

                                    mainForm.SetDescription(readyMsg, "", "", null);
                                    retValue = 0;
                                    Console.WriteLine("[" + retString + "]起動成功");
                                    break;
                                }
                            }
                        }
                        // A five-field NAK names the reason in its fifth field: VERSION shows the
                        // old-version notice, and BUSY or any other word shows the busy notice.
                        if (resultArray.Count() == 5)
                        {
                            if (resultArray[1] == "LAUNCH" && resultArray[2] == "CTRP")
                            {
                                // バージョン取得
                                String sapieVersion = resultArray[3];
                                Console.WriteLine("SapieVersion["+ sapieVersion+"]");

                                if (resultArray[0] == "NAK")
                                {
                                    if (resultArray[4] == "VERSION")
                                    {
                                        mainForm.SetDescription(notice_olds_01, notice_olds_02, notice_olds_03, null);
                                        mainForm.SetFormStyleDirectLaunchEndFailure();
                                        Console.WriteLine("[" + retString + "]起動失敗：古い");
                                        break;
                                    }
                                    else if (resultArray[4] == "BUSY")
                                    {
                                        mainForm.SetDescription(notice_busy_01, notice_busy_02, notice_busy_03, null);
                                        mainForm.SetFormStyleDirectLaunchEndFailure();
                                        Console.WriteLine("[" + retString + "]起動失敗：忙しい");
                                        break;
                                    }
                                    else
                                    {
                                        mainForm.SetDescription(notice_busy_01, notice_busy_02, notice_busy_03, null);
                                        mainForm.SetFormStyleDirectLaunchEndFailure();
                                        Console.WriteLine("[" + retString + "]起動失敗：その他（とりあえず忙しいを表示）");
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }

                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                mainForm.SetDescription(notice_tout_01, notice_tout_02, notice_tout_03, null);
                mainForm.SetFormStyleDirectLaunchEndFailure();
            }
            // Closed whether the exchange ended or threw, so selectorPort is free for the next one.
            CloseExchange(mysocket, u);

            if (iLoopCount == 3)
            {
                mainForm.SetDescription(notice_tout_01, notice_tout_02, notice_tout_03, null);
                mainForm.SetFormStyleDirectLaunchEndFailure();
            }

            return retValue;
        }

        // アプリ起動用スレッド開始
        public void AppWakeupReady(IPEndPoint useEP, string dravanorIP)
        {
            // サーバの起動を待つスレッドを起こす
            launchResultRecv = new Thread(new ThreadStart(AppWakeupReceive));
            launchResultRecv.IsBackground = true;
            launchResultRecv.Start();
        }

        // アプリの起動を待つタスク
        private void AppWakeupReceive()
        {
            bool bIsReady = false;
            // Created inside the try, so a busy selectorPort is reported as a timeout.
            UdpClient u = null;
            try
            {
                // Waits up to 60 seconds for each datagram from the selected device. Only the
                // exact text "REQ READY CTRP" counts. Any other text, a timeout or an address that
                // does not parse leads to the timeout notice below.
                u = new UdpClient(selectorPort);
                u.DontFragment = true;
                u.Client.ReceiveTimeout = 60000;

                // 受取り
                byte[] result = ReceiveFrom(u, IPAddress.Parse(mainForm.GetSelectedDravanor()));

                if (Encoding.UTF8.GetString(result) == "REQ READY CTRP")
                {
                    // The receiver is closed before SendLaunchResult opens its own UdpClient on
                    // the same port.
                    u.Close();
                    bIsReady = true;
                    // SendLaunchResult blocks until its receive times out, so the callback and the
                    // ready message come at least five seconds after the acknowledgement is sent.
                    SendLaunchResult();
                    if (indifunc != null)
                    {
                        indifunc();
                    }
                    mainForm.SetDescription("準備ができました。", "", "", lastIcon);
                    mainForm.SetIcon(SelectorForm.SelectorState.LASTSELECT);
                    // Keeps the ready message visible for one second before the form closes.
                    Thread.Sleep(1000);
                    mainForm.FormClose();

                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            // しばらく受け取り待って来なかったら、タイムアウトエラー
            if (bIsReady == false)
            {
                mainForm.SetDescription(notice_tout_01, notice_tout_02, notice_tout_03, null);
                mainForm.SetErrorStatus();
                mainForm.SetFormStyleDirectLaunchEndFailure();
            }
            // After a successful ready, u is already closed here. The code closes it a second
            // time.
            CloseExchange(null, u);
        }

        // 起動応答
        private void SendLaunchResult()
        {
            UdpClient u = null;
            try
            {
                // noAck being true means an acknowledgement is owed. Each ready request from the
                // device sets it again, so every repeat gets a fresh "ACK READY CTRP".
                bool noAck = true;

                Byte[] sData = Encoding.UTF8.GetBytes("ACK READY CTRP");
                u = new UdpClient(selectorPort);
                u.DontFragment = true;
                u.Client.ReceiveTimeout = 5000;

                IPEndPoint targetIDP = new IPEndPoint(IPAddress.Parse(mainForm.GetSelectedDravanor()), appPort);
                // For example, if the device repeats its request within five seconds, the
                // acknowledgement is sent again and the wait starts over. After five seconds of
                // silence, ReceiveFrom throws and the method ends.
                while (selectorEnd == false)
                {
                    if (noAck)
                    {
                        u.Send(sData, sData.Length, targetIDP);
                        noAck = false;
                    }
                    byte[] result = ReceiveFrom(u, targetIDP.Address);
                    if (Encoding.UTF8.GetString(result) == "REQ READY CTRP")
                    {

                        noAck = true;
                    }
                    else
                    {
                        noAck = false;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            // The ready acknowledge ends on a receive timeout; the port must be free for the next search.
            CloseExchange(null, u);
        }

		/// <summary>
		/// Leads to the USB path: it runs the callback, records the choice and closes the form, so
		/// ShowSelector returns. The caller can then check IsConnectUsb.
		/// </summary>
		public void ConnectUsbReady()
		{
			// コールバック
			if (indifunc != null)
			{
			    indifunc();
			}

			m_bIsConnectUsb = true;

			mainForm.FormClose();
		}	

		public  bool IsConnectUsb()
		{
			return m_bIsConnectUsb;
		}	

    }
}
