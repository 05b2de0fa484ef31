/*
 * Fills one friend-list row from a PsUserSettings record and its rank. It sets the name, rank,
 * rating, avatar and background, then shapes the action button by whether the row is the local
 * player, a friend who has the game, or a friend who does not. Init must run first, because it
 * stores the settings and callback that every private setup step and OnClick read.
 */
using Belvatix.Global;
using UnityEngine;
using UnityEngine.UI;

namespace ValbeZo
{
    class PsFriendItem : MonoBehaviour
    {
        [SerializeField] private Text _name;
        [SerializeField] private Image _avatar;
        [SerializeField] private Image _stateIndicator;
        [SerializeField] private GameObject _stateIndicatorBack;
        [SerializeField] private Color _stateOnlineColor;
        [SerializeField] private Color _stateOfflineColor;
        [SerializeField] private Color _stateBusyColor;
        [SerializeField] private Text _rank;
        [SerializeField] private Text _rating;
        [SerializeField] private Button _button;
        [SerializeField] private Image _buttonImage;
        [SerializeField] private Text _buttonText;
        [SerializeField] private Color _buttonChallengeColor;
        [SerializeField] private Color _buttonChallengeDisableColor;
        [SerializeField] private Color _buttonInviteColor;
        [SerializeField] private Sprite[] _backgroundSprites;
        [SerializeField] private Image _background;

        /// <summary>
        /// Set by Init and read by every setup step and by OnClick; it is null until Init runs.
        /// </summary>
        private PsUserSettings _settings = null;
        private System.Action<PsUserSettings> _onClick = null;

        /// <summary>
        /// The labels are filled first, then the button branch, the avatar and the background.
        /// SetBackgroundSprite can hide the rank label and move the avatar, so those layout changes
        /// come last.
        /// </summary>
        public void Init(PsUserSettings settings, System.Action<PsUserSettings> onClick, int rank)
        {
            _settings = settings;
            _onClick = onClick;

            _name.text = settings.userName;
            _rank.text = rank.ToString();
            _rating.text = settings.rating.ToString();

            if (settings.isThisPlayer == true)
            {
                SetUpThisPlayer();
            }
            else
            {
                SetUpOtherPlayer();
            }

            SetAvatar();

            SetBackgroundSprite(rank);
        }

        /// <summary>
        /// Hands the stored settings back to the callback given to Init. Calling this before Init
        /// throws, because _onClick is still null.
        /// </summary>
        public void OnClick()
        {
            _onClick(_settings);
        }

        /// <summary>
        /// The local player's own row gets no action button and no online indicator.
        /// </summary>
        private void SetUpThisPlayer()
        {
            _button.gameObject.SetActive(false);
            _stateIndicator.gameObject.SetActive(false);
            _stateIndicatorBack.SetActive(false);
        }

        private void SetUpOtherPlayer()
        {
            _button.gameObject.SetActive(true);

            // Friends who have the game get a challenge button. It is disabled and uses the
            // disabled colour only while they are Offline; Busy and Idle both leave it clickable.
            if (_settings.isInstallGame == true)
            {
                _stateIndicator.gameObject.SetActive(true);
                _stateIndicator.color = GetIndicatorColor(_settings.onlineStatus);

                _button.interactable = _settings.onlineStatus != PsUserSettings.OnlineStatus.Offline;

                _buttonText.text = "chalenge_button";
                _buttonImage.color = _settings.onlineStatus != PsUserSettings.OnlineStatus.Offline ? _buttonChallengeColor : _buttonChallengeDisableColor;
            }
            else
            {
                // Friends without the game can always be invited, whatever their status, and show
                // no status indicator.
                _button.interactable = true; 
                _stateIndicator.gameObject.SetActive(false);
                _stateIndicatorBack.SetActive(false);

                _buttonText.text = "invite_button";
                _buttonImage.color = _buttonInviteColor;
            }
        }

        private void SetAvatar()
        {
            // A download is requested only when there is no sprite yet but a URL exists. In every
            // other case the stored sprite, which may be null, is assigned directly and the native
            // size is not applied.
            if (_settings.avatarSprite == null && _settings.avatarUrl != null)
            {
                // Запрашиваем аватар из сети
                SpScriptSingleton<PsUsersLibrary>.sharedInstance.RequestForAvatar(_settings, OnDownloadComplete, null);
            }
            else
            {
                _avatar.sprite = _settings.avatarSprite;
            }
        }

        /// <summary>
        /// Download callback: assigns the sprite and resizes the image to its native size.
        /// </summary>
        private void OnDownloadComplete(Sprite sprite)
        {
            _avatar.sprite = sprite;
            _avatar.SetNativeSize();
        }

        /// <summary>
        /// Ranks 1 to 3 pick sprites 1 to 3. Any other rank, including 0 or a negative one, picks
        /// sprite 4 for a friend with the game or sprite 0 for one without. For example, rank 2
        /// uses _backgroundSprites[2], and rank 7 for a friend without the game uses
        /// _backgroundSprites[0], hides the rank text and centres the avatar. Indexes 0 to 4 are
        /// read, so the array needs five sprites to cover every case.
        /// </summary>
        private void SetBackgroundSprite(int rank)
        {
            Sprite backgroundSprite = null;

            switch (rank)
            {
                case 1:
                    {
                        backgroundSprite = _backgroundSprites[1];
                        break;
                    }
                case 2:
                    {
                        backgroundSprite = _backgroundSprites[2];
                        break;
                    }
                case 3:
                    {
                        backgroundSprite = _backgroundSprites[3];
                        break;
                    }
                default:
                    {
                        if (_settings.isInstallGame == true)
                        {
                            backgroundSprite = _backgroundSprites[4];
                        }
                        else
                        {
                            _rank.gameObject.SetActive(false);
                            backgroundSprite = _backgroundSprites[0];
                            _avatar.transform.localPosition = Vector3.zero; 
                        }
                        break;
                    }
            }

            _background.sprite = backgroundSprite;
        }

        /// <summary>
        /// Offline, and any status not listed, keep the offline colour; Busy maps to the busy
        /// colour and Idle to the online colour.
        /// </summary>
        private Color GetIndicatorColor(PsUserSettings.OnlineStatus onlineStatus)
        {
            Color reulst = _stateOfflineColor;
            switch (onlineStatus)
            {
                case PsUserSettings.OnlineStatus.Offline:
                    {
                        break;
                    }

                case PsUserSettings.OnlineStatus.Busy:
                    {
                        reulst = _stateBusyColor;
                        break;
                    }

                case PsUserSettings.OnlineStatus.Idle:
                    {
                        reulst = _stateOnlineColor;
                        break;
                    }
            }
            return reulst;
        }
    }
}
