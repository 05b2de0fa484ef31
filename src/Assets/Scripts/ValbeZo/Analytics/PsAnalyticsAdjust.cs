/*
 * Sends analytics events to the Adjust SDK. StartSession builds a config from the app token on the
 * given Adjust component and the chosen environment, routes SDK log messages to Unity's console,
 * and starts the SDK. Each battle milestone method sends its event at most once per device,
 * guarded by a PlayerPrefs flag. The purchase and ad methods send an event with revenue on every
 * call.
 */
using UnityEngine;
using Belvatix.Global;

using com.adjust.sdk;

namespace ValbeZo
{
	class PsAnalyticsAdjust {
		// ====== CONSTANT
		private		const		string	LOGGED_BATTLE_COMPLETE_1 		= "logged_battle_complete_1";
		private		const		string	LOGGED_BATTLE_COMPLETE_5 		= "logged_battle_complete_5";
		private		const		string	LOGGED_BATTLE_COMPLETE_10 		= "logged_battle_complete_10";
		private		const		string	LOGGED_BATTLE_COMPLETE_20 		= "logged_battle_complete_20";
		private		const		string	LOGGED_BATTLE_COMPLETE_100 		= "logged_battle_complete_100";

		public 			void 	StartSession(Adjust adj, AdjustEnvironment env)
		{
			AdjustConfig adjustConfig = new AdjustConfig(adj.appToken, env);
			adjustConfig.setLogDelegate(msg => Debug.Log(msg));
			
			// Start Adjust SDK with our adjustConfig instance.
			Adjust.start(adjustConfig);
		}

		public		void 	LogBattlesComplete_1()
		{
			// A fresh install, or cleared prefs, reads the default 0 and so tracks the event
			// again.
			if(PlayerPrefs.GetInt(LOGGED_BATTLE_COMPLETE_1, 0) == 0)
			{
				AdjustEvent adjEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_BATTLES_1");
				Adjust.trackEvent(adjEvent);

				// The flag is written only after the event has been passed to trackEvent, so every
				// later call on this device skips it.
				PlayerPrefs.SetInt(LOGGED_BATTLE_COMPLETE_1, 1);
			}
		}

		public		void 	LogBattlesComplete_5()
		{
			if(PlayerPrefs.GetInt(LOGGED_BATTLE_COMPLETE_5, 0) == 0)
			{
				AdjustEvent adjEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_BATTLES_5");
				Adjust.trackEvent(adjEvent);

				PlayerPrefs.SetInt(LOGGED_BATTLE_COMPLETE_5, 1);
			}
		}

		public		void 	LogBattlesComplete_10()
		{
			if(PlayerPrefs.GetInt(LOGGED_BATTLE_COMPLETE_10, 0) == 0)
			{
				AdjustEvent adjEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_BATTLES_10");
				Adjust.trackEvent(adjEvent);

				PlayerPrefs.SetInt(LOGGED_BATTLE_COMPLETE_10, 1);
			}
		}

		public		void 	LogBattlesComplete_20()
		{
			if(PlayerPrefs.GetInt(LOGGED_BATTLE_COMPLETE_20, 0) == 0)
			{
				AdjustEvent adjEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_BATTLES_20");
				Adjust.trackEvent(adjEvent);

				PlayerPrefs.SetInt(LOGGED_BATTLE_COMPLETE_20, 1);
			}
		}

		public		void 	LogBattlesComplete_100()
		{
			if(PlayerPrefs.GetInt(LOGGED_BATTLE_COMPLETE_100, 0) == 0)
			{
				AdjustEvent adjEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_BATTLES_100");
				Adjust.trackEvent(adjEvent);

				PlayerPrefs.SetInt(LOGGED_BATTLE_COMPLETE_100, 1);
			}
		}

		public		void 	LogPurchase(float amount, string currency)
		{
			AdjustEvent adjEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_PURCHASE");
			// The amount and currency code pass through unchanged; nothing here rounds or checks
			// them.
			adjEvent.setRevenue(amount, currency);
			Adjust.trackEvent(adjEvent);
		}

		public		void	LogShowAd()
		{
			AdjustEvent adjEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_AD_SHOWN");
			// Every call reports the same fixed revenue of 0.007 USD.
			adjEvent.setRevenue(0.007f, "USD");
			Adjust.trackEvent(adjEvent);
		}
	}
}
