// Stand-in for the ATOM robot, a device this machine lacks. It answers the protocol that the
// selector library (CalmeVex) and the program (FormAppiMain) speak, computing every answer from
// its own command-line settings, and logs each request it gets to stdout.
//   UDP 50070  MFA REQ HOSTNAME2 / REQ CHECKAUTH / REQ REQUESTAUTH <code> / REQ CANCELAUTH /
//              REQ LAUNCH CTRP, answered to the sender's port 50071; after an ACK LAUNCH it sends
//              REQ READY CTRP until ACK READY CTRP reaches its UDP 50072.
//   TCP 50089  keep-alive of the auth dialog (4-byte length header, counting itself).
//   TCP 50074  GET_APP_LIST -> the app list file; INSTALL_APP + <a31> -> a short result XML.
//   TCP 50084  keep-alive of the app reservation ("alive").
// Settings: --ip ADDR (required) --host NAME --name NAME --serial SN --grown (the ATOM Setting
// right is held; without it the robot answers not purchased) --auth UNAUTH|AUTHED|AUTHCANCEL
// --code CODE --launch ACK|BUSY|VERSION|SHORT --version VER --apps FILE
// --alive on|off|drop (drop: accept the keep-alive and close it at once).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

class Robot
{
    static Dictionary<string, string> opt = new Dictionary<string, string>();
    static IPAddress ip;
    static UdpClient udp;

    static string Opt(string key, string def)
    {
        string v;
        return opt.TryGetValue(key, out v) ? v : def;
    }

    static void Log(string port, EndPoint from, string msg)
    {
        lock (opt)
        {
            Console.WriteLine("{0} {1} {2}", port, from, msg);
            Console.Out.Flush();
        }
    }

    static UdpClient Bind(IPAddress addr, int port)
    {
        UdpClient u = new UdpClient();
        u.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        u.Client.Bind(new IPEndPoint(addr, port));
        return u;
    }

    static void Main(string[] args)
    {
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--grown")
            {
                opt["grown"] = "yes";
            }
            else
            {
                opt[args[i].TrimStart('-')] = args[++i];
            }
        }
        ip = IPAddress.Parse(Opt("ip", "127.0.0.2"));
        udp = Bind(ip, 50070);
        UdpClient broadcast = Bind(IPAddress.Any, 50070);
        new Thread(() => UdpLoop(udp)) { IsBackground = true }.Start();
        new Thread(() => UdpLoop(broadcast)) { IsBackground = true }.Start();
        Listen(50089, KeepAlive);
        Listen(50074, AppList);
        if (Opt("alive", "on") != "off")
        {
            Listen(50084, AppAlive);
        }
        Console.WriteLine("robot {0} serial {1} ready", ip, Opt("serial", "S0000001"));
        Thread.Sleep(Timeout.Infinite);
    }

    static void UdpLoop(UdpClient u)
    {
        while (true)
        {
            IPEndPoint from = null;
            string msg = Encoding.UTF8.GetString(u.Receive(ref from));
            Log("udp/50070", from, msg);
            string reply = Answer(msg);
            if (reply == null)
            {
                continue;
            }
            byte[] data = Encoding.UTF8.GetBytes(reply);
            udp.Send(data, data.Length, new IPEndPoint(from.Address, 50071));
            if (reply.StartsWith("ACK LAUNCH CTRP "))
            {
                IPAddress pc = from.Address;
                new Thread(() => Ready(pc)) { IsBackground = true }.Start();
            }
        }
    }

    static string Answer(string msg)
    {
        string version = Opt("version", "3.5.0");
        if (msg.StartsWith("MFA REQ HOSTNAME2"))
        {
            return string.Format("ACK HOSTNAME2 {0} {1} {2} {3}", Opt("host", "atom01"), Opt("name", "ATOM"),
                Opt("serial", "S0000001"), opt.ContainsKey("grown") ? "GROWN" : "SEED");
        }
        if (msg == "REQ CHECKAUTH")
        {
            return "ACK CHECKAUTH " + Opt("auth", "UNAUTH");
        }
        if (msg.StartsWith("REQ REQUESTAUTH "))
        {
            return "ACK REQUESTAUTH " + (msg.Substring(16) == Opt("code", "1234") ? "AUTHOK" : "AUTHNG");
        }
        if (msg == "REQ CANCELAUTH")
        {
            return "ACK CANCELAUTH";
        }
        if (msg == "REQ LAUNCH CTRP")
        {
            switch (Opt("launch", "ACK"))
            {
                case "ACK": return "ACK LAUNCH CTRP " + version;
                case "SHORT": return "ACK LAUNCH CTRP";
                default: return "NAK LAUNCH CTRP " + version + " " + Opt("launch", "ACK");
            }
        }
        return null;
    }

    // Asks the PC's port 50071 until the PC acknowledges on this robot's app port 50072.
    static void Ready(IPAddress pc)
    {
        using (UdpClient u = Bind(ip, 50072))
        {
            u.Client.ReceiveTimeout = 500;
            byte[] req = Encoding.UTF8.GetBytes("REQ READY CTRP");
            for (int i = 0; i < 120; i++)
            {
                u.Send(req, req.Length, new IPEndPoint(pc, 50071));
                try
                {
                    IPEndPoint from = null;
                    string msg = Encoding.UTF8.GetString(u.Receive(ref from));
                    Log("udp/50072", from, msg);
                    if (msg == "ACK READY CTRP")
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                }
            }
        }
    }

    static void Listen(int port, Action<TcpClient> serve)
    {
        TcpListener listener = new TcpListener(ip, port);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Log("tcp/" + port, client.Client.RemoteEndPoint, "connected");
                new Thread(() =>
                {
                    try
                    {
                        serve(client);
                    }
                    catch (Exception e)
                    {
                        Log("tcp/" + port, null, "closed: " + e.Message);
                    }
                    client.Close();
                }) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }

    static void KeepAlive(TcpClient client)
    {
        NetworkStream s = client.GetStream();
        byte[] head = new byte[4];
        while (ReadFull(s, head, 4))
        {
            byte[] body = new byte[BitConverter.ToInt32(head, 0) - 4];
            ReadFull(s, body, body.Length);
            Log("tcp/50089", client.Client.RemoteEndPoint, Encoding.UTF8.GetString(body));
            byte[] ack = Encoding.UTF8.GetBytes("ACK ALIVE");
            s.Write(BitConverter.GetBytes(ack.Length + 4), 0, 4);
            s.Write(ack, 0, ack.Length);
        }
    }

    static bool ReadFull(NetworkStream s, byte[] buf, int count)
    {
        int got = 0;
        while (got < count)
        {
            int n = s.Read(buf, got, count - got);
            if (n == 0)
            {
                return false;
            }
            got += n;
        }
        return true;
    }

    static void AppList(TcpClient client)
    {
        NetworkStream s = client.GetStream();
        byte[] buf = new byte[4096];
        string pending = "";
        int n;
        while ((n = s.Read(buf, 0, buf.Length)) > 0)
        {
            string text = Encoding.UTF8.GetString(buf, 0, n);
            Log("tcp/50074", client.Client.RemoteEndPoint, text);
            if (text.StartsWith("GET_APP_LIST"))
            {
                byte[] list = File.ReadAllBytes(Opt("apps", "apps.xml"));
                s.Write(list, 0, list.Length);
                continue;
            }
            pending += text;
            if (pending.Contains("</a31>"))
            {
                pending = "";
                byte[] result = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?><result>ok</result>");
                s.Write(result, 0, result.Length);
            }
        }
    }

    static void AppAlive(TcpClient client)
    {
        if (Opt("alive", "on") == "drop")
        {
            return;
        }
        NetworkStream s = client.GetStream();
        byte[] buf = new byte[256];
        int n;
        while ((n = s.Read(buf, 0, buf.Length)) > 0)
        {
            Log("tcp/50084", client.Client.RemoteEndPoint, Encoding.UTF8.GetString(buf, 0, n));
        }
    }
}
