// Stand-in for the "Simple WebSockets for Unity WebGL" class; the work is handed on to
// System.Net.WebSockets.ClientWebSocket.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

public class WebSocket
{
    readonly Uri _url;
    readonly ClientWebSocket _socket = new ClientWebSocket();
    readonly Queue<byte[]> _messages = new Queue<byte[]>();

    public WebSocket(Uri url)
    {
        _url = url;
    }

    public string error { get; private set; }

    public bool isConnected { get { return _socket.State == WebSocketState.Open; } }

    public IEnumerator Connect()
    {
        Task connect = _socket.ConnectAsync(_url, CancellationToken.None);
        while (!connect.IsCompleted) yield return null;
        if (connect.IsFaulted)
        {
            error = connect.Exception.GetBaseException().Message;
            yield break;
        }
        Task.Run(Receive);
    }

    async Task Receive()
    {
        byte[] buffer = new byte[32768];
        MemoryStream message = new MemoryStream();
        try
        {
            while (_socket.State == WebSocketState.Open)
            {
                WebSocketReceiveResult r = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                if (r.MessageType == WebSocketMessageType.Close) break;
                message.Write(buffer, 0, r.Count);
                if (!r.EndOfMessage) continue;
                lock (_messages) _messages.Enqueue(message.ToArray());
                message.SetLength(0);
            }
        }
        catch (WebSocketException ex)
        {
            error = ex.Message;
        }
    }

    public void Send(byte[] buffer)
    {
        _socket.SendAsync(new ArraySegment<byte>(buffer), WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
    }

    public byte[] Recv()
    {
        lock (_messages) return _messages.Count == 0 ? null : _messages.Dequeue();
    }

    public void Close()
    {
        if (_socket.State == WebSocketState.Open) _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait();
    }
}
