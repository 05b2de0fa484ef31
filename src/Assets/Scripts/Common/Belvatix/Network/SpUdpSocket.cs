/*
 * Provides the optional UDP channel of an SpConnection. Connect starts a background thread that
 * connects the UdpClient and runs a SYN/ACK exchange with the server. Update, called on the main
 * thread, reads waiting datagrams into a double buffer, cuts them into SpPackage frames and queues
 * the valid ones for Read. The connection state is written by the background thread and read by
 * the main thread, and Disconnect leaves the client alone while a connect is still running. Log
 * lines from the background thread reach the main thread through Loom.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

using Belvatix.Debug;

namespace Belvatix.Network
{
    class SpUdpSocket : SpSocketBase
    {
        private const int BUFFER_SIZE = 32768;
        private const float _checkConnectionIntervalSec = 1.0f;

        private UdpClient _udpClient;
        private SpConnection _parent;
        private ConnectionState _connectionState;
        private bool _isWaitReply;
        private float _waitReplyDuration;
        private float _elapsedFromCheckConnection;
        private float _connectionTimeout = 30.0f;
        /// <summary>
        /// Received packages in arrival order; Read takes them from the front.
        /// </summary>
        private IList<SpPackage> _inPackageBuffer = new List<SpPackage>();
        /// <summary>
        /// Unconsumed bytes lie in the active buffer between _bufferDataStartIndex and
        /// _bufferValidDataEndIndex; the idle buffer only serves as a target for compacting them.
        /// </summary>
        private int _bufferValidDataEndIndex;
        private int _bufferDataStartIndex;
        private byte[] _readBufferBytesActive = new byte[BUFFER_SIZE];
        private byte[] _readBufferBytesIdle = new byte[BUFFER_SIZE];

        public SpUdpSocket(SpConnection parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Gets the state of the socket (connected, disconnected etc)
        /// </summary>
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

            // A connect is only started from Disconnected or WasNeverConnected. A reconnect
            // request returns true without starting anything.
            bool isConnectionFinished = (_connectionState == ConnectionState.Disconnected || _connectionState == ConnectionState.WasNeverConnected);
            if (!isConnectionFinished)
                return false;

            if (!isReconnect)
            {
                // IPv4 connects to the IP string and IPv6 to the domain name, so name resolution
                // can supply an IPv6 address.
                string host = conType == ConnectionType.IPv4 ? hostIp : hostDomain;
                Loom.RunAsync(() => { EstablishConnection(host, port, conType); });
            }

            return true;
        }

        public override void Disconnect()
        {
            bool isDisconnectionFinished = (_connectionState == ConnectionState.Disconnected || _connectionState == ConnectionState.WasNeverConnected);
            // the connecting thread owns the client until it has connected or failed
            if (isDisconnectionFinished || _connectionState == ConnectionState.Connecting)
                return;

            // Closing releases the socket, and the state becomes Disconnected so Connect may run
            // again.
            _udpClient.Close();
            _udpClient = null;
            _connectionState = ConnectionState.Disconnected;
        }

        public override SpPackage Read(bool keepCommand)
        {
            SpPackage command = null;
            if (hasPackages)
            {
                // With keepCommand true, the first package is only peeked at and stays queued.
                command = _inPackageBuffer[0];
                if (!keepCommand)
                    _inPackageBuffer.RemoveAt(0);
            }
            return command;
        }

        public override bool Write(string packetString, bool isNeedWaitReply)
        {
            // Each write sends one whole frame as one datagram and returns true unless the send
            // throws.
            SpPackage package = new SpPackage(packetString, helper);
            byte[] data = package.GetBytes();
            SendBytes(data);
            return true;
        }

        /*
        *  Updates the socket (should be done in main thread since safe thread main thread invoking functions are used)
        *  in order to process all incoming data and change the state of the socket.
        */
        public override void Update()
        {
            // Any state other than Connected or Disconnected goes through Disconnect, which turns
            // Failed into Disconnected and leaves Connecting and WasNeverConnected alone.
            if (_connectionState == ConnectionState.Disconnected)
                return;

            if (_connectionState != ConnectionState.Connected)
            {
                Disconnect();
                return;
            }

            int available = _udpClient.Available;
            if (available > 0)
            {
                while (_udpClient.Available > 0)
                {
                    available = _udpClient.Available;

                    int dataSize = _bufferValidDataEndIndex - _bufferDataStartIndex;
                    // When the free tail of the active buffer is smaller than what is waiting, the
                    // unconsumed bytes are copied to the start of the idle buffer and the buffers
                    // swap. For example, with 32000 bytes used and 1000 waiting, only 768 are
                    // free, so compaction runs first.
                    if (BUFFER_SIZE - _bufferValidDataEndIndex < available)
                    {
                        Buffer.BlockCopy(_readBufferBytesActive, _bufferDataStartIndex, _readBufferBytesIdle, 0, dataSize);

                        byte[] tempBuffer = _readBufferBytesActive;
                        _readBufferBytesActive = _readBufferBytesIdle;
                        _readBufferBytesIdle = tempBuffer;

                        _bufferDataStartIndex = 0;
                        _bufferValidDataEndIndex = dataSize;
                    }

                    int availableFreeBufferSpace = BUFFER_SIZE - _bufferValidDataEndIndex;
                    // The read is capped at the free space left in the active buffer.
                    int bytesToRead = (available <= availableFreeBufferSpace) ? available : availableFreeBufferSpace;

                    IPEndPoint ip = null;
                    _bufferValidDataEndIndex += _udpClient.Client.Receive(_readBufferBytesActive, _bufferValidDataEndIndex, bytesToRead, SocketFlags.None);

                    while (_bufferDataStartIndex < _bufferValidDataEndIndex)
                    {
                        dataSize = _bufferValidDataEndIndex - _bufferDataStartIndex;

                        SpPackage package = new SpPackage(helper);
                        // On success, Extract moves _bufferDataStartIndex past the frame, which
                        // advances this loop.
                        bool success = package.Extract(_readBufferBytesActive, dataSize, ref _bufferDataStartIndex);

                        if (!success)
                        {
                            // a datagram holds whole frames: what of it fails to extract is dropped, else it blocks all after it
                            _bufferDataStartIndex = _bufferValidDataEndIndex;
                            break;
                        }

                        // Each valid package is queued and clears the wait-for-reply flag and its
                        // timer.
                        if (package.IsValid)
                        {
                            _inPackageBuffer.Add(package);

                            if (_isWaitReply)
                            {
                                _isWaitReply = false;
                                _waitReplyDuration = 0f;
                            }
                        }
                    }
                }
            }

            // The connection check runs about once per second of frame time.
            _elapsedFromCheckConnection += Time.deltaTime;
            if (_elapsedFromCheckConnection >= _checkConnectionIntervalSec)
            {
                CheckConnectionState();
                _elapsedFromCheckConnection = 0f;
            }
        }

        private void SendBytes(byte[] bytes)
        {
            // Sends to the host given in Connect, since the client was connected to it.
            _udpClient.Send(bytes, bytes.Length);
        }

        private void CheckConnectionState()
        {
        }

        /*
         *  Establishes connection with the server using UDP
         *  Runs in another thread so that UI does not block
         */

        private void EstablishConnection(string host, int port, ConnectionType conType)
        {
            // Runs on a background thread. The state moves to Connecting first, so Disconnect will
            // not close the client during the attempt.
            connectionType = conType;
            _connectionState = ConnectionState.Connecting;
            LogMessage("Connecting udp to " + host + ":" + port + ", Connection type:" + conType);

            // The client is created for the address family the connection chose.
            AddressFamily familyType = (conType == ConnectionType.IPv4) ? AddressFamily.InterNetwork : AddressFamily.InterNetworkV6;

            _udpClient = new UdpClient(familyType);


            // A connect error sets Failed, which skips the handshake loop below.
            try
            {
                _udpClient.Connect(host, port);
            }
            catch (SocketException ex)
            {
                LogMessage("SE Client Connect FAILED " + host + ":" + port + " : " + ex.Message);

                _connectionState = ConnectionState.Failed;
            }
            catch (ObjectDisposedException ex)
            {
                LogMessage("ODE Client Connect FAILED " + host + ":" + port + " : " + ex.Message);

                _connectionState = ConnectionState.Failed;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                LogMessage("AOORE Client Connect FAILED " + host + ":" + port + " : " + ex.Message);

                _connectionState = ConnectionState.Failed;
            }
            catch (Exception ex)
            {
                LogMessage("UE Client Connect FAILED " + host + ":" + port + " : " + ex.Message);

                _connectionState = ConnectionState.Failed;
            }


            LogMessage("Client Connect");

            int attempts = 0;
            int maxAttempts = 9;

            // Each handshake round sends SYN and waits up to 330 ms for a reply. A timeout counts
            // as one attempt, and the tenth timeout fails the connection after about 3.3 seconds;
            // any other error fails it at once.
            _udpClient.Client.SendTimeout = 1000;
            _udpClient.Client.ReceiveTimeout = 330;
            IPEndPoint ip = null;
            // The loop repeats until a reply arrives or a failure is recorded.
            while (_connectionState == ConnectionState.Connecting)
            {
                SendBytes(Encoding.UTF8.GetBytes("SYN"));

                try
                {
                    byte[] result = _udpClient.Receive(ref ip);

                    if (result.Length > 0)
                    {
                        string ackResp = Encoding.UTF8.GetString(result);
                        // Any non-empty reply completes the handshake; text other than ACK only
                        // triggers the assert before the final ACK is sent.
                        SpDebug.Assert(ackResp.Equals("ACK") == true, "illegal response to udp syn - " + ackResp);

                        SendBytes(Encoding.UTF8.GetBytes("ACK"));
                        _connectionState = ConnectionState.Connected;
                        LogMessage("udp socket connected");
                        break;
                    }
                }
                catch (SocketException ex)
                {
                    if (ex.SocketErrorCode == SocketError.TimedOut)
                    {
                        attempts++;
                        if (attempts > maxAttempts)
                        {
                            LogMessage("SE Failed to connect to " + host + ":" + port + " : attempts count exceed");
                            _connectionState = ConnectionState.Failed;
                        }
                    }
                    else
                    {
                        LogMessage("SE Failed to connect to " + host + ":" + port + " : " + ex.Message);
                        _connectionState = ConnectionState.Failed;
                    }
                }
                catch (ObjectDisposedException ex)
                {
                    LogMessage("ODE Failed to connect to " + host + ":" + port + " : " + ex.Message);
                    _connectionState = ConnectionState.Failed;
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    LogMessage("AOORE Failed to connect to " + host + ":" + port + " : " + ex.Message);
                    _connectionState = ConnectionState.Failed;
                }
                catch (Exception ex)
                {
                    LogMessage("UE Failed to connect to " + host + ":" + port + " : " + ex.Message);
                    _connectionState = ConnectionState.Failed;
                }
            }
        }

        private void LogMessage(string message)
        {
            // The log call is queued onto the main thread because this method is also called from
            // the connecting thread.
            Loom.QueueOnMainThread(() => { SpDebug.Log(_parent.debugLogStream, message); });
        }

        private void LogWarningMessage(string message)
        {
            // Warnings go to the default log rather than the connection's log stream.
            Loom.QueueOnMainThread(() => { SpDebug.LogWarning(message); });
        }
    }
}
