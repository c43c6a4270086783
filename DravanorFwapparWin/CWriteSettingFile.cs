/*
 * Builds the network-setting text for one of four modes and writes it, as UTF-8 without a byte
 * order mark, to a removable drive. Write first assembles newline-separated key=value lines from a
 * CSettingItem, mapping the chosen security label through GetSecurity. It then finds ready
 * removable drives with GetRemovableDrive and resolves one target: no drive means a prompt and no
 * write, one drive is used directly, and several open a selection dialog. Repair mode writes into
 * a nested folder with an empty marker file beside the data file, while other modes write one file
 * at the drive root.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace DravanorFwapparWin
{
    /// <summary>
    /// 設定情報書き出しクラス
    /// </summary>
    class CWriteSettingFile
    {
        /// <summary>
        /// ホスト名（デフォルト）
        /// </summary>
        private const string DEFAULT_HOST_NAME = "ATOM";
        /// <summary>
        /// ネットワークの設定情報の書き込みを行うファイル名
        /// </summary>
        private const string OUTPUT_FILE_NAME = "network_setting.txt";
        /// <summary>
        /// セットアップファイル名
        /// </summary>
        private const string WLANSETUP_FILE_NAME = "wlansetup";
        /// <summary>
        /// 修理指示ファイル
        /// </summary>
        private const string REPAIR_FILE_NAME = "repair";
        /// <summary>
        /// 保存先のフォルダ名
        /// </summary>
        private const string REPAIR_DIR_NAME = "repair_files";
        /// <summary>
        /// 保存先の親フォルダ名
        /// </summary>
        private const string REPAIR_WORK_DIR_NAME = "PALROFWAPPAR";
        /// <summary>
        /// 親画面
        /// </summary>
        private static Form m_parent;

        /// <summary>
        /// 設定情報書き出しクラスの新しいインスタンスを初期化する
        /// </summary>
        /// <param name="parent">親</param>
        public CWriteSettingFile(Form parent)
        {
            // The field is static, so constructing another instance replaces the parent used by
            // the message boxes of every instance.
            m_parent = parent;
        }

        /// <summary>
        /// Wi-Fi設定データの書き込みを行う
        /// </summary>
        /// <param name="mode">書き込みを行うモード情報</param>
        public bool Write(FormDoor2.NETWORK_SETTING_MODE mode)
        {
            // A fresh item holds only empty strings, which suits WPS mode since it writes no item
            // data; other modes would write empty ssid and pass values.
            CSettingItem item = new CSettingItem();
            return Write(mode, item);
        }

        /// <summary>
        /// Wi-Fi設定データの書き込みを行う
        /// </summary>
        /// <param name="mode">書き込みを行うモード情報</param>
        /// <param name="settingItem">書き込みを行う設定情報</param>
        public bool Write(FormDoor2.NETWORK_SETTING_MODE mode, CSettingItem settingItem)
        {
            bool isSuccess = false;
            string strEnc = string.Empty;
            string strGrp = string.Empty;
            string savedPath = string.Empty;
            List<DriveInfo> driveInfoList = new List<DriveInfo>();
            string fileData = string.Empty;

            // Lines are joined with a bare "\n", and only repair mode ends with one. A mode value
            // not handled here leaves fileData empty, and an empty file is still written.
            switch (mode)
            {
                case FormDoor2.NETWORK_SETTING_MODE.NORMAL:
                    fileData = "setting_mode=select";
                    fileData += "\n";
                    fileData += "ssid=" + settingItem.SSID;
                    fileData += "\n";
                    fileData += "pass=" + settingItem.Password;
                    break;
                case FormDoor2.NETWORK_SETTING_MODE.MANUAL:
                    // Example: "WPA2 / TKIP" gives enc=wpa2 and grp=tkip. The WEP labels,
                    // SECURITY_NONE and unknown labels give none for both, and SECURITY_AUTO gives
                    // two empty values because this branch does not read AutoEnc or AutoGrp.
                    GetSecurity(settingItem.Security, ref strEnc, ref strGrp);

                    fileData += "setting_mode=manual";
                    fileData += "\n";
                    fileData += "ssid=" + settingItem.SSID;
                    fileData += "\n";
                    fileData += "enc=" + strEnc;
                    fileData += "\n";
                    fileData += "grp=" + strGrp;
                    fileData += "\n";
                    fileData += "pass=" + settingItem.Password;
                    break;
                case FormDoor2.NETWORK_SETTING_MODE.WPS:
                    fileData = "setting_mode=wps";
                    break;
                case FormDoor2.NETWORK_SETTING_MODE.SYSTEM_REPAIR:
                    GetSecurity(settingItem.Security, ref strEnc, ref strGrp);

                    // An empty host name falls back to DEFAULT_HOST_NAME.
                    fileData = "hostname=" + ((0 < settingItem.HostName.Length) ? settingItem.HostName : DEFAULT_HOST_NAME);
                    fileData += "\n";
                    fileData += "ssid=" + settingItem.SSID;
                    fileData += "\n";

                    // With CWifiManager.SECURITY_AUTO the enc and grp values are supplied from
                    // outside. An empty Security omits both lines. Any other label is mapped, for
                    // example "WPA2 / AES" gives enc=wpa2 and grp=aes.
                    if (CWifiManager.SECURITY_AUTO == settingItem.Security)
                    {
                        fileData += "enc=" + settingItem.AutoEnc;
                        fileData += "\n";
                        fileData += "grp=" + settingItem.AutoGrp;
                        fileData += "\n";
                    }
                    else if (0 < settingItem.Security.Length)
                    {
                        fileData += "enc=" + strEnc;
                        fileData += "\n";
                        fileData += "grp=" + strGrp;
                        fileData += "\n";
                    }

                    // The password line is always written, even when empty, unlike the address and
                    // proxy lines below.
                    fileData += "pass=" + settingItem.Password;
                    fileData += "\n";

                    // Each optional line appears only for a non-empty value, and the strings are
                    // written as entered, with no format check.
                    if (0 < settingItem.IpAddr.Length)
                    {
                        fileData += "ipaddr=" + settingItem.IpAddr;
                        fileData += "\n";
                    }
                    if (0 < settingItem.NetMask.Length)
                    {
                        fileData += "netmask=" + settingItem.NetMask;
                        fileData += "\n";
                    }
                    if (0 < settingItem.GwAddr.Length)
                    {
                        fileData += "gwaddr=" + settingItem.GwAddr;
                        fileData += "\n";
                    }
                    if (0 < settingItem.Dns.Length)
                    {
                        fileData += "dns=" + settingItem.Dns;
                        fileData += "\n";
                    }
                    if (0 < settingItem.ProxyAddr.Length)
                    {
                        fileData += "proxy_addr=" + settingItem.ProxyAddr;
                        fileData += "\n";
                    }
                    if (0 < settingItem.ProxyPort.Length)
                    {
                        fileData += "proxy_port=" + settingItem.ProxyPort;
                        fileData += "\n";
                    }
                    break;
            }

            // リムーバブルディスクを検索
            GetRemovableDrive(ref driveInfoList);

            // With no ready removable drive, the prompt is shown and savedPath stays empty, so
            // nothing is written and false is returned; the caller must call Write again after a
            // drive is inserted.
            if (0 == driveInfoList.Count)
            {
                // USBメモリーの挿入を促す
                MessageBox.Show(m_parent, "ネットワークの設定情報は USBメモリー に保存します。\n" +
                    "お使いのパソコンに USBメモリー を挿入してください。", m_parent.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (1 == driveInfoList.Count)
            {
                // A single drive is used without asking, and the file is written at its root, for
                // example E:\network_setting.txt.
                savedPath = driveInfoList[0].RootDirectory.FullName;
            }
            else
            {
                // 親への参照を設定してモーダルにする
                using (FormSelectRemovableDrive form = new FormSelectRemovableDrive())
                {
                    form.Owner = m_parent;
                    form.DriveInfoList = driveInfoList;
                    // ShowDialog blocks until the selection form closes. The path it leaves in
                    // SavePath decides where the file goes, and an empty one skips writing without
                    // any message.
                    form.ShowDialog();

                    savedPath = form.SavePath;
                }
            }

            if (0 < savedPath.Length)
            {
                try
                {
                    // 書込む対象のファイルを指定
                    string saveDataFilePath = String.Empty;

                    // Repair mode builds <drive>\PALROFWAPPAR\repair_files and writes an empty
                    // repair file there before the wlansetup data file.
                    if (FormDoor2.NETWORK_SETTING_MODE.SYSTEM_REPAIR == mode)
                    {
                        // 親ディレクトリ
                        savedPath = Path.Combine(savedPath, REPAIR_WORK_DIR_NAME);
                        // 親ディレクトリがなければ作成
                        if (!Directory.Exists(savedPath))
                        {
                            // Each folder is created one level at a time and only when missing, so
                            // a second run reuses the existing folders.
                            Directory.CreateDirectory(savedPath);
                        }
                        // 保存したいディレクトリ作成
                        savedPath = Path.Combine(savedPath, REPAIR_DIR_NAME);
                        if (!Directory.Exists(savedPath))
                        {
                            Directory.CreateDirectory(savedPath);
                        }
                        // 修理指示ファイルを作成
                        // ファイルパス作成
                        string saveRepairFilePath = Path.Combine(savedPath, REPAIR_FILE_NAME);

                        // BOMなしで作成
                        Encoding encoding = new UTF8Encoding(false);

                        // ファイル作成
                        using (StreamWriter writer = new StreamWriter(saveRepairFilePath, false, encoding))
                        {}

                        // wlansetupファイルパス作成
                        saveDataFilePath = Path.Combine(savedPath, WLANSETUP_FILE_NAME);
                    }
                    else
                    {
                        // ファイルパス作成
                        saveDataFilePath = Path.Combine(savedPath, OUTPUT_FILE_NAME);
                    }

                    // BOMなしで作成
                    Encoding utf8Encoding = new UTF8Encoding(false);

                    // 無い場合は作成
                    using (StreamWriter writer = new StreamWriter(saveDataFilePath, false, utf8Encoding))
                    {
                        // Append is false, so an existing file is overwritten rather than
                        // extended.
                        writer.Write(fileData);
                    }

                    if (FormDoor2.NETWORK_SETTING_MODE.SYSTEM_REPAIR == mode)
                    {
                        MessageBox.Show(m_parent, "ネットワークの設定情報を USBメモリーに保存しました。\n" +
                            "USBメモリーを抜いて、ATOM に差し込み、ATOM を起動してください。", m_parent.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        MessageBox.Show(m_parent, "ネットワークの設定情報を USBメモリーに保存しました。\n" +
                            "USBメモリーを抜いて、ATOM に差し込みしばらくおまちください。", m_parent.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }

                    // Set to true only after the data file is written; the confirmation text shown
                    // above differs by mode.
                    isSuccess = true;
                }
                catch (Exception)
                {
                    // Any exception from creating the folders or files, such as a drive removed
                    // after detection, lands here and leaves the result false.
                    MessageBox.Show(m_parent, "ネットワークの設定情報の保存ができませんでした。\n" +
                        "お使いのパソコンに USBメモリー が挿入してあるか確認してください。", m_parent.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// セキュリティ方式の取得
        /// </summary>
        /// <param name="strSecurity">入力値（セキュリティ方式）</param>
        /// <param name="strEnc">出力値（認証方式）</param>
        /// <param name="strGrp">出力値（暗号化方式）</param>
        private void GetSecurity( string strSecurity, ref string strEnc, ref string strGrp )
        {
            // Starts from none, so SECURITY_NONE, both WEP labels and any unrecognized label all
            // map to none for both enc and grp.
            strEnc = "none";
            strGrp = "none";

            // ファイル出力値の設定
            if (CWifiManager.SECURITY_WEP64 == strSecurity)
            {
                strEnc = "none";
                strGrp = "none";

            }
            else if (CWifiManager.SECURITY_WEP128 == strSecurity)
            {
                strEnc = "none";
                strGrp = "none";

            }
            else if (CWifiManager.SECURITY_WPA_TKIP == strSecurity)
            {
                strEnc = "wpa";
                strGrp = "tkip";

            }
            else if (CWifiManager.SECURITY_WPA_AES == strSecurity)
            {
                strEnc = "wpa";
                strGrp = "aes";

            }
            else if (CWifiManager.SECURITY_WPA2_TKIP == strSecurity)
            {
                strEnc = "wpa2";
                strGrp = "tkip";

            }
            else if (CWifiManager.SECURITY_WPA2_AES == strSecurity)
            {
                strEnc = "wpa2";
                strGrp = "aes";

            }
            else if (CWifiManager.SECURITY_AUTO == strSecurity)
            {
                // 上位でプロファイル取得後
                strEnc = string.Empty;
                // SECURITY_AUTO maps to empty values; for this label, repair mode writes AutoEnc
                // and AutoGrp instead.
                strGrp = string.Empty;
            }
        }

        /// <summary>
        /// リムーバブルディスク取得
        /// </summary>
        /// <param name="driveInfoList">リムーバブルディスク情報</param>
        private void GetRemovableDrive(ref List<DriveInfo> driveInfoList)
        {
            // 前回の情報をクリアする
            driveInfoList.Clear();
            // The list is rebuilt from the current drives on each call, so a drive inserted after
            // the prompt is found on the next Write.
            DriveInfo[] drivesInfo = DriveInfo.GetDrives();
            foreach (DriveInfo info in drivesInfo)
            // リムーバブルでReadyであるドライブのみ追加します。
            {
                if (info.DriveType == DriveType.Removable)
                {
                    // Drives that are not ready, such as a card reader with no media, are skipped,
                    // so the one-drive shortcut never picks an empty slot.
                    if (info.IsReady == true)
                    {
                        driveInfoList.Add(info);
                    }//if(info.IsReady == true)
                }//info.DriveType == DriveType.Removable
            }//foreach(DriveInfo info in drivesInfo)
        }
    }//class CWriteSettingFile
}//namespace DravanorFwapparWin
