/*
 * Scans the wireless interfaces through the NativeWifi wrapper and keeps two results until the
 * next scan. The first is a sorted, de-duplicated list of network names with the currently
 * connected one first; the second maps each name to its available-network record. ScanWifi must
 * run before GetSecurity, because GetSecurity only looks names up in that map and returns empty
 * strings for any name the last scan did not record. The SECURITY_ constants are display labels,
 * and CWriteSettingFile compares a chosen label against them to pick the enc and grp values it
 * writes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NativeWifi;
using System.ComponentModel;
using System.Net.NetworkInformation;

namespace DravanorFwapparWin
{
    /// <summary>
    /// 無線LANを管理するクラス
    /// </summary>
    public class CWifiManager
    {
        /// <summary>
        /// 他のネットワーク（リストの最後の表示）
        /// </summary>
        public const string NETWORK_OTHER = "その他...";
        /// <summary>
        /// 認証方式 - なし
        /// </summary>
        public const string SECURITY_NONE = "なし";
        /// <summary>
        /// 認証方式 - WEP64
        /// </summary>
        public const string SECURITY_WEP64 = "WEP64";
        /// <summary>
        /// 認証方式 - WEP128
        /// </summary>
        public const string SECURITY_WEP128 = "WEP128";
        /// <summary>
        /// 認証方式 - WPA / TKIP
        /// </summary>
        public const string SECURITY_WPA_TKIP = "WPA / TKIP";
        /// <summary>
        /// 認証方式 - WPA / AES
        /// </summary>
        public const string SECURITY_WPA_AES = "WPA / AES";
        /// <summary>
        /// 認証方式 - WPA2 / TKIP
        /// </summary>
        public const string SECURITY_WPA2_TKIP = "WPA2 / TKIP";
        /// <summary>
        /// 認証方式 - WPA2 / AES
        /// </summary>
        public const string SECURITY_WPA2_AES = "WPA2 / AES";
        /// <summary>
        /// 認証方式 - 自動
        /// </summary>
        public const string SECURITY_AUTO = "自動";

        #region メンバ変数
        /// <summary>
        /// 通信可能SSIDリスト
        /// </summary>
        private List<string> m_lstApList = new List<string>();
        /// <summary>
        /// 通信可能SSID情報
        /// </summary>
        private Dictionary<string, Wlan.WlanAvailableNetwork> m_lstWlanInfoList = new Dictionary<string, Wlan.WlanAvailableNetwork>();
        /// <summary>
        /// 通信可能SSIDリストを取得
        /// </summary>
        public List<string> GetApList
        {
            // Returns the live list, not a copy, so the next scan clears and refills the list a
            // caller already holds.
            get { return m_lstApList; }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CWifiManager()
        {
        }

        /// <summary>
        /// アクセスポイントリストを更新
        /// </summary>
        /// <returns>成功時 true</returns>
        public bool ScanWifi()
        {
            // Only forwards to StartScan; the result is true only when every interface was read
            // without an exception.
            return StartScan();
        }

        /// <summary>
        /// アクセスポイントリストを更新
        /// </summary>
        /// <returns>成功時 true</returns>
        private bool StartScan()
        {
            // Both results are cleared first, so a failed scan never leaves the previous scan's
            // names or records behind.
            m_lstApList.Clear();
            m_lstWlanInfoList.Clear();
            bool isSuccess = false;
            List<string> lstScanApList = new List<string>();

            WlanClient client = null;
            string connectedSsid;
            try
            {
                // A Win32Exception here is only printed. The client then stays null, the foreach
                // below throws, and the general catch turns that into a false result with an empty
                // list.
                client = new WlanClient();
            }
            catch (Win32Exception winEx)
            {
                Console.WriteLine(winEx.Message);
                Console.WriteLine(winEx.ErrorCode);
                Console.WriteLine(winEx.NativeErrorCode);
                Console.WriteLine(winEx.StackTrace);
                Console.WriteLine(winEx.Source);
                Console.WriteLine(winEx.GetBaseException().Message);
            }

            connectedSsid = string.Empty;

            try
            {
                foreach (WlanClient.WlanInterface wlanInterface in client.Interfaces)
                {
                    // A name is taken only when the machine reports a usable network and this
                    // interface is connected; with several connected interfaces, the last one read
                    // wins. It is a profile name, so it matches a scanned name only when the
                    // profile is named after the SSID.
                    if (NetworkInterface.GetIsNetworkAvailable()
                        && wlanInterface.InterfaceState == Wlan.WlanInterfaceState.Connected)
                    {
                        connectedSsid = wlanInterface.CurrentConnection.profileName;
                    }

                    // The BSS list has one entry per access point heard, so a name served by
                    // several access points appears several times here; the de-duplication below
                    // removes the extras.
                    Wlan.WlanBssEntry[] wlanBssEntries = wlanInterface.GetNetworkBssList();

                    for (int i = 0; i < wlanBssEntries.Length; i++)
                    {
                        string ssid = EncodingAscii(wlanBssEntries[i].dot11Ssid.SSID);
                        // The SSID buffer is padded with NUL bytes after the name, so trailing
                        // NULs are trimmed to get the bare name.
                        lstScanApList.Add(ssid.TrimEnd(new char[] { '\0' }));
                    }

                    // 個別アクセスポイント情報を格納
                    foreach (Wlan.WlanAvailableNetwork network in wlanInterface.GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags.IncludeAllAdhocProfiles))
                    {
                        string ssid = EncodingAscii(network.dot11Ssid.SSID);
                        // Keyed by the trimmed name with indexer assignment, so a repeated name
                        // overwrites the earlier record instead of throwing; the last record read
                        // for a name is the one GetSecurity reports.
                        m_lstWlanInfoList[ssid.TrimEnd(new char[] { '\0' })] = network;
                    }

                    // 個別アクセスポイント情報を格納
                    foreach (Wlan.WlanAvailableNetwork network in wlanInterface.GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags.IncludeAllManualHiddenProfiles))
                    {
                        // This second query uses the hidden-profile flag, and its records replace
                        // those from the ad hoc query for the same name.
                        string ssid = EncodingAscii(network.dot11Ssid.SSID);
                        m_lstWlanInfoList[ssid.TrimEnd(new char[] { '\0' })] = network;
                    }
                }

                // 昇順にソート
                lstScanApList.Sort();

                // Example: scanned A, C, B, A with C connected sorts to A, A, B, C and yields the
                // list C, A, B.
                foreach (string rec in lstScanApList)
                {
                    // Empty names from nameless networks are never listed, and a name seen
                    // through several access points or interfaces is listed once.
                    if (String.IsNullOrEmpty(rec) == false && m_lstApList.Contains(rec) == false)
                    {
                        // 接続中のネットワーク名はリストの先頭に追加
                        if (connectedSsid == rec)
                        {
                            m_lstApList.Insert(0, rec);
                        }
                        else
                        {
                            m_lstApList.Add(rec);
                        }
                    }
                }//foreach (string rec in lstScanApList)

                isSuccess = true;
            }
            catch (Wlan.WlanException e)
            {
                Console.WriteLine( "例外エラー[WlanException]" + e.Message );
                // On any failure the name list is emptied, but the security map may keep records
                // added before the exception.
                m_lstApList.Clear();
            }
            catch (Exception e)
            {
                Console.WriteLine("例外エラー[Exception]" + e.Message);
                m_lstApList.Clear();
            }
            finally
            {
                if (client != null)
                {
                    client = null;
                }
            }

            // Returns false whenever an exception was caught; an empty list with true means the
            // scan worked but found nothing.
            return isSuccess;
        }

        /// <summary>
        /// ASCII文字列読み込み
        /// </summary>
        /// <param name="byteBuf">byte[] 文字列(Byte列)</param>
        /// <returns>string 文字列</returns>
        private static string EncodingAscii(byte[] byteBuf)
        {
            // Decodes one character per byte; the ASCII decoder replaces bytes above 0x7F with a
            // question mark, so non-ASCII names do not come back exactly.
            return Encoding.ASCII.GetString(byteBuf);
        }

        /// <summary>
        /// セキュリティ方式を取得する
        /// </summary>
        /// <param name="strSsid">SSID(引数)</param>
        /// <param name="strEnc">セキュリティ方式(認証方式)(格納先)</param>
        /// <param name="strGrp">セキュリティ方式(暗号化方式)(格納先)</param>
        public void GetSecurity(string strSsid, ref string strEnc, ref string strGrp)
        {
            // Both outputs are reset first, so an SSID missing from the last scan gives two empty
            // strings rather than leaving the caller's old values.
            strEnc = string.Empty;
            strGrp = string.Empty;

            // セキュリティ情報を文字列に変換（認証方式・暗号化方式）
            if (m_lstWlanInfoList.ContainsKey(strSsid))
            {
                Wlan.WlanAvailableNetwork stWlanInfo = m_lstWlanInfoList[strSsid];

                // The two lookups are independent, and an algorithm value not listed in either
                // switch leaves its output empty.
                ConvertStringAuthAlgorithm(stWlanInfo.dot11DefaultAuthAlgorithm, ref strEnc);
                ConvertStringCipherAlgorithm(stWlanInfo.dot11DefaultCipherAlgorithm, ref strGrp);
            }
        }

        /// <summary>
        /// AuthAlgorithm から WLAN データ書き込み用文字列に変換
        /// </summary>
        /// <param name="algorithm">Window API定義のセキュリティ認証方式</param>
        /// <param name="strEnc">認証方式</param>
        private void ConvertStringAuthAlgorithm(Wlan.Dot11AuthAlgorithm algorithm, ref string strEnc)
        {
            strEnc = string.Empty;

            // Maps each enum member to its own name as text, for example RSNA_PSK gives
            // "RSNA_PSK"; these strings differ from the wpa/wpa2 values CWriteSettingFile writes.
            switch (algorithm)
            {
                case Wlan.Dot11AuthAlgorithm.IEEE80211_Open:
                    strEnc = "IEEE80211_Open";
                    break;
                case Wlan.Dot11AuthAlgorithm.IEEE80211_SharedKey:
                    strEnc = "IEEE80211_SharedKey";
                    break;
                case Wlan.Dot11AuthAlgorithm.WPA:
                    strEnc = "WPA";
                    break;
                case Wlan.Dot11AuthAlgorithm.WPA_PSK:
                    strEnc = "WPA_PSK";
                    break;
                case Wlan.Dot11AuthAlgorithm.WPA_None:
                    strEnc = "WPA_None";
                    break;
               case Wlan.Dot11AuthAlgorithm.RSNA:
                    strEnc = "RSNA";
                    break;
                case Wlan.Dot11AuthAlgorithm.RSNA_PSK:
                    strEnc = "RSNA_PSK";
                    break;
                case Wlan.Dot11AuthAlgorithm.IHV_Start:
                    strEnc = "IHV_Start";
                    break;
                case Wlan.Dot11AuthAlgorithm.IHV_End:
                    strEnc = "IHV_End";
                    break;
            }//switch (algorithm)
        }

        /// <summary>
        /// CipherAlgorithm から WLAN データ書き込み用文字列に変換
        /// </summary>
        /// <param name="algorithm">Window API定義の暗号化方式</param>
        /// <param name="strGrp">暗号化方式</param>
        private void ConvertStringCipherAlgorithm(Wlan.Dot11CipherAlgorithm algorithm, ref string strGrp)
        {
            strGrp = string.Empty;

            switch (algorithm)
            {
                case Wlan.Dot11CipherAlgorithm.None:
                    // No cipher gives an empty string, the same result as an unmatched value, so a
                    // caller cannot tell the two cases apart.
                    strGrp = "";
                    break;
                case Wlan.Dot11CipherAlgorithm.WEP40:
                    strGrp = "WEP40";
                    break;
                case Wlan.Dot11CipherAlgorithm.TKIP:
                    strGrp = "TKIP";
                    break;
                case Wlan.Dot11CipherAlgorithm.CCMP:
                    strGrp = "CCMP";
                    break;
                case Wlan.Dot11CipherAlgorithm.WEP104:
                    strGrp = "WEP104";
                    break;
                case Wlan.Dot11CipherAlgorithm.WPA_UseGroup:
                    strGrp = "WPA_UseGroup";
                    break;
                case Wlan.Dot11CipherAlgorithm.WEP:
                    strGrp = "WEP";
                    break;
                case Wlan.Dot11CipherAlgorithm.IHV_Start:
                    strGrp = "IHV_Start";
                    break;
                case Wlan.Dot11CipherAlgorithm.IHV_End:
                    strGrp = "IHV_End";
                    break;
            }//switch (algorithm)
        }
        #endregion
    }
}//namespace DravanorFwapparWin
