/*
 * Holds two process-wide flags and a settings record with twelve string fields, which
 * CWriteSettingFile.Write turns into key=value lines on a USB drive. The flags are public static
 * fields with no locking, so every reader sees whatever value was last assigned.
 */
using System;

namespace DravanorFwapparWin
{
    /// <summary>
    /// グローバル変数
    /// </summary>
    public static class CGlobalValue
    {
        /// <summary>USBケーブル接続状態(true:接続中 false:非接続)</summary>
        public static bool g_bIsConnectUsb = false;

        /// <summary>ATOM設定アプリ実行権有無(true:許可なし(未購入) false:許可あり(購入済))</summary>
        public static bool g_bIsRestriction = false;
    }

    /// <summary>
    /// ATOM設定アプリ起動メニュー設定情報クラス
    /// </summary>
    class CSettingItem
    {
        // メンバ
        private string m_strHostName = String.Empty;
        /// <summary>
        /// Every field starts as String.Empty rather than null, because the writer tests Length on
        /// these values to decide which optional lines to emit.
        /// </summary>
        private string m_strSSID = String.Empty;
        private string m_strPassword = String.Empty;
        private string m_strSecurity = String.Empty;
        private string m_strIpAddr = String.Empty;
        private string m_strNetMask = String.Empty;
        private string m_strGwAddr = String.Empty;
        private string m_strDns = String.Empty;
        private string m_strProxyAddr = String.Empty;
        private string m_strProxyPort = String.Empty;
        private string m_strAutoEnc = String.Empty;
        private string m_strAutoGrp = String.Empty;

        // プロパティ
        public string HostName
        {
            get { return this.m_strHostName; }
            set { this.m_strHostName = value; }
        }
        public string SSID
        {
            get { return this.m_strSSID; }
            set { this.m_strSSID = value; }
        }
        public string Password
        {
            get { return this.m_strPassword; }
            set { this.m_strPassword = value; }
        }
        public string Security
        {
            // Security holds one of the CWifiManager SECURITY_ display labels, which the writer
            // maps to enc and grp values; for example "WPA / AES" becomes wpa and aes.
            get { return this.m_strSecurity; }
            set { this.m_strSecurity = value; }
        }
        public string IpAddr
        {
            // IpAddr through ProxyPort are written only in system-repair mode and only when
            // non-empty, so leaving one empty omits its line from the file.
            get { return this.m_strIpAddr; }
            set { this.m_strIpAddr = value; }
        }
        public string NetMask
        {
            get { return this.m_strNetMask; }
            set { this.m_strNetMask = value; }
        }
        public string GwAddr
        {
            get { return this.m_strGwAddr; }
            set { this.m_strGwAddr = value; }
        }
        public string Dns
        {
            get { return this.m_strDns; }
            set { this.m_strDns = value; }
        }
        public string ProxyAddr
        {
            get { return this.m_strProxyAddr; }
            set { this.m_strProxyAddr = value; }
        }
        public string ProxyPort
        {
            get { return this.m_strProxyPort; }
            set { this.m_strProxyPort = value; }
        }
        public string AutoEnc
        {
            // AutoEnc and AutoGrp are read only when Security equals CWifiManager.SECURITY_AUTO,
            // and they are written as given, without any mapping.
            get { return this.m_strAutoEnc; }
            set { this.m_strAutoEnc = value; }
        }
        public string AutoGrp
        {
            get { return this.m_strAutoGrp; }
            set { this.m_strAutoGrp = value; }
        }
    }
}
