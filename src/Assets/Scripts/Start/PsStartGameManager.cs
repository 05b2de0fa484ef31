/*
 * Fetches the entry point XML over WWW, retrying with an on-screen attempt counter. It then parses
 * the ServerSet into server parameters ordered by ascending iWeight, keeping only servers whose
 * protocol version the app lists as supported. The cur* properties expose the first server kept.
 * SetupNewEntryPointAddress starts the chain GetFrontendHost, GetEntryPoint, LoadEntryPoint,
 * ParseEntryPointXML, and outcomes are reported through the error handler and the event
 * dispatcher. ReloadGame separately stops sessions, resets client data and returns the UI to the
 * login screen.
 */
namespace ValbeZo
{
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using Belvatix;
    using Belvatix.Debug;
    using Belvatix.Global;
    using Belvatix.Platform;
    using UnityEngine;

    /** PsStartGameManager is a Singleton which controls the loading the global config. */
    internal class PsStartGameManager : SpScriptGlob<PsStartGameManager>
    {
        #region Interface

        /// <summary>
        /// True once parsing has kept at least one server. The cur* properties below read index 0
        /// and depend on this being true.
        /// </summary>
        public bool hasSupportedServers
        {
            get { return _supportedServers.Count > 0; }
        }

        /// <summary>
        /// Returns the address as stored, without the protocol and prefix that remoteHostEntryPoint
        /// adds for the request.
        /// </summary>
        public string curEntryPoint
        {
            get { return _remoteHostEntryPoint; }
        }

        public string curServerHostIp
        {
            get { return _supportedServers[0].remoteHostIp; }
        }

        public string curServerHostDomain
        {
            get { return _supportedServers[0].remoteHostDomain; }
        }

        public int curServerPort
        {
            get { return _supportedServers[0].remotePort; }
        }

        public string curServerProtocolVersion
        {
            get { return _supportedServers[0].protocolVersion; }
        }

        public string curSendLogUrl
        {
            get { return _supportedServers[0].sendLogUrl; }
        }

        /** Reload game from start logic point. */
        public void ReloadGame()
        {
            // Sessions are stopped first, then client data and the screen stack are cleared, so
            // Login is pushed only after the stack is cleared.
            SpScriptSingleton<PsSessionController>.sharedInstance.StopSession(PsSessionController.SessionType.GameRoom);
            SpScriptSingleton<PsSessionController>.sharedInstance.StopSession(PsSessionController.SessionType.Frontend);
            SpScriptSingleton<PsGlobalData>.sharedInstance.clientCustomData.Reset();
            SpScriptSingleton<PsUiController>.sharedInstance.ClearScreensStack();
            SpScriptSingleton<Belvatix.SpServerResponseWaiter>.sharedInstance.ResetDelayVisualization();
            SpScriptSingleton<PsUiController>.sharedInstance.PushScreenType(PsUiScreen.Type.Login, true);
        }

        /** Sets entry point address and refreshes the entry point data model. */
        public void SetupNewEntryPointAddress(string newEntryPointAddress)
        {
            // Replaces the address and starts a new fetch right away. The previous parse results
            // stay until the new parse replaces them.
            _remoteHostEntryPoint = newEntryPointAddress;
            GetFrontendHost();
        }

        #endregion Interface

        #region Implementation

        [UnityEngine.SerializeField] private int _bundleVersion;
        /** Stores the data from EntryPoint in XML.*/
        private WWW _entryPoint;
        /** Stores the supported servers only. */
        private List<ServerParams> _supportedServers;
        /** Contains the count of servers with not supported protocol versions. */
        private int _notSupportedServersCount;
        /// <summary>
        /// Stored without the protocol part; remoteHostEntryPoint builds the request URL from it.
        /// </summary>
        [UnityEngine.SerializeField]
        [SpStringList("EditorConfigs/server_list.txt", "Server", "Selected Server url")]
        private string _remoteHostEntryPoint = "http://203.0.113.10/PS_EntryPoint.xml";
        [UnityEngine.SerializeField] private string _remoteHostPrefix = "://";

        /// <summary>
        /// Request URL: the platform manager's web protocol, then _remoteHostPrefix, then the
        /// stored address.
        /// </summary>
        private string remoteHostEntryPoint { get { return SpScriptSingleton<SpPlatformManager>.sharedInstance.webProtocol + _remoteHostPrefix + _remoteHostEntryPoint; } }

        [SpStringList("EditorConfigs/bundle_list.txt", "Bundle", "Selected bandle url")]
        [UnityEngine.SerializeField] private string _bundleUrl = "www.bundles.example/unity_webgl/bundles/sounds";
        /// <summary>
        /// Number of failed fetches allowed before GetEntryPoint gives up, with a 3 second wait
        /// after each failure.
        /// </summary>
        [UnityEngine.SerializeField] private int _maxConnectionAttempt = 5;

        /** Gets the entry point address and initialize the conneciton to the Frontend. */
        private void GetFrontendHost()
        {
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_need_begin_handle_error", false);
            StartCoroutine(GetEntryPoint());
        }

        /** Coroutine is waiting EntryPoint data model. */
        private IEnumerator GetEntryPoint()
        {
            // Retry trace with _maxConnectionAttempt 5: the first failure only logs, and failures
            // two to five show the attempt text numbered 2 to 5. Each failure waits 3 seconds.
            // After the fifth, the counter reaches 5 and the coroutine gives up.
            int connectionAttempt = 0;
            TextMesh message = null;
            while(true)
            {
                yield return StartCoroutine(LoadEntryPoint());
                // Success needs the request to be finished with no error text. Anything else
                // counts as a failed attempt.
                if(_entryPoint.isDone && _entryPoint.error == null)
                {
                    break;
                }
                SpDebug.LogError(_entryPoint.error);
                if(connectionAttempt > 0)
                {
                    if(message == null)
                    {
                        GameObject messageGO =
                            Instantiate(Resources.Load<GameObject>("prefabs/dialogs/components/Message"));
                        message = messageGO.GetComponent<TextMesh>();
                    }
                    message.text = SpScriptSingleton<PsLocalization>.sharedInstance["connection_attempt"] + " " + (connectionAttempt + 1).ToString();
                }
                yield return new WaitForSeconds(3);
                connectionAttempt++;
                if(connectionAttempt >= _maxConnectionAttempt)
                {
                    // A 404 leaves the counter message on screen with the entry point error text.
                    // Any other error removes it and opens a message box whose callback,
                    // TryReload, restarts the whole retry loop.
                    if(_entryPoint.error == "404 Not Found")
                        message.text = SpScriptSingleton<PsLocalization>.sharedInstance["entry_point_error"];
                    else
                    {
                        Destroy(message.gameObject);
                        SpScriptSingleton<PsUiController>.sharedInstance.ShowMessagebox(
                                                                      SpScriptSingleton<PsLocalization>.sharedInstance[
                                                                                                    "no_internet_connection_title"],
                                                                      SpScriptSingleton<PsLocalization>.sharedInstance[
                                                                                                    "no_internet_connection_message"],
                                                                      TryReload);
                    }
                    yield break;
                }
            }
            SpDebug.Log("game_manager", "EntryPoint !OK!");
            SpScriptSingleton<PsAnalyticsManager>.sharedInstance.StartSession();
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_app_launch", false);
            if(message != null)
                Destroy(message.gameObject);
            SpDebug.Log(_entryPoint.text);
            // Parses the EntryPoint XML.
            ParseEntryPointXML();
            // Three outcomes after parsing: at least one usable server; servers that all use
            // unsupported protocol versions; or none at all, which also covers a document without
            // a ServerSet. on_get_entrypoint_complete is sent in every case.
            if(_supportedServers.Count > 0)
            {
                Debug.Log("loading entry point complete. can proceed");
            }
            else if(_notSupportedServersCount > 0)
            {
                SpScriptSingleton<PsErrorHandler>.sharedInstance.ShowErrorMessage(SpScriptSingleton<PsLocalization>.sharedInstance["all_available_servers_use_different_protocol_version"], false, false, true);
            }
            else
            {
                SpScriptSingleton<PsErrorHandler>.sharedInstance.ShowErrorMessage(SpScriptSingleton<PsLocalization>.sharedInstance["server_shutdown_message"], false, true, false);
            }
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_get_entrypoint_complete", false);
        }

        /// <summary>
        /// Starts a fresh GetEntryPoint, whose attempt counter begins at zero again.
        /// </summary>
        private void TryReload()
        {
            StartCoroutine(GetEntryPoint());
        }

        /** Loads Entry Point data model. */
        private IEnumerator LoadEntryPoint()
        {
            
            // Each attempt creates a new WWW, so _entryPoint holds the latest attempt's result for
            // the checks in GetEntryPoint.
            _entryPoint = new WWW(remoteHostEntryPoint);
            yield return _entryPoint;
        }

        // here is the parsing process of Entry Point XML data model.
        private void ParseEntryPointXML()
        {
            // The server list and the unsupported count are both reset on every parse, so parsing
            // again after an address change does not mix results.
            SpDataModel entryPointDataModel = SpDataModel.CreateDataModel(XmlReader.Create(new StringReader(_entryPoint.text)));
            _supportedServers = new List<ServerParams>();
            _notSupportedServersCount = 0;
            // Without a ServerSet node the list stays empty and this error is shown. GetEntryPoint
            // then also shows the shutdown message, because both counts are zero.
            if(!entryPointDataModel.Contains("ServerSet"))
            {
                SpScriptSingleton<PsErrorHandler>.sharedInstance.ShowErrorMessage(SpScriptSingleton<PsLocalization>.sharedInstance["entry_point_error"], true, true, false);
                return;
            }

            // Sorting first keeps _supportedServers in weight order, so the supported server with
            // the lowest weight becomes index 0.
            var sortedServers = GetSortedByWeightList(entryPointDataModel.GetList("ServerSet"));
            foreach(var server in sortedServers)
            {
                string protocolVersion = server.Get<string>("sProtocolVersion");
                bool protocolIsSupported = IsSupportedProtocolVersion(protocolVersion);
                string remoteHostIp = server.Get<string>("sIp");
                string remoteHostDomain = server.Get<string>("sHostname");
                int remotePort = server.Get<int>("iPort");
                if(protocolIsSupported)
                {
                    Debug.Log("server added");
                    _supportedServers.Add(new ServerParams(remoteHostIp, remoteHostDomain, remotePort, protocolVersion, server.Get<string>("sURLUploadLogs")));
                }
                else
                {
                    _notSupportedServersCount++;
                }
            }
        }

        /** Returns sorted by weight list. */
        private List<SpDataModel> GetSortedByWeightList(IList<SpDataModel> list)
        {
            // Insertion sort into a new list. Each model goes before the first entry with a
            // strictly larger weight, so equal weights keep their input order. Example: weights 5,
            // 2, 5, 1 give 1, 2, 5, 5, with the two fives in their original order.
            var sortedList = new List<SpDataModel>(list.Count);

            foreach(var model in list)
            {
                bool inserted = false;
                for(int i = 0; i < sortedList.Count; i++)
                {
                    if(model.Get<int>("iWeight") < sortedList[i].Get<int>("iWeight"))
                    {
                        sortedList.Insert(i, model);
                        inserted = true;
                        break;
                    }
                }
                if(!inserted)
                {
                    sortedList.Add(model);
                }
            }
            return sortedList;
        }

        /** Returns true if provided version presents in supported versions list. */
        private bool IsSupportedProtocolVersion(string version)
        {
            // Exact, case-sensitive comparison against each entry's Value. An empty supported list
            // rejects every server.
            var supportedVersions = SpScriptSingleton<PsGlobalData>.sharedInstance.appData.appSupportedProtocolVersions;
            bool isSupported = false;
            for(int i = 0; i < supportedVersions.Count; i++)
            {
                string supportedVersion = supportedVersions[i].Get<string>("Value");
                if(version.Equals(supportedVersion))
                {
                    isSupported = true;
                    break;
                }
            }
            return isSupported;
        }

        #endregion Implementation

        #region ServerParams class

        /** Contains params of a server from Entry Point. */
        private class ServerParams
        {
            public ServerParams(string remoteHostIp, string remoteHostDomain, int remotePort, string protocolVersion, string sendLogUrl)
            {
                this.remoteHostIp = remoteHostIp;
                this.remoteHostDomain = remoteHostDomain;
                this.remotePort = remotePort;
                this.protocolVersion = protocolVersion;
                this.sendLogUrl = sendLogUrl;
            }

            public string remoteHostIp { get; private set; }
            public string remoteHostDomain { get; private set; }
            public int remotePort { get; private set; }
            public string protocolVersion { get; private set; }
            public string sendLogUrl { get; private set; }
        }

        #endregion ServerParams class
    }
}
