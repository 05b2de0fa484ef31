// Stand-in for the game's servers: frames and messages as the client writes and reads them, the TCP peers that carry them, and the log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Belvatix;
using Belvatix.Network;

namespace GameServer
{
    /// <summary>A message the stand-in sends: the client's SpAction with a name and data.</summary>
    class Msg : SpAction
    {
        public Msg(string name) : base(name, false)
        {
        }

        public Msg With<T>(string key, T value)
        {
            data.Add(key, value);
            return this;
        }
    }

    /// <summary>One line per event on the console, with the time.</summary>
    static class Log
    {
        private static readonly object _lock = new object();

        public static void Line(string text)
        {
            lock (_lock)
            {
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + text);
            }
        }
    }

    /// <summary>Frames (SpPackage, CRC-32C) and the reading of fields as the client writes them.</summary>
    static class Wire
    {
        public const int MaxFrame = 32 * 1024;

        public static byte[] Frame(string text)
        {
            byte[] bytes = new SpPackage(text, new SpPackageProcessHelper()).GetBytes();
            if (bytes.Length >= MaxFrame)
            {
                Log.Line("WARNING: a frame of " + bytes.Length + " bytes is over 32 KiB: " + text.Substring(0, 80));
            }
            return bytes;
        }

        /// <summary>The action of a frame, or null when it is not an action.</summary>
        public static SpAction Parse(SpPackage package)
        {
            try
            {
                return SpAction.CreateAction(package.GetProcessedDataAsStream());
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The whole, valid frames of a datagram.</summary>
        public static List<SpPackage> ExtractAll(byte[] data)
        {
            List<SpPackage> packages = new List<SpPackage>();
            int index = 0;
            while (data.Length - index >= 10)
            {
                int size = BitConverter.ToInt32(data, index + 2);
                if (size < 4 || index + 6 + size > data.Length)
                {
                    break;
                }
                int next = index + 6 + size;
                SpPackage package = new SpPackage(new SpPackageProcessHelper());
                try
                {
                    if (package.Extract(data, data.Length - index, ref index))
                    {
                        packages.Add(package);
                    }
                }
                catch (Exception)
                {
                }
                index = next;
            }
            return packages;
        }

        public static string Str(SpDataModel data, string key, string fallback = "")
        {
            return data != null && data.Contains(key) ? data.Get<string>(key) : fallback;
        }

        public static int Int(SpDataModel data, string key, int fallback = 0)
        {
            int value;
            return int.TryParse(Str(data, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        /// <summary>A float as the protocol writes it, with '.'.</summary>
        public static double Float(SpDataModel data, string key)
        {
            double value;
            string text = Str(data, key).Trim();
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        public static bool Bool(SpDataModel data, string key)
        {
            string text = Str(data, key).Trim();
            return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public static string Num(double value)
        {
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }

        /// <summary>The fields of a message on one short line: key=value, nested{...}.</summary>
        public static string Describe(string xml, int max = 220)
        {
            int start = xml.IndexOf("<Data>", StringComparison.Ordinal);
            int end = xml.LastIndexOf("</Data>", StringComparison.Ordinal);
            string text = start >= 0 && end > start ? xml.Substring(start + 6, end - start - 6) : string.Empty;
            text = Regex.Replace(text, "<(\\w+) Value=\"([^\"]*)\" ?/>", "$1=$2 ");
            text = Regex.Replace(text, "<(\\w+) ?/>", "$1{} ");
            text = Regex.Replace(text, "<(\\w+)>", "$1{");
            text = Regex.Replace(text, "</\\w+>", "} ");
            text = Regex.Replace(text, "\\s+", " ").Replace(" }", "}").Trim();
            text = WebUtility.HtmlDecode(text);
            return text.Length > max ? text.Substring(0, max) + "..." : text;
        }
    }

    /// <summary>A TCP connection of the front-end or the game server: frames in, frames out.</summary>
    class TcpPeer
    {
        private static int _count;

        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly object _sendLock = new object();
        private volatile bool _closed;

        public readonly string Name;
        public Session Session;   // front-end: the session logged in on this connection
        public Seat Seat;         // game server: the player's place in a room

        public TcpPeer(TcpClient client, string kind)
        {
            _client = client;
            _client.NoDelay = true;
            _client.SendTimeout = 3000;
            _stream = client.GetStream();
            Name = kind + "#" + Interlocked.Increment(ref _count);
        }

        public string Remote
        {
            get { return _client.Client.RemoteEndPoint.ToString(); }
        }

        /// <summary>False once the other side has closed the connection.</summary>
        public bool IsAlive
        {
            get
            {
                if (_closed)
                {
                    return false;
                }
                try
                {
                    Socket socket = _client.Client;
                    return !(socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public void Send(SpAction action)
        {
            Send(action.ToString());
        }

        public void Send(string text)
        {
            byte[] bytes = Wire.Frame(text);
            lock (_sendLock)
            {
                if (_closed)
                {
                    return;
                }
                try
                {
                    _stream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception ex)
                {
                    Log.Line(Name + " write failed, closing: " + ex.Message);
                    Close();
                }
            }
        }

        public void Close()
        {
            _closed = true;
            try
            {
                _client.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Reads frames until the connection ends; each whole frame goes to onFrame.</summary>
        public void Run(Action<TcpPeer, SpPackage> onFrame, Action<TcpPeer> onClosed)
        {
            SpPackageProcessHelper helper = new SpPackageProcessHelper();
            MemoryStream buffer = new MemoryStream();
            byte[] chunk = new byte[65536];
            try
            {
                while (true)
                {
                    int read = _stream.Read(chunk, 0, chunk.Length);
                    if (read <= 0)
                    {
                        break;
                    }
                    buffer.Seek(0, SeekOrigin.End);
                    buffer.Write(chunk, 0, read);
                    buffer.Position = 0;
                    while (helper.CanExtract(buffer))
                    {
                        long start = buffer.Position;
                        byte[] header = new byte[6];
                        buffer.Read(header, 0, 6);
                        long next = start + 6 + BitConverter.ToInt32(header, 2);
                        buffer.Position = start;
                        SpPackage package = new SpPackage(helper);
                        bool isValid = false;
                        try
                        {
                            isValid = package.Extract(buffer, buffer.Length - start);
                        }
                        catch (Exception)
                        {
                        }
                        buffer.Position = next;
                        if (isValid)
                        {
                            onFrame(this, package);
                        }
                        else
                        {
                            Log.Line(Name + " dropped a bad frame (CRC or payload)");
                        }
                    }
                    byte[] rest = new byte[buffer.Length - buffer.Position];
                    buffer.Read(rest, 0, rest.Length);
                    bool isGarbage = (rest.Length >= 2 && (rest[0] != 0xFF || rest[1] != 0xFF))
                        || (rest.Length >= 6 && BitConverter.ToInt32(rest, 2) > 1024 * 1024);
                    if (isGarbage)
                    {
                        Log.Line(Name + " sent bytes that are not a frame, closing");
                        break;
                    }
                    buffer.SetLength(0);
                    buffer.Write(rest, 0, rest.Length);
                }
            }
            catch (Exception)
            {
            }
            Close();
            onClosed(this);
        }
    }

    /// <summary>Listening on this machine only: IPv4 and IPv6 loopback.</summary>
    static class Net
    {
        public static readonly IPAddress[] Loopbacks = { IPAddress.Loopback, IPAddress.IPv6Loopback };

        public static void ListenTcp(int port, string what, Action<TcpClient> serve)
        {
            foreach (IPAddress address in Loopbacks)
            {
                TcpListener listener = new TcpListener(address, port);
                listener.Start();
                Thread accept = new Thread(() =>
                {
                    while (true)
                    {
                        TcpClient client;
                        try
                        {
                            client = listener.AcceptTcpClient();
                        }
                        catch (Exception)
                        {
                            return;
                        }
                        new Thread(() => serve(client)) { IsBackground = true }.Start();
                    }
                });
                accept.IsBackground = true;
                accept.Start();
            }
            Log.Line(what + " listening on 127.0.0.1:" + port + " and [::1]:" + port);
        }
    }
}
