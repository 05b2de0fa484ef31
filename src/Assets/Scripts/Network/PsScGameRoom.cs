/*
 * Runs the client side of a game room session. On a fresh start it sends one start-game request
 * over the main connection and, when UDP is supported, resends the same text over UDP every two
 * seconds until the start-game reply event arrives or the session ends. Incoming packages are
 * checked against binary and text prefixes, so frequent updates (game zone, zone mod, viewport,
 * client status, leaderboard) skip standard handling and go straight to dispatcher events. Player
 * input arrives as dispatcher events and is written into small XML messages with one shared
 * StringBuilder; movement goes over UDP when supported.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.Text;
using System.Collections;

using Belvatix;
using Belvatix.Global;
using Belvatix.Debug;
using Belvatix.Network;

namespace ValbeZo
{
    class PsScGameRoom : SpServerCommunicator
    {
        protected override string debugLogStream { get { return "serv_comm_game_room"; } }
        /// <summary>
        /// These fragments are joined around values. Each fragment after the first closes the
        /// previous Value attribute with a quote and " /&gt;", and MSG_END closes the last one, so
        /// the fragments must be appended in the exact order the builder methods use.
        /// </summary>
        const string SEND_PING_MSG_START = "<Message sAction=\"CRoomActionPing\"><Data><fPing Value=\"";
        const string SEND_INPUT_VECTOR_START = "<Message sAction=\"CRoomActionUpdateInputVector\"><Data>";
        const string SEND_INPUT_BEFORE_MOVE_VECT_X = "<fMoveVectorX Value=\"";
        const string SEND_INPUT_BEFORE_MOVE_VECT_Y = "\" /><fMoveVectorY Value=\"";
        const string SEND_INPUT_BEFORE_TICK_NUMBER = "\" /><iTickNumber Value=\"";
        const string SEND_INPUT_BUTTONS_START = "<Message sAction=\"CRoomActionUpdateInputButtons\"><Data>";
        const string SEND_INPUT_BEFORE_FIRE_BTN_PRESSED = "<bFireBtnPrsd Value=\"";
        const string SEND_INPUT_BEFORE_ATTACK_BTN_PRESSED = "\" /><bAttackBtnPrsd Value=\"";
        const string SEND_INPUT_BEFORE_CHEAT_MASS_BTN_PRESSED = "\" /><bCheatMassBtnPressed Value=\"";
        const string SEND_INPUT_BEFORE_CHEAT_MASS_DOWN_BTN_PRESSED = "\" /><bCheatMassDownBtnPressed Value=\"";
        const string SEND_INPUT_BEFORE_ANY_BOOST_BTN_PRESSED = "\" /><bBoost1BtnPressed Value=\"";
        const string SEND_INPUT_BEFORE_CHEAT_SELF_KILL_BTN_PRESSED = "\" /><bCheatSelfKillBtnPressed Value=\"";
        const string SEND_INPUT_BEFORE_CHEAT_RESET_COOLDOWN_BTN_PRESSED = "\" /><bCheatResetCooldownBtnPressed Value=\"";
        const string MSG_END = "\" /></Data></Message>";
        /// <summary>
        /// Opening tags of the text form of each update. The char array copies below are what
        /// IsNeedUseStandardMessageHandling compares against.
        /// </summary>
        const string UPDATE_GAME_ZONE_ACTION_START = "<Message sAction=\"CGSServerActionUpdateGameZone\">";
        const string UPDATE_GAME_ZONE_MOD_ACTION_START = "<Message sAction=\"CGSServerActionUpdateGameZoneMod\">";
        const string UPDATE_VIEWPORT_ACTION_START = "<Message sAction=\"CGSServerActionUpdateViewPort\">";
        const string UPDATE_CLIENT_STATUS_ACTION_START = "<Message sAction=\"CGSServerActionUpdateClientStatus\">";
        const string UPDATE_LEADERBOARD_ACTION_START = "<Message sAction=\"CGSServerActionLeaders\">";
        bool _isProcessingClientNotLastTurnMsg;

        private SpAction _delayedTimeElapsedAction;

        private string _roomGuid;
        private string _clientGuid;
        
        /// <summary>
        /// Unity object that exists only to host the CoroutineStarter component, because this class
        /// cannot run coroutines itself. It is destroyed when the UDP retry loop ends.
        /// </summary>
        GameObject _coroutineObj;
        MonoBehaviour _emptyMonoBehaviour;
        Coroutine _sendUdpStartCoroutine;
        /// <summary>
        /// Keeps the UDP start-game retry loop running. It is set just before the loop starts and
        /// cleared by OnGotGsStartGame and DoEndSession.
        /// </summary>
        bool _isNeedUdpSendStartGame;

        private char[] _updateGameZoneActionStartChars = UPDATE_GAME_ZONE_ACTION_START.ToCharArray();
        /// <summary>
        /// Two-byte markers for the packed form of an update. The packed form and the text form of
        /// the same update raise the same dispatcher event.
        /// </summary>
        private byte[] _updateGameZonePackedStartBytes = new byte[] { 254, 6 };
        private char[] _updateGameZoneModActionStartChars = UPDATE_GAME_ZONE_MOD_ACTION_START.ToCharArray();
        private byte[] _updateGameZoneModPackedStartBytes = new byte[] { 254, 7 };

        private char[] _updateViewportActionStartChars = UPDATE_VIEWPORT_ACTION_START.ToCharArray();
        private byte[] _updateViewportPackedStartBytes = new byte[] { 254, 1 };

        private char[] _updateClientStatusActionStartChars = UPDATE_CLIENT_STATUS_ACTION_START.ToCharArray();

        private char[] _updateLeaderboardActionStartChars = UPDATE_LEADERBOARD_ACTION_START.ToCharArray();

        /// <summary>
        /// Shared by DoSendPing and both input handlers. Each of them sets Length to 0 before
        /// building, so two builds must not overlap.
        /// </summary>
        private StringBuilder _builderTemp = new StringBuilder();

        /// <summary>
        /// The room and client guids are stored for the start-game action, and the client guid also
        /// for the reconnect action.
        /// </summary>
        public PsScGameRoom(string serverHostIp, string serverHostDomain, int serverPort, string roomGuid, string clientGuid, bool isNeedUdpSupport)
            : base (serverHostIp, serverHostDomain, serverPort, isNeedUdpSupport)
        {
            _roomGuid = roomGuid;
            _clientGuid = clientGuid;
        }

        #region Events 

        /// <summary>
        /// Ties each server action or expected reply name to the dispatcher event that standard
        /// handling raises for it. The start-game reply maps to "on_got_gs_start_game", which this
        /// class also subscribes to below so it can stop the UDP retries.
        /// </summary>
        protected override void DoRegisterReplyEvents()
        {
            RegisterEvent(ActionGsStartGame.ExpectedReply, "on_got_gs_start_game");
            RegisterEvent("CGSServerActionPlayersNames", "on_got_gs_player_names_update");
            RegisterEvent("CGSServerActionLeaders", "on_got_gs_leaderboard");
            RegisterEvent("CGSServerActionGameFinished", "on_got_gs_end_game");
            RegisterEvent("CGSServerActionShitHappens", "on_got_gs_ship_happens");
            RegisterEvent(ActionGsReconnect.ExpectedReply, "on_gs_reconnect");
            RegisterEvent(ActionGsClientPing.ExpectedReply, "on_got_gs_pong");
            RegisterEvent("CGSServerActionTickRateChanged", "on_got_gs_tickrate_changed");
            RegisterEvent("CGSServerActionGameFinishedFinally", "on_got_gs_will_close_session");
        }

        /// <summary>
        /// Game code requests sends through these events. DoUnsubscribeEvents must remove exactly
        /// the same pairs, or the handlers stay attached to the shared dispatcher.
        /// </summary>
        protected override void DoSubscribeEvents()
        {
            SpEventDispatcher.sharedInstance.Subscribe("on_need_gs_update_input_vector", OnNeedGsUpdateInputVector);
            SpEventDispatcher.sharedInstance.Subscribe("on_need_gs_update_input_buttons", OnNeedGsUpdateInputButtons);
            SpEventDispatcher.sharedInstance.Subscribe("on_need_gs_limit_tickrate", OnNeedGsLimitTickRate);
            SpEventDispatcher.sharedInstance.Subscribe("on_need_gs_forced_finish_game", OnNeedGsForcedFinishGame);

            SpEventDispatcher.sharedInstance.Subscribe("on_got_gs_start_game", OnGotGsStartGame);
        }

        protected override void DoUnsubscribeEvents()
        {
            SpEventDispatcher.sharedInstance.Unsubscribe("on_need_gs_update_input_vector", OnNeedGsUpdateInputVector);
            SpEventDispatcher.sharedInstance.Unsubscribe("on_need_gs_update_input_buttons", OnNeedGsUpdateInputButtons);
            SpEventDispatcher.sharedInstance.Unsubscribe("on_need_gs_limit_tickrate", OnNeedGsLimitTickRate);
            SpEventDispatcher.sharedInstance.Unsubscribe("on_need_gs_forced_finish_game", OnNeedGsForcedFinishGame);

            SpEventDispatcher.sharedInstance.Unsubscribe("on_got_gs_start_game", OnGotGsStartGame);
        }
        #endregion

        #region Querying server

        /// <summary>
        /// On a fresh start the action is turned into a string once, so the main connection and the
        /// UDP retry loop send identical text. On reconnect only the client guid is sent, and no
        /// UDP retry starts.
        /// </summary>
        protected override void DoStartSession(bool isReconnecting)
        {
            if (!isReconnecting)
            {
                SpAction action = new ActionGsStartGame(_roomGuid, _clientGuid, isUdpSupported, PsProfileManager.sharedInstance.currProfile.currCode);
                var actionString = action.ToString();
                SendDataString(actionString, false);

                TrySendUdpStartGame(actionString);
            }
            else
            {
                SendAction(new ActionGsReconnect(_clientGuid));
            }
        }

        /// <summary>
        /// The flag is cleared even when not connected, so the UDP loop exits after its current
        /// two-second wait. The finished-game action is sent only while connected.
        /// </summary>
        protected override void DoEndSession()
        {
            _isNeedUdpSendStartGame = false;
            if (isConnected)
            {
                SendAction(new ActionGsClientFinishedGame());
            }
        }
        #endregion

        /// <summary>
        /// Returns false when this method has consumed the package by raising an event, and true to
        /// leave it to standard handling. Packed byte prefixes are checked before text prefixes,
        /// and the first match wins. Example: a package starting with bytes 254 and 1 raises
        /// "on_got_ncap_update_viewport" and returns false, while a players-names reply matches
        /// nothing and returns true. Client status and leaderboard have only text prefixes.
        /// </summary>
        protected override bool IsNeedUseStandardMessageHandling(SpPackage package)
        {
            bool isNeedStandardHandling = true;
            if (IsPackageStartsWith(package, _updateGameZonePackedStartBytes))
            {
                isNeedStandardHandling = false;
                SpEventDispatcher.sharedInstance.Send("on_got_ncap_update_game_zone", 
                    "package", package);
            }
            else if (IsPackageStartsWith(package, _updateGameZoneModPackedStartBytes))
            {
                isNeedStandardHandling = false;
                SpEventDispatcher.sharedInstance.Send("on_got_ncap_update_game_zone_mod", 
                    "package", package);
            }
            else if (IsPackageStartsWith(package, _updateViewportPackedStartBytes))
            {
                isNeedStandardHandling = false;
                SpEventDispatcher.sharedInstance.Send("on_got_ncap_update_viewport", 
                    "package", package);
            }
            else if (IsPackageStartsWith(package, _updateGameZoneActionStartChars))
            {
                isNeedStandardHandling = false;
                SpEventDispatcher.sharedInstance.Send("on_got_ncap_update_game_zone",
                    "package", package);
            }
            else if (IsPackageStartsWith(package, _updateGameZoneModActionStartChars))
            {
                isNeedStandardHandling = false;
                SpEventDispatcher.sharedInstance.Send("on_got_ncap_update_game_zone_mod",
                    "package", package);
            }
            else if (IsPackageStartsWith(package, _updateViewportActionStartChars))
            {
                isNeedStandardHandling = false;
                SpEventDispatcher.sharedInstance.Send("on_got_ncap_update_viewport",
                    "package", package);
            }
            else if (IsPackageStartsWith(package, _updateClientStatusActionStartChars))
            {
                isNeedStandardHandling = false;
                SpEventDispatcher.sharedInstance.Send("on_got_ncap_update_client_status",
                    "package", package);
            }
            else if (IsPackageStartsWith(package, _updateLeaderboardActionStartChars))
            {
                isNeedStandardHandling = false;
                SpEventDispatcher.sharedInstance.Send("on_got_ncap_update_leaderboard",
                    "package", package);
            }
            return isNeedStandardHandling;
        }

        /// <summary>
        /// Listeners are told the connection is lost before the reconnect attempt starts.
        /// </summary>
        protected override void ProcessDisconnect()
        {
            SpEventDispatcher.sharedInstance.Send("on_lost_connection_with_gs", false);
            TryReconnect();
        }

        /// <summary>
        /// The base handling runs first, and only then is the reconnect failure announced.
        /// </summary>
        protected override void ProcessConnectionFailed()
        {
            base.ProcessConnectionFailed();

            SpEventDispatcher.sharedInstance.Send("on_gs_reconnect_failed", false);
        }

        /// <summary>
        /// Invariant culture keeps the decimal separator a period on every device locale, so 0.5 is
        /// written as "0.5" and never "0,5".
        /// </summary>
        protected override void DoSendPing(float pingVal)
        {
            _builderTemp.Length = 0;
            _builderTemp.Append(SEND_PING_MSG_START);
            _builderTemp.Append(pingVal.ToString(CultureInfo.InvariantCulture));
            _builderTemp.Append(MSG_END);
            SendDataString(_builderTemp.ToString(), false);
        }

        protected override void DoPause()
        {
            connection.Interrupt();
        }

        /// <summary>
        /// The connection is restored before the session restarts. DoStartSession(true) then sends
        /// a reconnect action by client guid instead of a new start-game request.
        /// </summary>
        protected override void DoUnpause()
        {
            connection.Restore();
            DoStartSession(true);
        }

        #region Send/Receive utils

        /// <summary>
        /// Does nothing when UDP is not supported. Each call creates a new host object, and the
        /// flag is set before the coroutine starts so the loop's first check passes.
        /// </summary>
        private void TrySendUdpStartGame(string startGameString)
        {
            if (isUdpSupported)
            {
                _coroutineObj = new GameObject("send_udp_start_game_coroutine_obj");
                _emptyMonoBehaviour = _coroutineObj.AddComponent<CoroutineStarter>();
                _isNeedUdpSendStartGame = true;
                _sendUdpStartCoroutine = _emptyMonoBehaviour.StartCoroutine(CoSendUdpStartGame(startGameString));
            }
        }

        /// <summary>
        /// Sends the string, then waits two seconds of real time (realtimeSinceStartup ignores time
        /// scale) while yielding each frame, and repeats while the flag holds. Example: if the
        /// reply arrives 3.1 s after start, sends happen at 0 s and 2 s, the check at 4 s fails,
        /// and the host object is destroyed.
        /// </summary>
        IEnumerator CoSendUdpStartGame(string startGameString)
        {
            while (_isNeedUdpSendStartGame)
            {
                TrySendUdpString(startGameString);

                float timeStart = Time.realtimeSinceStartup;
                float delay = 2f;
                while (Time.realtimeSinceStartup - timeStart < delay)
                {
                    yield return null;
                }
            }

            UnityEngine.Object.Destroy(_coroutineObj);
        }

        #endregion

        #region EventDispatcher events processing
        
        /// <summary>
        /// Movement components are multiplied by 250 and written with invariant culture, so x = 0.5
        /// is sent as "125" and y = -1 as "-250". The last applied tick number follows as an
        /// integer. The message goes over UDP when it is supported, and otherwise over the main
        /// connection.
        /// </summary>
        private void OnNeedGsUpdateInputVector(SpEventParam param)
        {
            StarCrushInputManager.InputUpdateParam inputParam = param.GetValue<StarCrushInputManager.InputUpdateParam>("input_param");
            SpDebug.Assert(inputParam != null, "cannot find action as event param");

            int lastAppliedTickNumber = param.GetValue<int>("last_applied_tick_number");

            _builderTemp.Length = 0;
            _builderTemp.Append(SEND_INPUT_VECTOR_START);
            _builderTemp.Append(SEND_INPUT_BEFORE_MOVE_VECT_X);
            _builderTemp.Append((inputParam.movementVector.x * 250).ToString(CultureInfo.InvariantCulture));
            _builderTemp.Append(SEND_INPUT_BEFORE_MOVE_VECT_Y);
            _builderTemp.Append((inputParam.movementVector.y * 250).ToString(CultureInfo.InvariantCulture));
            _builderTemp.Append(SEND_INPUT_BEFORE_TICK_NUMBER);
            _builderTemp.Append(lastAppliedTickNumber);
            _builderTemp.Append(MSG_END);

            if (isUdpSupported)
            {
                TrySendUdpString(_builderTemp.ToString());
            }
            else
            {
                SendDataString(_builderTemp.ToString(), false);
            }
        }

        /// <summary>
        /// Button states always go over the main connection, never UDP. StringBuilder.Append(bool)
        /// writes "True" or "False". The attribute order is fixed by the fragment sequence, and
        /// each fragment closes the previous value.
        /// </summary>
        private void OnNeedGsUpdateInputButtons(SpEventParam param)
        {
            StarCrushInputManager.InputUpdateParam inputParam = param.GetValue<StarCrushInputManager.InputUpdateParam>("input_param");
            SpDebug.Assert(inputParam != null, "cannot find action as event param");

            _builderTemp.Length = 0;
            _builderTemp.Append(SEND_INPUT_BUTTONS_START);
            _builderTemp.Append(SEND_INPUT_BEFORE_FIRE_BTN_PRESSED);
            _builderTemp.Append(inputParam.fire);
            _builderTemp.Append(SEND_INPUT_BEFORE_ATTACK_BTN_PRESSED);
            _builderTemp.Append(inputParam.attack);
            _builderTemp.Append(SEND_INPUT_BEFORE_CHEAT_MASS_BTN_PRESSED);
            _builderTemp.Append(inputParam.cheatMass);
            _builderTemp.Append(SEND_INPUT_BEFORE_ANY_BOOST_BTN_PRESSED);
            _builderTemp.Append(inputParam.anyBoost);
            _builderTemp.Append(SEND_INPUT_BEFORE_CHEAT_MASS_DOWN_BTN_PRESSED);
            _builderTemp.Append(inputParam.cheatMassDown);
            _builderTemp.Append(SEND_INPUT_BEFORE_CHEAT_SELF_KILL_BTN_PRESSED);
            _builderTemp.Append(inputParam.cheatSelfKill);
            _builderTemp.Append(SEND_INPUT_BEFORE_CHEAT_RESET_COOLDOWN_BTN_PRESSED);
            _builderTemp.Append(inputParam.cheatResetCooldown);
            _builderTemp.Append(MSG_END);
            SendDataString(_builderTemp.ToString(), false);
        }
        
        /// <summary>
        /// Forwards the tick rate requested by game code as a limit request to the server.
        /// </summary>
        private void OnNeedGsLimitTickRate(SpEventParam param)
        {
            int tickRate = param.GetValue<int>("tick_rate_to_request");
            SendAction(new ActionGsRequestLimitTickrate(tickRate));
        }

        /// <summary>
        /// Stops the UDP start-game retries once the server has confirmed the start.
        /// </summary>
        private void OnGotGsStartGame(SpEventParam param)
        {
            _isNeedUdpSendStartGame = false;
        }

        private void OnNeedGsForcedFinishGame(SpEventParam param)
        {
            SendAction(new ActionGsForcedFinishGame());
        }
        #endregion
    }
}
