/*
 * Owns one TCP connection for its SpConnection parent. Connect resets the buffers and hands the
 * connecting to a worker thread through Loom.RunAsync, which moves the state from Connecting to
 * Connected or Failed under _stateLock. On the main thread, Update drains the socket into
 * _readStream, cuts whole packages out with helper.CanExtract and SpPackage.Extract into
 * _inPackageBuffer, and keeps the unfinished tail for the next call; Read hands packages out
 * oldest first. Write serializes straight to the stream and can start a reply timer, which the
 * next valid incoming package clears. A write error, a closed socket or an overdue reply turns the
 * state to Failed, and log lines from either thread are queued to the main thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using UnityEngine;

using Belvatix.Debug;

namespace Belvatix.Network
{
    /// <summary>The TCP socket of a connection: frames as SpPackage writes and reads them.</summary>
    class SpIpSocket : SpSocketBase
    {
        /// <summary>
        /// Size of one read chunk; Update asks for at most this many bytes per Read call.
        /// </summary>
        private const int BUFFER_SIZE = 32768;

        private SpConnection _parent;
        private TcpClient _tcpClient;
        private NetworkStream _stream;
        /// <summary>
        /// The worker thread moves it from Connecting to Connected or Failed, Update to Failed, and
        /// Disconnect to Disconnected.
        /// </summary>
        private ConnectionState _connectionState;
        /// <summary>
        /// Set by Write on an IOException; Update turns it into Failed on its next call.
        /// </summary>
        private bool _isWriteFailed;
        /// <summary>
        /// True from a write that asked for a reply until a valid package arrives; meanwhile
        /// _waitReplyDuration adds up Update's frame times.
        /// </summary>
        private bool _isWaitReply;
        private float _waitReplyDuration;
        /// <summary>
        /// In seconds, compared with _waitReplyDuration.
        /// </summary>
        private float _connectionTimeout = 30.0f;
        /// <summary>
        /// Whole packages in arrival order; Read takes them from the front.
        /// </summary>
        private IList<SpPackage> _inPackageBuffer = new List<SpPackage>();
        /// <summary>
        /// Bytes read but not yet cut into packages; after each Update it holds only the incomplete
        /// frame at the end.
        /// </summary>
        private MemoryStream _readStream = new MemoryStream();
        private byte[] _readBufferBytes = new byte[BUFFER_SIZE];
        /// <summary>
        /// Guards the handover between the worker thread and Disconnect, so a client finishing its
        /// connect after a Disconnect is closed rather than kept.
        /// </summary>
        private readonly object _stateLock = new object();

        public SpIpSocket(SpConnection parent)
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
            SpDebug.Assert(hostIp.Length > 0 && port > 0, "Got incorrect parameters");

            // A new attempt starts only from a finished state; while Connecting or Connected it
            // returns false and changes nothing.
            bool isConnectionFinished = (_connectionState == ConnectionState.Disconnected || _connectionState == ConnectionState.WasNeverConnected || _connectionState == ConnectionState.Failed);
            if (!isConnectionFinished)
                return false;

            // IPv4 connects to the address string, and any other type connects to the domain name.
            string host = conType == ConnectionType.IPv4 ? hostIp : hostDomain;
            connectionType = conType;
            _connectionState = ConnectionState.Connecting;
            _isWaitReply = false;
            _isWriteFailed = false;
            // Drops the packages and partial frame of an earlier connection so they cannot mix
            // with the new one's bytes.
            _inPackageBuffer.Clear();
            _readStream.SetLength(0);
            // Returns at once; the caller learns the outcome by watching connectionState.
            Loom.RunAsync(() => { EstablishConnection(host, port, conType); });
            return true;
        }

        public override void Disconnect()
        {
            lock (_stateLock)
            {
                // Failed is not a finished state here, so a failed connection still gets its
                // client closed. A Disconnect while Connecting only sets Disconnected; the worker
                // thread then closes the client it made.
                bool isDisconnectionFinished = (_connectionState == ConnectionState.Disconnected || _connectionState == ConnectionState.WasNeverConnected);
                if (isDisconnectionFinished)
                    return;

                if (_tcpClient != null)
                {
                    _tcpClient.Close();
                    _tcpClient = null;
                    _stream = null;
                }
                _connectionState = ConnectionState.Disconnected;
            }
        }

        public override SpPackage Read(bool keepCommand)
        {
            SpPackage command = null;
            if (hasPackages)
            {
                command = _inPackageBuffer[0];
                // With keepCommand the package is only peeked, and the next Read returns it again;
                // Read returns null when nothing is buffered.
                if (!keepCommand)
                    _inPackageBuffer.RemoveAt(0);
            }
            return command;
        }

        public override bool Write(string commandString, bool isNeedWaitReply)
        {
            // Writes are refused until the worker thread has published the stream.
            if (_connectionState != ConnectionState.Connected)
                return false;

            SpPackage package = new SpPackage(commandString, helper);
            try
            {
                package.Serialize(_stream);
            }
            catch (IOException ex)
            {
                LogMessage("write failed: " + ex.Message);
                // The failure reaches the connection state only at the next Update.
                _isWriteFailed = true;
                return false;
            }

            // Later writes do not restart a running timer, so the timeout counts from the first
            // unanswered request.
            if (isNeedWaitReply && !_isWaitReply)
            {
                _isWaitReply = true;
                _waitReplyDuration = 0f;
            }
            return true;
        }

        /*
         *  Reads what has come (on the main thread), extracts the whole frames, and fails the socket when the
         *  server closed it or left a request without any answer for too long.
         */
        public override void Update()
        {
            if (_connectionState != ConnectionState.Connected)
                return;

            try
            {
                Socket socket = _tcpClient.Client;
                // A socket that polls as readable with no bytes available means the server closed
                // it.
                if (_isWriteFailed || (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0))
                {
                    LogMessage("connection closed by the server");
                    _connectionState = ConnectionState.Failed;
                    return;
                }

                while (socket.Available > 0)
                {
                    // Reads no more than is available and no more than the buffer holds, then
                    // appends the bytes after those already kept.
                    int read = _stream.Read(_readBufferBytes, 0, Math.Min(socket.Available, BUFFER_SIZE));
                    _readStream.Seek(0, SeekOrigin.End);
                    _readStream.Write(_readBufferBytes, 0, read);
                }
            }
            catch (Exception ex)
            {
                LogMessage("read failed: " + ex.Message);
                _connectionState = ConnectionState.Failed;
                return;
            }

            // Parsing always starts from the first kept byte, including the tail left by the last
            // call.
            _readStream.Position = 0;
            while (helper.CanExtract(_readStream))
            {
                long start = _readStream.Position;
                SpPackage package = new SpPackage(helper);
                package.Extract(_readStream, _readStream.Length - start);
                // An invalid package is dropped, and it does not clear the reply wait.
                if (package.IsValid)
                {
                    _inPackageBuffer.Add(package);
                    _isWaitReply = false;
                }
            }
            // Moves the unparsed tail to the front; e.g. with 100 bytes buffered and one 70-byte
            // package taken, 30 bytes stay for the next call.
            byte[] rest = new byte[_readStream.Length - _readStream.Position];
            _readStream.Read(rest, 0, rest.Length);
            _readStream.SetLength(0);
            _readStream.Write(rest, 0, rest.Length);

            if (_isWaitReply)
            {
                // Counted in frame time; with the 30 s timeout and 30 frames a second, that is
                // about 900 Updates without a valid package.
                _waitReplyDuration += Time.deltaTime;
                if (_waitReplyDuration >= _connectionTimeout)
                {
                    LogMessage("no reply from the server for " + _connectionTimeout + " s");
                    _connectionState = ConnectionState.Failed;
                }
            }
        }

        /*
         *  Establishes the TCP connection; runs on another thread so that the game does not wait.
         */
        private void EstablishConnection(string host, int port, ConnectionType conType)
        {
            LogMessage("Connecting tcp to " + host + ":" + port + ", Connection type:" + conType);
            AddressFamily familyType = (conType == ConnectionType.IPv4) ? AddressFamily.InterNetwork : AddressFamily.InterNetworkV6;
            TcpClient client = new TcpClient(familyType);
            try
            {
                // Blocking connect, which is why this runs off the main thread.
                client.Connect(host, port);
                // NoDelay sends small frames at once instead of batching them.
                client.NoDelay = true;
                lock (_stateLock)
                {
                    // disconnected while connecting: the new client is closed, not kept
                    if (_connectionState != ConnectionState.Connecting)
                    {
                        client.Close();
                        return;
                    }
                    // The stream, client and state are published together under the lock, so Write
                    // never sees Connected without a stream.
                    _stream = client.GetStream();
                    _tcpClient = client;
                    _connectionState = ConnectionState.Connected;
                }
                LogMessage("tcp socket connected");
            }
            catch (Exception ex)
            {
                LogMessage("Client Connect FAILED " + host + ":" + port + " : " + ex.Message);
                client.Close();
                lock (_stateLock)
                {
                    // Only a still-pending attempt becomes Failed; a Disconnect during the attempt
                    // stays Disconnected.
                    if (_connectionState == ConnectionState.Connecting)
                        _connectionState = ConnectionState.Failed;
                }
            }
        }

        private void LogMessage(string message)
        {
            // The worker thread logs too, so the write is deferred to the main thread.
            Loom.QueueOnMainThread(() => { SpDebug.Log(_parent.debugLogStream, message); });
        }
    }
}
