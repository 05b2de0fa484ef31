/*
 * Boost button that turns pointer input into a callback carrying its key type, and shows a boost's
 * active time or cooldown from server data. SetUp must run first: it supplies the callback, the
 * key reported on press, and the type that selects the icon and the sounds. Each OnServerUpdate
 * reads the flags and total time, plays sounds or sends an ability event through
 * ProcessBoostStatus, and restarts AnimateCooldown. AnimateCooldown blocks presses through
 * _interactable and drives an overlay fill and countdown label until the time runs out.
 * StopInputUpdate ends all of this for good.
 */
using Belvatix;
using Belvatix.Audio;
using Belvatix.Debug;
using Belvatix.Global;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValbeZo
{
    internal class ButtonWithCooldown : MonoBehaviour, IPointerDownHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Inspector pair linking a boost type to its icon; GetSprite takes the first matching
        /// entry.
        /// </summary>
        [Serializable]
        private class ButtonSprite
        {
            [SerializeField]
            private BoostType _type;
            [SerializeField]
            private Sprite _sprite;

            public BoostType type { get { return _type; } }
            public Sprite sprite { get { return _sprite; } }
        }

        [SerializeField]
        private Image _image;
        [SerializeField]
        private Image _imageForCooldown;
        [SerializeField]
        Color _activeImageForCooldownColor = Color.green;
        [SerializeField]
        Color _cooldownImageForCooldownColor = Color.red;
        [SerializeField]
        private Text _timeoutLabel;

        [SerializeField]
        private Sprite _bonusTexture;
        [SerializeField]
        private Color _normalColor;
        [SerializeField]
        private Color _highlightColor;
        [SerializeField]
        private Color _pressedColor;
        [SerializeField]
        private Color _disabledColor;
        /// <summary>
        /// True: a press fires on click, down and up on the button. False: it fires on pointer
        /// down, and the colour returns to normal 0.3 s later.
        /// </summary>
        [SerializeField]
        private bool _isOnClickReaction = true;

        /// <summary>
        /// Label x positions for the two time layouts; AnimateCooldown adds _xOffset to whichever
        /// one applies.
        /// </summary>
        [SerializeField]
        private float _timeoutLabelThreeDigitOffsetX = 10;
        [SerializeField]
        private float _timeoutLabelFourDigitOffsetX = 5;

        /// <summary>
        /// Total seconds of the current active or cooldown phase, taken from fTimeTotal.
        /// </summary>
        private float _cooldownTime;
        /// <summary>
        /// realtimeSinceStartup at which the current phase ends; the phase started at this value
        /// minus _cooldownTime.
        /// </summary>
        private float _resetCooldownTime;
        /// <summary>
        /// False while AnimateCooldown runs, which blocks the callback and the pressed colour on
        /// pointer down.
        /// </summary>
        private bool _interactable = true;
        private bool _boostActive;
        private bool _cooldownActive;
        /// <summary>
        /// Extra label x shift: -90 while the boost is active, 0 during cooldown. The initial value
        /// lasts only until the first server update.
        /// </summary>
        private float _xOffset = -80;
        bool _checkServerUpdate = true;
        private Coroutine _coAnimateCooldown;

        /// <summary>
        /// Key reported to the callback; on the shared AnyBoost button it differs from
        /// _realBoostType.
        /// </summary>
        BoostType _boostType;

        private Action<BoostType> _onExecute;

        void Start()
        {
            _image.color = _normalColor;
        }

        /// <summary>
        /// Click-mode trigger. Execute(button) still drops non-left buttons and presses made during
        /// a cooldown.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (_isOnClickReaction == true)
            {               
                _image.color = _normalColor;
                Execute(eventData.button);
            }
        }

        /// <summary>
        /// The pressed colour shows only when interactable. In down mode the press fires here, and
        /// the colour reset is scheduled only on an active object, since Unity does not start
        /// coroutines on an inactive one.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (_interactable == true)
            {
                _image.color = _pressedColor;
            }

            if (_isOnClickReaction == false)
            {
                Execute(eventData.button);

                if (gameObject.activeInHierarchy == true)
                {
                    StartCoroutine(CoSetNormalColor());
                }
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _image.color = _highlightColor;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _image.color = _normalColor;
        }

        /// <summary>
        /// Must be called before any press, because _onExecute is null until then. SetNativeSize
        /// resizes the image to the chosen sprite.
        /// </summary>
        public void SetUp(BoostType type, BoostType spriteType, Action<BoostType> onExecute)
        {
            _boostType = type;
            _onExecute = onExecute;

            _realBoostType = spriteType;
            _image.sprite = GetSprite( spriteType);
            _image.SetNativeSize();
        }

        /// <summary>
        /// Programmatic press used by BaseInput.PressButton; it acts as a left-button tap in either
        /// reaction mode.
        /// </summary>
        public void Execute()
        {
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            eventData.button = PointerEventData.InputButton.Left;

            if (_isOnClickReaction == true)
            {
                _image.color = _pressedColor;
                Execute(eventData.button);

                if (gameObject.activeInHierarchy == true)
                {
                    StartCoroutine(CoSetNormalColor());
                }
            }
            else
            {
                OnPointerDown(eventData);
            }
        }

        /// <summary>
        /// Linear search over the inspector list; returns null when no entry matches.
        /// </summary>
        private Sprite GetSprite(BoostType spriteType)
        {
            Sprite sprite = null;

            foreach (var btnSprite in _buttonSprites)
            {
                if (btnSprite.type == spriteType)
                {
                    sprite = btnSprite.sprite;
                    break;
                }
            }

            return sprite;
        }

        /// <summary>
        /// Restores the normal colour 0.3 s after a programmatic or pointer-down press.
        /// </summary>
        IEnumerator CoSetNormalColor()
        {
            yield return new WaitForSeconds(0.3f);
            _image.color = _normalColor;
        }

        /// <summary>
        /// Only left-button presses made outside a cooldown reach the callback.
        /// </summary>
        void Execute(PointerEventData.InputButton inputButton)
        {
            if (_interactable == true
                && inputButton == PointerEventData.InputButton.Left)
            {
                _onExecute(_boostType);
            }
        }

        /// <summary>
        /// Ignored after StopInputUpdate. Each update restarts the timer for the full fTimeTotal
        /// from now, replacing any running animation. The overlay takes the active colour while the
        /// boost runs and the cooldown colour otherwise.
        /// </summary>
        public void OnServerUpdate(SpDataModel bonusData)
        {
            if (_checkServerUpdate == true)
            {
                _boostActive = bonusData.Get<bool>("bBoostActive");
                _cooldownActive = bonusData.Get<bool>("bCooldownActive");
                _cooldownTime = bonusData.Get<float>("fTimeTotal");

                ProcessBoostStatus();

                if (_boostActive == true)
                {
                    _imageForCooldown.color = _activeImageForCooldownColor;
                    _xOffset = -90;
                }
                else
                {
                    _imageForCooldown.color = _cooldownImageForCooldownColor;
                    _xOffset = 0;
                }

                // With neither flag set, no new animation starts.
                if (gameObject.activeInHierarchy == true
                    && ((_cooldownActive == true)
                        || _boostActive == true))
                {
                    if (_coAnimateCooldown != null)
                        StopCoroutine(_coAnimateCooldown);
                    _resetCooldownTime = Time.realtimeSinceStartup + _cooldownTime;
                    _coAnimateCooldown = StartCoroutine(AnimateCooldown());
                }
            }
        }

        /// <summary>
        /// Elapsed time is recomputed from realtimeSinceStartup each frame, so the timer ignores
        /// Time.timeScale. A total of 0.1 s or less skips the loop and unlocks the button at once.
        /// </summary>
        IEnumerator AnimateCooldown()
        {
            EnableCooldown();
            float lerpValue = 0;
            float currentTime = 0;
            while (lerpValue < 1
                && _cooldownTime > 0.1f)
            {                
                currentTime = Time.realtimeSinceStartup - (_resetCooldownTime - _cooldownTime);
                // Mathf.Lerp clamps to 0..1, so lerpValue reaches 1 once elapsed time reaches the
                // total, and the loop ends. The fill grows while the boost is active and shrinks
                // during cooldown.
                lerpValue = Mathf.Lerp(0f, 1f, currentTime / _cooldownTime);
                _imageForCooldown.fillAmount = _boostActive == true? lerpValue : (1 - lerpValue);

                float timeLeft = _cooldownTime - currentTime;
                int minutesLeft = (int) (timeLeft / 60);
                int secondsLeft = (int)(timeLeft % 60);
                int miliseconds = (int)((timeLeft - Mathf.Floor(timeLeft)) * 10);
                // Over a minute the label shows minutes and two-digit seconds, e.g. 75.4 s gives
                // 1:15. Under a minute it shows seconds and tenths, e.g. 12.5 s gives 12:5.
                _timeoutLabel.text = minutesLeft > 0 ? string.Format("{0}:{1:D2}", minutesLeft, secondsLeft)
                    : string.Format("{0}:{1:D1}", secondsLeft, miliseconds);

                // Sub-minute times of 10 s or more use the four-digit offset; all others use the
                // three-digit one.
                if (minutesLeft <= 0 && secondsLeft >= 10)
                {
                    _timeoutLabel.transform.localPosition = new Vector3(_timeoutLabelFourDigitOffsetX + _xOffset, 0, 0);
                }
                else
                {
                    _timeoutLabel.transform.localPosition = new Vector3(_timeoutLabelThreeDigitOffsetX + _xOffset, 0, 0);
                }

                yield return null;
            }

            DisableCooldown();
        }
        private void EnableCooldown()
        {
            _imageForCooldown.gameObject.SetActive(true);
            _timeoutLabel.gameObject.SetActive(true);

            _interactable = false;
        }
        private void DisableCooldown()
        {
            _imageForCooldown.gameObject.SetActive(false);
            _timeoutLabel.gameObject.SetActive(false);

            _interactable = true;
        }

        /// <summary>
        /// Type that picks the icon and the activation sound; set from SetUp's spriteType.
        /// </summary>
        private BoostType _realBoostType;

        [SerializeField]
        private ButtonSprite[] _buttonSprites;

        /// <summary>
        /// Stops the cooldown animation and any pending colour reset, and blocks later server
        /// updates. The overlay, label and _interactable stay as they were at that moment.
        /// </summary>
        public void StopInputUpdate()
        {
            StopAllCoroutines();
            _checkServerUpdate = false;
        }

        /// <summary>
        /// Runs on every server update, not only when the flags change, so the matching sound plays
        /// each time. Active without cooldown counts as activation. For slow rocket and firework
        /// the cooldown flag alone counts instead, so with only cooldown set those two play both
        /// the activation and the deactivation sound.
        /// </summary>
        private void ProcessBoostStatus()
        {
            bool abilityActivated = _boostActive && (_cooldownActive == false);
            {
                if (_realBoostType == BoostType.CShipBoostSlowRocket || _realBoostType == BoostType.CShipBoostFirework)
                {
                    abilityActivated = _cooldownActive;
                }
            }

            if (abilityActivated == true)
                OnAbilityActivate();

            bool abilityDeactivated = _boostActive == false && _cooldownActive == true;

            if (abilityDeactivated == true)
                OnAbilityDeactivate();

            bool isAvailableToUse = _boostActive == false && _cooldownActive == false;

            if (isAvailableToUse == true)
                OnAbilityReadyToUse();
        }

        /// <summary>
        /// Sends on_use_ability with the enum name of the real type, then plays that type's clip.
        /// Types without a clip only log a warning.
        /// </summary>
        private void OnAbilityActivate()
        {
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send(
                "on_use_ability",
                "ability_id",
                _realBoostType.ToString());

            string clipName = null;
            switch (_realBoostType)
            {
                case BoostType.CShipBoostInvisibility:
                    {
                        clipName = "ablilty_2_activate";
                        break;
                    }
                case BoostType.CShipBoostInvulnerability:
                    {
                        clipName = "ablilty_1_activate";
                        break;
                    }
                case BoostType.CShipBoostElectricShock:
                    {
                        clipName = "ablilty_3_activate";
                        break;
                    }
                case BoostType.CShipBoostAccelerator:
                    {
                        clipName = "ablilty_5_activate";
                        break;
                    }
                case BoostType.CShipBoostFirework:
                    {
                        clipName = "ablilty_4_activate";
                        break;
                    }
                case BoostType.CShipBoostSlowRocket:
                    {
                        clipName = "ablilty_6_activate";
                        break;
                    }
                default:
                    {
                        SpDebug.LogWarning("activated unhandled boost type - " + _realBoostType);
                        break;
                    }
            }

            if (clipName != null)
            {
                SpScriptSingleton<SpCommonAudioManager>.sharedInstance.Play(clipName);
            }
        }

        private void OnAbilityDeactivate()
        {
            SpScriptSingleton<SpCommonAudioManager>.sharedInstance.Play("ability_deactivate");
        }

        private void OnAbilityReadyToUse()
        {
            SpScriptSingleton<SpCommonAudioManager>.sharedInstance.Play("ability_ready");
        }
    }
}
