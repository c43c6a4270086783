// Stand-in for the Managed Wifi API (namespace NativeWifi), which wraps Windows' WLAN service
// and is not served by any package registry. Only the members that CWifiManager calls are here.
// The networks "in the air" are read from the text file named by the environment variable
// ATOM_WIFI_NETWORKS, one network a line, fields separated by tabs:
//     SSID <tab> auth algorithm <tab> cipher algorithm <tab> connected|-
// e.g. "HomeAP\tRSNA_PSK\tCCMP\tconnected". No variable or no file: the PC has no Wi-Fi interface.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NativeWifi
{
    public static class Wlan
    {
        public enum WlanInterfaceState
        {
            Connected = 1,
            Disconnected = 4
        }

        [Flags]
        public enum WlanGetAvailableNetworkFlags
        {
            IncludeAllAdhocProfiles = 0x00000001,
            IncludeAllManualHiddenProfiles = 0x00000002
        }

        // Values as in the Windows SDK's DOT11_AUTH_ALGORITHM.
        public enum Dot11AuthAlgorithm : uint
        {
            IEEE80211_Open = 1,
            IEEE80211_SharedKey = 2,
            WPA = 3,
            WPA_PSK = 4,
            WPA_None = 5,
            RSNA = 6,
            RSNA_PSK = 7,
            IHV_Start = 0x80000000,
            IHV_End = 0xffffffff
        }

        // Values as in the Windows SDK's DOT11_CIPHER_ALGORITHM.
        public enum Dot11CipherAlgorithm : uint
        {
            None = 0x00,
            WEP40 = 0x01,
            TKIP = 0x02,
            CCMP = 0x04,
            WEP104 = 0x05,
            WPA_UseGroup = 0x100,
            WEP = 0x101,
            IHV_Start = 0x80000000,
            IHV_End = 0xffffffff
        }

        public struct Dot11Ssid
        {
            public byte[] SSID;
        }

        public struct WlanBssEntry
        {
            public Dot11Ssid dot11Ssid;
        }

        public struct WlanAvailableNetwork
        {
            public Dot11Ssid dot11Ssid;
            public Dot11AuthAlgorithm dot11DefaultAuthAlgorithm;
            public Dot11CipherAlgorithm dot11DefaultCipherAlgorithm;
        }

        public struct WlanConnectionAttributes
        {
            public string profileName;
        }

        public class WlanException : Exception
        {
            public WlanException(string message) : base(message) { }
        }
    }

    public class WlanClient
    {
        public class WlanInterface
        {
            private readonly List<Wlan.WlanAvailableNetwork> m_networks;
            private readonly string m_strConnected;

            internal WlanInterface(List<Wlan.WlanAvailableNetwork> networks, string connected)
            {
                m_networks = networks;
                m_strConnected = connected;
            }

            public Wlan.WlanInterfaceState InterfaceState
            {
                get { return m_strConnected == null ? Wlan.WlanInterfaceState.Disconnected : Wlan.WlanInterfaceState.Connected; }
            }

            public Wlan.WlanConnectionAttributes CurrentConnection
            {
                get
                {
                    if (m_strConnected == null)
                    {
                        throw new Wlan.WlanException("The interface is not connected.");
                    }
                    Wlan.WlanConnectionAttributes attr;
                    attr.profileName = m_strConnected;
                    return attr;
                }
            }

            public Wlan.WlanBssEntry[] GetNetworkBssList()
            {
                Wlan.WlanBssEntry[] entries = new Wlan.WlanBssEntry[m_networks.Count];
                for (int i = 0; i < entries.Length; i++)
                {
                    entries[i].dot11Ssid = m_networks[i].dot11Ssid;
                }
                return entries;
            }

            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags flags)
            {
                return m_networks.ToArray();
            }
        }

        private readonly WlanInterface[] m_interfaces;

        public WlanClient()
        {
            string path = Environment.GetEnvironmentVariable("ATOM_WIFI_NETWORKS");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                m_interfaces = new WlanInterface[0];
                return;
            }

            List<Wlan.WlanAvailableNetwork> networks = new List<Wlan.WlanAvailableNetwork>();
            string connected = null;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] fields = line.Split('\t');
                if (fields.Length < 3)
                {
                    continue;
                }
                Wlan.WlanAvailableNetwork network = new Wlan.WlanAvailableNetwork();
                // The SSID field is a fixed 32-byte buffer, padded with NULs as the WLAN service does.
                byte[] ssid = new byte[32];
                Encoding.ASCII.GetBytes(fields[0], 0, Math.Min(fields[0].Length, 32), ssid, 0);
                network.dot11Ssid.SSID = ssid;
                network.dot11DefaultAuthAlgorithm = (Wlan.Dot11AuthAlgorithm)Enum.Parse(typeof(Wlan.Dot11AuthAlgorithm), fields[1]);
                network.dot11DefaultCipherAlgorithm = (Wlan.Dot11CipherAlgorithm)Enum.Parse(typeof(Wlan.Dot11CipherAlgorithm), fields[2]);
                networks.Add(network);
                if (fields.Length > 3 && fields[3] == "connected")
                {
                    connected = fields[0];
                }
            }
            m_interfaces = new WlanInterface[] { new WlanInterface(networks, connected) };
        }

        public WlanInterface[] Interfaces
        {
            get { return m_interfaces; }
        }
    }
}
