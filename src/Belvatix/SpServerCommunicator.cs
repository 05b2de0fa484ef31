/*
 * Abstract base for a server link. It owns one SpConnection, connects with retries in a coroutine,
 * and turns incoming packages into SpAction messages that it dispatches as events. Connect first
 * registers reply-name-to-event mappings and subclass subscriptions, then CoConnect opens
 * connections until one connects or the attempts run out. On success StartSession calls the
 * subclass hook. Each Update drains the received TCP and UDP packages; each parsed action raises a
 * generic event and, if its name is registered, that reply's event. Disconnect clears the reply
 * table and unsubscribes, so every Connect rebuilds both.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using Belvatix.Debug;
using Belvatix.Global;

namespace Belvatix.Network
{
    abstract class SpServerCommunicator
    {
        /// <summary>
        /// Reply name that Connect always maps to the on_server_error event before registering
        /// subclass replies.
        /// </summary>
        private const string ServerErrorReplyName = "CServerActionError";

        private SpConnection _connection = null;

        private string _serverHostIp = null;
        private string _serverHostDomain = null;

        private int _serverPort;

        /// <summary>
        /// Scratch space for decoding package prefixes. At most 64 bytes are decoded, and UTF-8
        /// yields no more chars than bytes, so 128 chars always fit.
        /// </summary>
        private char[] _charsBuffer = new char[128];
        private int _curCharBufferLength = 0;

        private bool _wasStarted = false;
        private bool _isReconnecting = false;

        /// <summary>
        /// Starts from the constructor argument. CoConnect clears it permanently for this instance
        /// after the UDP attempts fail.
        /// </summary>
        bool _isUdpSupported = false;

        /// <summary>
        /// Maps a reply action's name to the event raised when that reply arrives.
        /// </summary>
        private Dictionary<string, string> _replyEvents = new Dictionary<string, string>();

        protected SpServerCommunicator(string serverHostIp, string serverHostDomain, int serverPort, bool isNeedUdp = false)
        {
            _serverHostIp = serverHostIp;
            _serverHostDomain = serverHostDomain;
            _serverPort = serverPort;

            _isUdpSupported = isNeedUdp;
        }

        public bool isConnected
        {
            get
            {
                bool result = false;
                if (_connection != null)
                {
                    result = _connection.isConnected;
                }
                return result;
            }
        }

        public bool isFailed
        {
            get
            {
                bool result = false;
                if (_connection != null)
                {
                    result = _connection.isFailed;
                }
                return result;
            }
        }

        protected virtual string debugLogStream
        {
            get { return "server_communicator"; }
        }

        protected abstract void DoStartSession(bool isReconnecting);
        protected abstract void DoRegisterReplyEvents();
        protected abstract void DoSubscribeEvents();
        protected abstract void DoUnsubscribeEvents();
        protected abstract void ProcessDisconnect();

        public void Connect(bool isReconnect = false, int attemptsCount = 3, float attemptInterval = 0.5f)
        {
            // A first connect requires no existing connection, and a reconnect requires one.
            // Example: Connect(true) before any connection fails the assert.
            bool isValid = !(_connection == null) == isReconnect;
            SpDebug.Assert(isValid == true, "cannot reconnect");

            // Needed because Disconnect empties the reply table. Registering a name twice only
            // logs.
            RegisterReplyEvents();
            SubscribeEvents();

            _isReconnecting = isReconnect;
            // Returns at once. The connection completes over later frames, and isConnected stays
            // false until then.
            CoroutineCreator.StartCoroutine(CoConnect(attemptsCount, attemptInterval, isReconnect));
        }

        public void Finish()
        {
            // Runs the subclass end-of-session hook before the permanent disconnect. Dropping the
            // connection means the next Connect must be a first connect.
            EndSession();
            Disconnect(false);
            _connection = null;
        }

        public void Disconnect(bool isTemporary)
        {
            // Cleared even on a temporary disconnect. Replies that arrive before the next Connect
            // re-registers are not mapped to events.
            _replyEvents.Clear();

            UnsubscribeEvents();
            if (_connection != null)
            {
                _connection.Close(isTemporary);
                // Cleanup runs only on a permanent disconnect. A temporary close keeps the
                // connection object for Connect(true) to reuse.
                if (!isTemporary)
                {
                    _connection.TryCleanup();
                }
            }
        }

        public void Update()
        {
            if (isConnected)
            {
                SpDebug.Assert(_connection != null, "illegal update. communicator is disconnected");

                _connection.Update();

                // Each pass reads at most one TCP and one UDP package and repeats while packages
                // remain. _connection is rechecked at each step so the loop stops if it becomes
                // null while packages are processed.
                while (_connection != null && _connection.hasPackages)
                {
                    SpPackage package = null;

                    bool hasTcpPackages = _connection != null && _connection.hasTcpPackages == true;
                    if (hasTcpPackages)
                    {
                        package = _connection.ReadTcp();

                        ProcessReadPackage(package);
                    }

                    bool hasUdpPackages = _connection != null && _isUdpSupported && _connection.hasUdpPackages == true;
                    if (hasUdpPackages)
                    {
                        package = _connection.TryReadUdp();

                        ProcessReadPackage(package);
                    }
                }

                // Sent after draining, and again on every Update while the connection stays
                // connected but failed.
                if (_connection != null && _connection.isFailed)
                {
                    SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_connection_failed", false);
                }
            }
        }

        public void SendPing(float pingVal)
        {
            DoSendPing(pingVal);
        }

        public void Pause()
        {
            DoPause();
        }

        public void Unpause()
        {
            DoUnpause();
        }

        public bool HaveReplies()
        {
            // Requires a connection. Unlike isConnected, it does not check for null.
            return _connection.hasPackages;
        }

        protected bool isUdpSupported
        {
            get
            {
                return _isUdpSupported;
            }
        }

        protected SpConnection connection
        {
            get
            {
                return _connection;
            }
        }

        /// <summary>
        /// Subclasses return false to skip action parsing and event dispatch for a package.
        /// </summary>
        protected virtual bool IsNeedUseStandardMessageHandling(SpPackage package)
        {
            return true;
        }


        protected virtual void DoSendPing(float pingVal)
        {
            UnityEngine.Debug.LogWarning("Ping is not implemented. override DoSendPing method");
        }

        protected virtual void ProcessConnectionFailed()
        {
            NotifyConnectionFailed();
        }

        protected virtual void DoPause()
        {
            UnityEngine.Debug.LogWarning("pause not implemented");
        }

        protected virtual void DoUnpause()
        {
            UnityEngine.Debug.LogWarning("unpause not implemented");
        }

        protected virtual void DoEndSession()
        {
            //empty
        }

        protected void RegisterEvent(string replyName, string eventName)
        {
            if (!_replyEvents.ContainsKey(replyName))
            {
                _replyEvents.Add(replyName, eventName);
            }
            else
            {
                SpDebug.Log("server_communicator", replyName + " already registered!");
            }
        }

        protected void SendAction(SpAction action)
        {
            SpDebug.Assert(action != null, "action cannot be null");
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_request_sent", "reply", action);
            _connection.Send(action);
        }

        protected void SendDataString(string str, bool isNeedWaitForReply = false)
        {
            SpDebug.Assert(str != null, "attempt to send null string as data");
            _connection.SendStringData(str, isNeedWaitForReply);
        }

        protected void TrySendUdpString(string str)
        {
            SpDebug.Assert(str != null, "attempt to send null string as data");
            _connection.TrySendUdp(str);
        }

        protected bool IsPackageStartsWith(SpPackage package, char[] startBytes)
        {
            // Examines only the first 64 bytes. They are decoded to chars and compared with
            // startBytes, so a char prefix longer than the decoded length gives false. Example: a
            // 10-byte package decodes at most 10 chars, and a 3-char prefix compares only indexes
            // 0 to 2.
            _curCharBufferLength = package.dataBytes.Length < 64 ? package.dataBytes.Length : 64;
            bool result = true;
            if (_curCharBufferLength >= startBytes.Length)
            {
                Encoding.UTF8.GetChars(package.dataBytes, 0, _curCharBufferLength, _charsBuffer, 0);
                for (int i = 0; i < startBytes.Length; ++i)
                {
                    if (_charsBuffer[i] != startBytes[i])
                    {
                        result = false;
                        break;
                    }
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Compares only the first length chars of array. A prefix longer than length always gives
        /// false.
        /// </summary>
        protected bool IsCharArrayStartsWith(char[] array, int length, char[] startBytes)
        {
            bool result = true;
            if (length >= startBytes.Length)
            {
                for (int i = 0; i < startBytes.Length; ++i)
                {
                    if (array[i] != startBytes[i])
                    {
                        result = false;
                        break;
                    }
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        protected bool IsPackageStartsWith(SpPackage package, byte[] startBytes)
        {
            // Compares raw bytes. Because the same 64-byte cap applies, prefixes longer than 64
            // bytes always give false.
            _curCharBufferLength = package.dataBytes.Length < 64 ? package.dataBytes.Length : 64;
            bool result = true;
            if (_curCharBufferLength >= startBytes.Length)
            {
                for (int i = 0; i < startBytes.Length; ++i)
                {
                    if (package.dataBytes[i] != startBytes[i])
                    {
                        result = false;
                        break;
                    }
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        protected void NotifyConnectionFailed()
        {
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_connection_failed", false);
        }

        /// <summary>
        /// The temporary disconnect keeps the connection object, and Connect(true) reopens that
        /// same object instead of creating a new one.
        /// </summary>
        public void TryReconnect()
        {
            _isReconnecting = true;
            Disconnect(true);
            Connect(true);
        }

        private void StartSession(bool isReconnect)
        {
            _wasStarted = true;
            DoStartSession(isReconnect);
            // Cleared only after the subclass hook, so DoStartSession runs with the reconnect flag
            // still set.
            _isReconnecting = false;
        }

        private void EndSession()
        {
            DoEndSession();
        }

        private void SubscribeEvents()
        {
            DoSubscribeEvents();
        }

        private void UnsubscribeEvents()
        {
            DoUnsubscribeEvents();
        }

        private void RegisterReplyEvents()
        {
            RegisterEvent(ServerErrorReplyName, "on_server_error");
            DoRegisterReplyEvents();
        }

        private bool IsRegistered(SpAction reply)
        {
            return _replyEvents.ContainsKey(reply.name);
        }

        private void NotifyReplyGot(SpAction reply)
        {
            string evName;
            // Names that were never registered are dropped without any event.
            bool success = _replyEvents.TryGetValue(reply.name, out evName);
            if (!success)
            {
                return;
            }
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send(evName, "reply", reply, true);
        }

        /// <summary>
        /// Tries to connect up to attemptsCount times. With UDP enabled, once attemptsCount
        /// attempts fail, it disables UDP and makes one more attempt, because the failure count is
        /// not reset. Example: with 3 attempts and UDP, the 4th attempt is TCP-only, and a 4th
        /// failure ends the loop. Each failure is followed by a wait before the next attempt.
        /// </summary>
        IEnumerator CoConnect(int attemptsCount, float attemptInterval, bool isReconnect)
        {
            int failedAttemptsCount = 0;
            bool isSuccess = false;
            bool tryWithoutUdp = false;

            if (!_isUdpSupported)
            {
                tryWithoutUdp = true;
            }

            while ((failedAttemptsCount < attemptsCount || (!tryWithoutUdp)) && (!isSuccess))
            {
                if (failedAttemptsCount >= attemptsCount && (!tryWithoutUdp))
                {
                    tryWithoutUdp = true;
                    _isUdpSupported = false;
                    SpDebug.Log("server_communicator", "Failed to connect with Udp, try without.");

                    SpScriptSingleton<SpLogger>.sharedInstance.TrySendUdpNotSupportedZipLogToServer();
                }

                // connection should be recreated only if it`s not an observe reconnect try
                if (!isReconnect)
                {
                    // A reconnect reuses the existing connection object, so changes to the UDP
                    // setting do not reach it.
                    _connection = new SpConnection(_serverHostIp, _serverHostDomain, _serverPort, _isUdpSupported);
                }
                _connection.debugLogStream = debugLogStream;
                _connection.Open();

                while (true)
                {
                    if (_connection != null)
                    {
                        if (_connection.isConnected)
                        {
                            isSuccess = true;
                            StartSession(isReconnect);
                            break;
                        }
                        else
                        {
                            if (_connection.isFailed)
                            {
                                _connection.Cleanup();
                                SpDebug.Log("server_communicator", "Connection to server is failed.");
                                failedAttemptsCount++;
                                break;
                            }
                            else
                            {
                                // Polls the connection state once per frame until it connects or
                                // fails.
                                yield return null;
                            }
                        }
                    }
                    else
                    {
                        SpDebug.Log("server_communicator", "Could not connect to server.");
                        break;
                    }
                }

                if (!isSuccess)
                {
                    // Waits attemptInterval seconds of frame time. This wait also runs after the
                    // final failed attempt, before ProcessConnectionFailed.
                    float elapsed = 0;
                    while (elapsed < attemptInterval)
                    {
                        elapsed += Time.deltaTime;
                        yield return null;
                    }
                }
            }

            if (!isSuccess)
            {
                // By default this raises on_connection_failed. Subclasses may override the
                // reaction.
                ProcessConnectionFailed();
            }
        }

        private void ProcessReadPackage(SpPackage package)
        {
            if (IsNeedUseStandardMessageHandling(package))
            {
                // A package that does not parse to an action is ignored with no event.
                SpAction action = SpAction.CreateAction(package.GetProcessedDataAsStream());
                if (action != null)
                {
                    // Every action raises on_msg_received, and registered reply names additionally
                    // raise their own event.
                    SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_msg_received", "reply", action);
                    NotifyReplyGot(action);
                }
            }
            else
            {
            }
        }
    }
}
