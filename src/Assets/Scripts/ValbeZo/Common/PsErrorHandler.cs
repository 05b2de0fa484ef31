/*
 * Shows one error dialog at a time. _wasShownError blocks further dialogs until an
 * on_need_begin_handle_error notification clears it. Errors arrive through ShowErrorMessage and
 * through dispatcher notifications for common errors, server errors and failed connections.
 * CreateErrorDialogMessage disconnects every session and, in RC builds, replaces the text with a
 * localized default. It then broadcasts on_show_error_msg and shows a message box whose OK action
 * opens the store page, reloads the game, or does nothing.
 */
using Belvatix.Global;
using Belvatix.Platform;
using System;
using UnityEngine;

namespace ValbeZo {
    internal class PsErrorHandler : SpScriptGlob<PsErrorHandler> {
        bool _wasShownError;

        public PsErrorHandler() {
        }

        #region 'public' methods

        public void ShowErrorMessage(string message, bool isNeedUseDefaultErrorMsg = true, bool isNeedRestartOnOk = true, bool isNeedShowMarket = false) {
            TryCreateErrorDialogMessage(message, isNeedUseDefaultErrorMsg, isNeedRestartOnOk, isNeedShowMarket);
        }

        #endregion

        #region 'internal' methods

        protected override void DoPostLoad() {
            SpEventDispatcher.sharedInstance.Subscribe("on_common_error", OnCommonError);
            SpEventDispatcher.sharedInstance.Subscribe("on_server_error", OnGotServerError);
            SpEventDispatcher.sharedInstance.Subscribe("on_need_begin_handle_error", OnBeginHandleError);
            SpEventDispatcher.sharedInstance.Subscribe("on_connection_failed", OnConnectionFailed);
        }

        #endregion

        /// <summary>
        /// Only exceptions, errors and asserts open a dialog, using the default flags; warnings and
        /// plain logs are ignored.
        /// </summary>
        void LogHandler(string logString, string stackTrace, LogType type) {
            bool isNeedHandleError = type == LogType.Exception || type == LogType.Error || type == LogType.Assert;

            if (isNeedHandleError) {
                TryCreateErrorDialogMessage(logString);
            }
        }

        void TryCreateErrorDialogMessage(string message, bool isNeedUseDefaultErrorMsg = true, bool isNeedRestartOnOk = true, bool isNeedShowMarket = false) {
            if (_wasShownError == false) {
                CreateErrorDialogMessage(message, isNeedUseDefaultErrorMsg, isNeedRestartOnOk, isNeedShowMarket);
            }
        }

        void CreateErrorDialogMessage(string message, bool isNeedUseDefaultErrorMsg, bool isNeedRestartOnOk, bool isNeedShowMarket) {
            PsSessionController.sharedInstance.DisconnectAll();
            var title = PsLocalization.sharedInstance["error_title"];
            var finalMessage = message;

            // The raw message is hidden only in RC builds, and only when the caller allows it.
            // PsSessionController passes false here, so its login-elsewhere text shows even in RC.
            bool useDefaultErrorMsg = SpPlatformManager.sharedInstance.isRCVersion && isNeedUseDefaultErrorMsg == true;
            if (useDefaultErrorMsg) {
                title = PsLocalization.sharedInstance["error_title"];
                finalMessage = PsLocalization.sharedInstance["error_message"];
            }

            // Listeners receive the text that will actually be shown, after any RC replacement,
            // together with the id of the current top screen.
            SpEventDispatcher.sharedInstance.Send("on_show_error_msg", "screen_id", PsUiController.sharedInstance.topScreenId, "error_msg", finalMessage);

            // Opening the market takes precedence over restarting. When both flags are false, the
            // message box gets a null action.
            Action action = null;
            if (isNeedShowMarket) {
                action = ShowMarket;
            }
            else if (isNeedRestartOnOk) {
                action = RestartGame;
            }

            PsUiController.sharedInstance.ShowMessagebox(title, finalMessage, action);
            // Set only after the box is shown; it keeps later errors from stacking dialogs until
            // it is cleared.
            _wasShownError = true;
        }

        void RestartGame() {
            PsStartGameManager.sharedInstance.ReloadGame();
        }

        void ShowMarket() {
            // Opens the store page through the platform manager.
            SpPlatformManager.sharedInstance.OpenUrl("https://play.google.com/store/apps/details?id=com.example.game");
        }

        void OnBeginHandleError(SpEventParam param) {
            _wasShownError = false;
        }

        /// <summary>
        /// Shows its dialog directly rather than through CreateErrorDialogMessage, so no sessions
        /// are disconnected and no on_show_error_msg is broadcast; it still sets the flag that
        /// blocks other dialogs.
        /// </summary>
        void OnConnectionFailed(SpEventParam param) {
            if (_wasShownError == false) {
                _wasShownError = true;
                PsUiController.sharedInstance.ShowMessagebox(PsLocalization.sharedInstance["no_internet_connection_title"], PsLocalization.sharedInstance["no_internet_connection_message"], RestartGame);
            }
        }

        void OnGotServerError(SpEventParam param) {
            // The server reply carries the failed action name and a message in its data, and both
            // go into one text.
            var reply = param.GetValue<Belvatix.Network.SpAction>("reply");
            string actionName = reply.data.Get<string>("sActionName");
            string message = reply.data.Get<string>("sMessage");
            var errormessage = string.Format("Action failed: {0}. \n Message: {1}", actionName, message);
            TryCreateErrorDialogMessage(errormessage, true, true);
        }

        void OnCommonError(SpEventParam param) {
            var message = param.GetValue<string>("common_error_message");
            TryCreateErrorDialogMessage(message, true, true);
        }
    }
}
