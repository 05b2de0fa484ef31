/*
 * Manages one server connection made of a primary socket and, when UDP is supported, a second UDP
 * socket to the same host and port, and combines their states into one connected or failed status.
 * The constructor chooses IPv4 or IPv6 once, by looking up a probe host, and passes that choice to
 * every Connect call. A hidden GameObject with a CoroutineStarter component hosts the coroutines
 * that sockets start through StartCoroutine. Callers open the connection and call Update each
 * frame so the sockets pick up incoming data, then read packages with ReadTcp or TryReadUdp and
 * send with Send or TrySendUdp.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace Belvatix.Network
{
    class SpConnection
    {
        private const int _maxPackageSize = 32768;

        private string _hostIP = null;
        private string _hostDomain = null;
        private int _port = 0;
        private SpSocketBase _socket;
        private SpSocketBase _udpSocket;
        private GameObject _gameObject;
        private MonoBehaviour _monoBehaviour;
        private bool _isUdpSupported;
        private SpSocketBase.ConnectionType _connectionType = SpSocketBase.ConnectionType.IPv4;
        private string _debugLogStream = "server_communicator";

        /// <summary>The host whose addresses tell whether this network has IPv6.</summary>
        public static string ipv6ProbeHost = "google.com";

        public SpConnection(string hostIp, string hostDomain, int port, bool isUdpSupported)
        {
            _hostIP = hostIp;
            _hostDomain = hostDomain;
            _port = port;
            _isUdpSupported = isUdpSupported;
            // The component on this object runs every coroutine started through StartCoroutine, so
            // destroying the object in Close stops them.
            _gameObject = new GameObject("ConnectionCoroutine");
            _monoBehaviour = _gameObject.AddComponent<CoroutineStarter>();

            _connectionType = SpSocketBase.ConnectionType.IPv4;
            IPHostEntry hostEntry = null;
            // The DNS lookup runs synchronously in the constructor. IPv6 is chosen when the probe
            // host has at least one IPv6 address; for example, a list with one IPv4 and one IPv6
            // entry selects IPv6.
            try
            {
                hostEntry = Dns.GetHostEntry(ipv6ProbeHost);
            }
            catch (SocketException)
            {
                // offline or no answer for the probe host: IPv4 stays
            }
            if (hostEntry != null) {
                var addresses = hostEntry.AddressList;
                foreach (var t in addresses)
                {
                    if (t.AddressFamily != AddressFamily.InterNetworkV6) continue;
                    _connectionType = SpSocketBase.ConnectionType.IPv6;
                    break;
                }
            }

            _socket = new SpIpSocket(this);
            if (_isUdpSupported)
            {
                _udpSocket = new SpUdpSocket(this);
            }
        }

        public bool isConnected
        {
            get
            {
                // With UDP enabled both sockets must be connected, while isFailed below reports a
                // failure of either one.
                bool isConnected = (_socket.connectionState == ConnectionState.Connected);
                if (_isUdpSupported)
                {
                    isConnected = isConnected && _udpSocket.connectionState == ConnectionState.Connected;
                }
                return isConnected;
            }
        }

        public bool isFailed
        {
            get
            {
                bool isFailed = (_socket.connectionState == ConnectionState.Failed);
                if (_isUdpSupported)
                {
                    isFailed = isFailed || _udpSocket.connectionState == ConnectionState.Failed;
                }
                return isFailed;
            }
        }

        public bool hasPackages
        {
            get
            {
                return hasTcpPackages || hasUdpPackages;
            }
        }

        public bool hasTcpPackages
        {
            get
            {
                return _socket.hasPackages;
            }
        }

        public bool hasUdpPackages
        {
            get
            {
                bool hasPackages = false;
                if (_isUdpSupported)
                {
                    hasPackages = _udpSocket.hasPackages;
                }
                return hasPackages;
            }
        }

        public string debugLogStream
        {
            get
            {
                return _debugLogStream;
            }

            set
            {
                _debugLogStream = value;
            }
        }

        public void TryCleanup()
        {
            // Unity's equality check treats a destroyed GameObject as null, so once Close(false)
            // has destroyed it this skips the cleanup.
            if(_gameObject != null)
                Cleanup();
        }

        /// <summary>
        /// Disconnects only the primary socket, then stops the coroutines hosted on the
        /// connection's GameObject.
        /// </summary>
        public void Cleanup()
        {
            Interrupt();

            _monoBehaviour.StopAllCoroutines();
        }

        /// <summary>
        /// The UDP socket is only asked to connect while it is not connected, so reopening after a
        /// temporary close keeps the live UDP link.
        /// </summary>
        public void Open()
        {
            _socket.Connect(_hostIP, _hostDomain, _port, this._connectionType);
            if (_isUdpSupported)
            {
                if (_udpSocket.connectionState != ConnectionState.Connected)
                    _udpSocket.Connect(_hostIP, _hostDomain, _port, this._connectionType);
            }
        }

        public void Close(bool isTemporary)
        {
            // Nothing happens when neither socket is connected. A temporary close drops only the
            // primary socket; a full close also drops UDP and destroys the coroutine host.
            if (_socket.connectionState != ConnectionState.Connected && !(_isUdpSupported && _udpSocket.connectionState == ConnectionState.Connected))
                return;

            UnityEngine.Debug.Log("closing connection");
            _socket.Disconnect();

            if (_isUdpSupported && !isTemporary)
            {
                _udpSocket.Disconnect();
            }

            if (!isTemporary && _monoBehaviour != null && _monoBehaviour.gameObject != null)
                GameObject.Destroy(_monoBehaviour.gameObject);
        }

        /// <summary>
        /// Does nothing without UDP support. Write exceptions are logged instead of thrown, and UDP
        /// writes never ask to wait for a reply.
        /// </summary>
        public void TrySendUdp(string data)
        {
            if (_isUdpSupported)
            {
                bool isSent = false;
                try
                {
                    isSent = _udpSocket.Write(data, false);
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.Log("attempt to write to closed socket");
                }

                if (!isSent)
                {
                    UnityEngine.Debug.Log("MdConnection::Upd Send() - Error occurred while writing command to client");
                }
            }
        }

        public void SendStringData(string str, bool isNeedWaitForReply)
        {
            // Sending requires the primary socket to be connected; otherwise the call only logs
            // and returns.
            if (_socket.connectionState != ConnectionState.Connected)
            {
                UnityEngine.Debug.Log("trying to send while client state is not connected");
                return;
            }


            bool isSent = false;
            try
            {
                isSent = _socket.Write(str, isNeedWaitForReply);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.Log("attempt to write to closed socket");
            }

            if (!isSent)
            {
                UnityEngine.Debug.Log("MdConnection::Send() - Error occurred while writing command to client");
            }
        }

        public void Send(SpAction command)
        {
            // The action is sent as its XML text, and its WaitForReply value tells the socket
            // whether a reply is awaited.
            SendStringData(command.ToString(), command.WaitForReply);
        }

        public SpPackage ReadTcp()
        {
            // Passing false removes the package from the socket's queue; any null result is
            // logged.
            SpPackage command = _socket.Read(false);

            if (command == null)
            {
                UnityEngine.Debug.Log("MdConnection::ReadTcp() - Error occurred while reading command from client");
            }

            return command;
        }

        public SpPackage TryReadUdp()
        {
            SpPackage command = null;
            if (_isUdpSupported)
            {
                // The UDP socket returns null when its queue is empty, which is logged the same
                // way; without UDP support the result is null and nothing is logged.
                command = _udpSocket.Read(false);
                if (command == null)
                {
                    UnityEngine.Debug.Log("MdConnection::TryReadUdp() - Error occurred while reading command from client");
                }
            }
            return command;
        }

        public void Update()
        {
            // Both sockets are ticked from here, so this must be called regularly for incoming
            // data to become packages.
            _socket.Update();
            if (_isUdpSupported)
            {
                _udpSocket.Update();
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return _monoBehaviour.StartCoroutine(routine);
        }

        public void StopAllCoroutines()
        {
            _monoBehaviour.StopAllCoroutines();
        }

        public void Interrupt()
        {
            // Only the primary socket is disconnected; the UDP socket stays as it is.
            _socket.Disconnect();
        }

        public void Restore()
        {
            // Reconnects the primary socket with the stored host, port and address family, flagged
            // as a reconnect.
            _socket.Connect(_hostIP, _hostDomain, _port, _connectionType, true);
        }
    }
}
