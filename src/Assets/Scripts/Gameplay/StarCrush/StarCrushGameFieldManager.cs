/*
 * Drives the client-side view of a networked match. Event handlers registered in Awake feed server
 * packets into parsers that store per-tick update infos in a shared PsGameFieldUpdateInfoManager.
 * Update consumes those infos at the server tick rate, a few ticks behind the newest, creating,
 * moving and removing pooled blobs and plankton and steering the camera. The step interval
 * stretches or shrinks with the number of stored updates. Tick-rate changes are requested from the
 * mass of the client's blobs, then queued and applied with the next processed update. Game-end,
 * session-close, connection-loss and reconnect handlers flip the flags that gate the loop, and
 * pause, unpause and stop return every scene object to the pool.
 */
using Belvatix;
using Belvatix.Debug;
using Belvatix.Global;
using Belvatix.Network;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ValbeZo
{
    /// <summary>
    /// Expects Init (or InitForMenu in the menu) before use and InitialGameFieldCreation before the
    /// first game-zone package. InitDebugLabels must run before the loop's first debug interval,
    /// because TryUpdateDebugInfo reads _debugInfoView without a null check.
    /// </summary>
    class StarCrushGameFieldManager : MonoBehaviour
    {
        [SerializeField]
        private PsGameFieldObjectsPool _objectsPool;
        [SerializeField]
        private ParallaxManager _paralaxManager;
        [SerializeField]
        private PlantsManager[] _plantsManagers;
        /// <summary>
        /// Minimum spacing in seconds between input sends; UpdateInput compares it against
        /// Time.time, and a significant input change bypasses it.
        /// </summary>
        [SerializeField]
        private float _sendInputTimeout = 0.03f;
        /// <summary>
        /// Lets the end screen appear after game over even if the finishing tick is never reached;
        /// TrySyncGameZoneState compares it with _elapsedFromLastUpdate.
        /// </summary>
        [Tooltip("Max delay in seconds if no updates got")]
        [SerializeField]
        private float _maxAfterFinshGameDelay = 1f;


        /// <summary>
        /// Assigned by Init or InitForMenu; LateUpdate, UpdateGameView, the screen-vector math and
        /// the radius scaling all read it.
        /// </summary>
        private StarCrushCameraInterpollation _cameraInterpolation;
        /// <summary>
        /// Server updates per second. _targetFrameRate below is its reciprocal in seconds per
        /// update, e.g. a rate of 10 gives 0.1.
        /// </summary>
        private int _curTickRate;
        private float _targetFrameRate;
        /// <summary>
        /// Shared with the camera interpolation through Init and advanced once per frame in Update;
        /// blobs and plankton get their movement tasks here.
        /// </summary>
        private PsLerpTaskManager _lerpManager = new PsLerpTaskManager();
        private PsDelayCounter _delayCounter;

        private float _timeElapsedFromSendInput;
        private bool _isNeedUpdateInput;

        /// <summary>
        /// Set by a successful reconnect so the next game-zone package is marked for blending.
        /// </summary>
        private bool _isFirstUpdateAfterReconnect;

        private float _elapsedFromTickCounter;
        /// <summary>
        /// Real time accumulated toward the next sync step; the remainder left after each step
        /// carries over instead of being dropped.
        /// </summary>
        private float _elapsedFromLastUpdate;

        /// <summary>
        /// Maps server blob id to its pooled scene object; _sceneBlobIds mirrors the keys as a
        /// list, and TryAddBlobs, RemoveBlob and CleanUpScene keep the two in step.
        /// </summary>
        private Dictionary<int, PsGameFieldObjectBase> _sceneBlobs = new Dictionary<int, PsGameFieldObjectBase>();
        private List<int> _sceneBlobIds = new List<int>();
        /// <summary>
        /// Plankton is keyed by the server's unique key; a null value is tolerated and replaced by
        /// TryAddPlankton.
        /// </summary>
        private Dictionary<int, PsPlankton> _scenePlankton = new Dictionary<int, PsPlankton>();
        /// <summary>
        /// Plankton keys that have received a lerp task, so TryRemovePlankton and TryModifyPlankton
        /// know which tasks to delete.
        /// </summary>
        private List<int> _planktonWithLerpTaskIds = new List<int>();

        private PsCaParserUpdateGameZone _parserUpdateGameZone = new PsCaParserUpdateGameZone();
        private PsCaParserUpdateGameZoneMod _parserUpdateGameZoneMod = new PsCaParserUpdateGameZoneMod();
        private PsCaParserUpdateViewPort _parserUpdateViewport = new PsCaParserUpdateViewPort();
        private PsCaParserUpdateClientStatus _parserUpdateClientStatus = new PsCaParserUpdateClientStatus();
        private PsCaParserLeaders _parserUpdateLeaders = new PsCaParserLeaders();
        /// <summary>
        /// Central store of parsed per-tick updates; the three zone and viewport parsers write into
        /// it, and TrySyncGameZoneState reads from it.
        /// </summary>
        private PsGameFieldUpdateInfoManager _updateInfoManager = new PsGameFieldUpdateInfoManager();

        /// <summary>
        /// Scratch list reused by both TryModifyBlobs and TryModifyPlankton; each clears it first,
        /// so only the plankton pass's contents survive an update.
        /// </summary>
        private List<int> _updatedIds = new List<int>();

        /// <summary>
        /// Player id to name and VIP flag. It also goes to the leaders parser in Awake, and
        /// reconnect reseeds it with the -1 placeholder.
        /// </summary>
        private SpDictionary<int, PlayerInfo> _playerNames = new SpDictionary<int, PlayerInfo>();
        private bool _isLeaderboardChanged = false;

        /// <summary>
        /// Last tick rate asked of the server, or -1 for none; it stops the same request from being
        /// sent on every mass change.
        /// </summary>
        private int _lastRequestedTickRate = -1;

        /// <summary>
        /// Built in Awake with UpdateInput as its callback.
        /// </summary>
        public StarCrushInputManager inputManager { get; private set; }

        public bool isGameOver { get { return _isGameOver; } }
        public PsClientGameRoomStatus curClientStatus { get { return _parserUpdateClientStatus.curGameRoomStatus; } }
        /// <summary>
        /// Set when a leaderboard package is parsed and cleared by GetLeaderboard.
        /// </summary>
        public bool isLeaderboardChanged { get { return _isLeaderboardChanged; } }
        public bool hasFriend { get; private set; }
        public string friendName { get; private set; }
        public int friendColorId { get; private set; }
        /// <summary>
        /// Viewport coordinates shifted by 0.5 on both axes, so (0,0) is the screen center and
        /// on-screen points fall within about ±0.5.
        /// </summary>
        public Vector2 screenVectorToFriend { get; private set; }
        public bool hasLeader { get; private set; }
        public string leaderName { get; private set; }
        public Vector2 screenVectorToLeader { get; private set; }
        public bool isLeaderAndFriendTheSame { get; private set; }
        /// <summary>
        /// Sum of physicsRadius²/100 over the client's blobs, recomputed by
        /// GetClientBlobsCenterAndRadius.
        /// </summary>
        public float playerBlobsMass { get; private set; }

        /// <summary>
        /// Written only by SetTargetQueueDuration; the setter stores a value only when it differs
        /// from the current one.
        /// </summary>
        private float targetQueueDuration
        {
            get
            {
                return _targetQueueDuration;
            }

            set
            {
                if (value != _targetQueueDuration)
                {
                    _targetQueueDuration = value;
                }
            }
        }

        /// <summary>
        /// -1 until InitialGameFieldCreation reads iPlayerId; ownership checks compare blob owners
        /// against it.
        /// </summary>
        public int clientId { get { return _clientId; } }

        private PsTickDelayCalculator _tickDelayCalc = new PsTickDelayCalculator();
        private int _clientId = -1;

        /// <summary>
        /// True until the first game-zone package after start or reconnect; that package starts the
        /// loop and seeds _tickNumberToApply.
        /// </summary>
        private bool _isFirstUpdateReceived = true;
        /// <summary>
        /// True until an update has actually been applied; the bad-WiFi warning is shown only after
        /// this turns false.
        /// </summary>
        private bool _isFirstUpdateApplied = true;
        /// <summary>
        /// While true, UpdateGameView centers the camera on the server's view origin instead of the
        /// client's blobs; reset on reconnect.
        /// </summary>
        private bool _isFirstViewportUpdate = true;
        /// <summary>
        /// Current step interval in seconds. It starts at 0.1 and is then set from the tick rate
        /// and adjusted by TryCorrectTimeToNextUpdate.
        /// </summary>
        private float _timeToTheNextUpdate = 0.1f;
        /// <summary>
        /// Same list instance that GetLeaderboard returns and that the leaders parser receives in
        /// Awake.
        /// </summary>
        private List<LeaderBoardPlayerInfo> _leaderboard = new List<LeaderBoardPlayerInfo>();

        /// <summary>
        /// Wires the parsers to the shared update store and subscribes every network handler, so
        /// all of this must happen before any packet arrives.
        /// </summary>
        private void Awake()
        {
            _parserUpdateGameZoneMod.SetUpdateInfoManager(_updateInfoManager);
            _parserUpdateViewport.SetUpdateInfoManager(_updateInfoManager);
            _parserUpdateGameZone.SetUpdateInfoManager(_updateInfoManager);

            // Hands the leaderboard list and the name map to the leaders parser; GetLeaderboard
            // later returns this same list instance.
            _parserUpdateLeaders.SetupLeaderboardInfo(_leaderboard, _playerNames);

            _updateInfoManager.SetParserUpdateViewPort(_parserUpdateViewport);

            // A first delay counter so the store has one from the start; InitialGameFieldCreation
            // replaces it for each match.
            _delayCounter = new PsDelayCounter();
            _updateInfoManager.SetDelayInfoCounter(_delayCounter);

            inputManager = new StarCrushInputManager(UpdateInput);

            // OnGameEndReceived removes its own subscription on its first call, so the end of a
            // game is handled once.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_got_gs_end_game", OnGameEndReceived);
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_got_ncap_update_game_zone", OnGotNcapUpdateGameZonePackage);
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_got_ncap_update_client_status", OnGotNcapUpdateClientStatus);
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_got_ncap_update_game_zone_mod", OnGotNcapUpdateGameZoneMod);
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_got_ncap_update_viewport", OnGotNcapUpdateViewport);
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_got_ncap_update_leaderboard", OnGotNcapUpdateLeaderboard);
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_got_gs_player_names_update", OnGotPlayerNamesUpdate);
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_got_gs_tickrate_changed", OnGotGsTickRateChanged);

            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_lost_connection_with_gs", OnGsConnectionLost);
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_gs_reconnect_game_continue", OnGsReconnectGameContinue);
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_gs_reconnect_game_finished", OnGsReconnectGameFinished);
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_gs_reconnect_failed", OnGsReconnectFailed);

            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_got_gs_will_close_session", OnGotGsWillCloseSession);
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_connection_failed", OnConnectionFailed);
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_change_screen_resolution", OnChangeScreenResolution);

            // Placeholder entry so a name lookup for owner id -1 finds an empty, non-VIP name.
            _playerNames.Add(-1, new PlayerInfo(string.Empty, false));
        }

        /// <summary>
        /// Runs after the frame's Update calls, so the parallax layers follow the camera state
        /// produced this frame.
        /// </summary>
        private void LateUpdate()
        {
            _paralaxManager.UpdatePositions(_cameraInterpolation);
        }

        /// <summary>
        /// Steps the simulation only between the first game-zone package and the finish flag. It
        /// uses realtimeSinceStartup, so Time.timeScale does not slow the sync.
        /// </summary>
        private void Update()
        {
            if (_isGameFinished || !_isGameStarted)
            {
                return;
            }

            // _prevTime is seeded when the first game-zone package arrives, so the first delta
            // covers only the time since then.
            float deltaTime = Time.realtimeSinceStartup - _prevTime;
            _prevTime = Time.realtimeSinceStartup;
            _lerpManager.DoUpdate(deltaTime);
            _lerpManager.UpdatePositions();

            _elapsedFromLastUpdate += deltaTime;
            // Catches up after a long frame. With a 0.1 s interval and 0.25 s accumulated, two
            // steps run in this frame and 0.05 s carries over.
            while (_elapsedFromLastUpdate >= _timeToTheNextUpdate)
            {
                _elapsedFromLastUpdate -= _timeToTheNextUpdate;

                // The interval is recomputed before the remaining time is derived, so lerp
                // durations match the corrected step.
                TryCorrectTimeToNextUpdate();
                // Time left until the next step, e.g. a new interval of 0.09 with 0.05 s already
                // elapsed gives 0.04 s for the movement tasks.
                float timeToNextUpdate = _timeToTheNextUpdate - _elapsedFromLastUpdate;
                TrySyncGameZoneState(timeToNextUpdate);
            }

            // Debug labels refresh at most about once per _updateDebugInfoInterval second, not
            // every frame.
            _elapsedFromUpdateDebugInfo += deltaTime;
            if (_elapsedFromUpdateDebugInfo > _updateDebugInfoInterval)
            {
                _elapsedFromUpdateDebugInfo = 0f;
                TryUpdateDebugInfo();
            }
        }

        /// <summary>
        /// Unsubscribes only when the dispatcher still exists. The end-game handler is removed here
        /// too, even if it already removed itself.
        /// </summary>
        private void OnDestroy()
        {
            if (SpScriptSingleton<SpEventDispatcher>.hasInstance)
            {
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_ncap_update_game_zone", OnGotNcapUpdateGameZonePackage, true);
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_ncap_update_client_status", OnGotNcapUpdateClientStatus, true);
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_ncap_update_game_zone_mod", OnGotNcapUpdateGameZoneMod, true);
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_ncap_update_viewport", OnGotNcapUpdateViewport, true);
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_ncap_update_leaderboard", OnGotNcapUpdateLeaderboard, true);
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_gs_player_names_update", OnGotPlayerNamesUpdate, true);
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_gs_tickrate_changed", OnGotGsTickRateChanged, true);
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_lost_connection_with_gs", OnGsConnectionLost, true);
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_gs_reconnect_game_continue", OnGsReconnectGameContinue, true);
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_gs_reconnect_game_finished", OnGsReconnectGameFinished, true);
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_gs_reconnect_failed", OnGsReconnectFailed, true);

                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_gs_end_game", OnGameEndReceived, true);
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_gs_will_close_session", OnGotGsWillCloseSession, true);
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_connection_failed", OnConnectionFailed, true);
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_change_screen_resolution", OnChangeScreenResolution, true);
            }
        }

        /// <summary>
        /// Menu-scene setup: it binds only the camera and plant managers, without pools or
        /// networking, and forces the debug view off.
        /// </summary>
        public void InitForMenu(StarCrushCameraInterpollation cameraInterpolation)
        {
            _isNeedShowDebugInfo = false;

            _cameraInterpolation = cameraInterpolation;
            _cameraInterpolation.enabled = true;

            _cameraInterpolation.ChangeScreenResolution();

            for (int i = 0; i < _plantsManagers.Length; i++)
            {
                _plantsManagers[i].Init(cameraInterpolation);
            }
        }

        /// <summary>
        /// Gameplay setup. The camera gets this manager and the shared lerp manager, the pools are
        /// parented under this transform, and loading is reported complete before the plant
        /// managers bind to the camera.
        /// </summary>
        public void Init(StarCrushCameraInterpollation cameraInterpolation)
        {
            _cameraInterpolation = cameraInterpolation;
            _cameraInterpolation.Init(this, _lerpManager);
            _cameraInterpolation.ChangeScreenResolution();

            _animationPool.Init(transform);

            _objectsPool.Init(transform);

            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_game_field_loading_complete", false);

            for (int i = 0; i < _plantsManagers.Length; i++)
            {
                _plantsManagers[i].Init(cameraInterpolation);
            }
        }

        /// <summary>
        /// Invoked by StopUpdateInput; it can be null.
        /// </summary>
        private Action _onStopUpdateInput;
        public void SetStopUpdateInput(Action onStopUpdateInput)
        {
            _onStopUpdateInput = onStopUpdateInput;
        }

        /// <summary>
        /// Inspector toggle; TryUpdateDebugInfo makes the debug view's active state follow it.
        /// </summary>
        [SerializeField]
        private bool _isNeedShowDebugInfo = false;
        private GameObject _debugInfoView;
        private Text _debugLabel_1_title;
        private Text _debugLabel_1;
        private Text _debugLabel_2_title;
        private Text _debugLabel_2;
        private Text _debugLabel_3_title;
        private Text _debugLabel_3;

        private bool _areDebugLabelTitlesInit = false;

        /// <summary>
        /// Stores the UI labels UpdateDebugInfo writes to and the parent object whose active state
        /// follows _isNeedShowDebugInfo.
        /// </summary>
        public void InitDebugLabels(Text debugLabel_1_title, Text debugLabel_1, Text debugLabel_2_title, Text debugLabel_2, Text debugLabel_3_title, Text debugLabel_3, GameObject debugObjParent)
        {
            _debugLabel_1_title = debugLabel_1_title;
            _debugLabel_1 = debugLabel_1;
            _debugLabel_2_title = debugLabel_2_title;
            _debugLabel_2 = debugLabel_2;
            _debugLabel_3_title = debugLabel_3_title;
            _debugLabel_3 = debugLabel_3;

            _debugInfoView = debugObjParent;
        }

        private float _elapsedFromUpdateDebugInfo = 0f;
        private float _updateDebugInfoInterval = 1f;

        [SerializeField]
        private PsAnimationPool _animationPool;

        /// <summary>
        /// Starts a match from the server's initial data: it derives the tick timing, records the
        /// client id, resets the delay counter and game-over state, and enables input.
        /// </summary>
        public void InitialGameFieldCreation(SpDataModel data)
        {
            _curTickRate = data.Get<int>("iFrameRate");
            _targetFrameRate = 1f / _curTickRate;
            _timeToTheNextUpdate = _targetFrameRate;

            // Integer division of 30 by the tick rate gives how far the applied tick number
            // advances per step: rate 10 gives 3, 15 gives 2, 5 gives 6. A rate that does not
            // divide 30 is truncated, and 0 throws.
            _applyTickNumberInc = 30 / _curTickRate;

            // Without iPlayerId, _clientId stays -1 and the leaders parser is not told which entry
            // is the client.
            if (data.Contains("iPlayerId"))
            {
                _clientId = data.Get<int>("iPlayerId");
                _parserUpdateLeaders.SetClientId(_clientId);
            }

            // A fresh counter so delay data from an earlier match does not carry into this one.
            _delayCounter = new PsDelayCounter();
            _updateInfoManager.SetDelayInfoCounter(_delayCounter);

            _isGameOver = false;
            StartUpdateInput();
            // Enables UpdateInput sends and tick-rate requests from ProcessPlayerMassChange.
            _isConnected = true;

            SpScriptSingleton<SpApp>.sharedInstance.AllowPause();
        }

        /// <summary>
        /// Reading the leaderboard clears the changed flag, so each parsed update is reported as
        /// changed once.
        /// </summary>
        public List<LeaderBoardPlayerInfo> GetLeaderboard()
        {
            _isLeaderboardChanged = false;
            return _leaderboard;
        }

        /// <summary>
        /// Returns the viewport center of the client's blobs and a radius enclosing them, and
        /// updates playerBlobsMass, which can trigger a tick-rate request. Each client blob is cast
        /// to PsBlob.
        /// </summary>
        public void GetClientBlobsCenterAndRadius(out Vector3 center, out float radius)
        {
            radius = 0f;
            float newMass = 0;
            Vector3 localPositionMulMass = Vector3.zero;
            for (int i = 0; i < _clientBlobIds.Count; i++)
            {
                PsBlob curBlob = (PsBlob)_sceneBlobs[_clientBlobIds[i]];
                // Mass grows with the square of the radius, e.g. a physicsRadius of 50 gives 25.
                float curBlobMass = curBlob.physicsRadius * curBlob.physicsRadius / 100f;
                newMass += curBlobMass;
                // Accumulates mass-weighted local positions, so the center computed below is the
                // center of mass.
                localPositionMulMass += curBlob.transform.localPosition * curBlobMass;
            }
            // Called before playerBlobsMass is overwritten, so the threshold check sees both the
            // old and the new mass.
            ProcessPlayerMassChange(playerBlobsMass, newMass);
            playerBlobsMass = newMass;
            if (playerBlobsMass > 0f)
            {
                Vector3 gameFieldCenter = new Vector3(localPositionMulMass.x / playerBlobsMass, localPositionMulMass.y / playerBlobsMass, 0f);
                // A single blob uses its world position directly rather than the local-space
                // center of mass.
                if (_clientBlobIds.Count == 1)
                {
                    center = _cameraInterpolation.battleCamera.WorldToViewportPoint(_sceneBlobs[_clientBlobIds[0]].transform.position);
                }
                else
                {
                    center = _cameraInterpolation.battleCamera.WorldToViewportPoint(gameFieldCenter);
                }
                for (int i = 0; i < _clientBlobIds.Count; i++)
                {
                    PsBlob curBlob = (PsBlob)_sceneBlobs[_clientBlobIds[i]];
                    Vector3 curPosition = curBlob.transform.localPosition;
                    curPosition.z = 0f;
                    // Local distance is scaled by 100 to physics units, the blob radius is added,
                    // and the sum is divided by the camera scale with a 20 margin. At distance 0.5
                    // with radius 40 and scaleCoeff 2, this gives (50+40)/2+20 = 65.
                    float distance = ((gameFieldCenter - curPosition).magnitude * 100f + curBlob.physicsRadius) / _cameraInterpolation.scaleCoeff + 20;
                    if (distance > radius)
                    {
                        radius = distance;
                    }
                }
            }
            else
            {
                // With no client blobs, or a total mass of zero, the result is a fixed fallback:
                // zero center and radius 30.
                center = Vector3.zero;
                radius = 30;
            }
        }

       


        private bool _isConnected;
        /// <summary>
        /// Once set, Update returns immediately, so nothing more is applied.
        /// </summary>
        private bool _isGameFinished;
        /// <summary>
        /// Set when the game ends; TrySyncGameZoneState then waits for the finishing tick before
        /// showing the end screen.
        /// </summary>
        private bool _isGameOver;
        /// <summary>
        /// Set by the first game-zone package; until then Update and TrySyncGameZoneState do
        /// nothing.
        /// </summary>
        private bool _isGameStarted = false;

        /// <summary>
        /// Stops input, marks the connection down so no tick-rate requests go out, and returns
        /// every scene object to the pool.
        /// </summary>
        public void Pause()
        {
            _isNeedUpdateInput = false;
            _isConnected = false;
            CleanUpScene();
        }

        /// <summary>
        /// Only clears the scene; input and the connected flag come back through the reconnect
        /// handler.
        /// </summary>
        public void Unpause()
        {
            CleanUpScene();
        }

        /// <summary>
        /// Maps client mass to a target duration: below 150 gives 0.1, below 1000 gives 0.2,
        /// anything else 0.3.
        /// </summary>
        private void SetTargetQueueDuration()
        {
            if (playerBlobsMass < 150f)
            {
                targetQueueDuration = 0.1f;
            }
            else if (playerBlobsMass < 1000f)
            {
                targetQueueDuration = 0.2f;
            }
            else
            {
                targetQueueDuration = 0.3f;
            }
        }

        private int _prevAvrgDelay;
        private float _prevTime;
        /// <summary>
        /// Requests a server tick rate when mass crosses a threshold. Raising thresholds (150,
        /// 1000, 20000) are lower than the matching lowering ones (900, 18000), so mass hovering
        /// near one value does not flip the rate back and forth.
        /// </summary>
        private void ProcessPlayerMassChange(float prevMass, float newMass)
        {
            if (!_isConnected)
            {
                return;
            }

            int newTickRate = _curTickRate;

            // Only the first matching branch counts. A jump from 100 to 1500 in one step matches
            // here and requests 15, not 10.
            if (prevMass < 150f && newMass >= 150f)
            {
                newTickRate = 15;
            }
            else if (prevMass < 1000f && newMass >= 1000f)
            {
                newTickRate = 10;
            }
            else if (prevMass < 20000f && newMass >= 20000f)
            {
                newTickRate = 5;
            }
            else if (prevMass > 18000f && newMass <= 18000f)
            {
                newTickRate = 10;
            }
            else if (prevMass > 900f && newMass <= 900f)
            {
                newTickRate = 15;
            }

            // Sends nothing when the rate is already current or was already requested; the
            // reconnect path resets _lastRequestedTickRate so a request can be repeated.
            bool canSend = newTickRate != _curTickRate && newTickRate != _lastRequestedTickRate;
            if (canSend)
            {
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_need_gs_limit_tickrate", "tick_rate_to_request", newTickRate);
                _lastRequestedTickRate = newTickRate;
                Debug.LogWarning("Send request change tick rate " + newTickRate);
            }
        }

        /// <summary>
        /// Called by the input manager. It sends the current input parameters while input is
        /// enabled and the connection is up, either when the timeout has passed or at once on a
        /// significant change.
        /// </summary>
        private void UpdateInput()
        {
            // A significant change clears the timer, so the send below is not held back by
            // _sendInputTimeout.
            if (inputManager.isSignificantChange)
            {
                _timeElapsedFromSendInput = 0f;
            }

            if (_isNeedUpdateInput && _isConnected)
            {
                if (_timeElapsedFromSendInput < Time.time || inputManager.isSignificantChange)
                {
                    inputManager.ResetIsSignificantChange();
                    _timeElapsedFromSendInput = Time.time + _sendInputTimeout;
                    if (_timeElapsedFromSendInput >= _sendInputTimeout)
                    {
                        _timeElapsedFromSendInput = 0f;
                    }
                    // The tick number field is always sent as 0 here.
                    SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send(
                        "on_need_gs_update_input_vector",
                        "input_param",
                        inputManager.GetCurrentParams(),
                        "last_applied_tick_number",
                        0);
                }
            }
        }





        /// <summary>
        /// Used only by SetTargetQueueDuration.
        /// </summary>
        private float _targetQueueDuration = 0.2f;
        /// <summary>
        /// Both the number of tick numbers the applied tick trails the received ones by, and the
        /// stored-update count that TryCorrectTimeToNextUpdate steers toward.
        /// </summary>
        private int _targetQueueSize = 3;

        /// <summary>
        /// One sync step. It shows the end screen once the game is over and finished, otherwise
        /// applies every stored update for the lagged tick number, toggles the bad-WiFi warning,
        /// and advances the tick number. Returns whether any update was applied.
        /// </summary>
        private bool TrySyncGameZoneState(float timeToNextUpdate)
        {
            bool isSomethingWasApplied = false;
            if (!_isGameStarted)
            {
                return isSomethingWasApplied;
            }

            if (_isGameOver)
            {
                // If no finishing tick was received, _gameFinishedTickNumber stays -1, so any
                // applied tick meets the first condition and the end screen shows on the next
                // step.
                if (_tickNumberToApply >= _gameFinishedTickNumber || _elapsedFromLastUpdate > _maxAfterFinshGameDelay)
                {
                    if (!_isGameEndShown)
                    {
                        ShowGameEnd();
                        return isSomethingWasApplied;
                    }
                }
            }


            // Applies the tick _targetQueueSize behind the cursor. Because the cursor starts at
            // the newest stored tick, this leaves a buffer of later updates.
            int fromTickNumber = _tickNumberToApply - _targetQueueSize;
            List<PsUpdateGameZoneInfo> updatesList = _updateInfoManager.UpdatesListForTickNumber(fromTickNumber);
            if (updatesList.Count > 0)
            {
                if (_isFirstUpdateApplied)
                {
                    _isFirstUpdateApplied = false;
                }
                SpScriptSingleton<PsUiController>.sharedInstance.TryHideBadWiFi();
                // Always true on this path, so every movement task may extrapolate.
                bool isNeedEnableExtrapolation = true;
                for (int i = 0; i < updatesList.Count; i++)
                {
                    ProcessUpdateGameZoneInfo(updatesList[i], isNeedEnableExtrapolation, timeToNextUpdate);
                }
                isSomethingWasApplied = true;
            }
            else
            {
                // The warning appears only after at least one update has been applied; an empty
                // queue during startup does not trigger it.
                if (!_isFirstUpdateApplied)
                {
                    SpScriptSingleton<PsUiController>.sharedInstance.TryShowBadWiFi();
                }
            }

            // Advances by 30/tickRate tick numbers per step, whether or not an update was found.
            _tickNumberToApply += _applyTickNumberInc;
            // Records how far the cursor sits from the newest stored tick.
            _tickDelayCalc.TryAddTickNumberDiff(_tickNumberToApply - _updateInfoManager.theNewestTickNumber);
            return isSomethingWasApplied;
        }

        /// <summary>
        /// Subset of _sceneBlobIds owned by _clientId; the camera, mass and radius calculations
        /// read it.
        /// </summary>
        private List<int> _clientBlobIds = new List<int>();

        /// <summary>
        /// Its current vector is passed as the correction to client and other blob lerp tasks.
        /// </summary>
        private MoveVectorCorrection _currCorrection = new MoveVectorCorrection();

        /// <summary>
        /// Fades a correction vector from its full value to zero over a duration derived from the
        /// average ping, following (1-k)², so the correction eases out instead of stopping
        /// abruptly.
        /// </summary>
        private class MoveVectorCorrection
        {
            private const float PING_TO_DURATION_KOEFF = 2f;
            private const float PING_TO_EXTRAPOLATION_TIME_KOEFF = 1f;

            private Vector3 _defaultCorrectionVect = Vector3.zero;
            private Vector3 _baseCorrectionVect;
            private Vector3 _curCorrectionVect;

            private float _elapsed;
            private float _duration;
            private float _curAveragePing;

            public MoveVectorCorrection() { }

            public Vector3 curCorrectionVect
            {
                get
                {
                    if (!isEnded)
                    {
                        return _curCorrectionVect;
                    }
                    return _defaultCorrectionVect;
                }
            }

            /// <summary>
            /// A fresh instance has both elapsed and duration at 0, which counts as ended, so
            /// curCorrectionVect returns the zero vector until Init is called.
            /// </summary>
            public bool isEnded { get { return _elapsed >= _duration; } }

            public void Init(Vector3 baseCorrectionVect, float curAveragePing)
            {
                _elapsed = 0f;
                _baseCorrectionVect = baseCorrectionVect;
                // Duration is twice the ping, e.g. a 0.1 s ping fades over 0.2 s; a ping of 0
                // makes it ended at once.
                _duration = curAveragePing * PING_TO_DURATION_KOEFF;
                _curAveragePing = curAveragePing;
                CalculateCurCorrectionVect();
            }

            public void Update(float dt)
            {
                _elapsed += dt;
                CalculateCurCorrectionVect();
            }

            private void CalculateCurCorrectionVect()
            {
                // Normalized progress capped at 1. With a 0.2 s duration and 0.1 s elapsed, k =
                // 0.5, m = 0.25, and a quarter of the base vector remains.
                float k = _elapsed / _duration;
                if (k > 1f)
                {
                    k = 1f;
                }
                float m = (1 - k) * (1 - k);
                _curCorrectionVect = _baseCorrectionVect * m * PING_TO_EXTRAPOLATION_TIME_KOEFF;
            }
        }

        /// <summary>
        /// -1 until the first game-zone package sets it to the newest stored tick; it then advances
        /// by _applyTickNumberInc each step.
        /// </summary>
        private int _tickNumberToApply = -1;
        private int _applyTickNumberInc = -1;


        /// <summary>
        /// FIFO of server tick-rate changes; ProcessUpdateGameZoneInfo consumes one per processed
        /// update.
        /// </summary>
        private List<TickRateChangeInfo> _tickChangeInfos = new List<TickRateChangeInfo>();

        /// <summary>
        /// Applies one stored update. A pending tick-rate change is adopted first, then blobs,
        /// plankton and camera are updated, the top player is recorded, and the info goes back to
        /// the store.
        /// </summary>
        private void ProcessUpdateGameZoneInfo(PsUpdateGameZoneInfo info, bool isNeedEnableExtrapolation, float timeToNextUpdate)
        {
            // The oldest queued rate takes effect at the next processed update, which also resets
            // the step interval to the new rate's period.
            if (_tickChangeInfos.Count > 0)
            {
                Debug.Log("new tickrate - " + _tickChangeInfos[0].tickRate + ", apply tick - " + _tickNumberToApply);
                _curTickRate = _tickChangeInfos[0].tickRate;
                _targetFrameRate = 1f / _curTickRate;
                _applyTickNumberInc = 30 / _curTickRate;
                _tickChangeInfos.RemoveAt(0);
                _timeToTheNextUpdate = _targetFrameRate;
            }

            // Blobs come first, so UpdateGameView centers on client blob positions that already
            // include this update's additions and removals.
            UpdateBlobs(info, isNeedEnableExtrapolation, timeToNextUpdate);
            UpdatePlankton(info, isNeedEnableExtrapolation, timeToNextUpdate);
            UpdateGameView(info, isNeedEnableExtrapolation, timeToNextUpdate);

            // Recorded after UpdateBlobs, so UpdateFriendsAndLeader always works with the top
            // player from the previous update.
            if (info.topPlayerInfo.isUpdated)
            {
                _curTopPlayerId = info.topPlayerInfo.id;
                _curTopPlayerCenterPos = info.topPlayerInfo.playerCenterPos;
            }

            // The info is handed back to the store here and must not be used afterwards.
            _updateInfoManager.ReleaseUpdateInfo(info);
        }

        private int _curDelay;

        /// <summary>
        /// Adjusts the step interval so the stored update count stays near _targetQueueSize,
        /// stepping faster when updates pile up and slower when they run short. At exactly the
        /// target, the previous interval is kept.
        /// </summary>
        private void TryCorrectTimeToNextUpdate()
        {
            _curDelay = _updateInfoManager.storedInfoCount;
            if (_curDelay > _targetQueueSize)
            {
                // With 8 stored updates and a target of 3: k = 5*3/100 = 0.15, and at 10 ticks per
                // second the interval becomes 0.085 s, never below 0.45 of the base.
                float k = ((_curDelay - _targetQueueSize) * _targetQueueSize) / 100f;
                float speedCoeff = 1f - k;
                _timeToTheNextUpdate = speedCoeff * _targetFrameRate;

                if (_timeToTheNextUpdate < 0.45f * _targetFrameRate)
                {
                    _timeToTheNextUpdate = 0.45f * _targetFrameRate;
                }
            }
            else if (_curDelay < _targetQueueSize)
            {
                // With 1 stored update, k = (1-3)*3/50 = -0.12, so the interval grows by 12% to
                // 0.112 s at 10 ticks per second, capped at 1.55 of the base.
                float k = ((_curDelay - _targetQueueSize) * _targetQueueSize) / 50f;
                float speedCoeff = 1f - k;
                _timeToTheNextUpdate = speedCoeff * _targetFrameRate;

                if (_timeToTheNextUpdate > 1.55 * _targetFrameRate)
                {
                    _timeToTheNextUpdate = 1.55f * _targetFrameRate;
                }
            }
        }

        /// <summary>
        /// Clearing the timer lets the next UpdateInput call send immediately.
        /// </summary>
        private void StartUpdateInput()
        {
            _isNeedUpdateInput = true;
            _timeElapsedFromSendInput = 0f;
        }

        /// <summary>
        /// Also notifies any callback registered through SetStopUpdateInput.
        /// </summary>
        private void StopUpdateInput()
        {
            _isNeedUpdateInput = false;
            if (_onStopUpdateInput != null)
            {
                _onStopUpdateInput();
            }
        }

        /// <summary>
        /// Moves the camera to the center of the bounding box around the client's blobs in world
        /// space, at the scale the server reports, timed over the current step interval.
        /// </summary>
        private void UpdateGameView(PsUpdateGameZoneInfo info, bool isNeedEnableExtrapolation, float timeToNextUpdate)
        {
            float clientBoundsMinX = float.MaxValue;
            float clientBoundsMaxX = float.MinValue;
            float clientBoundsMinY = float.MaxValue;
            float clientBoundsMaxY = float.MinValue;

            for (int i = 0; i < _clientBlobIds.Count; i++)
            {
                Vector3 clientBlobPos = _sceneBlobs[_clientBlobIds[i]].cachedTransform.position;

                if (clientBlobPos.x > clientBoundsMaxX)
                {
                    clientBoundsMaxX = clientBlobPos.x;
                }
                if (clientBlobPos.x < clientBoundsMinX)
                {
                    clientBoundsMinX = clientBlobPos.x;
                }

                if (clientBlobPos.y > clientBoundsMaxY)
                {
                    clientBoundsMaxY = clientBlobPos.y;
                }
                if (clientBlobPos.y < clientBoundsMinY)
                {
                    clientBoundsMinY = clientBlobPos.y;
                }
            }

            float clientBoundsCenterX = clientBoundsMinX + (clientBoundsMaxX - clientBoundsMinX) / 2f;
            float clientBoundsCenterY = clientBoundsMinY + (clientBoundsMaxY - clientBoundsMinY) / 2f;

            float centerX = clientBoundsCenterX;
            float centerY = clientBoundsCenterY;

            // Without client blobs the bounds are still at their extreme initial values, so the
            // server's view origin, in logic units divided by 100, is used instead; it is also
            // used on the first update after start or reconnect.
            if (_isFirstViewportUpdate || _clientBlobIds.Count == 0)
            {
                _isFirstViewportUpdate = false;
                centerX = info.viewOriginX / 100f;
                centerY = info.viewOriginY / 100f;
            }

            float posZ = _cameraInterpolation.cachedTransform.position.z;
            float scale = info.viewScale;
            Vector3 curPosition = new Vector3(centerX, centerY, posZ);
            _cameraInterpolation.ChangeCameraNextPoint(curPosition, scale, _timeToTheNextUpdate, info.tickNumber, _applyTickNumberInc, 0f);
        }

        /// <summary>
        /// Friend and leader data are refreshed first. Additions come before modifications, and
        /// removals come last, so a blob listed as both added and removed in one update ends up
        /// removed.
        /// </summary>
        private void UpdateBlobs(PsUpdateGameZoneInfo info, bool isNeedEnableExtrapolation, float timeToNextUpdate)
        {
            UpdateFriendsAndLeader(info);
            TryAddBlobs(info);
            TryModifyBlobs(info, isNeedEnableExtrapolation, timeToNextUpdate);
            TryRemoveBlobs(info);
        }

        /// <summary>
        /// Recomputes the friend and leader indicators from the first co-op teammate and the
        /// current top player. Names are updated only when the id is in _playerNames; otherwise the
        /// previous name stays.
        /// </summary>
        private void UpdateFriendsAndLeader(PsUpdateGameZoneInfo info)
        {
            isLeaderAndFriendTheSame = false;

            if (info.coopTeamPlayerInfos.Count > 0)
            {
                hasFriend = true;
                // Positions divided by 100 convert logic units to world units before projecting to
                // the viewport.
                Vector2 screenVect = _cameraInterpolation.battleCamera.WorldToViewportPoint(info.coopTeamPlayerInfos[0].playerCenterPos / 100f);
                _friendId = info.coopTeamPlayerInfos[0].id;

                screenVect.x -= 0.5f;
                screenVect.y -= 0.5f;
                screenVectorToFriend = screenVect;

                isLeaderAndFriendTheSame = _curTopPlayerId != -1 && _friendId == _curTopPlayerId;

                if (_playerNames.ContainsKey(_friendId))
                {
                    friendName = _playerNames[_friendId].name;
                }
            }
            else
            {
                hasFriend = false;
            }

            // A leader is shown only when a top player is known, the leaderboard has entries, and
            // its first entry is not the client.
            hasLeader = _curTopPlayerId != -1 && _leaderboard.Count > 0 && !_leaderboard[0].isI;
            if (hasLeader)
            {
                Vector2 screenVect = _cameraInterpolation.battleCamera.WorldToViewportPoint(_curTopPlayerCenterPos / 100f);

                screenVect.x -= 0.5f;
                screenVect.y -= 0.5f;
                screenVectorToLeader = screenVect;

                if (_playerNames.ContainsKey(_curTopPlayerId))
                {
                    leaderName = _playerNames[_curTopPlayerId].name;
                }
            }
        }

        private int _friendId;
        private Vector2 _curTopPlayerCenterPos;
        private int _curTopPlayerId = -1;

        /// <summary>
        /// Creates a pooled object for each added blob. The object type comes from the owner and
        /// ship type, and ownership by _clientId is recorded.
        /// </summary>
        private void TryAddBlobs(PsUpdateGameZoneInfo info)
        {
            for (int i = 0; i < info.blobsAddedCount; i++)
            {
                PsUpdateGameZoneInfo.BlobInfo curBlobInfo = info.blobsAdded[i];

                // Clears any existing object with the same id first, so re-adding a known id
                // replaces it instead of making the dictionary Add below fail on a duplicate key.
                RemoveBlob(curBlobInfo.id, curBlobInfo.ownerId);

                PsGameFieldObjectBase newObjectBase;
                FieldObjectType objType = _objectsPool.GetFieldObjectType(curBlobInfo.ownerId, curBlobInfo.shipType);
                newObjectBase = _objectsPool.GetGameFieldObject(objType, true);

                if (info.blobsAdded[i].isPositionChanged)
                {
                    // For added blobs the position field is used as an absolute position, scaled
                    // to world units with z fixed at 0.5.
                    Vector3 blobAddedPosition = info.blobsAdded[i].positionDelta / 100f;
                    blobAddedPosition.z = 0.5f;
                    newObjectBase.cachedTransform.position = blobAddedPosition;
                }

                _sceneBlobs.Add(curBlobInfo.id, newObjectBase);

                _sceneBlobIds.Add(curBlobInfo.id);

                if (objType == FieldObjectType.PsPlayer)
                {
                    if (curBlobInfo.ownerId == _clientId)
                    {
                        _clientBlobIds.Add(curBlobInfo.id);
                    }
                    ((PsPlayer)newObjectBase).SetIsNeedIgnoreDirection(curBlobInfo.ownerId == _clientId);
                }

                UpdateSingleBlobCommonParams(curBlobInfo);
            }
        }

        /// <summary>
        /// Gives each known modified blob a movement task toward its new position and refreshes its
        /// common parameters, then plays and clears the parsed emotions. Ids not in the scene are
        /// skipped.
        /// </summary>
        private void TryModifyBlobs(PsUpdateGameZoneInfo info, bool isNeedEnableExtrapolation, float timeToNextUpdate)
        {
            _updatedIds.Clear();

            for (int i = 0; i < info.blobsModifiedCount; i++)
            {
                PsUpdateGameZoneInfo.BlobInfo curBlobInfo = info.blobsModified[i];
                int curBlobId = curBlobInfo.id;

                if (_sceneBlobIds.Contains(curBlobId))
                {
                    if (info.blobsModified[i].isPositionChanged)
                    {
                        Vector3 blobModifiedPosition = info.blobsModified[i].positionDelta / 100f;
                        blobModifiedPosition.z = 0.5f;
                        _lerpManager.AddOrModifyLerpTask(
                            curBlobId,
                            _sceneBlobs[curBlobId].cachedTransform,
                            blobModifiedPosition,
                            timeToNextUpdate,
                            _currCorrection.curCorrectionVect,
                            info.tickNumber,
                            _applyTickNumberInc,
                            _elapsedFromLastUpdate,
                            isNeedEnableExtrapolation,
                            curBlobInfo.ownerId == clientId);
                    }

                    UpdateSingleBlobCommonParams(curBlobInfo);
                    _updatedIds.Add(curBlobId);

                    if (curBlobInfo.ownerId == clientId)
                    {
                        // Turn direction is the opposite sign of horizontal input; Mathf.Sign
                        // returns 1 for zero, so no input gives -1. The cast assumes blobs owned
                        // by the client are PsPlayer objects.
                        int directionX = -(int)Mathf.Sign(inputManager.movementVector.x);
                        ((PsPlayer)_sceneBlobs[curBlobId]).TryStartTurnAnimation(directionX);
                    }
                }
            }

            // Emotions from the mod parser apply only to blobs currently in the scene and are
            // reset afterwards, so each one plays at most once.
            SpDictionary<int, BlobEmotion> curEmotions = _parserUpdateGameZoneMod.curEmotions;
            Dictionary<int, BlobEmotion>.KeyCollection emotionsIds = curEmotions.keys;
            foreach (int curId in emotionsIds)
            {
                if (_sceneBlobs.ContainsKey(curId))
                {
                    _sceneBlobs[curId].TryPlayEmotion(curEmotions[curId]);
                }
            }
            _parserUpdateGameZoneMod.ResetEmotions();
        }

        private void TryRemoveBlobs(PsUpdateGameZoneInfo info)
        {
            for (int i = 0; i < info.blobsRemovedCount; i++)
            {
                PsUpdateGameZoneInfo.BlobInfo curBlobInfo = info.blobsRemoved[i];
                RemoveBlob(curBlobInfo.id, curBlobInfo.ownerId);
            }
        }

        /// <summary>
        /// Each step is guarded, so removing an unknown id or one already removed does nothing. The
        /// object goes back to the pool and its movement task is deleted.
        /// </summary>
        private void RemoveBlob(int id, int ownerId)
        {
            if (ownerId == clientId && _clientBlobIds.Contains(id))
            {
                _clientBlobIds.Remove(id);
            }

            if (_sceneBlobs.ContainsKey(id))
            {
                _objectsPool.ReleaseGameFieldObject(_sceneBlobs[id]);
                _sceneBlobs.Remove(id);
            }

            if (_sceneBlobIds.Contains(id))
            {
                _sceneBlobIds.Remove(id);
            }

            _lerpManager.TryDeleteTask(id);
        }

        /// <summary>
        /// Pushes non-positional state from the server onto the scene object for the given id,
        /// converting logic units to view units by dividing by 100. The id must already be in
        /// _sceneBlobs.
        /// </summary>
        private void UpdateSingleBlobCommonParams(PsUpdateGameZoneInfo.BlobInfo info)
        {
            const float KOEFF_FROM_LOGIC_TO_VIEW_UNITS = 100f;

            int id = info.id;

            // A logic radius of 300 gives a view radius of 3.2, with a 0.2 padding added.
            float viewRadius = info.radius / KOEFF_FROM_LOGIC_TO_VIEW_UNITS + 0.2f;
            float foodDetectionRadius = info.electricFieldRadius / KOEFF_FROM_LOGIC_TO_VIEW_UNITS;

            PsGameFieldObjectBase curObjectBase = _sceneBlobs[id];
            switch (curObjectBase.type)
            {
                case FieldObjectType.PsPlayer:
                    PsPlayer curPlayer = curObjectBase as PsPlayer;
                    // A blob counts as the client's when its owner is the client or its own id
                    // equals the client id.
                    bool isClient = (info.ownerId == clientId || id == clientId);
                    curPlayer.Init(info.shipType, info.colorId, id, isClient, _animationPool);
                    if (info.isImmortalChanged)
                    {
                        curPlayer.TryChangeImmortal(info.isImmortal);
                    }
                    // Names are applied once; until the owner's name arrives, each update tries
                    // again.
                    if (!curPlayer.isSetName)
                    {
                        if (_playerNames.ContainsKey(info.ownerId))
                        {
                            curPlayer.TrySetName(_playerNames[info.ownerId].name, isClient, _playerNames[info.ownerId].isVip);
                        }
                    }
                    curPlayer.SetTextScale(_cameraInterpolation.scaleCoeff);
                    if (info.isInvisibleChanged)
                    {
                        curPlayer.TryChangeVisibility(!info.isInvisible, isClient);
                    }
                    curPlayer.TryChangeIsUnderElectricShock(info.isUnderElectricShock);
                    curPlayer.TryChangeIsUnderSlowDebuff(info.isUnderSlowDebuff);
                    if (info.isElectricFieldRadiusChanged)
                    {
                        curPlayer.TryChangeElecticFieldRadius(foodDetectionRadius);
                    }
                    if (info.isFlashingCoopChanged)
                    {
                        curPlayer.TryChangeFlashingCoop(info.flashingCoopColor);
                    }
                    if (info.isCoopTeamColorChanged)
                    {
                        // The co-op color is marked as a friend's only for the teammate picked in
                        // UpdateFriendsAndLeader; on the client's own blob it also sets
                        // friendColorId.
                        bool isFriendForMe = hasFriend && _friendId == info.ownerId;
                        curPlayer.TrySetCoopColor(info.coopTeamColor, isFriendForMe);
                        if (isClient)
                        {
                            friendColorId = info.coopTeamColor;
                        }
                    }
                    break;
                case FieldObjectType.PsRocket:
                case FieldObjectType.PsSlowRocket:
                    ((PsRocket)curObjectBase).SetAngle(info.angle);
                    break;
                case FieldObjectType.PsBlob:
                    ((PsBlob)curObjectBase).Init(info.colorId);
                    break;
                default:
                    break;
            }
            // The radius and its derived values are pushed only when the server flags a change;
            // the last argument scales the view radius by the camera coefficient.
            if (info.isRadiusChanged)
            {
                curObjectBase.SetRadius(viewRadius, (int)info.radius, info.radius, viewRadius / _cameraInterpolation.scaleCoeff);
            }
        }

        /// <summary>
        /// Same add, modify, remove order as for blobs.
        /// </summary>
        private void UpdatePlankton(PsUpdateGameZoneInfo info, bool isNeedEnableExtrapolation, float timeToNextUpdate)
        {
            TryAddPlankton(info);
            TryModifyPlankton(info, isNeedEnableExtrapolation, timeToNextUpdate);
            TryRemovePlankton(info);
        }

        /// <summary>
        /// Places added plankton at its initial position. An existing key is reused and a null slot
        /// is refilled from the pool, so repeated add messages never create duplicates.
        /// </summary>
        private void TryAddPlankton(PsUpdateGameZoneInfo info)
        {
            for (int i = 0; i < info.planktonAddedCount; i++)
            {
                Vector3 initPosition = new Vector3(info.planktonAdded[i].initPosX / 100f, info.planktonAdded[i].initPosY / 100f, 0.5f);
                int uKey = info.planktonAdded[i].uniqueKey;
                if (_scenePlankton.ContainsKey(uKey))
                {
                    PsPlankton curPlankton = _scenePlankton[uKey];
                    if (curPlankton != null)
                    {
                        curPlankton.cachedTransform.position = initPosition;
                    }
                    else
                    {
                        curPlankton = (PsPlankton)_objectsPool.GetGameFieldObject(FieldObjectType.PsPlankton, true);
                        curPlankton.cachedTransform.position = initPosition;
                        _scenePlankton[uKey] = curPlankton;
                    }
                }
                else
                {
                    PsPlankton curPlankton = (PsPlankton)_objectsPool.GetGameFieldObject(FieldObjectType.PsPlankton, true);
                    curPlankton.cachedTransform.position = initPosition;
                    _scenePlankton.Add(uKey, curPlankton);
                }
            }
        }

        /// <summary>
        /// Returns plankton to the pool and deletes its movement task if it had one; keys not in
        /// the scene are ignored.
        /// </summary>
        private void TryRemovePlankton(PsUpdateGameZoneInfo info)
        {
            for (int i = 0; i < info.planktonRemovedCount; i++)
            {
                int uKey = info.planktonRemoved[i].uniqueKey;
                if (_scenePlankton.ContainsKey(uKey))
                {
                    _objectsPool.ReleaseGameFieldObject(_scenePlankton[uKey]);
                    _scenePlankton.Remove(uKey);
                }

                if (_planktonWithLerpTaskIds.Contains(uKey))
                {
                    _planktonWithLerpTaskIds.Remove(uKey);
                    _lerpManager.TryDeleteTask(uKey);
                }
            }
        }

        /// <summary>
        /// Gives each known modified plankton a movement task with no correction vector, then
        /// deletes the tasks of plankton that had one but were not modified in this update, so they
        /// stop moving.
        /// </summary>
        private void TryModifyPlankton(PsUpdateGameZoneInfo info, bool isNeedEnableExtrapolation, float timeToNextUpdate)
        {
            _updatedIds.Clear();

            for (int i = 0; i < info.planktonModifiedCount; i++)
            {
                Vector3 planktonModifiedPosition = info.planktonModified[i].newPos / 100f;
                planktonModifiedPosition.z = 0.5f;
                int uKey = info.planktonModified[i].uniqueKey;
                if (_scenePlankton.ContainsKey(uKey))
                {
                    _lerpManager.AddOrModifyLerpTask(
                        uKey,
                        _scenePlankton[uKey].cachedTransform,
                        planktonModifiedPosition,
                        timeToNextUpdate,
                        Vector3.zero,
                        info.tickNumber,
                        _applyTickNumberInc,
                        _elapsedFromLastUpdate,
                        isNeedEnableExtrapolation,
                        false);

                    if (!_planktonWithLerpTaskIds.Contains(uKey))
                    {
                        _planktonWithLerpTaskIds.Add(uKey);
                    }

                    _updatedIds.Add(uKey);
                }
            }

            for (int i = 0; i < _planktonWithLerpTaskIds.Count; i++)
            {
                int curUKey = _planktonWithLerpTaskIds[i];
                if (!_updatedIds.Contains(curUKey))
                {
                    _lerpManager.TryDeleteTask(curUKey);
                }
            }
        }


        /// <summary>
        /// Returns every blob and plankton object to the pool, deletes their movement tasks and
        /// empties all tracking collections. The name map is cleared as well, which also drops the
        /// -1 placeholder.
        /// </summary>
        private void CleanUpScene()
        {
            for (int i = 0; i < _sceneBlobIds.Count; i++)
            {
                int id = _sceneBlobIds[i];
                PsGameFieldObjectBase curObject = _sceneBlobs[id];
                _objectsPool.ReleaseGameFieldObject(curObject);
                _lerpManager.TryDeleteTask(id);
            }

            foreach (var item in _scenePlankton)
            {
                _objectsPool.ReleaseGameFieldObject(item.Value);
                _lerpManager.TryDeleteTask(item.Key);
            }

            _scenePlankton.Clear();
            _planktonWithLerpTaskIds.Clear();
            _sceneBlobs.Clear();
            _sceneBlobIds.Clear();
            _clientBlobIds.Clear();
            _playerNames.Clear();
        }

        private bool _isGameplayStopped = false;
        private bool _isGameEndShown;
        /// <summary>
        /// Pushes the end screen, and its OK button stops the gameplay; the flag keeps
        /// TrySyncGameZoneState from pushing it again.
        /// </summary>
        private void ShowGameEnd()
        {
            PsScreenGameEnd popup = (PsScreenGameEnd)SpScriptSingleton<PsUiController>.sharedInstance.PushScreenType(PsUiScreen.Type.GameEnd, false);
            popup.InitAfterGameEnd(OnGameEndOkClicked);
            _isGameEndShown = true;
        }

        /// <summary>
        /// Stops gameplay before closing the screen.
        /// </summary>
        private void OnGameEndOkClicked()
        {
            TryStopGameplay();
            SpScriptSingleton<PsUiController>.sharedInstance.PopScreen();
        }

        /// <summary>
        /// Guards StopGameplay so the OK button and the session-close event together stop the
        /// session only once.
        /// </summary>
        private void TryStopGameplay()
        {
            if (!_isGameplayStopped)
            {
                StopGameplay();
                _isGameplayStopped = true;
            }
        }

        /// <summary>
        /// Halts the Update loop, returns all objects to the pool and stops the game-room session.
        /// </summary>
        private void StopGameplay()
        {
            _isGameFinished = true;
            CleanUpScene();
            SpScriptSingleton<PsSessionController>.sharedInstance.StopSession(PsSessionController.SessionType.GameRoom);
        }

        /// <summary>
        /// Keeps the debug view's active state in line with the toggle and refreshes the labels
        /// only while it is shown.
        /// </summary>
        private void TryUpdateDebugInfo()
        {
            if (_isNeedShowDebugInfo != _debugInfoView.activeSelf)
            {
                _debugInfoView.SetActive(_isNeedShowDebugInfo);
            }

            if (_isNeedShowDebugInfo)
            {
                UpdateDebugInfo();
            }
        }

        /// <summary>
        /// Titles are written once. The values show the stored update count, the tick number the
        /// next step will request, and the newest stored tick number.
        /// </summary>
        private void UpdateDebugInfo()
        {
            if (!_areDebugLabelTitlesInit)
            {
                _areDebugLabelTitlesInit = true;
                _debugLabel_1_title.text = "Updates: ";
                _debugLabel_2_title.text = "lastApplied: ";
                _debugLabel_3_title.text = "NewestInfo: ";
            }
            _debugLabel_1.text = string.Format("{0}", _updateInfoManager.storedInfoCount);
            _debugLabel_2.text = string.Format("{0}", _tickNumberToApply - _targetQueueSize);
            _debugLabel_3.text = string.Format("{0}", _updateInfoManager.theNewestTickNumber);
        }

        /// <summary>
        /// -1 until an end-game reply carries iTickNumber.
        /// </summary>
        private int _gameFinishedTickNumber = -1;
        /// <summary>
        /// Marks the game over and records the finishing tick, so the loop keeps applying buffered
        /// updates until that tick before the end screen appears. Input stops and pausing is
        /// forbidden.
        /// </summary>
        private void OnGameEndReceived(SpEventParam param)
        {
            SpScriptSingleton<SpApp>.sharedInstance.ForbidPause();
            SpDataModel reply = param.GetValue<SpAction>("reply").data;
            if (reply.Contains("iTickNumber"))
            {
                _gameFinishedTickNumber = reply.Get<int>("iTickNumber");
            }
            StopUpdateInput();
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_gs_end_game", OnGameEndReceived, true);
            _isGameOver = true;
        }

        /// <summary>
        /// The server closing the session stops gameplay at once, without the end screen.
        /// </summary>
        private void OnGotGsWillCloseSession(SpEventParam param)
        {
            TryStopGameplay();
        }

        /// <summary>
        /// Adds each name and VIP flag from the server's PlayerSet to _playerNames using Add.
        /// </summary>
        private void OnGotPlayerNamesUpdate(SpEventParam param)
        {
            SpDataModel data = param.GetValue<SpAction>("reply").data;
            IList<SpDataModel> playersList = data.GetList("PlayerSet");

            for (int i = 0; i < playersList.Count; i++)
            {
                SpDataModel curData = playersList[i];
                int id = curData.Get<int>("iID");
                string name = curData.Get<string>("sName");
                bool isVip = curData.Get<bool>("bVIP");
                _playerNames.Add(id, new PlayerInfo(name, isVip));
            }
        }

        /// <summary>
        /// Parses the leaderboard package and flags it changed for the next GetLeaderboard caller.
        /// </summary>
        private void OnGotNcapUpdateLeaderboard(SpEventParam param)
        {
            SpPackage pack = param.GetValue<SpPackage>("package");
            SpDebug.Assert(pack != null, "cannod find package attached");

            _parserUpdateLeaders.ParseNewByteArray(pack.dataBytes, pack.isPacked);
            _isLeaderboardChanged = true;
        }

        private void OnGotNcapUpdateViewport(SpEventParam param)
        {
            SpPackage pack = param.GetValue<SpPackage>("package");
            SpDebug.Assert(pack != null, "cannod find package attached");

            _parserUpdateViewport.ParseNewByteArray(pack.dataBytes, pack.isPacked);
        }

        private void OnGotNcapUpdateGameZoneMod(SpEventParam param)
        {
            SpPackage pack = param.GetValue<SpPackage>("package");
            SpDebug.Assert(pack != null, "cannod find package attached");

            _parserUpdateGameZoneMod.ParseNewByteArray(pack.dataBytes, pack.isPacked);
        }

        /// <summary>
        /// Parses a game-zone package into the update store. The first one after start or reconnect
        /// starts the loop and puts the apply cursor at the newest stored tick.
        /// </summary>
        private void OnGotNcapUpdateGameZonePackage(SpEventParam param)
        {
            SpPackage pack = param.GetValue<SpPackage>("package");
            SpDebug.Assert(pack != null, "cannod find package attached");
            // Marked before parsing so the blend applies to this package; the tick-rate request
            // memory is also cleared so mass changes can ask again.
            if (_isFirstUpdateAfterReconnect)
            {
                _parserUpdateGameZone.MarkNextUpdateNeedBlend();
                _isFirstUpdateAfterReconnect = false;
                _lastRequestedTickRate = -1;
            }

            _parserUpdateGameZone.ParseNewByteArray(pack.dataBytes, pack.isPacked);

            if (_isFirstUpdateReceived)
            {
                _isGameStarted = true;
                _tickNumberToApply = _updateInfoManager.lastStoredTickNumber;
                _isFirstUpdateReceived = false;

                // Resets the frame clock so the first Update delta does not include the time spent
                // before packets arrived.
                _prevTime = Time.realtimeSinceStartup;

            }
        }

        private void OnGotNcapUpdateClientStatus(SpEventParam param)
        {
            SpPackage pack = param.GetValue<SpPackage>("package");
            SpDebug.Assert(pack != null, "cannod find package attached");

            _parserUpdateClientStatus.ParseNewByteArray(pack.dataBytes, pack.isPacked);
        }

        /// <summary>
        /// Queues the new rate with the newest stored tick number; ProcessUpdateGameZoneInfo adopts
        /// it at the next processed update.
        /// </summary>
        private void OnGotGsTickRateChanged(SpEventParam param)
        {
            SpDataModel reply = param.GetValue<SpAction>("reply").data;
            int tickRate = reply.Get<int>("iTickRate");
            int tickNumber = _updateInfoManager.lastStoredTickNumber;
            TickRateChangeInfo curChangeInfo = new TickRateChangeInfo(tickRate, tickNumber);
            _tickChangeInfos.Add(curChangeInfo);
        }

        private class TickRateChangeInfo
        {
            private int _tickRate;
            private int _tickNumberApplyAfter;

            public TickRateChangeInfo(int aTickRate, int aTickNumberApplyAfter)
            {
                _tickRate = aTickRate;
                _tickNumberApplyAfter = aTickNumberApplyAfter;
            }

            public int tickRate { get { return _tickRate; } }
            public int tickNumberApplyAfter { get { return _tickNumberApplyAfter; } }
        }

        /// <summary>
        /// Read-only leaderboard row; isI marks the client's own entry, which decides whether a
        /// leader indicator is shown.
        /// </summary>
        public class LeaderBoardPlayerInfo
        {
            public LeaderBoardPlayerInfo(int id, string name, int score, bool isI, int place, bool isVip)
            {
                this.id = id;
                this.name = name;
                this.score = score;
                this.isI = isI;
                this.place = place;
                this.isVip = isVip;
            }

            public int id { get; private set; }
            public string name { get; private set; }
            public int score { get; private set; }
            public bool isI { get; private set; }
            public int place { get; private set; }
            public bool isVip { get; private set; }
        }

        /// <summary>
        /// Stops input and marks the connection down, which also suppresses tick-rate requests; the
        /// loop keeps applying whatever is stored.
        /// </summary>
        private void OnGsConnectionLost(SpEventParam param)
        {
            StopUpdateInput();
            _isConnected = false;
        }

        /// <summary>
        /// Restores input and resets the first-update flags, so the next game-zone package reseeds
        /// the apply cursor and frame clock, blends, and recenters the camera. Names are reseeded
        /// with the -1 placeholder.
        /// </summary>
        private void OnGsReconnectGameContinue(SpEventParam param)
        {
            Debug.Log("reconnect success");
            _elapsedFromLastUpdate = 0f;
            _playerNames.Clear();
            _playerNames.Add(-1, new PlayerInfo(string.Empty, false));
            _delayCounter.SkipNextDelay();
            _isFirstUpdateReceived = true;
            _isFirstViewportUpdate = true;
            _isFirstUpdateAfterReconnect = true;
            _isConnected = true;
            StartUpdateInput();
        }

        /// <summary>
        /// The match ended while disconnected. Setting game over without a finishing tick makes the
        /// end screen show on the next step, and the game-room session is disconnected.
        /// </summary>
        private void OnGsReconnectGameFinished(SpEventParam param)
        {
            SpScriptSingleton<PsUiController>.sharedInstance.TryHideBadWiFi();

            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_gs_end_game", OnGameEndReceived, true);
            _isGameOver = true;
            SpScriptSingleton<PsSessionController>.sharedInstance.DisconectSession(PsSessionController.SessionType.GameRoom);
        }

        /// <summary>
        /// Stops the loop without showing the end screen and drops the end-game subscription.
        /// </summary>
        private void OnGsReconnectFailed(SpEventParam param)
        {
            _isGameFinished = true;
            SpScriptSingleton<PsUiController>.sharedInstance.TryHideBadWiFi();
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_gs_end_game", OnGameEndReceived, true);
        }

        /// <summary>
        /// Name and VIP flag for a player id, used for name labels and the friend and leader names.
        /// </summary>
        public class PlayerInfo
        {
            public PlayerInfo(string name, bool isVip)
            {
                this.name = name;
                this.isVip = isVip;
            }

            public string name { get; private set; }
            public bool isVip { get; private set; }
        }

        /// <summary>
        /// Stops input and the loop and hides any bad-WiFi warning.
        /// </summary>
        private void OnConnectionFailed(SpEventParam param)
        {
            StopUpdateInput();
            _isGameFinished = true;
            SpScriptSingleton<PsUiController>.sharedInstance.TryHideBadWiFi();
        }

        /// <summary>
        /// Ignored until a camera interpolation has been assigned by Init or InitForMenu.
        /// </summary>
        private void OnChangeScreenResolution(SpEventParam param)
        {
            if (_cameraInterpolation != null)
            {
                _cameraInterpolation.ChangeScreenResolution();
            }
        }
    }
}
