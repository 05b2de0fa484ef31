/*
 * Watches for player input and resets the game after a long idle period. BeginHandleClientActivity
 * starts a real-time countdown coroutine. While handling is on, each key or button press restarts
 * it and broadcasts on_client_activity. When the threshold passes without input, all sessions are
 * disconnected and a localized message box is shown whose callback reloads the game.
 */
using Belvatix.Global;
using System.Collections;
using UnityEngine;

namespace ValbeZo {
    internal class PsClientActivityHandler : SpScriptGlob<PsClientActivityHandler> {
        [SerializeField] float _inactivityTimeThreshold = 180;
        [SerializeField] float _inactivityCheckPeriod = 1;
        [SerializeField] float _inactivitySoundFadeOutTime = 1;

        float _inactivityTime;
        bool _isNeedHandleActivity;
        float _lastInteractionTimestamp;

        public PsClientActivityHandler() {
        }

        #region 'public' methods

        public float inactivityThreshold { get { return _inactivityTimeThreshold; } }

        public void BeginHandleClientActivity() {
            // Guard so that repeated calls do not restart a countdown that is already running.
            if (_isNeedHandleActivity == false) {
                _isNeedHandleActivity = true;

                BeginCheckInactivityTime();
            }
        }

        public void StopHandleClientActivity() {
            _isNeedHandleActivity = false;

            // StopAllCoroutines stops every coroutine on this component, not just the countdown.
            StopAllCoroutines();
        }

        #endregion

        #region 'internal' methods

        protected override void DoUpdate() {
            if (_isNeedHandleActivity && Input.anyKeyDown) {
                BeginCheckInactivityTime();

                SpEventDispatcher.sharedInstance.Send("on_client_activity", false);
            }
        }

        #endregion

        void BeginCheckInactivityTime() {
            // Stops the previous countdown so that only one counter runs at a time.
            StopAllCoroutines();

            // Real time since startup is used, so the countdown is unaffected by Time.timeScale.
            _lastInteractionTimestamp = Time.realtimeSinceStartup;
            StartCoroutine(CoInactivityTimeCounter());
        }

        IEnumerator CoInactivityTimeCounter() {
            // Polls once per check period. Example: with threshold 180 and period 1, the loop
            // exits on the first check that falls at or after 180 seconds since the last input.
            while (Time.realtimeSinceStartup - _lastInteractionTimestamp < _inactivityTimeThreshold) {
                yield return new WaitForSeconds(_inactivityCheckPeriod);
            }

            // Runs once per countdown. Handling stays on, so a later key press starts a new
            // countdown.
            OnClientInactivityThresholdPassed();
        }

        void OnClientInactivityThresholdPassed() {
            PsSessionController.sharedInstance.DisconnectAll();

            var title = PsLocalization.sharedInstance["inaction_window_title"];
            var message = PsLocalization.sharedInstance["inaction_message"];
            PsUiController.sharedInstance.ShowMessagebox(title, message, RestartGame);
        }

        void RestartGame() {
            PsStartGameManager.sharedInstance.ReloadGame();
        }
    }
}
