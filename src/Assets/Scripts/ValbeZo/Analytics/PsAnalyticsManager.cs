/*
 * Routes game events from SpEventDispatcher to the Google, Adjust and Facebook analytics wrappers.
 * DoLoad builds the wrappers, DoPostLoad subscribes one handler per event name, and StartSession
 * starts all three sessions. Screen-show and error-message events are ignored until StartSession
 * runs. Battle events share _fishTypeForBattle, which is set when the player clicks start and
 * cleared when the battle finishes, so the start, ability, co-op and finish hits can name the
 * fish.
 */
using UnityEngine;
using com.adjust.sdk;
using Belvatix.Global;

namespace ValbeZo {
	internal class PsAnalyticsManager : Belvatix.Global.SpScriptGlob<PsAnalyticsManager> {
		/// <summary>
		/// PlayerPrefs flag; a missing key reads as 0, which OnAppLaunch treats as the first launch
		/// before it stores 1.
		/// </summary>
		const string PP_KEY_IS_FIRST_LAUNCH = "is_first_launch";

		[SerializeField]
		GoogleAnalyticsV4 _googleAnalyticsScript = null;
		[SerializeField]
        com.adjust.sdk.Adjust _adjustAnalyticsScript = null;

		/// <summary>
		/// Kept in memory only, so the first-menu hit fires once per run of this component, not
		/// once per install.
		/// </summary>
		bool _isMainMenuAlreayShown = false;
		PsAnalyticsGoogle _ga = null;
		PsAnalyticsAdjust _adj = null;
        PsAnalyticsFacebook _fb = null;

        /// <summary>
        /// Set by StartSession; OnShowScreen and OnShowErrorMsg drop their events while it is
        /// false.
        /// </summary>
        bool _isSessionStarted = false;

		/// <summary>
		/// -1 means no fish is selected. It is set in OnClickStartBattle, read by the start,
		/// ability, co-op and finish handlers, and reset to -1 after OnBattleFinished logs.
		/// </summary>
		int _fishTypeForBattle = -1;

		#region initialization
		protected override void DoLoad() {
			// The app version is copied into the Google script before the wrapper is built around
			// it.
			_googleAnalyticsScript.bundleVersion = Application.version;
			_ga = new PsAnalyticsGoogle(_googleAnalyticsScript);

			_adj = new PsAnalyticsAdjust();
            _fb = new PsAnalyticsFacebook();
		}

		protected override void DoPostLoad() {
			// Each subscription ties one dispatcher event name to one handler below, so a name
			// here must match the one its sender uses.
			SpEventDispatcher.sharedInstance.Subscribe("on_show_screen", OnShowScreen);
			SpEventDispatcher.sharedInstance.Subscribe("on_app_launch", OnAppLaunch);

            SpEventDispatcher.sharedInstance.Subscribe("on_unlock_fish", OnUnlockFish);
            SpEventDispatcher.sharedInstance.Subscribe("on_click_btn_support", OnClickBtnHelp);

            SpEventDispatcher.sharedInstance.Subscribe("on_click_start_battle", OnClickStartBattle);
            SpEventDispatcher.sharedInstance.Subscribe("on_got_gs_start_game", OnStartBattle);
            SpEventDispatcher.sharedInstance.Subscribe("on_battle_finished", OnBattleFinished);

            SpEventDispatcher.sharedInstance.Subscribe("on_use_ability", OnUseAbility);
            SpEventDispatcher.sharedInstance.Subscribe("on_coop_mode_activated", OnCoopModeActivated);
            SpEventDispatcher.sharedInstance.Subscribe("on_show_error_msg", OnShowErrorMsg);

            SpEventDispatcher.sharedInstance.Subscribe("on_battle_counts_updated", OnBattlesCountUpdated);

            SpEventDispatcher.sharedInstance.Subscribe("on_analytics_click_btn_buy_premium", OnClickBtnBuyPremium);
            SpEventDispatcher.sharedInstance.Subscribe("on_analytics_real_money_purchase_cancel", OnRealMoneyPurchaseFail);
            SpEventDispatcher.sharedInstance.Subscribe("on_analytics_real_money_purchase_success", OnRealMoneyPurchaseSuccess);
            
            SpEventDispatcher.sharedInstance.Subscribe("on_analytics_get_coins", OnEarnCoins);
            SpEventDispatcher.sharedInstance.Subscribe("on_analytics_spend_coins", OnSpendCoins);

            SpEventDispatcher.sharedInstance.Subscribe("on_analytics_show_ad", OnShowAd);
        }

		public void StartSession() {
            _isSessionStarted = true;

			_ga.StartSession();
            // Adjust is always started in the Production environment.
            _adj.StartSession(_adjustAnalyticsScript, AdjustEnvironment.Production);
            _fb.StartSession();
        }
		#endregion initialization

		#region event handlers
		/// <summary>
		/// Logs the first-launch hit at most once per install: after logging, the key is set to 1,
		/// so later launches no longer read as first.
		/// </summary>
		void OnAppLaunch(SpEventParam param) {
			bool isFirstLaunch = PlayerPrefs.GetInt(PP_KEY_IS_FIRST_LAUNCH, 0) == 0;
			if (isFirstLaunch) {
				_ga.LogFirstGameLaunch();
				PlayerPrefs.SetInt(PP_KEY_IS_FIRST_LAUNCH, 1);
			}
		}

		void OnShowScreen(SpEventParam param) {
            if (_isSessionStarted) {
                string showedScreenId = param.GetValue<string>("screen_id");
                _ga.LogShowScreen(showedScreenId);

                // Every shown screen is logged, and the first "MainMenu" also triggers
                // LogFirstForSessionMenuShow with the full set of dimensions.
                bool isMainMenuFirstShow = showedScreenId.Equals("MainMenu") && (_isMainMenuAlreayShown == false);
                if (isMainMenuFirstShow) {
                    _isMainMenuAlreayShown = true;
                    _ga.LogFirstForSessionMenuShow();
                }
            }
		}

        void OnUnlockFish(SpEventParam param) {
            int fishId = param.GetValue<int>("fish_id");
            _ga.LogUnlockFish(fishId);
            _fb.LogUnlockFish(fishId);
        }

        void OnClickBtnHelp(SpEventParam param) {
            string sourceId = param.GetValue<string>("screen_id");
            _ga.LogClickSupport(sourceId);
            _fb.LogClickSupport(sourceId);
        }

        void OnClickStartBattle(SpEventParam param) {
            int fishId = param.GetValue<int>("fish_id");
            _ga.LogClickStartBattle(fishId);
            // Remembered for the later battle events, which carry no fish id of their own.
            _fishTypeForBattle = fishId;
        }

        void OnStartBattle(SpEventParam param) {
            // The parameter is not read; the fish comes from the preceding click, or is -1 if none
            // was recorded.
            _ga.LogStartBattle(_fishTypeForBattle);
        }

        void OnBattleFinished(SpEventParam param) {
            ResourceType reward = param.GetValue<ResourceType>("resource_type");
            int amount = param.GetValue<int>("count");
            int duration = param.GetValue<int>("time_seconds");
            int rating = param.GetValue<int>("rating");

            // Compares the event's rating with the profile's current rating, e.g. 1210 against
            // 1200 gives +10; the result is a real difference only while the profile still holds
            // the pre-battle value.
            int ratingDiff = rating - PsProfileManager.sharedInstance.currProfile.rating;
            _ga.LogMatchFinished(_fishTypeForBattle, duration, reward, amount, ratingDiff);

            // Cleared so that ability or co-op events after the battle report -1 instead of a
            // stale fish.
            _fishTypeForBattle = -1;
        }

        void OnUseAbility(SpEventParam param) {
            string abilityId = param.GetValue<string>("ability_id");

            _ga.LogUseAbility(_fishTypeForBattle, abilityId);
            _fb.LogUseAbility(_fishTypeForBattle, abilityId);
        }

        void OnCoopModeActivated(SpEventParam param) {
            _ga.LogCoopModeStart();
            _fb.LogCoopModeStart(_fishTypeForBattle);
        }

        void OnShowErrorMsg(SpEventParam param) {
            if (_isSessionStarted) {
                string sourceId = param.GetValue<string>("screen_id");
                string error = param.GetValue<string>("error_msg");
                _ga.LogErrorWindowShown(sourceId, error);
            }
        }

        void OnBattlesCountUpdated(SpEventParam param) {
            int battlesCount = param.GetValue<int>("count");
            // Only these exact milestones fire Adjust events; a count of 7 or 50 sends nothing.
            switch (battlesCount) {
                case 1: _adj.LogBattlesComplete_1(); break;
                case 5: _adj.LogBattlesComplete_5(); break;
                case 10: _adj.LogBattlesComplete_10(); break;
                case 20: _adj.LogBattlesComplete_20(); break;
                case 100: _adj.LogBattlesComplete_100(); break; 
            }
        }

        // Money
        void OnClickBtnBuyPremium(SpEventParam param) {
            string id = param.GetValue<string>("analytics_shop_slot");
            _ga.LogStartPurchase(id);
        }

        void OnRealMoneyPurchaseFail(SpEventParam param) {
            string id = param.GetValue<string>("analytics_shop_slot");
            string reason = param.GetValue<string>("analytics_purchase_failure_reason");
            _ga.LogRejectPurchase(id, reason);
        }

        void OnRealMoneyPurchaseSuccess(SpEventParam param) {
            string id = param.GetValue<string>("analytics_shop_slot");
            string currencyCode = param.GetValue<string>("analytics_iso_currency_code");
            // The price arrives as a string and float.Parse reads it with the current culture, so
            // text that is not a number throws.
            float localizedPrice = float.Parse(param.GetValue<string>("analytics_localized_price"));
            int coins = param.GetValue<int>("count");

            // Google gets the id, coins, price and currency; Adjust gets only price and currency;
            // Facebook gets only the id.
            _ga.LogCompletePurchase(id, coins, localizedPrice, currencyCode);
            _adj.LogPurchase(localizedPrice, currencyCode);

            _fb.LogCompletePurchase(id);
        }

        void OnSpendCoins(SpEventParam param) {
            // The item id is read from a key named like the event itself.
            string spendItemId = param.GetValue<string>("analytics_spend_coins");
            int amount = param.GetValue<int>("count");
            _ga.LogCoinsSpent(amount, spendItemId);
            _fb.LogCoinsSpent(amount, spendItemId);
        }

        void OnEarnCoins(SpEventParam param) {
            // The source is likewise read from a key that matches the event name.
            string source = param.GetValue<string>("analytics_get_coins");
            int amount = param.GetValue<int>("count");
            _ga.LogCoinsEarned(amount, source);
            _fb.LogCoinsEarned(amount, source);
        }

        // ADS
        void OnShowAd(SpEventParam param) {
            // Ad shows are sent to Adjust only.
            _adj.LogShowAd();
        }
		#endregion event handlers

		void LogMessage(string message) {
			Belvatix.Debug.SpDebug.Log("analytics", message);
		}
	}
}
