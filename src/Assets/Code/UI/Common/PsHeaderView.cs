/*
 * Shows the current profile's coins, rating and name in the header. It also shows the player's
 * place in the global rating with a gold or blue cup, plus the VIP crown and timer. Start only
 * runs UpdateUI, so the VIP state appears only once SetUpVip is called. Both refresh methods are
 * public and can be called again. The two click handlers play the click sound and push the shop or
 * ratings screen.
 */
using Belvatix.Global;
using UnityEngine;
using UnityEngine.UI;

namespace ValbeZo
{
    class PsHeaderView : MonoBehaviour
    {
        [SerializeField] private Text _goldLabel;
        [SerializeField] private Image _crown;
        [SerializeField] private Text _playerName;
        [SerializeField] private Text _ratingScore;
        [SerializeField] private PsVipTimer _vipTimer;
        [SerializeField] private Image _cup;
        [SerializeField] private Sprite _cupBlue;
        [SerializeField] private Sprite _cupGold;
        [SerializeField] private Text _ratingPlace;
        [SerializeField] private Color _normalNameColor = Color.white;
        [SerializeField] private Color _vipNameColor = Color.yellow;

        void Start()
        {
            UpdateUI();
        }

        public void OnCoinsShopClick()
        {
            Belvatix.Audio.SpCommonAudioManager.PlayBtnClick();
            // The pushed screen is cast to PsScreenShop, so the Shop type must map to that class.
            // It opens on premium money with this header passed in.
            var screenShop = (PsScreenShop)SpScriptSingleton<PsUiController>.sharedInstance.PushScreenType(PsUiScreen.Type.Shop, true);
            screenShop.Init(ResourceType.MONEY_PREMIUM, this, null, 0);
        }

        public void OnBtnClickRatings()
        {
            Belvatix.Audio.SpCommonAudioManager.PlayBtnClick();

            SpScriptSingleton<PsUiController>.sharedInstance.PushScreenType(PsUiScreen.Type.Ratings, true);
        }

        public void UpdateUI()
        {
            _goldLabel.text = SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.coinCount.ToString();

            _ratingScore.text = SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.rating.ToString();
            _playerName.text = SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.name;

            int mainMenuRating;
            // Only the out value, the player's place, is used from this call.
            SpScriptSingleton<PsConfigurations>.sharedInstance.GetUserRatingTable(PsUsersRatingTable.RatingType.Global, out mainMenuRating);
            SetRatingPos(mainMenuRating);
        }

        /// <summary>
        /// The crown follows isVip. The timer gets two localization keys and the callback to run
        /// when it ends.
        /// </summary>
        public void SetUpVip(System.Action onTimerEnded)
        {
            if (SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.isVip == true)
            {
                _crown.gameObject.SetActive(true);
            }
            else
            {
                _crown.gameObject.SetActive(false);
            }

            _vipTimer.SetUpVip("main_menu_vip_timer", "main_menu_endless_vip", onTimerEnded);
        }

        /// <summary>
        /// Places from 0 to 50 are shown; outside that range the label is hidden and the cup sprite
        /// is left as it was. Places up to 3 get the gold cup, so 0 does too. For example, 2 shows
        /// gold, 10 shows blue, and 51 or -1 hide the label.
        /// </summary>
        private void SetRatingPos(int playerPlace)
        {
            if (playerPlace > 50 || playerPlace < 0)
            {
                _ratingPlace.gameObject.SetActive(false);
            }
            else
            {
                _ratingPlace.gameObject.SetActive(true);
                if(playerPlace <= 3)
                {
                    _cup.sprite = _cupGold;
                }
                else
                {
                    _cup.sprite = _cupBlue;
                }
                _ratingPlace.text = playerPlace.ToString();
            }
        }
    }
}
