/*
 * Turns game happenings into Google Analytics event hits and sends them through a wrapped
 * GoogleAnalyticsV4 instance. Each public Log method builds a hit with CreateEvent from a
 * category, an action, a label and an integer value. It then attaches custom dimensions through
 * the SetCD helpers, which read the current profile, configuration and session singletons at the
 * moment of the call, and hands the hit to LogEvent. Most hits carry fish count, VIP flag and
 * battle count in dimensions 2 to 4. Battle, coin and purchase hits add money, rating or duration,
 * the first main-menu hit adds user tag, device identifier and starting totals, and purchases are
 * also sent as a transaction.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

namespace ValbeZo {
	internal class PsAnalyticsGoogle {

		/// <summary>
		/// Event categories; CoinsEarning and CoinsSpending are passed as actions under the
		/// Gameplay category, not as categories.
		/// </summary>
		const string CATEGORY_GAMEPLAY = "Gameplay";
		const string CATEGORY_TECH = "Tech";
		const string CATEGORY_OPEN_DIALOG = "OpenDialog";
		const string CATEGORY_SHOP = "Shop";
		const string CATEGORY_SOCIAL = "Social";
		const string CATEGORY_FEATURE = "Feature";
		const string CATEGORY_START_GAME = "StartGame";
		const string CATEGORY_ENTER_GAME = "EnterGame";
		const string CATEGORY_FINISH_GAME = "FinishGame";
		const string CATEGORY_COINS_EARNING = "CoinsEarning";
		const string CATEGORY_COINS_SPENDING = "CoinsSpending";
		const string CATEGORY_ABILITY = "Ability";
		const string CATEGORY_ERROR = "Error";

		/// <summary>
		/// Event actions; several methods use a fish id or a screen id as the action instead of one
		/// of these.
		/// </summary>
		const string ACTION_START = "Start";
		const string ACTION_INIT = "Init";
		const string ACTION_FINISH = "Finish";
		const string ACTION_ADD = "Add";
		const string ACTION_REFER = "Refer";
		const string ACTION_RATE = "Rate";
		const string ACTION_SUPPORT = "Support";
		const string ACTION_LOGIN = "Login";
		/// <summary>
		/// Ends with an underscore so a failure reason can be appended, e.g. reason "Timeout" gives
		/// action "Reject_Timeout"; with no reason the action is just "Reject_".
		/// </summary>
		const string ACTION_REJECT = "Reject_";
		const string ACTION_NEW_FISH = "NewFish";
		const string ACTION_COOP_MODE = "CoopMode";

		/// <summary>
		/// Fixed labels for events whose label is not a caller-supplied id.
		/// </summary>
		const string LABEL_START = "start";
		const string LABEL_GAME = "game";
		const string LABEL_SDK = "sdk";

		/// <summary>
		/// Every Log method and StartSession dereference this without a null check, so the
		/// constructor must receive a live instance.
		/// </summary>
		GoogleAnalyticsV4 _ga = null;

		public PsAnalyticsGoogle(GoogleAnalyticsV4 ga) {
			_ga = ga;
		}

        /// <summary>
        /// Forwards to the wrapped instance; PsAnalyticsManager.StartSession is the caller that
        /// starts all analytics sessions together.
        /// </summary>
        public void StartSession() {
            _ga.StartSession();
        }

        /// <summary>
        /// Unlike most hits this one attaches no custom dimensions: it is only Gameplay / Start /
        /// game with value 1.
        /// </summary>
        public void LogFirstGameLaunch() {
            EventHitBuilder eventBuilder = CreateEvent(CATEGORY_GAMEPLAY, ACTION_START, LABEL_GAME, 1);

			_ga.LogEvent(eventBuilder);
		}

		/// <summary>
		/// Tech / Init / sdk with value 0 and no custom dimensions.
		/// </summary>
		public void LogSdkInit() {
            EventHitBuilder eventBuilder = CreateEvent(CATEGORY_TECH, ACTION_INIT, LABEL_SDK, 0);

			_ga.LogEvent(eventBuilder);
		}

		/// <summary>
		/// Shares its category, action and value with LogSdkInit and differs only by the label
		/// "game". It carries the widest set of dimensions, including user tag, device identifier,
		/// and the coin and rating totals read from the profile at this moment.
		/// </summary>
		public void LogFirstForSessionMenuShow() {
            EventHitBuilder eventBuilder = CreateEvent(CATEGORY_TECH, ACTION_INIT, LABEL_GAME, 0);

            SetCDTestId(ref eventBuilder);
            SetCDFishCount(ref eventBuilder);
            SetCDVipMode(ref eventBuilder);
            SetCDBattlesCount(ref eventBuilder);
            SetCDUserId(ref eventBuilder);
            SetCD_IDFA(ref eventBuilder);

            SetCDMoneyTotalAtStart(ref eventBuilder);
            SetCDRatingTotalAtStart(ref eventBuilder);

            _ga.LogEvent(eventBuilder);
		}

		/// <summary>
		/// The shown screen becomes the action and the source screen becomes the label, so a call
		/// with only "MainMenu" logs OpenDialog / MainMenu / unknown with value 1.
		/// </summary>
		public void LogShowScreen(string shownScreenId, string sourceScreenId = "unknown") {
			EventHitBuilder eventBuilder = CreateEvent(CATEGORY_OPEN_DIALOG, shownScreenId, sourceScreenId, 1);

			SetCDFishCount(ref eventBuilder);
			SetCDVipMode(ref eventBuilder);
			SetCDBattlesCount(ref eventBuilder);

			_ga.LogEvent(eventBuilder);
		}

		public void LogStartPurchase(string purchaseId) {
			EventHitBuilder eventBuilder = CreateEvent(CATEGORY_SHOP, ACTION_START, purchaseId, 5);

			SetCDFishCount(ref eventBuilder);
			SetCDVipMode(ref eventBuilder);
			SetCDBattlesCount(ref eventBuilder);

			_ga.LogEvent(eventBuilder);
		}

		public void LogRejectPurchase(string purchaseId, string reason = "") {
			EventHitBuilder eventBuilder = CreateEvent(CATEGORY_SHOP, ACTION_REJECT + reason, purchaseId, 0);

			SetCDFishCount(ref eventBuilder);
			SetCDVipMode(ref eventBuilder);
			SetCDBattlesCount(ref eventBuilder);

			_ga.LogEvent(eventBuilder);
		}

		/// <summary>
		/// The event value is 0 and the coins credited go into dimension 7. The price is then
		/// logged as a separate transaction, with the purchase id first, the price widened to
		/// double and the currency code last; the remaining arguments are empty or zero.
		/// </summary>
		public void LogCompletePurchase(string purchaseId, int coinsAdded, float amount, string currency) {
			EventHitBuilder eventBuilder = CreateEvent(CATEGORY_SHOP, ACTION_FINISH, purchaseId, 0);

			SetCDFishCount(ref eventBuilder);
			SetCDVipMode(ref eventBuilder);
			SetCDBattlesCount(ref eventBuilder);
			SetCDMoney(ref eventBuilder, coinsAdded);

			_ga.LogEvent(eventBuilder);

			_ga.LogTransaction(purchaseId, string.Empty, (double)amount, 0, 0, currency);
		}

		public void LogAddFriend(string socialNetId) {
			EventHitBuilder eventBuilder = CreateEvent(CATEGORY_SOCIAL, ACTION_ADD, socialNetId, 20);

			SetCDFishCount(ref eventBuilder);
			SetCDVipMode(ref eventBuilder);
			SetCDBattlesCount(ref eventBuilder);

			_ga.LogEvent(eventBuilder);
		}

		public void LogReferFriend(string socialNetId) {
			EventHitBuilder eventBuilder = CreateEvent(CATEGORY_SOCIAL, ACTION_REFER, socialNetId, 20);

			SetCDFishCount(ref eventBuilder);
			SetCDVipMode(ref eventBuilder);
			SetCDBattlesCount(ref eventBuilder);

			_ga.LogEvent(eventBuilder);
		}

		#region voted
		public void LogRateGame() {
			EventHitBuilder eventBuilder = CreateEvent(CATEGORY_FEATURE, ACTION_RATE, LABEL_GAME, 50);

			SetCDFishCount(ref eventBuilder);
			SetCDVipMode(ref eventBuilder);
			SetCDBattlesCount(ref eventBuilder);

			_ga.LogEvent(eventBuilder);
		}
		#endregion voted

		public void LogClickSupport(string sourceId = "unknown") {
			EventHitBuilder eventBuilder = CreateEvent(CATEGORY_FEATURE, ACTION_SUPPORT, sourceId, 10);

			SetCDFishCount(ref eventBuilder);
			SetCDVipMode(ref eventBuilder);
			SetCDBattlesCount(ref eventBuilder);

			_ga.LogEvent(eventBuilder);
		}

		/// <summary>
		/// Also attaches dimension 5 with the user tag, which SetCDUserId adds only when the
		/// session frontend exists.
		/// </summary>
		public void LogSocialLoginAccept(string socialNetId) {
			EventHitBuilder eventBuilder = CreateEvent(CATEGORY_SOCIAL, ACTION_LOGIN, socialNetId, 50);

			SetCDFishCount(ref eventBuilder);
			SetCDVipMode(ref eventBuilder);
			SetCDBattlesCount(ref eventBuilder);
            SetCDUserId(ref eventBuilder);

			_ga.LogEvent(eventBuilder);
		}

		/// <summary>
		/// Uses the bare reject action with no suffix, so the action is always "Reject_".
		/// </summary>
		public void LogSocialLoginDiscard(string socialNetId) {
			EventHitBuilder eventBuilder = CreateEvent(CATEGORY_SOCIAL, ACTION_REJECT, socialNetId, 0);

			SetCDFishCount(ref eventBuilder);
			SetCDVipMode(ref eventBuilder);
			SetCDBattlesCount(ref eventBuilder);

			_ga.LogEvent(eventBuilder);
		}

		public void LogUnlockFish(int fishId) {
			EventHitBuilder eventBuilder = CreateEvent(CATEGORY_GAMEPLAY, ACTION_NEW_FISH, fishId.ToString(), 0);

			SetCDFishCount(ref eventBuilder);
			SetCDVipMode(ref eventBuilder);
			SetCDBattlesCount(ref eventBuilder);

			_ga.LogEvent(eventBuilder);
		}

		/// <summary>
		/// The amount is sent twice, as the event value and as dimension 7; 50 coins from "daily"
		/// gives Gameplay / CoinsEarning / daily, value 50, dimension 7 "50".
		/// </summary>
		public void LogCoinsEarned(int amount, string source = "unknown") {
			EventHitBuilder eventBuilder = CreateEvent(CATEGORY_GAMEPLAY, CATEGORY_COINS_EARNING, source, amount);

			SetCDFishCount(ref eventBuilder);
			SetCDVipMode(ref eventBuilder);
			SetCDBattlesCount(ref eventBuilder);
			SetCDMoney(ref eventBuilder, amount);

			_ga.LogEvent(eventBuilder);
		}

		/// <summary>
		/// Same shape as LogCoinsEarned with the amount passed as given; only the action tells
		/// spending apart from earning.
		/// </summary>
		public void LogCoinsSpent(int amount, string spendItemId) {
			EventHitBuilder eventBuilder = CreateEvent(CATEGORY_GAMEPLAY, CATEGORY_COINS_SPENDING, spendItemId, amount);

			SetCDFishCount(ref eventBuilder);
			SetCDVipMode(ref eventBuilder);
			SetCDBattlesCount(ref eventBuilder);
			SetCDMoney(ref eventBuilder, amount);

			_ga.LogEvent(eventBuilder);
		}

		/// <summary>
		/// The label comes from the profile-wide isVip flag, not from the selected fish, so it
		/// always matches dimension 3; fish 4 on a VIP profile gives StartGame / 4 / 1.
		/// </summary>
		public void LogClickStartBattle(int selectedFishId) {
			bool isFishVip = ValbeZo.PsProfileManager.sharedInstance.currProfile.isVip;
			EventHitBuilder eventBuilder = CreateEvent(CATEGORY_START_GAME, selectedFishId.ToString(), isFishVip ? "1" : "0", 0);

            SetCDFishCount(ref eventBuilder);
            SetCDVipMode(ref eventBuilder);
            SetCDBattlesCount(ref eventBuilder);

			_ga.LogEvent(eventBuilder);
		}

		/// <summary>
		/// Same layout as LogClickStartBattle, under the EnterGame category.
		/// </summary>
		public void LogStartBattle(int playerFishId) {
			bool isFishVip = ValbeZo.PsProfileManager.sharedInstance.currProfile.isVip;
			EventHitBuilder eventBuilder = CreateEvent(CATEGORY_ENTER_GAME, playerFishId.ToString(), isFishVip ? "1" : "0", 0);

			SetCDFishCount(ref eventBuilder);
			SetCDVipMode(ref eventBuilder);
			SetCDBattlesCount(ref eventBuilder);

			_ga.LogEvent(eventBuilder);
		}

		/// <summary>
		/// The action is the fish id, the label is the reward type's enum name and the value is the
		/// reward amount. For fish 3, 95 seconds, 20 reward, rating diff 12 and the default type,
		/// the hit is FinishGame / 3 / MONEY_PREMIUM, value 20, with dimension 7 "20", dimension 9
		/// "12" and dimension 10 "95".
		/// </summary>
		public void LogMatchFinished(int playerFishId, int matchDurationSeconds, ResourceType rewardType = ResourceType.MONEY_PREMIUM, int rewardAmount = 0, int ratingDiff = 0) {
			EventHitBuilder eventBuilder = CreateEvent(CATEGORY_FINISH_GAME, playerFishId.ToString(), rewardType.ToString(), rewardAmount);

			SetCDFishCount(ref eventBuilder);
			SetCDVipMode(ref eventBuilder);
			SetCDBattlesCount(ref eventBuilder);
			SetCDMoney(ref eventBuilder, rewardAmount);

			SetCDRating(ref eventBuilder, ratingDiff);

			SetCDBattleTimeSeconds(ref eventBuilder, matchDurationSeconds);

			_ga.LogEvent(eventBuilder);
		}

		/// <summary>
		/// The fish type becomes the action text, so a -1 passed when no battle fish is known is
		/// logged as "-1".
		/// </summary>
		public void LogUseAbility(int fishType, string abilityType) {
			EventHitBuilder eventBuilder = CreateEvent(CATEGORY_ABILITY, fishType.ToString(), abilityType, 0);

			SetCDFishCount(ref eventBuilder);
			SetCDVipMode(ref eventBuilder);
			SetCDBattlesCount(ref eventBuilder);

			_ga.LogEvent(eventBuilder);
		}

        public void LogCoopModeStart() {
			EventHitBuilder eventBuilder = CreateEvent(CATEGORY_GAMEPLAY, ACTION_COOP_MODE, LABEL_START, 0);

			SetCDFishCount(ref eventBuilder);
			SetCDVipMode(ref eventBuilder);
			SetCDBattlesCount(ref eventBuilder);

			_ga.LogEvent(eventBuilder);
		}

        /// <summary>
        /// The screen id is the action and the error text is the label; both default to "unknown".
        /// </summary>
        public void LogErrorWindowShown(string fromScreenId = "unknown", string error = "unknown") {
			EventHitBuilder eventBuilder = CreateEvent(CATEGORY_ERROR, fromScreenId, error, 0);

			SetCDFishCount(ref eventBuilder);
			SetCDVipMode(ref eventBuilder);
			SetCDBattlesCount(ref eventBuilder);

			_ga.LogEvent(eventBuilder);
		}

        private void SetCDTestId(ref EventHitBuilder eventHitBuilder) {
        }

        /// <summary>
        /// Dimension 2 takes the opened-fish count, which PsConfigurations already formats as a
        /// string.
        /// </summary>
        private void SetCDFishCount(ref EventHitBuilder eventHitBuilder) {
            SetCustomDimension(ref eventHitBuilder, 2, PsConfigurations.sharedInstance.openedFishCountString);
		}

		/// <summary>
		/// Dimension 3 is "1" or "0" from the current profile.
		/// </summary>
		private void SetCDVipMode(ref EventHitBuilder eventHitBuilder) {
			bool isVip = PsProfileManager.sharedInstance.currProfile.isVip;
            SetCustomDimension(ref eventHitBuilder, 3, isVip ? "1" : "0");
		}

		/// <summary>
		/// Dimension 4 is the profile's game count as text.
		/// </summary>
		private void SetCDBattlesCount(ref EventHitBuilder eventHitBuilder) {
			int battlesCount = PsProfileManager.sharedInstance.currProfile.numGames;
            SetCustomDimension(ref eventHitBuilder, 4, battlesCount.ToString());
		}

		/// <summary>
		/// When the session frontend is null, dimension 5 is skipped entirely, so the hit carries
		/// no user tag rather than an empty one.
		/// </summary>
		private void SetCDUserId(ref EventHitBuilder eventHitBuilder) {
			if (PsSessionController.sharedInstance.frontend != null) {
                SetCustomDimension(ref eventHitBuilder, 5, PsProfileManager.sharedInstance.currProfile.userTag);
			}
		}

        /// <summary>
        /// Dimension 6 is Unity's SystemInfo.deviceUniqueIdentifier.
        /// </summary>
        private void SetCD_IDFA(ref EventHitBuilder eventHitBuilder) {
            SetCustomDimension(ref eventHitBuilder, 6, SystemInfo.deviceUniqueIdentifier);
        }

        /// <summary>
        /// Dimension 7 holds whatever amount the caller passes; earning and spending both pass
        /// their amount unchanged.
        /// </summary>
        private void SetCDMoney(ref EventHitBuilder eventHitBuilder, int moneyDiff) {
			string moneyDiffStr = moneyDiff.ToString();
            SetCustomDimension(ref eventHitBuilder, 7, moneyDiffStr);
		}

		/// <summary>
		/// Dimension 9; a negative difference keeps its minus sign in the text.
		/// </summary>
		private void SetCDRating(ref EventHitBuilder eventHitBuilder, int ratingDiff) {
			string ratingDiffStr = ratingDiff.ToString();
            SetCustomDimension(ref eventHitBuilder, 9, ratingDiffStr);
        }

        /// <summary>
        /// Dimension 10 is the match length in seconds, as text.
        /// </summary>
        private void SetCDBattleTimeSeconds(ref EventHitBuilder eventHitBuilder, int seconds) {
			string secondsStr = seconds.ToString();
            SetCustomDimension(ref eventHitBuilder, 10, secondsStr);
		}

        /// <summary>
        /// Dimension 11 is the profile's coin count at the time of the call; only
        /// LogFirstForSessionMenuShow uses it.
        /// </summary>
        private void SetCDMoneyTotalAtStart(ref EventHitBuilder eventHitBuilder) {
            string cdMoneyStr = PsProfileManager.sharedInstance.currProfile.coinCount.ToString();
            SetCustomDimension(ref eventHitBuilder, 11, cdMoneyStr);
        }

        /// <summary>
        /// Dimension 13 is the profile rating at the time of the call; only
        /// LogFirstForSessionMenuShow uses it.
        /// </summary>
        private void SetCDRatingTotalAtStart(ref EventHitBuilder eventHitBuilder) {
            string cdRatingStr = PsProfileManager.sharedInstance.currProfile.rating.ToString();
            SetCustomDimension(ref eventHitBuilder, 13, cdRatingStr);
        }

        /// <summary>
        /// Single point through which every dimension write passes.
        /// </summary>
        private void SetCustomDimension(ref EventHitBuilder eventHitBuilder, int dimension, string value) {
            eventHitBuilder.SetCustomDimension(dimension, value);
        }

		/// <summary>
		/// Builds a fresh hit on each call, so dimensions set for one event never carry over into
		/// another.
		/// </summary>
		private EventHitBuilder CreateEvent(string category, string action, string label, int value) {
			EventHitBuilder eventBuilder = new EventHitBuilder();
			eventBuilder.SetEventCategory(category);
			eventBuilder.SetEventAction(action);
			eventBuilder.SetEventLabel(label);
			eventBuilder.SetEventValue(value);
			return eventBuilder;
		}

		void LogMessage(string message) {
			Belvatix.Debug.SpDebug.Log("analytics_google", message);
		}
	}
}
