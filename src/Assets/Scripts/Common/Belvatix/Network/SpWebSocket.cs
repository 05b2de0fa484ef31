/*
 * Provides a transport over a WebSocket, sending frames built by SpPackage as binary messages.
 * Update, called each frame, appends each received message to a byte buffer, cuts complete frames
 * out of it and queues the valid ones for Read. Connecting runs as a coroutine on the parent
 * connection's host object and sets Connected or Failed when it ends, and a check about once a
 * second turns a dropped socket into Failed. Frames may span messages, so the bytes of an
 * incomplete frame stay buffered until more data arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

using Belvatix.Debug;
using Belvatix.Global;
using Belvatix.Platform;

namespace Belvatix.Network
{
    class SpWebSocket : SpSocketBase
    {
        private const int BUFFER_SIZE = 32768;
        private const float _checkConnectionIntervalSec = 1.0f;

        private SpConnection _parent;
        private ConnectionState _connectionState = ConnectionState.Disconnected;

        private WebSocket _webSocket;
        private MemoryStream _inByteBuffer = new MemoryStream();
        private Queue<SpPackage> _inPackageBuffer = new Queue<SpPackage>();
        private int _bufferValidDataEndIndex;
        private int _bufferDataStartIndex;

        private byte[] _readBufferBytesActive = new byte[BUFFER_SIZE];
        private byte[] _readBufferBytesIdle = new byte[BUFFER_SIZE];
        private MemoryStream _tempStream = new MemoryStream();
        private float _elapsedFromCheckConnection;

        public SpWebSocket(SpConnection parent)
        {
            _parent = parent;
        }

        public override ConnectionState connectionState
        {
            get
            {
                return _connectionState;
            }
        }

        public override bool hasPackages
        {
            get
            {
                return _inPackageBuffer.Count > 0;
            }
        }

        public override bool Connect(string hostIp, string hostDomain, int port, ConnectionType conType, bool isReconnect = false)
        {
            UnityEngine.Debug.LogWarning("SpWebSocket connect to web socket.");
            SpDebug.Assert(hostIp.Length > 0 && port > 0, "Got incorrect parameters");
            SpDebug.Log("WebSocket: Connecting to " + hostIp + ":" + port);

            bool isConnectFinished = (_connectionState == ConnectionState.Disconnected || _connectionState == ConnectionState.WasNeverConnected);
            if (!isConnectFinished)
                return false;

            SpDebug.Assert(_webSocket == null, string.Empty);

            // The URL uses the domain name and port, with ws when the platform's web protocol is
            // http and wss otherwise; the IP only appears in the assert and the log.
            string endpoint = SpScriptSingleton<SpPlatformManager>.sharedInstance.webProtocol == "http" ?
                    string.Format("ws://{0}:{1}", hostDomain, port) : string.Format("wss://{0}:{1}", hostDomain, port);
            SpDebug.Log(string.Format("MdClientWebSocket::Connect({0})", endpoint));

            // The state is Connecting before the coroutine starts, so a second Connect returns
            // false until it has finished.
            _connectionState = ConnectionState.Connecting;
            _webSocket = new WebSocket(new Uri(endpoint));
            _parent.StartCoroutine(CoConnect());

            return true;
        }

        public override void Disconnect()
        {
            SpDebug.Log("MdClientWebSocket::Disconnect()");

            bool isDisconnectFinished = (_connectionState == ConnectionState.Disconnected || _connectionState == ConnectionState.WasNeverConnected);
            if (isDisconnectFinished)
                return;

            // This stops every coroutine hosted by the parent connection, not only the connect
            // coroutine.
            _parent.StopAllCoroutines();
            if (_webSocket != null)
            {
                _webSocket.Close();
                _webSocket = null;
            }

            _connectionState = ConnectionState.Disconnected;
        }

        public override SpPackage Read(bool keepCommand)
        {
            SpPackage command = null;
            if (hasPackages)
                command = keepCommand ? _inPackageBuffer.Peek() : _inPackageBuffer.Dequeue();
            return command;
        }

        /*
         * Writes one packet to socket in XML format.
         * Returns false if connection is disrupted
         */
        public override bool Write(string commandString, bool isNeedWaitReply)
        {
            // The reused stream is emptied first so that only this frame's bytes are sent, as one
            // binary message.
            _tempStream.SetLength(0);
            SpPackage package = new SpPackage(commandString, helper);
            package.Serialize(_tempStream);
            _webSocket.Send(_tempStream.ToArray());
            return true;
        }

        /*
         *  Updates the socket (should be done in main thread since safe thread main thread invoking functions are used)
         *  in order to process all incoming data and change the state of the socket.
         */
        public override void Update()
        {
            // The connection check runs before reading, about once per second of frame time.
            _elapsedFromCheckConnection += Time.deltaTime;
            if (_elapsedFromCheckConnection >= _checkConnectionIntervalSec)
            {
                CheckConnectionState();
                _elapsedFromCheckConnection = 0f;
            }

            // At most one message is taken per Update call.
            var data = _webSocket.Recv();
            if (data == null)
            {
                return;
            }

            int receivedDataSize = data.Length;
            int dataSize = _bufferValidDataEndIndex - _bufferDataStartIndex;
            // When the message does not fit after the kept bytes, the kept bytes move to the start
            // of the idle buffer, which is enlarged first if needed, and the buffers swap. For
            // example, 31000 kept bytes and a 5000-byte message give a new 36000-byte buffer.
            if (_readBufferBytesActive.Length - _bufferValidDataEndIndex < receivedDataSize)
            {
                // a message that does not fit with what is kept gets buffers large enough for both
                if (_readBufferBytesIdle.Length < dataSize + receivedDataSize)
                    _readBufferBytesIdle = new byte[dataSize + receivedDataSize];
                Buffer.BlockCopy(_readBufferBytesActive, _bufferDataStartIndex, _readBufferBytesIdle, 0, dataSize);

                byte[] tempBuffer = _readBufferBytesActive;
                _readBufferBytesActive = _readBufferBytesIdle;
                _readBufferBytesIdle = tempBuffer;

                _bufferDataStartIndex = 0;
                _bufferValidDataEndIndex = dataSize;
            }

            int availableFreeBufferSpace = _readBufferBytesActive.Length - _bufferValidDataEndIndex;
            // After compaction the free space always holds the whole message, so bytesToRead
            // equals its size.
            int bytesToRead = (receivedDataSize <= availableFreeBufferSpace) ? receivedDataSize : availableFreeBufferSpace;

            Buffer.BlockCopy(data, 0, _readBufferBytesActive, _bufferValidDataEndIndex, bytesToRead);
            _bufferValidDataEndIndex += bytesToRead;

            while (_bufferDataStartIndex < _bufferValidDataEndIndex)
            {
                dataSize = _bufferValidDataEndIndex - _bufferDataStartIndex;


                SpPackage package = new SpPackage(helper);
                // Extract advances _bufferDataStartIndex past each valid frame and leaves it in
                // place on failure.
                bool success = package.Extract(_readBufferBytesActive, dataSize, ref _bufferDataStartIndex);

                if (!success)
                {
                    // a whole frame that fails its checks is skipped (all that is kept, after a wrong start or size), else it blocks all after it
                    if (dataSize < 10)
                        break;
                    // Example: with 40 bytes kept and a size field of 24, the frame is 30 bytes,
                    // so the failure is a checksum mismatch and those 30 bytes are skipped. With a
                    // size field of 50, the 56-byte frame is incomplete and waits for more data.
                    int frameSize = 6 + BitConverter.ToInt32(_readBufferBytesActive, _bufferDataStartIndex + 2);
                    bool isFrameStart = BitConverter.ToUInt16(_readBufferBytesActive, _bufferDataStartIndex) == 0xFFFF && frameSize >= 10;
                    if (isFrameStart && frameSize > dataSize)
                        break;
                    _bufferDataStartIndex = isFrameStart ? _bufferDataStartIndex + frameSize : _bufferValidDataEndIndex;
                    continue;
                }
                // A successful Extract already implies IsValid, so each extracted frame is queued.
                if (package.IsValid)
                    _inPackageBuffer.Enqueue(package);
            }
        }


        private IEnumerator CoConnect()
        {
            // Waits for the WebSocket's own connect coroutine, then records the outcome from its
            // error field.
            yield return _parent.StartCoroutine(_webSocket.Connect());


            _connectionState = _webSocket.error != null ? ConnectionState.Failed : ConnectionState.Connected;

            SpDebug.Log("web socket connection result:" + (_webSocket.error != null ? "failed" : "succeeded"));
        }

        private void CheckConnectionState()
        {
            // Only a Connected socket can become Failed here, when the WebSocket reports it is no
            // longer connected.
            if (_connectionState == ConnectionState.Connected && !_webSocket.isConnected)
            {
                _connectionState = ConnectionState.Failed;
                SpDebug.Log("connection failed");
            }
        }
    }
}
