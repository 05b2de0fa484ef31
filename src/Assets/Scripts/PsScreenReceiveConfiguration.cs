/*
 * Loading screen that fetches startup data as a chain of request and reply events: game config,
 * shop items, client stats, rating, then deferred messages. Each reply handler unsubscribes
 * itself, parses its reply into the shared configuration and sends the next request, so each step
 * runs once and in that order. When the last reply arrives, the loading animation is hidden. The
 * screen then either switches on its own or, if the swipe help overlay was created, waits for
 * Next. SwitchScreen goes on to a deferred game-end message, a battle room or the main menu.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Belvatix;
using Belvatix.Debug;
using Belvatix.Global;
using Belvatix.Audio;
using Belvatix.Network;
using Belvatix.Platform;

namespace ValbeZo {
    class PsScreenReceiveConfiguration : PsUiScreen {
        [SerializeField]
        private Button _nextButton;
        [SerializeField]
        private Text _nextButtonText;
        [SerializeField]
        private GameObject _loadingAnimation;

        [SerializeField]
        private PsSwipeHelps _swipeHelpsPrefab;
        private PsSwipeHelps _swipeHelps;

        /// <summary>
        /// Set by the caller through SetGoToBattleAfterEnterName. It picks the battle path in
        /// SwitchScreen and the label of the Next button.
        /// </summary>
        bool _isEnterToBattle;
        /// <summary>
        /// Deferred messages from the last reply; null unless that reply carries a DeferredMsgSet.
        /// </summary>
        IList<SpDataModel> _deferedMessages;

        public override Type type {
            get {
                return Type.ReceiveGameConfiguration;
            }
        }

        /// <summary>
        /// Starts the chain and hides Next. The button is shown again only by OnGotDeferredMessage,
        /// when the help overlay exists.
        /// </summary>
        protected override void DoAwake() {
            SpEventDispatcher.sharedInstance.Send("on_need_fe_get_game_parameters_game", false);

            SpEventDispatcher.sharedInstance.Subscribe("on_get_fe_get_game_config", OnGotGameParameters);
            _nextButton.gameObject.SetActive(false);
        }

        public void SetGoToBattleAfterEnterName(bool isEnterToBattle) {
            _isEnterToBattle = isEnterToBattle;
        }

        public void OnNextClick() {
            SpCommonAudioManager.PlayBtnClick();

            SwitchScreen();
        }

        /// <summary>
        /// Third step: unlocks public ships from the client stats, then asks for the rating.
        /// </summary>
        private void OnGotClientStats(SpEventParam param) {
            SpEventDispatcher.sharedInstance.Unsubscribe("on_got_fe_get_client_stats", OnGotClientStats);
            ParseClientStats(param);

            SpEventDispatcher.sharedInstance.Subscribe("on_got_fe_rating", OnGotFeRating);
            SpEventDispatcher.sharedInstance.Send("on_need_fe_get_rating", false);
        }

        private void OnGotFeRating(SpEventParam param) {
            SpEventDispatcher.sharedInstance.Unsubscribe("on_got_fe_rating", OnGotFeRating);

            // The swipe help overlay is created only when the controller has not yet shown help
            // and the player has fewer than 10 games. For example, 9 games shows it and 10 does
            // not; SetHelpShowed then marks the help as shown.
            if (PsUiController.sharedInstance.isShowHelp == false && PsProfileManager.sharedInstance.currProfile.numGames < 10) {
                _swipeHelps = Instantiate(_swipeHelpsPrefab).GetComponent<PsSwipeHelps>();
                _swipeHelps.transform.SetParent(transform);
                _swipeHelps.transform.localScale = Vector3.one;
                // A zero size delta makes the overlay exactly the size of its anchor area inside
                // this screen.
                _swipeHelps.transform.As<RectTransform>().sizeDelta = Vector2.zero;
                PsUiController.sharedInstance.SetHelpShowed();
            }

            // The reply action carries the rating data that replaces the user rating table read by
            // the ratings screen.
            SpAction action = param.GetValue<SpAction>("reply");
            SpDebug.Assert(action != null, "cannot find action as event param");

            PsConfigurations.sharedInstance.UpdateUserRatingTable(action.data);

            SpEventDispatcher.sharedInstance.Send("on_need_fe_get_deferred_message", false);

            SpEventDispatcher.sharedInstance.Subscribe("on_got_fe_deferred_message", OnGotDeferredMessage);
        }

        private void OnGotDeferredMessage(SpEventParam param) {
            SpEventDispatcher.sharedInstance.Unsubscribe("on_got_fe_deferred_message", OnGotDeferredMessage);

            SpAction action = param.GetValue<SpAction>("reply");
            // A missing DeferredMsgSet leaves _deferedMessages null, which SwitchScreen treats as
            // no messages.
            if (action.data.Contains("DeferredMsgSet")) {
                _deferedMessages = action.data.GetList("DeferredMsgSet");
            }

            // With the overlay on screen, the player must press Next, labelled for battle or menu;
            // otherwise the switch happens at once. Either way the loading animation is hidden.
            if (_swipeHelps != null) {
                string buttonText = _isEnterToBattle ? "receive_configuration_to_battle" : "receive_configuration_to_menu";
                _nextButtonText.text = PsLocalization.sharedInstance[buttonText];
                _nextButton.gameObject.SetActive(true);
            }
            else {
                SwitchScreen();
            }
            _loadingAnimation.SetActive(false);
        }

        /// <summary>
        /// First step: applies the ships, statistics and resource settings, then requests shop
        /// items.
        /// </summary>
        private void OnGotGameParameters(SpEventParam param) {
            SpEventDispatcher.sharedInstance.Unsubscribe("on_get_fe_get_game_config", OnGotGameParameters);
            ParseGameConfig(param);

            SpEventDispatcher.sharedInstance.Send("on_need_fe_get_shop_items", false);

            SpEventDispatcher.sharedInstance.Subscribe("on_got_fe_get_shop_items", OnGotShopParameters);
        }

        /// <summary>
        /// Second step: rebuilds the shop slots, requests client stats and starts purchase manager
        /// setup.
        /// </summary>
        private void OnGotShopParameters(SpEventParam param) {
            SpEventDispatcher.sharedInstance.Unsubscribe("on_got_fe_get_shop_items", OnGotShopParameters);

            ParseShopConfiguration(param);

            SpEventDispatcher.sharedInstance.Send("on_need_fe_get_client_stats", false);

            SpEventDispatcher.sharedInstance.Subscribe("on_got_fe_get_client_stats", OnGotClientStats);

            SpPlatformManager.sharedInstance.TryInitPurchaseManager();
        }

        private void SwitchScreen() {
            if (_swipeHelps != null) {
                _swipeHelps.SetUIForArrows();
            }

            // A deferred message takes priority over both other paths. Only the first one is
            // handed to the game-end screen, which replaces this screen.
            if (_deferedMessages != null && _deferedMessages.Count > 0) {
                PsScreenGameEnd screen = (PsScreenGameEnd)PsUiController.sharedInstance.ReplacePeekScreenWithType(Type.GameEnd);
                screen.InitDeferedMessage(_deferedMessages[0]);
            }
            else if (_isEnterToBattle) {
                // Battle entry uses ship 1 and no friend code, and pushes the room screen on top
                // of this one instead of replacing it.
                int shipId = 1;
                PsScreenEnterToGameRoom screen = (PsScreenEnterToGameRoom)PsUiController.sharedInstance.PushScreenType(Type.EnterToGameRoom, true);
                screen.Enter(shipId, string.Empty);
            }
            else {
                PsUiController.sharedInstance.ReplacePeekScreenWithType(Type.MainMenu);
            }
        }

        private void ParseGameConfig(SpEventParam param) {
            SpAction action = param.GetValue<SpAction>("reply");

            IList<SpDataModel> dataTypeSet = action.data.GetList("DataTypeSet");

            foreach (SpDataModel data in dataTypeSet) {
                // Entries whose iType is none of the three handled types are ignored.
                ConfType type = (ConfType)data.Get<int>("iType");

                if (type == ConfType.SHIPS) {
                    ParseShipsConfigurations(data);
                }
                else if (type == ConfType.STATISTICS) {
                    PsGamePingReporter.sharedInstance.Configure(data);
                }
                else if (type == ConfType.RESOURCES) {
                    // Resource entries carry the game count after which the name-entry window is
                    // offered, plus the ad timing value; both are passed on unchanged.
                    int iNumberGamesShowWindowRename = data.Get<int>("iNumberGamesShowWindowRename");
                    PsConfigurations.sharedInstance.SetShowEnterNameAfterGamesCount(iNumberGamesShowWindowRename);

                    int iTimeToShowAds = data.Get<int>("iTimeToShowAds");
                    PsAdsManager.sharedInstance.SetTimeToShowAds(iTimeToShowAds);
                }
            }
        }

        private void ParseShipsConfigurations(SpDataModel shipsConfigurations) {
            IList<SpDataModel> shipSet = shipsConfigurations.GetList("ShipSet");

            // The fish config list is cleared first, so each reply replaces the previous set
            // rather than adding to it.
            PsConfigurations.sharedInstance.ClearFishConfigs();

            foreach (var fishConfig in shipSet) {
                PsFishConfig config = new PsFishConfig();
                config.InitWithConfiguration(fishConfig);
                PsConfigurations.sharedInstance.AddFishConfig(config);
            }
        }

        private void ParseShopConfiguration(SpEventParam param) {
            SpAction action = param.GetValue<SpAction>("reply");

            // Slots are cleared once; then every slot of every entry is added under that entry's
            // iType cast to ResourceType.
            PsConfigurations.sharedInstance.ClearShopSlots();

            IList<SpDataModel> shopConfigurations = action.data.GetList("DataTypeSet");
            foreach (var configuration in shopConfigurations) {
                int type = configuration.Get<int>("iType");

                IList<SpDataModel> slotSet = configuration.GetList("SlotSet");
                foreach (var slot in slotSet) {
                    PsConfigurations.sharedInstance.AddShopSlot((ResourceType)type, slot);
                }
            }
        }

        private void ParseClientStats(SpEventParam param) {
            SpAction action = param.GetValue<SpAction>("reply");

            IList<SpDataModel> list = action.data.GetList("DataTypeSet");

            foreach (var data in list) {
                int dataType = data.Get<int>("iDataType");
                // Only public data entries are read, and each ship id listed in them is unlocked.
                // Other data types are skipped.
                switch (dataType) {
                    case (int)PsDataTypes.DATA_TYPE_PUBLIC: {
                        IList<SpDataModel> shipSet = data.GetList("ShipSet");
                        foreach (var ship in shipSet) {
                            int shipId = ship.Get<int>("iId");
                            PsConfigurations.sharedInstance.UnlockFish(shipId);
                        }
                    }
                    break;
                }
            }
        }
    }
}
