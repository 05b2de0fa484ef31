/*
 * Owns at most one frontend session and one game-room session at a time, and ticks each existing
 * one from DoUpdate. Stopping a session ends it and drops the reference. Disconnecting keeps the
 * object, so frontend and gameRoom still return it. Pause and Unpause forward to the sessions. An
 * on_need_end_session_frontend notification opens a localized error dialog through PsErrorHandler.
 */
using Belvatix.Debug;
using Belvatix.Global;
using UnityEngine;

namespace ValbeZo {
    internal class PsSessionController : SpScriptGlob<PsSessionController> {
        PsSessionFrontend _sessionFrontend;
        PsSessionGameRoom _sessionGameRoom;

        float _pauseTime;
        bool _isPaused;

        public PsSessionController() {
        }

        protected override void DoPostLoad() {
            SpEventDispatcher.sharedInstance.Subscribe("on_need_end_session_frontend", OnNeedEndSessionFrontend);
        }

        protected override void DoUpdate() {
            // Either session may be absent, so each is ticked only when it exists.
            if (_sessionFrontend != null) {
                _sessionFrontend.Update();
            }

            if (_sessionGameRoom != null) {
                _sessionGameRoom.Update();
            }
        }

        #region 'public' methods

        public PsSessionFrontend frontend { get { return _sessionFrontend; } }
        public PsSessionGameRoom gameRoom { get { return _sessionGameRoom; } }

        public void StartSessionFrontend(string deviceGuid, string guidType, PsSessionFrontend.StartSessionType startSessionType) {
            // The new instance replaces whatever the field held and is started at once.
            _sessionFrontend = new PsSessionFrontend(deviceGuid, guidType, startSessionType);
            _sessionFrontend.Start();
        }

        public void CreateSessionGameRoom() {
            // The game room is only created here; nothing starts it.
            _sessionGameRoom = new PsSessionGameRoom();
        }

        public void TryStopSession(SessionType t) {
            // A session that exists but is not connected is left in place, and the reference is
            // not cleared.
            if (IsConnectedSession(t)) {
                StopSession(t);
            }
        }

        public void StopSession(SessionType t) {
            switch (t) {
                case SessionType.Frontend: StopSessionFrontend(); break;
                case SessionType.GameRoom: StopSessionGameRoom(); break;
                default: SpDebug.Assert(false, "unhandled session type - " + t); break;
            }
        }

        public void DisconnectAll() {
            // Disconnects the game room first and then the frontend; missing sessions are skipped.
            DisconnectSessionGameRoom();
            DisconnectSessionFrontend();
        }

        public void DisconectSession(SessionType t) {
            switch (t) {
                case SessionType.Frontend: DisconnectSessionFrontend(); break;
                case SessionType.GameRoom: DisconnectSessionGameRoom(); break;
                default: SpDebug.Assert(false, "unhandled session type - " + t); break;
            }
        }

        public bool IsConnectedSession(SessionType t) {
            bool res = false;
            switch (t) {
                // A missing session counts as not connected.
                case SessionType.Frontend: if (_sessionFrontend != null) res = _sessionFrontend.isConnected; break;
                case SessionType.GameRoom: if (_sessionGameRoom != null) res = _sessionGameRoom.isConnected; break;
                default: SpDebug.Assert(false, "unhandled session type - " + t); break;
            }

            return res;
        }

        /// <summary>
        /// Requires an existing frontend, which is dereferenced unconditionally. The game room is
        /// paused only while it is connected.
        /// </summary>
        public void Pause() {
            _isPaused = true;
            _pauseTime = Time.realtimeSinceStartup;

            _sessionFrontend.Pause();

            if (_sessionGameRoom != null && _sessionGameRoom.isConnected) {
                _sessionGameRoom.Pause();
            }
        }

        public void Unpause() {
            // Ignores Unpause calls that have no matching Pause.
            if (!_isPaused) {
                return;
            }

            _isPaused = false;
            float timeDelta = Time.realtimeSinceStartup - _pauseTime;

            _sessionFrontend.Unpause();

            // Resumes any existing game room, even one that was not paused because it was
            // disconnected.
            if (_sessionGameRoom != null) {
                _sessionGameRoom.Unpause();
            }
        }
        #endregion

        #region 'private' methods
        void StopSessionFrontend() {
            if (_sessionFrontend != null) {
                _sessionFrontend.End();
                _sessionFrontend = null;
            }
        }

        void DisconnectSessionFrontend() {
            if (_sessionFrontend != null) {
                _sessionFrontend.Disconnect();
            }
        }

        void StopSessionGameRoom() {
            if (_sessionGameRoom != null) {
                _sessionGameRoom.End();
                _sessionGameRoom = null;
            }
        }

        void DisconnectSessionGameRoom() {
            if (_sessionGameRoom != null) {
                _sessionGameRoom.Disconnect();
            }
        }

        void OnNeedEndSessionFrontend(SpEventParam param) {
            var message = PsLocalization.sharedInstance["error_login_from_another_place"];
            // Passing false keeps this localized text even in RC builds, and the default
            // restart-on-OK stays on.
            PsErrorHandler.sharedInstance.ShowErrorMessage(message, false);
        }

        #endregion

        #region 'related types' definitions

        public enum SessionType {
            Frontend,
            GameRoom,
        }

        #endregion
    }
}
