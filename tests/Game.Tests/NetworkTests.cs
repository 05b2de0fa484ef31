/*
 * Tests the wire layer on its own and through real sockets. Frame builds a package by hand: a
 * 0xFFFF marker, a little-endian length that counts the payload plus four CRC bytes, the payload,
 * then a CRC from SpCrc32 or a given value. These frames are checked against SpPackage and
 * SpPackageProcessHelper, which write, checksum, compress and extract packages. The socket tests
 * open a local TcpListener, UdpClient or HttpListener and push such frames to SpConnection and
 * SpWebSocket, calling Update until data or a state change appears. The last tests write an action
 * as XML and read it back with SpAction and SpDataModel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Belvatix;
using Belvatix.Network;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ValbeZo;
using Xunit;

namespace Game.Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// BinaryWriter writes little-endian, so the header is 0xFF 0xFF and then the int length.
        /// Passing crc puts that value in place of the computed checksum, which is how the tests
        /// build frames that fail the check.
        /// </summary>
        static byte[] Frame(byte[] payload, uint? crc = null)
        {
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            w.Write((ushort)0xFFFF);
            w.Write(payload.Length + 4);
            w.Write(payload);
            w.Write(crc ?? SpCrc32.CalcCRC(payload));
            return m.ToArray();
        }

        [Fact]
        public void FrameIsReadBackWithItsCrc32c()
        {
            SpPackageProcessHelper helper = new SpPackageProcessHelper();
            string message = "<Message sAction=\"CClientActionGetServerInfo\"><Data /></Message>";
            // GetBytes gives the whole frame, and the checks below look at its first six bytes
            // (marker and length) and its last four (the CRC).
            byte[] bytes = new SpPackage(message, helper).GetBytes();

            Assert.Equal(new byte[] { 0xFF, 0xFF, 0x44, 0, 0, 0 }, bytes[0..6]);
            Assert.Equal(new byte[] { 0x92, 0x18, 0xC5, 0x35 }, bytes[^4..]);

            SpPackage read = new SpPackage(helper);
            int index = 0;
            // Extract moves index past every byte it uses. Ending at bytes.Length shows that the
            // one frame filled the buffer exactly.
            Assert.True(read.Extract(bytes, bytes.Length, ref index));
            Assert.Equal(bytes.Length, index);
            Assert.Equal(message, Encoding.UTF8.GetString(read.dataBytes));
        }

        [Fact]
        public void ZlibPayloadAfterPkIsInflated()
        {
            byte[] text = Encoding.UTF8.GetBytes("<Message sAction=\"CGSServerActionLeaders\"><Data><sLeaders Value=\"5;1500;1;1\" /></Data></Message>");
            MemoryStream zipped = new MemoryStream();
            // IsStreamOwner is false so that disposing the deflater finishes the compressed data
            // without closing zipped, which is still read below.
            using (DeflaterOutputStream z = new DeflaterOutputStream(zipped) { IsStreamOwner = false })
            {
                z.Write(text, 0, text.Length);
            }
            // The payload is 'P', 'K' and then the deflated bytes. The test expects that prefix to
            // make the reader inflate the rest.
            byte[] payload = new byte[2 + zipped.Length];
            payload[0] = (byte)'P';
            payload[1] = (byte)'K';
            zipped.ToArray().CopyTo(payload, 2);
            byte[] frames = new byte[0];
            for (int i = 0; i < 2; i++) frames = Combine(frames, Frame(payload));

            SpPackageProcessHelper helper = new SpPackageProcessHelper();
            int index = 0;
            for (int i = 0; i < 2; i++)
            {
                SpPackage read = new SpPackage(helper);
                // The available count is what remains after index, so the second Extract starts
                // where the first one stopped and reads the second frame from the same buffer.
                Assert.True(read.Extract(frames, frames.Length - index, ref index));
                Assert.Equal(text, read.dataBytes);
            }
        }

        [Fact]
        public void FrameWithBadCrcIsRefusedAndNotConsumed()
        {
            byte[] frame = Frame(Encoding.UTF8.GetBytes("<Message sAction=\"X\"><Data /></Message>"), 12345u);
            SpPackage read = new SpPackage(new SpPackageProcessHelper());
            int index = 0;
            // A bad CRC makes Extract return false and leaves index at 0, so the bytes are not
            // consumed.
            Assert.False(read.Extract(frame, frame.Length, ref index));
            Assert.False(read.IsValid);
            Assert.Equal(0, index);
        }

        [Fact]
        public void LongMessagesAreSentCompressedAndReadBack()
        {
            SpPackageProcessHelper helper = new SpPackageProcessHelper();
            string message = "<Message sAction=\"CClientActionSetCustomData\"><Data><sCustomData Value=\"" + new string('x', 60000) + "\" /></Data></Message>";
            for (int i = 0; i < 2; i++)
            {
                // The 60000-character message must come out under 10000 bytes, which can only
                // happen if it is compressed. The loop sends twice with the same helper to check
                // that a second send works too.
                byte[] bytes = new SpPackage(message, helper).GetBytes();
                Assert.True(bytes.Length < 10000);
                // A new helper reads the package, so reading does not depend on any state left in
                // the helper that sent it.
                SpPackage read = new SpPackage(new SpPackageProcessHelper());
                int index = 0;
                Assert.True(read.Extract(bytes, bytes.Length, ref index));
                Assert.Equal(message, Encoding.UTF8.GetString(read.dataBytes));
            }
        }

        [Fact]
        public void UdpDatagramsThatFailTheirChecksAreDroppedAndTheNextOnesRead()
        {
            GameWorld.Start();
            // The IPv6 probe is pointed at a name under .invalid, a name that can never resolve.
            SpConnection.ipv6ProbeHost = "no-such-host.invalid";
            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            using UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            byte[] good = Encoding.UTF8.GetBytes("<Message sAction=\"A\"><Data /></Message>");
            Task.Run(() =>
            {
                IPEndPoint from = null;
                // The task reads two datagrams from the client and answers "ACK" to the sender of
                // the second. It then reads one more and sends three datagrams. The first two
                // should be dropped, and only the last is a correct frame of good.
                udp.Receive(ref from);
                udp.Receive(ref from);
                udp.Send(Encoding.UTF8.GetBytes("ACK"), 3, from);
                udp.Receive(ref from);
                foreach (byte[] d in new[] { Frame(good, 12345u), new byte[] { 0xFF, 0xFF, 2, 0, 0, 0, 0, 0, 0, 0 }, Frame(good) })
                {
                    udp.Send(d, d.Length, from);
                }
            });
            SpConnection connection = new SpConnection("127.0.0.1", "localhost", port, true);
            connection.Open();
            // Update is called inside the wait because the connection only moves UDP data into its
            // queue when it is updated.
            GameWorld.RunUntil(() => { connection.Update(); return connection.hasUdpPackages; });
            // The first package read must be good, so neither earlier datagram was queued.
            Assert.Equal(good, connection.TryReadUdp().dataBytes);
            connection.Close(false);
            tcp.Stop();
        }

        [Fact]
        public void ClosingWhileConnectingOrWithUdpFailedClosesTheTcpSocket()
        {
            GameWorld.Start();
            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            SpConnection[] left = new SpConnection[3];
            for (int i = 0; i < left.Length; i++)
            {
                left[i] = new SpConnection("127.0.0.1", "localhost", port, false);
                left[i].Open();
                // Each connection is interrupted right after Open, while it may still be
                // connecting. After 300 ms none of them may report being connected.
                left[i].Interrupt();
            }
            Thread.Sleep(300);
            Assert.DoesNotContain(left, c => c.isConnected);

            SpConnection connection = new SpConnection("127.0.0.1", "localhost", port, true);
            // The inner socket is taken before Open so its state can still be read after the
            // connection gives up.
            SpSocketBase socket = (SpSocketBase)GameWorld.GetField(connection, "_socket");
            connection.Open();
            // Nothing answers on UDP, so the connection fails while its TCP socket stays
            // Connected. Close(false) must then move that socket to Disconnected.
            GameWorld.RunUntil(() => connection.isFailed && socket.connectionState == ConnectionState.Connected);
            connection.Close(false);
            Assert.Equal(ConnectionState.Disconnected, socket.connectionState);
            tcp.Stop();
        }

        [Fact]
        public void WebSocketMessagesAreReadWholeAfterASlowHandshake()
        {
            GameWorld.Start();
            int port = GameWorld.FreePort();
            HttpListener http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            byte[] payload = Encoding.UTF8.GetBytes(new string('x', 8000));
            // Each frame is 2 + 4 + 8000 + 4 = 8010 bytes, so the six frames make one message of
            // 48060 bytes. Only the first frame has a wrong CRC.
            byte[] message = Enumerable.Range(0, 6).SelectMany(i => Frame(payload, i == 0 ? 12345u : (uint?)null)).ToArray();
            Task.Run(async () =>
            {
                HttpListenerContext context = await http.GetContextAsync();
                // The server waits 500 ms before accepting the WebSocket, so the client stays in
                // Connecting for that time.
                await Task.Delay(500);
                var ws = (await context.AcceptWebSocketAsync(null)).WebSocket;
                await ws.SendAsync(new ArraySegment<byte>(message), WebSocketMessageType.Binary, true, CancellationToken.None);
            });
            SpWebSocket socket = new SpWebSocket(new SpConnection("127.0.0.1", "127.0.0.1", port, false));
            socket.Connect("127.0.0.1", "127.0.0.1", port, SpSocketBase.ConnectionType.IPv4);
            // Update must be called for the state to move on. The wait ends when the socket leaves
            // Connecting, and the next assert checks that it reached Connected.
            GameWorld.RunUntil(() => { socket.Update(); return socket.connectionState != ConnectionState.Connecting; });
            Assert.Equal(ConnectionState.Connected, socket.connectionState);
            int count = 0;
            // Every whole frame is read in each update. The count stops at five because the frame
            // with the bad CRC is not returned.
            GameWorld.RunUntil(() => { socket.Update(); while (socket.Read(false) != null) count++; return count == 5; });
            http.Abort();
        }

        [Fact]
        public void StreamFramesAreExtractedOnlyWhenWhole()
        {
            SpPackageProcessHelper helper = new SpPackageProcessHelper();
            byte[] frame = new SpPackage("<Message sAction=\"A\"><Data /></Message>", helper).GetBytes();
            // Without its last byte, the frame cannot be extracted from the stream.
            MemoryStream half = new MemoryStream(frame, 0, frame.Length - 1);
            Assert.False(helper.CanExtract(half));
            MemoryStream whole = new MemoryStream(frame);
            Assert.True(helper.CanExtract(whole));
            SpPackage read = new SpPackage(helper);
            Assert.True(read.Extract(whole, whole.Length));
            // After extraction the stream position is at the end of the frame, so every byte was
            // used.
            Assert.Equal(frame.Length, whole.Position);
        }

        [Fact]
        public void ActionWithFieldsAndListIsWrittenAndReadBack()
        {
            ActionFeLogin login = new ActionFeLogin();
            // The first login entry gets an sAuthKey field with an empty value. The second entry
            // has only a type and a guid.
            login.AddGuid("10", "device-1", "sAuthKey", "");
            login.AddGuid("11", "device-2");
            login.PackAllLogins();
            // The keys "sName " and "fPing " end with a space, and they are read back below as
            // "sName" and "fPing".
            login.data.Add<string>("sName ", "Nemo");
            login.data.Add<int>("iCount", 3);
            login.data.Add<bool>("bVip", true);
            login.data.Add<float>("fPing ", 0.25f);

            string xml = login.ToString();
            Assert.StartsWith("<Message sAction=\"CClientActionLogin\"><Data><GuidSet><Guid><iType Value=\"10\" />", xml);

            // The XML text is parsed again from a stream, so the checks below cover both writing
            // and reading.
            SpAction read = SpAction.CreateAction(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
            Assert.Equal("CClientActionLogin", read.name);
            IList<SpDataModel> guids = read.data.GetList("GuidSet");
            Assert.Equal(2, guids.Count);
            Assert.Equal("device-2", guids[1].Get<string>("sGuid"));
            // An empty value stays a field and reads back as an empty string.
            Assert.Equal("", guids[0].Get<string>("sAuthKey"));
            Assert.Equal("Nemo", read.data.Get<string>("sName"));
            Assert.Equal(3, read.data.Get<int>("iCount"));
            Assert.True(read.data.Get<bool>("bVip"));
            Assert.Equal(0.25f, read.data.Get<float>("fPing"));
            Assert.False(read.data.Contains("sMissing"));
            // Contains returns false for a missing field, while Get throws KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => read.data.Get<int>("iMissing"));
        }

        [Fact]
        public void DocumentTopElementAndItemValuesAreFields()
        {
            SpDataModel doc = SpDataModel.Parse("<AppData><sClientVersionMarketing Value=\"1.2\"/><ProtocolVersionSet><Version Value=\"1.0\"/><Version Value=\"1.1\"/></ProtocolVersionSet><Empty/></AppData>");
            // Parse returns a model whose only field is the top element, AppData.
            SpDataModel app = doc.Get<SpDataModel>("AppData");
            Assert.Equal("1.2", app.Get<string>("sClientVersionMarketing"));
            // Items in a list read their Value attribute as a field named Value.
            Assert.Equal("1.1", app.GetList("ProtocolVersionSet")[1].Get<string>("Value"));
            // An element with no value or children still counts as present.
            Assert.True(app.Contains("Empty"));
        }

        /// <summary>
        /// Returns a new array with the bytes of a followed by the bytes of b. Neither input is
        /// changed.
        /// </summary>
        static byte[] Combine(byte[] a, byte[] b)
        {
            byte[] r = new byte[a.Length + b.Length];
            a.CopyTo(r, 0);
            b.CopyTo(r, a.Length);
            return r;
        }
    }
}
