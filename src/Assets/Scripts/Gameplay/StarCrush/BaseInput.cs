/*
 * Drives the in-match touch controls. It spawns boost buttons from a prefab into slot transforms
 * and copies the joystick offset into the game field's input manager every frame. It also places
 * three arrows: one for the player's own movement direction, one pointing toward a friend and one
 * toward a leader. Awake builds the fixed buttons and subscribes to server boost updates, and each
 * update either reuses a button or creates one. Init must run before Update does anything, because
 * it supplies the game field and input manager. The arrows fade through coroutines whose handles
 * are kept in fields, so a new fade can stop the previous one.
 */
using Belvatix;
using Belvatix.Audio;
using Belvatix.Global;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Belvatix.Debug;

namespace ValbeZo
{
    /// <summary>
    /// Arrow positions are computed in the local space of this object's RectTransform, with the
    /// rect centre as origin.
    /// </summary>
    internal class BaseInput : MonoBehaviour
    {
        [SerializeField]
        private ButtonWithCooldown _buttonPrefab;
        [SerializeField]
        private Transform[] _buttonPositionsRight;
        [SerializeField]
        private Transform[] _buttonPositionsLeft;

        [SerializeField]
        private Joystick _joystick;

        [SerializeField]
        private Transform _cheatMassBtnPosition;
        [SerializeField]
        private Transform _cheatMassDownBtnPosition;
        [SerializeField]
        private Transform _cheatSelfKillBtnPosition;
        [SerializeField]
        private Transform _cheatResetCooldownBtnPosition;

        /// <summary>
        /// Counts the buttons placed through CreateButton and serves as the index of the next slot
        /// in the left or right position array; cheat buttons never advance it.
        /// </summary>
        private int _commonSystemBtnsCount;

        [SerializeField]
        private Image _inputArrow;

        [SerializeField]
        private Image _leaderArrow;
        [SerializeField]
        private Text _leaderName;

        /// <summary>
        /// True while the leader arrow is shown or fading in; it becomes false as soon as the
        /// fade-out starts.
        /// </summary>
        private bool _hasLeader;

        /// <summary>
        /// Buttons keyed by boost type. Once an AnyBoost entry exists, every boost type without its
        /// own entry is routed to that one button (see OnBoostButtonUpdate and AddBtnType).
        /// </summary>
        private Dictionary<BoostType, ButtonWithCooldown> _buttons = new Dictionary<BoostType, ButtonWithCooldown>();

        /// <summary>
        /// Scratch vector written by both SetInputArrow and SetArrowPos; each fills all three
        /// components before use, so nothing carries over between calls.
        /// </summary>
        private Vector3 _translateVector = Vector3.zero;

        /// <summary>
        /// Margin in rect units subtracted from width and height before clamping, half of it on
        /// each side; e.g. 50 leaves 25 units to the edge.
        /// </summary>
        [SerializeField]
        private float _arrowDistanceFromBorder = 50;

        /// <summary>
        /// Null until Init assigns it from the game field; Update and every button callback rely on
        /// it.
        /// </summary>
        protected StarCrushInputManager inputManager { get; private set; }

        private Coroutine _coShowLeaderArrow;
        private Coroutine _coHideLeaderArrow;
        private Coroutine _coShowInputArrow;
        private Coroutine _coHideInputArrow;

        [SerializeField]
        private Image _friendArrow;
        [SerializeField]
        private Text _friendName;

        private bool _hasFriend;

        private Coroutine _coShowFriendArrow;
        private Coroutine _coHideFriendArrow;

        /// <summary>
        /// Starts at -1 so that the first friend with a non-negative colour id gets a sprite
        /// picked.
        /// </summary>
        private int _friendColorId = -1;
        [SerializeField]
        private Sprite[] _friendArrowSprites;

        private StarCrushGameFieldManager _gameField;
        private float _screenWidth;
        private bool _isStarted;

        /// <summary>
        /// Last arrow offset from the ship centre, kept so the arrow stays on the same side of the
        /// ship while it fades after input stops.
        /// </summary>
        private Vector3 _lastMoveVector = Vector3.zero;

        private bool _isbuttonsInLeft = true;

        private void Awake()
        {
            // A stored JoystickPosition of 1, or no stored value, puts boost buttons in the left
            // slots; any other value uses the right slots.
            _isbuttonsInLeft = PlayerPrefs.GetInt("JoystickPosition", 1) == 1;
            // Cheat buttons are created first and at their own fixed transforms, so they don't
            // take shared slots.
            if (SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.cheatsEnabled)
            {
                CreateCheatButtons();
            }

            // Attack and fire take slots 0 and 1 of the chosen side; the first server boost button
            // then takes slot 2.
            CreateButton(BoostType.CAttack);
            CreateButton(BoostType.CFire);

            // Server boost updates arrive through this event for the object's lifetime; OnDestroy
            // removes the handler.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_need_gs_buttons_update", OnBoostButtonUpdate);

            // Stays inactive until CoShowArrow activates it after the first movement input.
            _inputArrow.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            if (SpScriptSingleton<SpEventDispatcher>.hasInstance)
            {
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_need_gs_buttons_update", OnBoostButtonUpdate, true);
            }
        }

        private void Update()
        {
            // Nothing runs before Init, because the game field and input manager are still unset.
            if (_isStarted)
            {
                // The stick offset is copied in before inputManager.Update so that update works on
                // this frame's stick position.
                inputManager.movementVector = _joystick.normalizeOffset;
                inputManager.Update(Time.deltaTime);

                SetInputArrow();

                SetFriendArrow();

                SetLeaderArrow();
            }
        }
        /// <summary>
        /// Starts per-frame work and launches CoShowInputArrow, which waits for the first move
        /// input before showing the input arrow. Friend and leader arrows start hidden and appear
        /// later through SetFriendArrow and SetLeaderArrow.
        /// </summary>
        public void Init(StarCrushGameFieldManager gameField, float screenWidth)
        {
            _isStarted = true;

            _gameField = gameField;
            _screenWidth = screenWidth;

            inputManager = gameField.inputManager;

            StartCoroutine(CoShowInputArrow());

            _friendArrow.gameObject.SetActive(false);
            _leaderArrow.gameObject.SetActive(false);
        }

        public void InitJoystick(bool isVisible, bool isMovable, bool isNeedReturnStick, bool isLeft)
        {
            _joystick.Init(isVisible, isMovable, isNeedReturnStick, isLeft);
        }

        /// <summary>
        /// Triggers the button as if tapped. Types without a button of their own are ignored,
        /// including boosts that were routed to the AnyBoost button.
        /// </summary>
        public void PressButton(BoostType type)
        {
            if (_buttons.ContainsKey(type) == true)
            {
                _buttons[type].Execute();
            }
        }

        public bool CheckTouchInJoystick(Vector2 touchPos)
        {
            return _joystick.CheckTouchInJoystick(touchPos);
        }

        public Vector2 GetJoystickLocalPos()
        {
            return _joystick.GetJoystickLocalPos();
        }

        public Vector2 ScreenPointToJoystickLocalPos(Vector2 point)
        {
            return _joystick.ScreenPointToJoystickLocalPos(point);
        }

        public void SetJoystickOffset(Vector2 offset)
        {
            _joystick.SetOffset(offset);
        }

        public void SetJoystickNormalizedOffset(Vector2 offset)
        {
            _joystick.SetNormalizedOffset(offset);
        }

        public void ReleaseStick()
        {
            _joystick.ReleaseStick();
        }

        /// <summary>
        /// Stops every button's coroutines and makes it ignore later server updates; the buttons
        /// stay on screen.
        /// </summary>
        public void HideInputControls()
        {
            foreach(var button in _buttons.Values)
            {
                button.StopInputUpdate();
            }
        }

        /// <summary>
        /// Permanent boosts get no button. The class name is matched case-sensitively against
        /// BoostType names, and an unknown name becomes AnyBoost.
        /// </summary>
        private void OnBoostButtonUpdate(SpEventParam param)
        {
            SpDataModel newBoost = param.GetValue<SpDataModel>("common_data_model");

            String boostType = newBoost.Get<String>("sClassName");
            bool boostPermanent = newBoost.Get<bool>("bBoostPermanent");

            if (boostPermanent == true)
                return;

            bool enumExist = Enum.IsDefined(typeof(BoostType), boostType);
            BoostType type = BoostType.AnyBoost;
            if (enumExist == true)
            {
                type = (BoostType)Enum.Parse(typeof(BoostType), boostType);
            }

            // Once an AnyBoost button exists, any type without its own button is sent to it, so it
            // shows whichever such boost reported last. Otherwise a new button is made, and
            // AddBtnType may register it under AnyBoost and return that key.
            bool anyBoostButtonExist = _buttons.ContainsKey(BoostType.AnyBoost);

            if (_buttons.ContainsKey(type) == false)
            {
                if(anyBoostButtonExist == true)
                {
                    type = BoostType.AnyBoost;
                }
                else
                {
                    type = CreateButton(type);
                }
            }

            // At this point type always names an existing entry, either found or just created.
            _buttons[type].OnServerUpdate(newBoost);
        }

        /// <summary>
        /// Places the input arrow just inside the ship's radius in the movement direction and turns
        /// it toward the target move direction.
        /// </summary>
        private void SetInputArrow()
        {
            Vector3 shipPosProportion;
            float shipRadius;
            _gameField.GetClientBlobsCenterAndRadius(out shipPosProportion, out shipRadius);

            // The radius is scaled by width/1024, so it is treated as measured against a 1024-wide
            // reference; e.g. on a 2048-wide rect a radius of 100 becomes 200.
            float pxUnity = transform.GetComponent<RectTransform>().rect.width / 1024;
            shipRadius *= pxUnity;

            // Converts the fractional position to coordinates centred on the rect: with width
            // 2048, x 0.75 gives 0.75*2048 - 1024 = 512.
            shipPosProportion.x = shipPosProportion.x * transform.GetComponent<RectTransform>().rect.width - transform.GetComponent<RectTransform>().rect.width / 2;
            shipPosProportion.y = shipPosProportion.y * transform.GetComponent<RectTransform>().rect.height - transform.GetComponent<RectTransform>().rect.height / 2;

            // Position follows movementVector while the angle follows targetMoveVector. The arrow
            // sits at 90% of the ship radius and is clamped to the rect so it stays on screen.
            if (inputManager.targetMoveVector != Vector3.zero)
            {
                _lastMoveVector = inputManager.movementVector.normalized * shipRadius * 0.9f;
                _translateVector = shipPosProportion + _lastMoveVector;
                _translateVector.x = Mathf.Clamp(_translateVector.x, -transform.GetComponent<RectTransform>().rect.width / 2, transform.GetComponent<RectTransform>().rect.width / 2);
                _translateVector.y = Mathf.Clamp(_translateVector.y, -transform.GetComponent<RectTransform>().rect.height / 2, transform.GetComponent<RectTransform>().rect.height / 2);
                _translateVector.z = 0;
                _inputArrow.transform.localPosition = _translateVector;
                _inputArrow.transform.localEulerAngles = new Vector3(0, 0, CalcAngle(inputManager.targetMoveVector));
            }
            else
            {
                // Without input the last offset is reused, so the fading arrow keeps following the
                // ship on the side it last pointed to.
                _translateVector = shipPosProportion + _lastMoveVector;
                _translateVector.x = Mathf.Clamp(_translateVector.x, -transform.GetComponent<RectTransform>().rect.width / 2, transform.GetComponent<RectTransform>().rect.width / 2);
                _translateVector.y = Mathf.Clamp(_translateVector.y, -transform.GetComponent<RectTransform>().rect.height / 2, transform.GetComponent<RectTransform>().rect.height / 2);
                _translateVector.z = 0;
                _inputArrow.transform.localPosition = _translateVector;

                // Called every frame while idle; HideInputArrow starts a fade only when none is
                // running.
                HideInputArrow();
            }
        }

        /// <summary>
        /// Shows the friend arrow while the game field reports a friend whose screen vector lies
        /// outside -0.5..0.5 on either axis. Otherwise the arrow fades out once.
        /// </summary>
        private void SetFriendArrow()
        {
            if (_gameField.hasFriend)
            {
                if (_gameField.screenVectorToFriend.x < -0.5f
                    || _gameField.screenVectorToFriend.x > 0.5f
                    || _gameField.screenVectorToFriend.y < -0.5f
                    || _gameField.screenVectorToFriend.y > 0.5f)
                {
                    bool isImediately = false;

                    // On the first frame outside, any running fade is stopped and a 2-second
                    // fade-in starts. The arrow snaps into place instead of gliding from its old
                    // spot.
                    if (_hasFriend == false)
                    {
                        TryStopCoroutine(_coHideFriendArrow);
                        TryStopCoroutine(_coShowFriendArrow);
                        _coShowFriendArrow = StartCoroutine(CoShowArrow(_friendArrow, _friendName));

                        _hasFriend = true;

                        isImediately = true;
                    }

                    // A changed name also snaps the arrow. The sprite is re-picked only inside
                    // this branch, so a colour change with an unchanged name is not applied.
                    if (!_friendName.text.Equals(_gameField.friendName))
                    {
                        _friendName.text = _gameField.friendName;
                        isImediately = true;

                        if (_friendColorId != _gameField.friendColorId)
                        {
                            _friendColorId = _gameField.friendColorId;

                            int colorId = 0;
                            // Ids outside the sprite array fall back to sprite 0; e.g. with 4
                            // sprites, an id of 4 or -1 uses index 0.
                            if (_friendColorId >= 0 && _friendColorId < _friendArrowSprites.Length)
                            {
                                colorId = _friendColorId;
                            }

                            _friendArrow.sprite = _friendArrowSprites[colorId];
                        }
                    }

                    SetArrowPos(_friendArrow, _gameField.screenVectorToFriend, isImediately);
                    return;
                }
            }

            // Reached when there is no friend or the vector is within -0.5..0.5. The fade-out
            // glides toward the friend's screen vector as captured now.
            if (_hasFriend == true)
            {
                TryStopCoroutine(_coHideFriendArrow);
                TryStopCoroutine(_coShowFriendArrow);
                _coHideFriendArrow = StartCoroutine(CoHideArrow(_friendArrow, _friendName, _gameField.screenVectorToFriend));

                _hasFriend = false;
            }
        }

        /// <summary>
        /// Same logic as SetFriendArrow but for the leader, with no sprite change. When leader and
        /// friend are the same player, only the friend arrow shows and a visible leader arrow fades
        /// out.
        /// </summary>
        private void SetLeaderArrow()
        {
            if (_gameField.isLeaderAndFriendTheSame == false && _gameField.hasLeader)
            {
                if (_gameField.screenVectorToLeader.x < -0.5f
                    || _gameField.screenVectorToLeader.x > 0.5f
                    || _gameField.screenVectorToLeader.y < -0.5f
                    || _gameField.screenVectorToLeader.y > 0.5f)
                {
                    bool isImediately = false;

                    if (_hasLeader == false)
                    {
                        TryStopCoroutine(_coHideLeaderArrow);
                        TryStopCoroutine(_coShowLeaderArrow);
                        _coShowLeaderArrow = StartCoroutine(CoShowArrow(_leaderArrow, _leaderName));

                        _hasLeader = true;

                        isImediately = true;
                    }

                    if (!_leaderName.text.Equals(_gameField.leaderName))
                    {
                        _leaderName.text = _gameField.leaderName;
                        isImediately = true;
                    }

                    SetArrowPos(_leaderArrow, _gameField.screenVectorToLeader, isImediately);
                    return;
                }
            }

            if (_hasLeader == true)
            {
                TryStopCoroutine(_coHideLeaderArrow);
                TryStopCoroutine(_coShowLeaderArrow);
                _coHideLeaderArrow = StartCoroutine(CoHideArrow(_leaderArrow, _leaderName, _gameField.screenVectorToLeader));

                _hasLeader = false;
            }
        }

        /// <summary>
        /// Stops the coroutine only if the handle is set; the handle field itself is left
        /// unchanged.
        /// </summary>
        private void TryStopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
        }

        /// <summary>
        /// Only one hide fade runs at a time. A running show fade is stopped and its handle
        /// cleared, so the two never change alpha together.
        /// </summary>
        private void HideInputArrow()
        {
            if (_coHideInputArrow == null)
            {
                if (_coShowInputArrow != null)
                {
                    StopCoroutine(_coShowInputArrow);
                    _coShowInputArrow = null;
                }

                _coHideInputArrow = StartCoroutine(CoHideInputArrow());
            }
        }
        /// <summary>
        /// Fades the input arrow from its current alpha to full at one unit per second, so from
        /// alpha 0.4 it takes about 0.6 s.
        /// </summary>
        private IEnumerator CoShowInputArrowFromCurrent()
        {
            float curAlpha = _inputArrow.color.a;
            while (curAlpha < 1)
            {
                curAlpha += Time.deltaTime;

                if(curAlpha > 1)
                {
                    curAlpha = 1;
                }

                _inputArrow.color = new Color(_inputArrow.color.r, _inputArrow.color.g, _inputArrow.color.b, curAlpha);

                yield return null;
            }
        }

        /// <summary>
        /// Fades the input arrow out at one unit per second and switches to a fade-in from the
        /// current alpha once movement input returns. The arrow stays active at alpha 0 rather than
        /// being deactivated.
        /// </summary>
        private IEnumerator CoHideInputArrow()
        {
            float curAlpha = _inputArrow.color.a;
            while (curAlpha > 0)
            {
                curAlpha -= Time.deltaTime;

                if(curAlpha < 0)
                {
                    curAlpha = 0;
                }

                _inputArrow.color = new Color(_inputArrow.color.r, _inputArrow.color.g, _inputArrow.color.b, curAlpha);

                yield return null;

                // Checked after each frame, so input mid-fade reverses the fade instead of letting
                // it finish.
                if(inputManager.targetMoveVector != Vector3.zero)
                {
                    _coShowInputArrow = StartCoroutine(CoShowInputArrowFromCurrent());
                    _coHideInputArrow = null;
                    yield break;
                }
            }

            // Once fully faded, waits here for input. _coHideInputArrow stays set meanwhile, so
            // HideInputArrow doesn't start another hide.
            while (inputManager.targetMoveVector == Vector3.zero)
                yield return null;

            _coHideInputArrow = null;
            _coShowInputArrow = StartCoroutine(CoShowInputArrowFromCurrent());
        }

        /// <summary>
        /// Waits for the first non-zero target direction, then starts the full fade-in, which also
        /// activates the arrow hidden in Awake.
        /// </summary>
        private IEnumerator CoShowInputArrow()
        {
            while (inputManager.targetMoveVector == Vector3.zero)
                yield return null;

            TryStopCoroutine(_coHideInputArrow);
            TryStopCoroutine(_coShowInputArrow);
            _coHideInputArrow = null;
            _coShowInputArrow = StartCoroutine(CoShowArrow(_inputArrow, null));

            yield break;
        }

        /// <summary>
        /// Starts from alpha 0 and activates the object, then raises the arrow's alpha, and the
        /// label's if one is given, by half a unit per second. Full alpha is reached after 2
        /// seconds.
        /// </summary>
        private IEnumerator CoShowArrow(Image arrow, Text name)
        {
            arrow.color = new Color(arrow.color.r, arrow.color.g, arrow.color.b, 0);
            arrow.gameObject.SetActive(true);
            float curAlpha = 0;
            while (curAlpha < 1)
            {
                curAlpha += Time.deltaTime / 2;

                if (curAlpha > 1)
                {
                    curAlpha = 1;
                }

                arrow.color = new Color(arrow.color.r, arrow.color.g, arrow.color.b, curAlpha);

                if(name != null)
                {
                    name.color = new Color(name.color.r, name.color.g, name.color.b, curAlpha);
                }

                yield return null;
            }
        }

        /// <summary>
        /// Lowers alpha from its current value at the same rate as CoShowArrow, so an arrow half
        /// faded in takes 1 second to vanish. screenPos is fixed when the fade begins; the arrow
        /// eases toward it each frame and is deactivated at alpha 0.
        /// </summary>
        private IEnumerator CoHideArrow(Image arrow, Text name, Vector2 screenPos)
        {
            float curAlpha = arrow.color.a;
            while (curAlpha > 0)
            {
                curAlpha -= Time.deltaTime / 2;

                if (curAlpha < 0)
                {
                    curAlpha = 0;
                }

                arrow.color = new Color(arrow.color.r, arrow.color.g, arrow.color.b, curAlpha);

                if (name != null)
                {
                    name.color = new Color(name.color.r, name.color.g, name.color.b, curAlpha);
                }

                yield return null;

                SetArrowPos(arrow, screenPos, false);
            }

            arrow.gameObject.SetActive(false);

            yield break;
        }

        /// <summary>
        /// Scales the screen vector by half the rect size, so 1 lands on the edge and 0.5 halfway
        /// there, then clamps inside the border margin. E.g. with width 1024, x 2.0 gives 1024,
        /// clamped to (1024-50)/2 = 487.
        /// </summary>
        private void SetArrowPos(Image arrow, Vector2 screenPos, bool isImediately)
        {
            _translateVector = new Vector3(screenPos.x * transform.GetComponent<RectTransform>().rect.width / 2, screenPos.y * transform.GetComponent<RectTransform>().rect.height / 2, 0);
            _translateVector.x = Mathf.Clamp(_translateVector.x, -(transform.GetComponent<RectTransform>().rect.width - _arrowDistanceFromBorder) / 2, (transform.GetComponent<RectTransform>().rect.width - _arrowDistanceFromBorder) / 2);
            _translateVector.y = Mathf.Clamp(_translateVector.y, -(transform.GetComponent<RectTransform>().rect.height - _arrowDistanceFromBorder) / 2, (transform.GetComponent<RectTransform>().rect.height - _arrowDistanceFromBorder) / 2);

            // Snapping is used when an arrow first appears or its name changes. Otherwise position
            // eases at 3x and rotation at 1x deltaTime per frame toward the target.
            if (isImediately)
            {
                arrow.transform.localPosition = _translateVector;
                // The arrow points outward from the rect centre along its own position.
                arrow.transform.localEulerAngles = new Vector3(0, 0, CalcAngle(_translateVector));
            }
            else
            {
                arrow.transform.localPosition = Vector3.Lerp(arrow.transform.localPosition, _translateVector, Time.deltaTime * 3);
                arrow.transform.localEulerAngles = new Vector3(0, 0, Mathf.LerpAngle(arrow.transform.localEulerAngles.z, CalcAngle(_translateVector), Time.deltaTime));
            }
        }

        /// <summary>
        /// Turns a direction into a z rotation measured counter-clockwise from up, in 0..360.
        /// Vector2.Angle is unsigned (0..180), so vectors on the right half are mirrored: (1,0) is
        /// 90 from up and 0 from right, giving 180 + 90 = 270; (-1,0) stays 90; (0,1) stays 0.
        /// </summary>
        private float CalcAngle(Vector2 from)
        {
            float startAngle = Vector2.Angle(from, Vector3.up);
            float endAngle = Vector2.Angle(from, Vector3.right);
            if (endAngle < 90)
            {
                startAngle = 180 + (180 - startAngle);
            }

            return startAngle;
        }

        /// <summary>
        /// Puts a non-cheat button into the next slot of the chosen side. The counter grows even
        /// when the array is exhausted; btnPosition then stays null and the button is parented to
        /// no transform.
        /// </summary>
        private BoostType CreateButton(BoostType type)
        {
            Transform btnPosition = null;
            if (_isbuttonsInLeft == true)
            {
                if (_commonSystemBtnsCount < _buttonPositionsLeft.Length)
                {
                    btnPosition = _buttonPositionsLeft[_commonSystemBtnsCount];
                }
            }
            else
            {
                if (_commonSystemBtnsCount < _buttonPositionsRight.Length)
                {
                    btnPosition = _buttonPositionsRight[_commonSystemBtnsCount];
                }
            }

            _commonSystemBtnsCount++;

            return AddBtnType(type, btnPosition);
        }

        /// <summary>
        /// Callback given to every button; it forwards the button's key type to the input manager
        /// set by Init.
        /// </summary>
        private void OnButtonClick(BoostType type)
        {
            inputManager.Press(type);
        }

        private void CreateCheatButtons()
        {
            AddBtnType(BoostType.CCheatMass, _cheatMassBtnPosition);
            AddBtnType(BoostType.CCheatMassDown, _cheatMassDownBtnPosition);
            AddBtnType(BoostType.CCheatSelfKill, _cheatSelfKillBtnPosition);
            AddBtnType(BoostType.CCheatResetCooldown, _cheatResetCooldownBtnPosition);
        }

        /// <summary>
        /// Instantiates the prefab under btnParent at local origin with unit scale and registers
        /// it. Fixed types keep their own key. Any other type becomes the AnyBoost button but still
        /// shows its own type's sprite, and AnyBoost is returned so the caller uses that key.
        /// Dictionary.Add throws on an existing key, so callers only add types not yet in _buttons.
        /// </summary>
        private BoostType AddBtnType(BoostType t, Transform btnParent)
        {
            BoostType resultBtnType = t;

            var newBtn = Instantiate(_buttonPrefab.gameObject).GetComponent<ButtonWithCooldown>();
            newBtn.transform.SetParent(btnParent);
            newBtn.transform.localPosition = Vector3.zero;
            newBtn.transform.localScale = Vector3.one;

            if (t == BoostType.CAttack
                || t == BoostType.CFire
                || t == BoostType.CCheatMass
                || t == BoostType.CCheatMassDown
                || t == BoostType.CCheatSelfKill
                || t == BoostType.CCheatResetCooldown
                || _buttons.ContainsKey(BoostType.AnyBoost))
            {
                newBtn.SetUp(t, t, OnButtonClick);
                _buttons.Add(t, newBtn);
            }
            else
            {
                newBtn.SetUp(BoostType.AnyBoost, t, OnButtonClick);
                _buttons.Add(BoostType.AnyBoost, newBtn);
                resultBtnType = BoostType.AnyBoost;
            }

            return resultBtnType;
        }
    }
}
