// Stand-in for the game's servers: the HTTP entry point (the server list XML) and the log upload, with a tiny HTTP parser.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Security;
using System.Text;

namespace GameServer
{
    class EntryPoint
    {
        private readonly Options _options;

        public EntryPoint(Options options)
        {
            _options = options;
        }

        /// <summary>The server list: its top element is the list, as the client's SpDataModel reads it.</summary>
        public string ServerListXml()
        {
            return "<ServerSet><Server>"
                + "<sProtocolVersion Value=\"" + SecurityElement.Escape(_options.Protocol) + "\" />"
                + "<sIp Value=\"127.0.0.1\" />"
                + "<sHostname Value=\"localhost\" />"
                + "<iPort Value=\"" + _options.Fe + "\" />"
                + "<iWeight Value=\"1\" />"
                + "<sURLUploadLogs Value=\"http://localhost:" + _options.Http + "/logs\" />"
                + "</Server></ServerSet>";
        }

        /// <summary>Answers the requests of one HTTP connection (keep-alive until the client closes it).</summary>
        public void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = 30000;
                    while (ServeOne(stream, client.Client.RemoteEndPoint.ToString()))
                    {
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private bool ServeOne(Stream stream, string remote)
        {
            string requestLine = ReadLine(stream);
            if (string.IsNullOrEmpty(requestLine))
            {
                return false;
            }
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string line;
            while (!string.IsNullOrEmpty(line = ReadLine(stream)))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }
            string[] parts = requestLine.Split(' ');
            // Methods are uppercased before matching, so a lowercase "get" is served like GET,
            // while HTTP treats method names as case-sensitive.
            string method = parts[0].ToUpperInvariant();
            string path = parts.Length > 1 ? parts[1] : "/";
            int query = path.IndexOf('?');
            if (query >= 0)
            {
                path = path.Substring(0, query);
            }
            byte[] body = ReadBody(stream, headers);

            int status = 200;
            string text;
            string type = "text/xml; charset=utf-8";
            if (method == "GET" && path == "/PS_EntryPoint.xml")
            {
                text = ServerListXml();
                Log.Line("HTTP " + remote + " <- GET " + path + "  -> server list (protocol " + _options.Protocol + ", front-end port " + _options.Fe + ")");
            }
            else if (method == "POST" && path == "/logs")
            {
                text = "OK";
                type = "text/plain";
                Log.Line("HTTP " + remote + " <- POST /logs: a log upload of " + body.Length + " bytes");
            }
            else
            {
                status = 404;
                text = "Not found";
                type = "text/plain";
                Log.Line("HTTP " + remote + " <- " + method + " " + path + "  -> 404");
            }
            byte[] content = Encoding.UTF8.GetBytes(text);
            string head = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") + "\r\n"
                + "Content-Type: " + type + "\r\nContent-Length: " + content.Length + "\r\n\r\n";
            byte[] headBytes = Encoding.ASCII.GetBytes(head);
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(content, 0, content.Length);
            stream.Flush();
            string connection;
            // The connection stays open unless the request sends "Connection: close", whatever its
            // HTTP version. By HTTP/1.1 rules, an HTTP/1.0 request without "Connection:
            // keep-alive" ends its connection after the response. Here, Serve keeps reading the
            // next request until the client closes or the 30-second read timeout throws.
            return !(headers.TryGetValue("Connection", out connection) && connection.Equals("close", StringComparison.OrdinalIgnoreCase));
        }

        private static byte[] ReadBody(Stream stream, Dictionary<string, string> headers)
        {
            MemoryStream body = new MemoryStream();
            string value;
            if (headers.TryGetValue("Transfer-Encoding", out value) && value.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                int size;
                while ((size = int.Parse(ReadLine(stream).Split(';')[0].Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture)) > 0)
                {
                    Copy(stream, body, size);
                    ReadLine(stream);
                }
                while (!string.IsNullOrEmpty(ReadLine(stream)))
                {
                }
            }
            else if (headers.TryGetValue("Content-Length", out value))
            {
                Copy(stream, body, int.Parse(value, CultureInfo.InvariantCulture));
            }
            return body.ToArray();
        }

        private static void Copy(Stream from, Stream to, int count)
        {
            byte[] buffer = new byte[8192];
            while (count > 0)
            {
                int read = from.Read(buffer, 0, Math.Min(buffer.Length, count));
                if (read <= 0)
                {
                    throw new EndOfStreamException();
                }
                to.Write(buffer, 0, read);
                count -= read;
            }
        }

        /// <summary>A line ending in CRLF, read byte by byte (the body follows the head on the same stream).</summary>
        private static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r')
                {
                    line.Append((char)b);
                }
                if (line.Length > 16384)
                {
                    throw new InvalidDataException("line too long");
                }
            }
            return b < 0 && line.Length == 0 ? null : line.ToString();
        }
    }
}
