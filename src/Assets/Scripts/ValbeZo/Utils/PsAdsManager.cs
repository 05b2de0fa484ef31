/*
 * Shows an interstitial ad when the player reaches MainMenu. This happens only after
 * _timeToShowAds seconds have passed since the first battle start, and only for players without a
 * premium purchase. A shown ad resets the timer, so the next battle start begins a new wait.
 */
namespace ValbeZo {
	using Belvatix.Global;
	using UnityEngine;
	using UnityEngine.Advertisements;

	internal class PsAdsManager : SpScriptGlob<PsAdsManager> {
		/// <summary>
		/// -1 means no battle has been recorded since the last ad; values come from scaled
		/// Time.time.
		/// </summary>
		float _firstBattleStartTime = -1;
		float _timeToShowAds = 180;

		public PsAdsManager() {
		}

		protected override void DoPostLoad() {
			SpEventDispatcher.sharedInstance.Subscribe("on_got_gs_start_game", OnBattleStart);
			SpEventDispatcher.sharedInstance.Subscribe("on_show_screen", OnShowScreen);
		}

		public void SetTimeToShowAds(float timeToShowAds) {
			_timeToShowAds = timeToShowAds;
		}

		void ShowAd() {
			if (Advertisement.IsReady()) {
				Advertisement.Show();
				// The timer is reset only when an ad actually shows; if none was ready, the next
				// MainMenu show tries again.
				_firstBattleStartTime = -1;

				SpEventDispatcher.sharedInstance.Send("on_analytics_show_ad", false);
			}
		}

		void SetUpTimer() {

		}

		void OnBattleStart(SpEventParam param) {
			if (_firstBattleStartTime < 0) {
				_firstBattleStartTime = Time.time;
			}
		}

		void OnShowScreen(SpEventParam param) {
			string screenId = param.GetValue<string>("screen_id");
			// Example: first battle at time 10 with the default 180 gives an ad on any MainMenu
			// show after time 190. A start recorded at exactly 0 never qualifies.
			bool isMainMenu = screenId.Equals("MainMenu") && _firstBattleStartTime > 0 && _firstBattleStartTime + _timeToShowAds < Time.time && !PsGlobalData.sharedInstance.clientCustomData.GetWasPremiumPurchase();
			if (isMainMenu) {
				ShowAd();
			}
		}
	}
}
