// Stand-in unit: plays the video converter unit, a device that this machine lacks, on loopback
// for the tool and its tests. It holds the 13 settings and the status bytes in memory, echoes each
// command line it gets and answers it as the unit does (every line ends with CR).
//   mono StandInUnit.exe [--firmware 1.05] udp PORT | tcp-server PORT | tcp-client HOST PORT | serial PATH
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandInUnit
{
    public class Unit
    {
        public string sModel = "ITF-8400RX";
        public string sFirmware = "2.00";
        // the 13 settings, at the values the tool marks light green
        public byte[] btSettings = { 0, 0, 1, 1, 1, 0, 0, 1, 0, 1, 0, 1, 0 };
        // SDI H1..H4 and V1..V4 (1920 x 1080, H4/V4 leading), input format, frame rate, SDI error, EDID
        public byte[] btStatus = { 0, 2, 9, 1, 0, 8, 0, 1, 3, 60, 0, 0 };

        /// <summary>The reply line (without CR) to one command line.</summary>
        public string Answer(string sCmd)
        {
            if (sCmd == "NAME?") return sModel;
            if (sCmd == "?") return "V" + sFirmware;
            if (sCmd == "VER")
            {
                StringBuilder sb = new StringBuilder("FPGA=" + ("FPGA " + sFirmware).PadRight(20) + ",");
                for (int i = 1; i <= 8; i++) sb.Append("E" + i + ".00,");
                return sb.ToString();
            }
            if (sCmd == "SETRECEIVE")
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte bt in btSettings) sb.Append(bt.ToString("X2"));
                foreach (byte bt in btStatus) sb.Append(bt.ToString("X2"));
                return sb.ToString();
            }
            if (sCmd.StartsWith("SETSEND") && sCmd.Length == 7 + 2 * btSettings.Length)
            {
                byte[] btNew = new byte[btSettings.Length];
                for (int i = 0; i < btNew.Length; i++)
                {
                    if (!byte.TryParse(sCmd.Substring(7 + 2 * i, 2), System.Globalization.NumberStyles.HexNumber, null, out btNew[i])) return "NAK";
                }
                btSettings = btNew;
                return "ACK";
            }
            return "NAK";
        }

        /// <summary>Serve a byte stream until it closes.</summary>
        public void Serve(Stream st)
        {
            StringBuilder sb = new StringBuilder();
            int n;
            while ((n = st.ReadByte()) >= 0)
            {
                sb.Append((char)n);
                if (n != 0x0d) continue;
                byte[] bt = Encoding.ASCII.GetBytes(sb + Answer(sb.ToString().TrimEnd('\r')) + "\r");
                st.Write(bt, 0, bt.Length);
                st.Flush();
                sb.Clear();
            }
        }

        /// <summary>UDP on 127.0.0.1:PORT; the echo and the answer go back as two datagrams.</summary>
        public void RunUdp(int nPort)
        {
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, nPort)))
            {
                while (true)
                {
                    IPEndPoint ep = null;
                    string sLine = Encoding.ASCII.GetString(udp.Receive(ref ep));
                    foreach (string s in new[] { sLine, Answer(sLine.TrimEnd('\r')) + "\r" })
                    {
                        byte[] bt = Encoding.ASCII.GetBytes(s);
                        udp.Send(bt, bt.Length, ep);
                    }
                }
            }
        }

        /// <summary>Listens on 127.0.0.1:PORT for the tool's TCP CLIENT.</summary>
        public void RunTcpServer(int nPort)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, nPort);
            listener.Start();
            while (true)
            {
                using (TcpClient tcp = listener.AcceptTcpClient()) Serve(tcp.GetStream());
            }
        }

        /// <summary>Connects to the tool's TCP SERVER, retrying until it listens, again after each close.</summary>
        public void RunTcpClient(string sHost, int nPort)
        {
            while (true)
            {
                try
                {
                    using (TcpClient tcp = new TcpClient(sHost, nPort)) Serve(tcp.GetStream());
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        static void Main(string[] args)
        {
            Unit unit = new Unit();
            int i = 0;
            if (args.Length > 1 && args[0] == "--firmware")
            {
                unit.sFirmware = args[1];
                i = 2;
            }
            string sMode = args.Length > i ? args[i] : "";
            if (sMode == "udp") unit.RunUdp(int.Parse(args[i + 1]));
            else if (sMode == "tcp-server") unit.RunTcpServer(int.Parse(args[i + 1]));
            else if (sMode == "tcp-client") unit.RunTcpClient(args[i + 1], int.Parse(args[i + 2]));
            else if (sMode == "serial")
            {
                using (FileStream fs = new FileStream(args[i + 1], FileMode.Open, FileAccess.ReadWrite)) unit.Serve(fs);
            }
            else Console.Error.WriteLine("usage: StandInUnit.exe [--firmware 1.05] udp PORT | tcp-server PORT | tcp-client HOST PORT | serial PATH");
        }
    }
}
