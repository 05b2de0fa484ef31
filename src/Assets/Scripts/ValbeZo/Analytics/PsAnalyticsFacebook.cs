/*
 * Reports game and purchase events to Facebook App Events. StartSession activates the app at once
 * if the SDK is initialized; otherwise it initializes the SDK and activates the app inside the
 * init callback. Every Log method builds a parameter dictionary and hands it to TryLogEvent, which
 * silently drops the event while the SDK is not initialized, so events logged before init
 * completes are lost. The three purchase events also carry the opened fish count string, read from
 * the PsConfigurations singleton at call time.
 */
using System.Collections.Generic;

using UnityEngine;
using Facebook.Unity;
using Belvatix.Global;

namespace ValbeZo
{
	class		PsAnalyticsFacebook
	{
		public			void			StartSession()
		{
			if (FB.IsInitialized) {
				FB.ActivateApp();
			} else {
				//Handle FB.Init
				FB.Init( () => {
					FB.ActivateApp();
				});
			}
		}

		public			void			LogStartPurchase(string purchaseId)
		{
			// The count is read fresh on each call, so it reflects the moment of the purchase
			// step, and the PsConfigurations instance must exist.
			string		fishCountStr	= SpScriptSingleton<PsConfigurations>.sharedInstance.openedFishCountString;
			var parameters = new Dictionary<string, object>();
			parameters.Add("fish_num", fishCountStr);
			parameters.Add("purchase_id", purchaseId);
			TryLogEvent("start_purchase", null, parameters);
		}
		
		public			void			LogRejectPurchase(string purchaseId)
		{
			string		fishCountStr	= SpScriptSingleton<PsConfigurations>.sharedInstance.openedFishCountString;
			var parameters = new Dictionary<string, object>();
			parameters.Add("fish_num", fishCountStr);
			parameters.Add("purchase_id", purchaseId);
			TryLogEvent("reject_purchase", null, parameters);
		}
		
		public			void			LogCompletePurchase(string purchaseId)
		{
			string		fishCountStr	= SpScriptSingleton<PsConfigurations>.sharedInstance.openedFishCountString;
			var parameters = new Dictionary<string, object>();
			parameters.Add("fish_num", fishCountStr);
			parameters.Add("purchase_id", purchaseId);
			TryLogEvent("complete_purchase", null, parameters);
		}

		public			void			LogClickSupport(string sourceId)
		{
			var parameters = new Dictionary<string, object>();
			parameters.Add("source", sourceId);
			TryLogEvent("push_support", null, parameters);
		}

		public 			void 			LogUnlockFish(int fishId)
		{
			var parameters = new Dictionary<string, object>();
			parameters.Add("fish_id", fishId);
			TryLogEvent("new_fish", null, parameters);
		}

		/// <summary>
		/// Callers that give no source are reported under "unknown".
		/// </summary>
		public 			void 			LogCoinsEarned(int amount, string source = "unknown")
		{
			var parameters = new Dictionary<string, object>();
			// Earned and spent coins use the same "coins" and "item" keys and differ only in event
			// name.
			parameters.Add("coins", amount);
			parameters.Add("item", source);
			TryLogEvent("coins_earning", null, parameters);
		}

		public 			void 			LogCoinsSpent(int amount, string spendItemId)
		{
			var parameters = new Dictionary<string, object>();
			parameters.Add("coins", amount);
			parameters.Add("item", spendItemId);
			TryLogEvent("coins_spending", null, parameters);
		}

		public 			void 			LogUseAbility(int fishId, string abilityId)
		{
			var parameters = new Dictionary<string, object>();
			parameters.Add("fish_id", fishId);
			parameters.Add("ability_type", abilityId);
			TryLogEvent("use_ability", null, parameters);
		}

		public 			void 			LogCoopModeStart(int fishId)
		{
			var parameters = new Dictionary<string, object>();
			parameters.Add("fish_id", fishId);
			TryLogEvent("coop_mode_start", null, parameters);
		}

		/// <summary>
		/// Every caller passes null as the value to sum, so events carry only their parameters; a
		/// dropped event is not queued for later.
		/// </summary>
		private			void			TryLogEvent(string eventName, float? valueToSum, Dictionary<string, object> parameters)
		{
			if(FB.IsInitialized)
				FB.LogAppEvent(eventName, valueToSum, parameters);
		}
	}
}
