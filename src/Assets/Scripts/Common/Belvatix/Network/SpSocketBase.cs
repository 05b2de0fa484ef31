/*
 * Base class for the connection's transport sockets. Every member defaults to a failed, empty or
 * no-op result, and subclasses override connecting, reading, writing and the per-frame Update.
 * Each instance owns a package helper that compresses and decompresses payloads when frames are
 * built or parsed.
 */
using System.Net.Sockets;
using UnityEngine;

using Belvatix.Debug;

namespace Belvatix.Network
{
    class SpSocketBase
    {
        private const int BUFFER_SIZE = 32768;

        protected SpPackageProcessHelper helper = new SpPackageProcessHelper();

        /// <summary>
        /// Selects the address family, and for the UDP socket whether the IP or the domain name is
        /// used.
        /// </summary>
        public enum ConnectionType : int
        {
            IPv4 = 0,
            IPv6
        }

        public SpSocketBase()
        {
        }

        public virtual ConnectionState connectionState
        {
            get
            {
                return ConnectionState.Failed;
            }
        }

        public ConnectionType connectionType
        {
            get;
            protected set;
        }

        public virtual bool hasPackages
        {
            get
            {
                return false;
            }
        }

        public virtual bool Connect(string ipAddress, string domainName, int port, ConnectionType conType, bool isReconnect = false)
        {
            return false;
        }

        public virtual void Disconnect()
        {
        }

        public virtual SpPackage Read(bool keepCommand)
        {
            return null;
        }

        public virtual bool Write(string commandString, bool isNeedWaitReply)
        {
            return false;
        }

        public virtual void Update()
        {
        }
    }
}
