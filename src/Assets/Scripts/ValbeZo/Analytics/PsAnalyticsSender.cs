/*
 * Counts analytics events raised by dispatcher notifications for first app launch, the first
 * main-menu show and opening the coin shop, and keeps them under a per-run cap. Each notification
 * handler goes through TrySendEvent, which lets the call reach SendEvent only while tracking is
 * switched on and fewer than 500 events have been counted. SendEvent and TrackScreen share
 * _eventsSentCount, so screen tracks and events draw on the same budget. DoLoad resets the counter
 * and DoPostLoad registers the handlers.
 */
using Belvatix.Debug;
using Belvatix.Global;
using System;
using UnityEngine;

namespace ValbeZo {
    internal class PsAnalyticsSender : SpScriptGlob<PsAnalyticsSender> {
        //strings
        const string CATEGORY_GAMEPLAY = "Gameplay";
        const string CATEGORY_TECH = "Tech";
        const string CATEGORY_TUTORIAL = "Tutorial";
        const string CATEGORY_SHOP = "Shop";
        const string CATEGORY_SOCIAL = "Social";
        const string CATEGORY_FEATURE = "Feature";
        const string CATEGORY_PLAY = "Play";
        const string CATEGORY_EARNING = "Earning";
        const string CATEGORY_PAYMENT_FORMAT = "Payment_{0}";
        const string CATEGORY_FINISH_GAME = "FinishGame";
        const string CATEGORY_ABILITY = "Ability";
        const string ACTION_START = "Start";
        const string ACTION_INIT = "Init";
        const string ACTION_FINISH = "Finish";
        const string ACTION_COINS = "Coins";
        const string ACTION_RETURN = "Return";
        const string ACTION_ADD = "Add";
        const string ACTION_REFER = "Refer";
        const string ACTION_RATE = "Rate";
        const string ACTION_SUPPORT = "Support";
        const string ACTION_LOGIN = "Login";
        const string ACTION_REJECT = "Reject";
        const string ACTION_NEW_FISH = "NewFish";
        const string ACTION_ITEM_COINS_BUY = "ItemCoinsBuy";
        const string ACTION_TUTORIAL = "Tutorial";
        const string ACTION_GAME = "Game";
        const string LABEL_GAME = "game";
        const string LABEL_MAIN_TUTORIAL = "MainTutorial";
        const string LABEL_SKIP = "Skip";
        const string LABEL_LEAVE = "Leave";

        const string CD_VIP_LEVEL = "dimension3";
        const string CD_PLAYER_ELEMENT = "dimension1";
        const string CD_PLATFORM = "dimension4";
        /// <summary>
        /// PlayerPrefs key read by OnAppLaunch; a missing key reads as 0, and 0 is what marks the
        /// launch as the first one.
        /// </summary>
        const string PP_KEY_IS_FIRST_LAUNCH = "is_first_launch";

        /// <summary>
        /// Shared budget for SendEvent and TrackScreen; once _eventsSentCount reaches 500, both
        /// gates refuse further sends for the rest of the run.
        /// </summary>
        const int MAX_EVENTS_SENT_COUNT = 500;

        /// <summary>
        /// When false, TrySendEvent and TryTrackScreen refuse every call regardless of the counter.
        /// </summary>
        [SerializeField] bool _isNeedTrackEvents;
        [SerializeField] int _maxBtnClickEventsCount = 100;

        int _sentBtnClickEventsCount;
        int _eventsSentCount;
        bool _isLimitExeededEventSent;
        /// <summary>
        /// Makes the Tech/Init event fire only for the first MainMenu show of the run.
        /// </summary>
        bool _isMainMenuAlreayShown;

        public PsAnalyticsSender() {
        }

        protected override void DoLoad() {
            _eventsSentCount = 0;
        }

        protected override void DoPostLoad() {
            SpEventDispatcher.sharedInstance.Subscribe("on_show_screen", OnShowScreen);
            SpEventDispatcher.sharedInstance.Subscribe("on_show_shop_type", OnShowScreenShopType);
            SpEventDispatcher.sharedInstance.Subscribe("on_app_launch", OnAppLaunch);
        }

        public void StartSession() {
        }

        void OnAppLaunch(SpEventParam param) {
            // GetInt falls back to 0 when the key was never stored, so any stored nonzero value
            // marks a repeat launch.
            bool isFirstLaunch = PlayerPrefs.GetInt(PP_KEY_IS_FIRST_LAUNCH, 0) == 0;
            if (isFirstLaunch) {
                TrySendEvent(CATEGORY_GAMEPLAY, ACTION_START, LABEL_GAME, 1);
            }
        }

        void OnShowScreen(SpEventParam param) {
            string screenId = param.GetValue<string>("screen_id");
            // Expects screen_id to be present and non-null, because Equals is called on it.
            bool isMainMenu = screenId.Equals("MainMenu") && _isMainMenuAlreayShown == false;
            if (isMainMenu) {
                _isMainMenuAlreayShown = true;
                TrySendEvent(CATEGORY_TECH, ACTION_INIT, LABEL_GAME, 0);
            }
        }

        void OnShowScreenShopType(SpEventParam param) {
            ResourceType shopType = param.GetValue<ResourceType>("shopType");
            // Only the coin shop is counted; other resource shop types send nothing.
            if (shopType == ResourceType.COIN_ID) {
                TrySendEvent(CATEGORY_SHOP, ACTION_COINS, string.Empty, 1);
            }
        }

        void OnBtnClick(SpEventParam param) {
        }

        void SetCustomDimension(string dimensionName, string value) {
            LogMessage("no send message implementation for current platform - " + Application.platform);
        }

        /// <summary>
        /// Returns true only when the event was passed to SendEvent. Example: with tracking on and
        /// 499 events counted, the call sends and the counter becomes 500; the next call is refused
        /// and goes to TrySendLimitExeededEvent.
        /// </summary>
        bool TrySendEvent(string category, string action, string label, int value) {
            bool isSendIngored = _eventsSentCount >= MAX_EVENTS_SENT_COUNT || _isNeedTrackEvents == false;

            if (isSendIngored == false) {
                SendEvent(category, action, label, value);
            }
            else {
                TrySendLimitExeededEvent();
            }

            return isSendIngored == false;
        }

        /// <summary>
        /// Asserts the same two conditions TrySendEvent already checked, so direct calls that
        /// bypass the gate are flagged; its only state change is the counter increment.
        /// </summary>
        void SendEvent(string category, string action, string label, int value) {
            SpDebug.Assert(_eventsSentCount < MAX_EVENTS_SENT_COUNT, "attempt to send event when limit was exceeded (" + MAX_EVENTS_SENT_COUNT + " max)");
            SpDebug.Assert(_isNeedTrackEvents, "attempt to send event when _isNeedTrackEvents is false");

            _eventsSentCount++;
        }

        /// <summary>
        /// Uses the same gate as TrySendEvent, but a refused screen track is only logged.
        /// </summary>
        void TryTrackScreen(string screenPath) {
            bool isSendIngored = _eventsSentCount >= MAX_EVENTS_SENT_COUNT || _isNeedTrackEvents == false;

            if (isSendIngored == false) {
                TrackScreen(screenPath);
            }
            else {
                var errorMessage = $"event will not be sent. track screen with path - {screenPath}";
                LogMessage(errorMessage);
            }
        }

        void TrackScreen(string screenPath) {
            LogMessage("try track screen with path - " + screenPath);
            SpDebug.Assert(_eventsSentCount < MAX_EVENTS_SENT_COUNT, "attempt to send event when limit was exceeded (" + MAX_EVENTS_SENT_COUNT + " max)");
            SpDebug.Assert(_isNeedTrackEvents, "attempt to send event when _isNeedTrackEvents is false");

            _eventsSentCount++;
        }

        void TrySendLimitExeededEvent() {
            if (_isLimitExeededEventSent == false) {
            }
        }

        /// <summary>
        /// All messages from this class go to the "analytics" log channel.
        /// </summary>
        void LogMessage(string message) {
            SpDebug.Log("analytics", message);
        }
    }
}
