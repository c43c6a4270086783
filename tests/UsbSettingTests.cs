/*
 * Drives the Windows program through its USB route and checks the Wi-Fi and repair setting files
 * it writes onto USB sticks, plus the setting writer and the Wi-Fi list on their own. The tests
 * rely on two process environment variables. ATOM_USB_STICKS lists the stick folders separated by
 * ':', and ATOM_WIFI_NETWORKS names a file with one tab-separated line per network: SSID,
 * encryption, group cipher and a status of "connected" or "-". The constructor sets up one
 * inserted stick, two networks and empty sticks; Dispose puts the full stick list back so the next
 * test reads it again.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DravanorFwapparWin;
using Xunit;
using static Tests.Support;

namespace Tests
{
    /// <summary>
    /// Jobs P10 and P11: Wi-Fi and repair settings written onto USB memory. The two stick stand-ins
    /// named in ATOM_USB_STICKS at start are mounted; the variable then says which are inserted.
    /// </summary>
    public class UsbSettingTests : IDisposable
    {
        /// <summary>
        /// Read once for the class from the full list, before any test narrows the variable, so it
        /// keeps every stick folder even while Insert has removed some.
        /// </summary>
        static readonly string[] sticks = Environment.GetEnvironmentVariable("ATOM_USB_STICKS").Split(':');

        public UsbSettingTests()
        {
            // Only the first stick is inserted, so writers save to sticks[0] without asking which
            // drive to use.
            Insert(sticks[0]);
            Networks("HomeAP\tRSNA_PSK\tCCMP\tconnected", "CafeAP\tWPA_PSK\tTKIP\t-");
            // Every stick is emptied, not only the inserted one, so files left by an earlier test
            // cannot pass a later Saved check.
            foreach (string stick in sticks)
            {
                foreach (string entry in Directory.GetFileSystemEntries(stick))
                {
                    if (Directory.Exists(entry)) Directory.Delete(entry, true); else File.Delete(entry);
                }
            }
        }

        public void Dispose()
        {
            Insert(string.Join(":", sticks));
        }

        static void Insert(string list)
        {
            Environment.SetEnvironmentVariable("ATOM_USB_STICKS", list);
        }

        /// <summary>
        /// Each call writes a new temporary file; calling it with no lines gives an empty file,
        /// which means no networks.
        /// </summary>
        static void Networks(params string[] lines)
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, lines);
            Environment.SetEnvironmentVariable("ATOM_WIFI_NETWORKS", file);
        }

        static string Saved(string stick, string name = "network_setting.txt")
        {
            string file = Path.Combine(stick, name);
            // Null means the file was not written, which tests tell apart from an empty file ("").
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        static FormMain StartOnUsbRoute()
        {
            // The route selector is answered by clicking btnUsb. The test then asserts that the
            // USB connection flag was set by that choice.
            using (Dialogs dialogs = new Dialogs(On<CalmeVex.SelectorForm>(f => Get<Button>(f, "btnUsb").Enabled, f => Click(f, "btnUsb"))))
            {
                FormMain main = StartProgram(dialogs);
                Assert.True(CGlobalValue.g_bIsConnectUsb);
                return main;
            }
        }

        static Func<Form, Action> ChooseNetwork(string ssid, string password, string button)
        {
            return On<FormNetworkAP>(f =>
            {
                Get<ListBox>(f, "lstSsid").SelectedItem = ssid;
                Get<TextBox>(f, "txtPassword").Text = password;
                Click(f, button);
            });
        }

        [Fact]
        public void P10_WifiSettingsOntoUsbMemory()
        {
            string[] listed = null;
            using (FormMain main = StartOnUsbRoute())
            {
                using (Dialogs dialogs = new Dialogs(On<FormNetworkAP>(f =>
                {
                    // The list is captured inside the handler because the form is gone once the
                    // call returns.
                    listed = Get<ListBox>(f, "lstSsid").Items.Cast<string>().ToArray();
                    Get<ListBox>(f, "lstSsid").SelectedItem = "CafeAP";
                    Get<TextBox>(f, "txtPassword").Text = "pw1";
                    Click(f, "btnOK");
                })))
                {
                    main.formDoor2.extLaunchNetwork();
                    // Exactly one message box is expected, the confirmation that the setting was
                    // saved.
                    Assert.Contains("USBメモリーに保存しました", dialogs.Messages.Single());
                }
                // HomeAP comes first because it is marked connected, and the "その他..." entry comes
                // last.
                Assert.Equal(new[] { "HomeAP", "CafeAP", "その他..." }, listed);
                // The file uses "\n" separators and has no trailing newline.
                Assert.Equal("setting_mode=select\nssid=CafeAP\npass=pw1", Saved(sticks[0]));

                using (new Dialogs(ChooseNetwork("HomeAP", "", "btnWps")))
                {
                    main.formDoor2.extLaunchNetwork();
                }
                // In WPS mode only the mode line is written; the typed SSID and password are
                // dropped.
                Assert.Equal("setting_mode=wps", Saved(sticks[0]));

                using (new Dialogs(ChooseNetwork("その他...", "", "btnOK"), On<FormNetworkManual>(f =>
                {
                    Get<TextBox>(f, "txtSsid").Text = "Hidden";
                    Get<ComboBox>(f, "cmbSecurity").SelectedItem = CWifiManager.SECURITY_WPA2_AES;
                    Get<TextBox>(f, "txtPassword").Text = "pw2";
                    Click(f, "btnOK");
                })))
                {
                    main.formDoor2.extLaunchNetwork();
                }
                // The security label is turned into separate enc and grp values, here wpa2 and
                // aes.
                Assert.Equal("setting_mode=manual\nssid=Hidden\nenc=wpa2\ngrp=aes\npass=pw2", Saved(sticks[0]));
            }
        }

        [Fact]
        public void P10_NoNetworkNoStickOrTwoSticks()
        {
            Networks();
            using (FormMain main = StartOnUsbRoute())
            {
                // With no stick inserted, two handlers are queued for the manual form: OK first,
                // then Cancel.
                Insert("");
                using (Dialogs dialogs = new Dialogs(On<FormNetworkManual>(f => Click(f, "btnOK")), On<FormNetworkManual>(f => Click(f, "btnCancel"))))
                {
                    main.formDoor2.extLaunchNetwork();
                    // The only message asks for a USB stick, and nothing is written.
                    Assert.Contains("USBメモリー を挿入してください。", dialogs.Messages.Single());
                }
                Assert.Null(Saved(sticks[0]));

                Insert(string.Join(":", sticks));
                using (new Dialogs(On<FormNetworkManual>(f => { Get<TextBox>(f, "txtSsid").Text = "Open"; Click(f, "btnOK"); }),
                    On<FormSelectRemovableDrive>(f => { Get<ListBox>(f, "lstDrive").SelectedIndex = 1; Click(f, "btnOK"); })))
                {
                    main.formDoor2.extLaunchNetwork();
                }
                Assert.Null(Saved(sticks[0]));
                // The manual form's default security writes enc=none and grp=none, and an empty
                // password still writes "pass=".
                Assert.Equal("setting_mode=manual\nssid=Open\nenc=none\ngrp=none\npass=", Saved(sticks[1]));
            }
        }

        [Fact]
        public void P11_SystemRepairOntoUsbMemory()
        {
            using (FormMain main = StartOnUsbRoute())
            using (new Dialogs(On<FormSystemRepair>(f =>
            {
                Get<TextBox>(f, "txtPassword").Text = "pw";
                Get<TextBox>(f, "txtDns").Text = "10.77.0.53";
                Get<TextBox>(f, "txtProxyPort").Text = "8080";
                Click(f, "btnOK");
            })))
            {
                main.formDoor2.extLaunchInitialize();
            }
            // Repair files go under PALROFWAPPAR/repair_files on the stick rather than at its
            // root.
            string dir = Path.Combine(sticks[0], "PALROFWAPPAR", "repair_files");
            // The "repair" file is written but left empty.
            Assert.Equal("", Saved(dir, "repair"));
            // SSID, enc and grp come from the connected network, with raw scanner values such as
            // RSNA_PSK. Unlike network_setting.txt, every line here ends in "\n".
            Assert.Equal("hostname=ATOM\nssid=HomeAP\nenc=RSNA_PSK\ngrp=CCMP\npass=pw\ndns=10.77.0.53\nproxy_port=8080\n", Saved(dir, "wlansetup"));
        }

        [Theory]
        [InlineData(CWifiManager.SECURITY_WEP64, "none", "none")]
        [InlineData(CWifiManager.SECURITY_WPA_TKIP, "wpa", "tkip")]
        [InlineData(CWifiManager.SECURITY_WPA_AES, "wpa", "aes")]
        [InlineData(CWifiManager.SECURITY_WPA2_TKIP, "wpa2", "tkip")]
        [InlineData(CWifiManager.SECURITY_AUTO, "", "")]
        public void WriteMapsSecurityLabels(string label, string enc, string grp)
        {
            CSettingItem item = new CSettingItem();
            item.SSID = "S";
            item.Security = label;
            using (Form parent = new Form())
            using (new Dialogs())
            {
                // Write is called directly and returns true, with no route selection beforehand.
                Assert.True(new CWriteSettingFile(parent).Write(FormDoor2.NETWORK_SETTING_MODE.MANUAL, item));
            }
            Assert.Equal("setting_mode=manual\nssid=S\nenc=" + enc + "\ngrp=" + grp + "\npass=", Saved(sticks[0]));
        }

        [Fact]
        public void WriteRepairLayoutLeavesOutEmptyKeys()
        {
            CSettingItem item = new CSettingItem();
            item.HostName = "atom7";
            item.SSID = "S";
            item.IpAddr = "10.77.0.40";
            item.NetMask = "255.255.255.0";
            item.GwAddr = "10.77.0.1";
            item.ProxyAddr = "proxy";
            using (Form parent = new Form())
            using (new Dialogs())
            {
                Assert.True(new CWriteSettingFile(parent).Write(FormDoor2.NETWORK_SETTING_MODE.SYSTEM_REPAIR, item));
            }
            // Keys with empty values, such as enc, grp, dns and proxy_port, are left out, but
            // "pass=" is always written. The lines keep the order shown.
            Assert.Equal("hostname=atom7\nssid=S\npass=\nipaddr=10.77.0.40\nnetmask=255.255.255.0\ngwaddr=10.77.0.1\nproxy_addr=proxy\n",
                Saved(Path.Combine(sticks[0], "PALROFWAPPAR", "repair_files"), "wlansetup"));
        }

        [Fact]
        public void WifiListPutsTheConnectedFirstThenSorted()
        {
            // The entry with an empty SSID is expected to drop out of the list.
            Networks("Zed\tWPA_PSK\tTKIP\t-", "\tIEEE80211_Open\tNone\t-", "Mid\tRSNA\tCCMP\tconnected", "Alpha\tIEEE80211_SharedKey\tWEP104\t-");
            CWifiManager manager = new CWifiManager();
            Assert.True(manager.ScanWifi());
            // The connected network comes first and the rest follow in alphabetical order.
            Assert.Equal(new[] { "Mid", "Alpha", "Zed" }, manager.GetApList);
            string enc = null, grp = null;
            manager.GetSecurity("Alpha", ref enc, ref grp);
            Assert.Equal(new[] { "IEEE80211_SharedKey", "WEP104" }, new[] { enc, grp });
            // An unknown SSID overwrites the earlier results with empty strings rather than
            // leaving them as they were.
            manager.GetSecurity("Unknown", ref enc, ref grp);
            Assert.Equal(new[] { "", "" }, new[] { enc, grp });

            // Without the variable, the scan still reports success and returns an empty list.
            Environment.SetEnvironmentVariable("ATOM_WIFI_NETWORKS", null);
            Assert.True(manager.ScanWifi());
            Assert.Empty(manager.GetApList);
        }
    }
}
