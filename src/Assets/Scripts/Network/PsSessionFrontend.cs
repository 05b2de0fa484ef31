/*
 * Drives the frontend session. The constructor reads the host, domain, port and log URL from the
 * start-game manager, selects CRC-32C, and creates the frontend communicator. After start it waits
 * once for the server-info reply, then logs in for the Login start type. Login and profile
 * creation each send a request event and subscribe to the matching reply. That reply handler
 * unsubscribes itself and republishes the result, together with the session guid after a
 * successful login. Server notices about session end, planned shutdown and reconnect results
 * become app events or an error message.
 */
using UnityEngine;

using Belvatix;
using Belvatix.Global;
using Belvatix.Debug;
using Belvatix.Network;

namespace ValbeZo
{
    class PsSessionFrontend : SpSession
    {
        #region StartSessionType enum

        public enum StartSessionType
        {
            CreateProfile,
            Login,  

            None
        }

        #endregion

        private readonly string _deviceGuid;
        private readonly string _guidType;
        private string _clientSessionGuid;
        /// <summary>
        /// Replaced by the constructor argument, so None remains only when the caller passes it.
        /// </summary>
        private readonly StartSessionType _startSessionType = StartSessionType.None;

        public PsSessionFrontend(string deviceGuid, string guidType, StartSessionType startSessionType)
        {
            string host = PsStartGameManager.sharedInstance.curServerHostIp;
            string hostDomain = PsStartGameManager.sharedInstance.curServerHostDomain;
            int port = PsStartGameManager.sharedInstance.curServerPort;
            SpLogger.sharedInstance.SetSendLogsUrl(PsStartGameManager.sharedInstance.curSendLogUrl);

            // Runs before the communicator is created, so the CRC type is already set when the
            // communicator is built.
            SetupProtocolSpecifics();

            _startSessionType = startSessionType;
            _deviceGuid = deviceGuid;
            _guidType = guidType;

            _communicator = new PsScFrontend(host, hostDomain, port);
        }

        /// <summary>
        /// Filled by OnGotFeLogin: the server's session guid on success, and an empty string on any
        /// other result.
        /// </summary>
        public string clientSessionGuid { get { return _clientSessionGuid; } set { _clientSessionGuid = value; } }

        public string clientGuid { get { return _deviceGuid; } }

        /// <summary>
        /// Only the server-info reply is awaited here. Its handler unsubscribes itself, so login
        /// starts once per subscription.
        /// </summary>
        protected override void DoStart()
        {
            SpEventDispatcher.sharedInstance.Subscribe("on_got_fe_request_server_info", OnGotFeServerInfo);
        }

        protected override void SubscribeServerEvents()
        {
            SpEventDispatcher.sharedInstance.Subscribe("on_got_fe_server_event_session_ended", OnGotFeServerEventSessionEnded);
            SpEventDispatcher.sharedInstance.Subscribe("on_got_fe_server_event_server_will_shutdown", OnGotFeServerWillShutdown);
            SpEventDispatcher.sharedInstance.Subscribe("on_got_fe_reconnect_result", OnGotFeReconnect);
        }

        protected override void UnsubscribeServerEvents()
        {
            SpEventDispatcher.sharedInstance.Unsubscribe("on_got_fe_server_event_session_ended", OnGotFeServerEventSessionEnded);
            SpEventDispatcher.sharedInstance.Unsubscribe("on_got_fe_server_event_server_will_shutdown", OnGotFeServerWillShutdown);
            SpEventDispatcher.sharedInstance.Unsubscribe("on_got_fe_reconnect_result", OnGotFeReconnect);

        }

        /// <summary>
        /// The device guid travels as the "login" field and the guid type as the "password" field.
        /// Each call adds one reply subscription, which OnGotFeLogin removes when the reply
        /// arrives.
        /// </summary>
        public void Login(string deviceGuid, string guidType)
        {
            SpEventDispatcher.sharedInstance.Send("on_need_fe_try_login", "login", deviceGuid, "password", guidType);
            SpEventDispatcher.sharedInstance.Subscribe("on_get_fe_login", OnGotFeLogin);
        }

        /// <summary>
        /// Same pattern as Login, with the new player name added. OnGotFeCreateProfile removes the
        /// subscription.
        /// </summary>
        public void CreateProfile(string name, string deviceGuid, string guidType) 
        {
            SpEventDispatcher.sharedInstance.Send("on_need_fe_create_profile", "login", deviceGuid, "password", guidType, "new_player_name", name);
            SpEventDispatcher.sharedInstance.Subscribe("on_get_fe_create_profile", OnGotFeCreateProfile);
        }

        #region Setup protocol specifics

        private void SetupProtocolSpecifics()
        {
            string protocol = PsStartGameManager.sharedInstance.curServerProtocolVersion;
            SpCrc32.SetCrcType(SpCrc32.CrcType.Crc32c);
        }

        #endregion

        #region Frontend events processing

        private void OnGotFeServerInfo(SpEventParam param)
        {
            SpEventDispatcher.sharedInstance.Unsubscribe("on_got_fe_request_server_info", OnGotFeServerInfo);

            SpAction reply = param.GetValue<SpAction>("reply");

            // Only the Login start type starts a request here; any other value hits the assert.
            switch (_startSessionType)
            {
                case StartSessionType.Login:
                    Login(_deviceGuid, _guidType);
                    break;

                default:
                    SpDebug.Assert(false, "unhandled start session type - " + _startSessionType);
                    break;
            }
        }
        
        private void OnGotFeLogin(SpEventParam param)
        {
            SpEventDispatcher.sharedInstance.Unsubscribe("on_get_fe_login", OnGotFeLogin);

            SpAction reply = param.GetValue<SpAction>("reply");
            // The integer result code is cast to AuthResult, and sSessionGuid is read only when
            // the result is Success.
            AuthResult result = (AuthResult)reply.data.Get<int>("iResult");
            _clientSessionGuid = (result == AuthResult.Success) ? reply.data.Get<string>("sSessionGuid") : string.Empty;
        
            SpEventDispatcher.sharedInstance.Send("on_auth_result", "auth_result", result, "guid", _clientSessionGuid);
        }

        private void OnGotFeCreateProfile(SpEventParam param)
        {
            SpEventDispatcher.sharedInstance.Unsubscribe("on_get_fe_create_profile", OnGotFeCreateProfile);

            SpAction reply = param.GetValue<SpAction>("reply");
            CreateProfileResult result = (CreateProfileResult)reply.data.Get<int>("iResult");
            
            SpEventDispatcher.sharedInstance.Send("on_create_profile_result", "create_profile_result", result);
        }

        #endregion

        #region Server events processing

        /// <summary>
        /// A session ended by the server becomes a request to end the frontend session.
        /// </summary>
        private void OnGotFeServerEventSessionEnded(SpEventParam param)
        {
            SpEventDispatcher.sharedInstance.Send("on_need_end_session_frontend", false);
        }

        private void OnGotFeServerWillShutdown(SpEventParam param)
        {
            SpAction action = param.GetValue<SpAction>("reply");
            // Splits the timeout seconds into hours, minutes and seconds. Example: 3725 gives min
            // 62 and sec 5, then hours 1 and min 2, so the message shows 1 hour, 2 minutes and 5
            // seconds before a newline and the second localized part.
            int sec = action.data.Get<int>("iTimeout");
            int min = sec / 60;
            sec = sec % 60;
            int hours = min / 60;
            min = min % 60;

            string msg = PsLocalization.sharedInstance["server_shutdown_msg_part1"] + " " + hours + " " + PsLocalization.sharedInstance["main_menu_vip_timer_hours"]
                + " " + min + " " + PsLocalization.sharedInstance["main_menu_vip_timer_minits"] + " " + sec + " \n "
                + PsLocalization.sharedInstance["server_shutdown_msg_part2"];
            PsErrorHandler.sharedInstance.ShowErrorMessage(msg);
        }

        /// <summary>
        /// Only a failed reconnect raises an event; a successful one is silent.
        /// </summary>
        private void OnGotFeReconnect(SpEventParam param)
        {
            SpAction action = param.GetValue<SpAction>("reply");
            bool isSuccess = action.data.Get<bool>("bSuccess");
            if (!isSuccess)
            {
                SpEventDispatcher.sharedInstance.Send("on_connection_failed", false);
            }
        }

        #endregion
    }
}
