/*
 * Runs the game-server side of one battle. Init builds the communicator from the front-end's
 * client guid, the subscriptions route server events to the handlers, and the start-game event
 * fills the board and starts pinging. Each ping stores its send time in _pingSentTime; DoUpdate
 * sends the next one once pingInterval has passed, and each pong yields the round trip, sent on as
 * "on_ping_val_got". DoEnd stops the ping reporter only if a battle started, and a will-close
 * event ends the session through the session controller.
 */
using UnityEngine;

using Belvatix;
using Belvatix.Global;
using Belvatix.Network;

namespace ValbeZo
{
    /// <summary>The session with the game server of one battle.</summary>
    class PsSessionGameRoom : SpSession
    {
        private float _pingSentTime = -1f;   // when the last ping went; below 0 while no battle has started

        /// <summary>Makes the communicator for the game server the front-end gave.</summary>
        public void Init(string hostIp, string hostDomain, int port, string roomGuid, bool isNeedUdpSupport)
        {
            // Needs the front-end session to exist first.
            string clientGuid = PsSessionController.sharedInstance.frontend.clientSessionGuid;
            _communicator = new PsScGameRoom(hostIp, hostDomain, port, roomGuid, clientGuid, isNeedUdpSupport);
        }

        protected override void SubscribeServerEvents()
        {
            SpEventDispatcher.sharedInstance.Subscribe("on_got_gs_start_game", OnGotGsStartGame);
            SpEventDispatcher.sharedInstance.Subscribe("on_got_gs_pong", OnGotGsPong);
            SpEventDispatcher.sharedInstance.Subscribe("on_gs_reconnect", OnGsReconnect);
            SpEventDispatcher.sharedInstance.Subscribe("on_got_gs_will_close_session", OnGotGsWillCloseSession);
            SpEventDispatcher.sharedInstance.Subscribe("on_got_gs_ship_happens", OnGotGsShitHappens);
        }

        protected override void UnsubscribeServerEvents()
        {
            // Mirrors SubscribeServerEvents name for name and handler for handler, so no handler
            // stays registered after the session ends.
            SpEventDispatcher.sharedInstance.Unsubscribe("on_got_gs_start_game", OnGotGsStartGame);
            SpEventDispatcher.sharedInstance.Unsubscribe("on_got_gs_pong", OnGotGsPong);
            SpEventDispatcher.sharedInstance.Unsubscribe("on_gs_reconnect", OnGsReconnect);
            SpEventDispatcher.sharedInstance.Unsubscribe("on_got_gs_will_close_session", OnGotGsWillCloseSession);
            SpEventDispatcher.sharedInstance.Unsubscribe("on_got_gs_ship_happens", OnGotGsShitHappens);
        }

        protected override void DoUpdate()
        {
            // No ping goes out before a battle starts or while disconnected; after that one goes
            // each pingInterval, measured from the last send.
            if (_pingSentTime >= 0f && isConnected
                && Time.realtimeSinceStartup - _pingSentTime >= PsGamePingReporter.sharedInstance.pingInterval)
            {
                SendPing();
            }
        }

        private void SendPing()
        {
            _pingSentTime = Time.realtimeSinceStartup;
            // The send time goes to the server, and the pong echoes it back.
            _communicator.SendPing(_pingSentTime);
        }

        protected override void DoEnd()
        {
            // Stops the reporter only if a battle started, then blocks pinging until the next
            // start.
            if (_pingSentTime >= 0f)
            {
                PsGamePingReporter.sharedInstance.StopHandle();
                _pingSentTime = -1f;
            }
        }

        private void OnGotGsStartGame(SpEventParam param)
        {
            SpDataModel data = param.GetValue<SpAction>("reply").data;
            PsScreenStarCrushGameBoard board = Object.FindObjectOfType<PsScreenStarCrushGameBoard>();
            board.gameField.InitialGameFieldCreation(data);
            // A missing iMatchDuration is passed as -1.
            board.Init(data["LeaderQuestData"], data.Contains("iMatchDuration") ? data.Get<int>("iMatchDuration") : -1);

            PsGamePingReporter.sharedInstance.BeginHandle();
            // The first ping goes at once, and its send time enables the periodic pings in
            // DoUpdate.
            SendPing();
        }

        private void OnGotGsShitHappens(SpEventParam param)
        {
            SpDataModel data = param.GetValue<SpAction>("reply").data;
            Object.FindObjectOfType<PsScreenStarCrushGameBoard>().ProcessShitHappens(data);
        }

        private void OnGotGsPong(SpEventParam param)
        {
            float ping = Time.realtimeSinceStartup - param.GetValue<SpAction>("reply").data.Get<float>("fPing");   // the pong echoes its ping's send time
            // E.g. a ping sent at 12.00 s and a pong at 12.08 s give 0.08 s.
            SpEventDispatcher.sharedInstance.Send("on_ping_val_got", "ping_val", ping);
        }

        private void OnGsReconnect(SpEventParam param)
        {
            SpDataModel data = param.GetValue<SpAction>("reply").data;
            // bGameFinished chooses which of the two events is sent.
            if (data.Get<bool>("bGameFinished"))
            {
                SpEventDispatcher.sharedInstance.Send("on_gs_reconnect_game_finished", false);
            }
            else
            {
                SpEventDispatcher.sharedInstance.Send("on_gs_reconnect_game_continue", false);
            }
        }

        private void OnGotGsWillCloseSession(SpEventParam param)
        {
            PsSessionController.sharedInstance.StopSession(PsSessionController.SessionType.GameRoom);
        }
    }
}
