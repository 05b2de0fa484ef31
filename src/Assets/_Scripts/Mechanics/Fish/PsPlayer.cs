/*
 * Keeps the on-screen look of one player blob in step with the state values pushed into it. Its
 * public Try* methods compare each value with a cached field and touch scene objects only when it
 * changes; those objects are the visibility alpha, immortality shield, slow debuff, electric field
 * and shock animation, coop triangles and flashing, name text and crown. DoSetActive runs Reset on
 * activation and Release on deactivation, and Release hands the fish animation back to the pool.
 * Init is expected after activation, since Reset sets the fish type to None so that a fresh
 * animation is fetched. The curColorIndex override lets coop colours replace the base colour for
 * the triangles.
 */
using Belvatix.Global;
using System.Collections;
using UnityEngine;

namespace ValbeZo
{
    internal class PsPlayer : PsBlob
    {
        [SerializeField] private float _rotationSpeed = 0.1f;
        [SerializeField] private PsMeshAlpha[] _meshesForInvisiblity;
        [SerializeField] private TextMesh _text;
        [SerializeField] private MeshRenderer _textMeshRenderer;
        [SerializeField] private float _invisibilityAlphaClient = 0.5f;
        /// <summary>
        /// Defaults to 0, so an invisible opponent ends up fully transparent unless the inspector
        /// sets another value.
        /// </summary>
        [SerializeField] private float _invisibilityAlphaOpponent;
        [SerializeField] private SkeletonAnimation _electroShockAnimation;
        [SerializeField] private MeshRenderer _electroShockMeshRenderer;
        private Transform _electroShockAnimationParent;
        /// <summary>
        /// Mirrors the active state of the electro shock object, so
        /// TryChangeElectricAnimationEnabled calls SetActive only on a real change.
        /// </summary>
        private bool _isElectroShockAnimObjActive;
        /// <summary>
        /// While true, the hit animation owns the electro object, and field-radius updates will not
        /// switch it back to the "Electro" animation.
        /// </summary>
        private bool _isElectroHitAnimationStarted;
        private bool _isVisible = true;
        private bool _isUnderSlowDebuff;

        private Quaternion _targetSpriteRotation;

        private bool _isImmortal;
        private int _id;
        private FishType _curFishType = FishType.None;

        [SerializeField] private Transform _playerFishTransform;
        [SerializeField] private Animator _bubbleAnimation;
        [SerializeField] private float _immortalChangeAlphaSpeed = 6f;
        [SerializeField] private float _immortalMinAlpha = 0.3f;
        private bool _isNeedIgnoreDirection;
        private PsFishAnimation _fishAnimation;
        private PsAnimationPool _animPool;
        private Coroutine _coImmortal;
        private Coroutine _coFlashCoop;
        private bool _coopMode;
        private bool _flashCoopMode;
        /// <summary>
        /// Both coop indexes use -1 for "none"; valid values index _spritesForCoopCircle.
        /// </summary>
        private int _curFlashCoopColorIndex = -1;
        private int _curCoopColorIndex = -1;

        private bool _isFriend;
        [SerializeField] private GameObject _coopTrianglesGO;
        [SerializeField] private SpriteRenderer[] _coopTriangles;
        [SerializeField] private Sprite[] _spritesForCoopCircle;

        [SerializeField] private SpriteRenderer _crown;
        private bool _isSetName;

        private bool _isClientBlob;

        [SerializeField] private GameObject _defence;
        [SerializeField] private PsMeshAlpha _defenceMeshAlpha;

        [SerializeField] private GameObject _slowDebuff;
        [SerializeField] private PsMeshAlpha _slowDebuffMeshAlpha;

        [SerializeField] private Color _colorForFriendName;

        public int blobId { get { return _id; } }

        public bool isSetName { get { return _isSetName; } }

        /// <summary>
        /// Priority is flashing coop colour, then coop colour, then the base colour. For example,
        /// with flash index 2 and coop index 1 this returns 2, and after flashing is set to -1 it
        /// returns 1.
        /// </summary>
        protected override int curColorIndex
        {
            get
            {
                if (_flashCoopMode)
                    return _curFlashCoopColorIndex;

                if (_coopMode)
                    return _curCoopColorIndex;

                return base.curColorIndex;
            }
        }

        public void Init(int fishType, int color, int id, bool isClientBlob, PsAnimationPool animPool)
        {
            _id = id;
            // Only fetches a new animation when the type differs from the cached one.
            TrySetFishType((FishType)fishType, animPool);
            TrySetColor(color);
        }

        /// <summary>
        /// Invisible blobs get _invisibilityAlphaClient (0.5 by default) when they are the client's
        /// own or a friend, and _invisibilityAlphaOpponent otherwise. Becoming visible restores
        /// alpha 1 everywhere.
        /// </summary>
        public void TryChangeVisibility(bool isVisibleToSet, bool isClientBlob)
        {
            if (isVisibleToSet != _isVisible)
            {
                if (isVisibleToSet)
                    ChangeVisibilityAlphaOne();
                else
                {
                    float invisibilityAlpha = (isClientBlob || _isFriend) ? _invisibilityAlphaClient : _invisibilityAlphaOpponent;
                    ChangeVisibilityAlpha(invisibilityAlpha);
                }

                _isVisible = isVisibleToSet;
            }
        }

        public void SetRealPosition(Vector3 realPos)
        {
            // Passes the diameter, radius * 2, as the debug object size.
            DebugGameObjectManager.sharedInstance.UpdateDebugGameObject(_id, realPos, radius * 2f);
        }

        public void TryChangeImmortal(bool isImmortal)
        {
            if(isImmortal != _isImmortal)
            {
                _isImmortal = isImmortal;
                _defence.SetActive(_isImmortal);
            }
        }

        /// <summary>
        /// A value at or past the sprite count wraps to 0 (with 4 sprites, 5 becomes 0); a negative
        /// value ends flashing. The stored index is the wrapped one, so the next change check
        /// compares against that.
        /// </summary>
        public void TryChangeFlashingCoop(int flashingCoopColor)
        {
            if (flashingCoopColor != _curFlashCoopColorIndex)
            {
                _curFlashCoopColorIndex = flashingCoopColor;
                if (_curFlashCoopColorIndex >= _spritesForCoopCircle.Length)
                {
                    _curFlashCoopColorIndex = 0;
                }
                
                if (_curFlashCoopColorIndex >= 0)
                {
                    _flashCoopMode = true;
                    // The old loop is stopped first, so only one flashing coroutine drives the
                    // alpha.
                    if (_coFlashCoop != null)
                        StopCoroutine(_coFlashCoop);
                    _coFlashCoop = StartCoroutine(CoFlashingCoop());
                    _coopTrianglesGO.SetActive(true);
                }
                else
                {
                    _flashCoopMode = false;
                    if (_coFlashCoop != null)
                    {
                        StopCoroutine(_coFlashCoop);
                        // Full alpha is restored only while visible, so an invisible blob keeps
                        // its invisibility alpha. The triangles stay on only if plain coop mode is
                        // still set.
                        if (_isVisible)
                            ChangeVisibilityAlphaOne();
                        _coFlashCoop = null;
                        _coopTrianglesGO.SetActive(_coopMode);
                    }
                }

                // The override ignores this argument and redraws using curColorIndex.
                SetCircle(0);
            }
        }

        public void TrySetCoopColor(int coopColorId, bool isFriend)
        {
            if (coopColorId != _curCoopColorIndex)
            {
                // Any index inside the sprite array turns coop mode on; -1 or anything out of
                // range turns it off and hides the triangles.
                if (_spritesForCoopCircle != null && coopColorId >= 0 && coopColorId < _spritesForCoopCircle.Length)
                {
                    _coopMode = true;

                    _coopTrianglesGO.SetActive(true);
                    // Only the client's own blob raises the "on_coop_mode_activated" event.
                    if (_isClientBlob)
                        SpEventDispatcher.sharedInstance.Send("on_coop_mode_activated", false);
                }
                else
                {
                    _coopTrianglesGO.SetActive(false);
                    _coopMode = false;
                }

                _isFriend = isFriend;
                // The friend colour is used only once a name has been set; otherwise the text
                // stays white.
                if (_isFriend && _isSetName)
                    _text.color = _colorForFriendName;
                else
                    _text.color = Color.white;

                _curCoopColorIndex = coopColorId;
                SetCircle(0);
            }
        }

        /// <summary>
        /// Starting a shock shows the electro object with "ElectroHit", and ending it clears the
        /// animation and hides the object. The SHOCK emotion is requested again on every call while
        /// shocked, so the starting call asks for it twice.
        /// </summary>
        public void TryChangeIsUnderElectricShock(bool isUnderElectricShock)
        {
            if (isUnderElectricShock && !_isElectroHitAnimationStarted)
            {
                TryChangeElectricAnimationEnabled(isUnderElectricShock);
                _electroShockAnimation.AnimationName = "ElectroHit";
                _isElectroHitAnimationStarted = true;
                TryPlayEmotion(BlobEmotion.SHOCK);
            }
            else if (!isUnderElectricShock && _isElectroHitAnimationStarted)
            {
                _electroShockAnimation.AnimationName = null;
                _isElectroHitAnimationStarted = false;
                TryChangeElectricAnimationEnabled(isUnderElectricShock);
            }
            if (isUnderElectricShock)
                TryPlayEmotion(BlobEmotion.SHOCK);
        }

        public void TryChangeIsUnderSlowDebuff(bool isUnderSlowDebuff)
        {
            if (isUnderSlowDebuff != _isUnderSlowDebuff)
            {
                _isUnderSlowDebuff = isUnderSlowDebuff;
                _slowDebuff.SetActive(_isUnderSlowDebuff);
            }
        }
 
        public void TryChangeElecticFieldRadius(float electricFieldRadius)
        {
            if (!_isElectroHitAnimationStarted)
            {
                // A radius above 0.1 counts as an active field, and 0.1 or less hides the electro
                // object. This branch is skipped while a hit animation runs.
                bool isElectroFieldActive = electricFieldRadius > 0.1;

                TryChangeElectricAnimationEnabled(isElectroFieldActive ? true : false);
                if (isElectroFieldActive)
                    _electroShockAnimation.AnimationName = "Electro";
            }

            if (_isElectroShockAnimObjActive)
                _electroShockAnimationParent.localScale = Vector3.one * (electricFieldRadius + radius);
        }

        /// <summary>
        /// The client's own blob never shows its name, but it is still marked as named. Other blobs
        /// rewrite the text only when the string differs. The crown follows isVip, and SetActive is
        /// called only on a change.
        /// </summary>
        public void TrySetName(string str, bool isClientBlob, bool isVip)
        {
            if (isClientBlob)
            {
                _isSetName = true;
                _text.text = string.Empty;
                _text.gameObject.SetActive(false);
                _isClientBlob = true;
            }
            else if(!_text.text.Equals(str))
            {
                _text.gameObject.SetActive(true);
                _text.text = str;
                _isSetName = true;
                _isClientBlob = false;
                if(_isFriend)
                    _text.color = _colorForFriendName;
                else
                    _text.color = Color.white;
            }

            if (isVip)
            {
                if (!_crown.gameObject.activeSelf)
                    _crown.gameObject.SetActive(true);
            }
            else if (_crown.gameObject.activeSelf)
                _crown.gameObject.SetActive(false);
        }

        public void SetTextScale(float zoomKoeff)
        {
            // The radius > 0 guard prevents a division by zero below.
            if (isSetName && _text.gameObject.activeSelf && radius > 0f)
            {
                // For a radius between 3 and 6 the clamp cancels the division, giving 0.03 * zoom.
                // Outside that range the scale varies inversely: radius 10 at zoom 1 gives
                // 3*6/100/10 = 0.018, and radius 2 gives 3*3/100/2 = 0.045.
                float scale = 3f * zoomKoeff * Mathf.Clamp(radius, 3f, 6f) / 100f / radius;
                _text.transform.localScale = new Vector3(scale, scale, 1f);
            }
        }

        public void SetIsNeedIgnoreDirection(bool isNeedIgnoreDirection)
        {
            _isNeedIgnoreDirection = isNeedIgnoreDirection;
        }

        public void TryStartTurnAnimation(int dir)
        {
            _fishAnimation.TryStartTurnAnimation(dir);
        }

        /// <summary>
        /// The index argument is ignored. The triangles take the sprite for curColorIndex, which
        /// may be a coop colour, while the circle and the first invisibility mesh always use
        /// base.curColorIndex.
        /// </summary>
        protected override void SetCircle(int index)
        {
            if (_coopMode || _flashCoopMode)
            {
                for (int i = 0; i < _coopTriangles.Length; i++)
                {
                    _coopTriangles[i].color = Color.white; 
                    _coopTriangles[i].sprite = _spritesForCoopCircle[curColorIndex];
                }
            }

            _meshesForInvisiblity[0].SetMaterial(materialsForCircle[base.curColorIndex]);
            base.SetCircle(base.curColorIndex);
        }

        protected override void DoSetActive(bool isActive)
        {
            if (isActive)
                Reset();
            else
                Release();
        }

        protected override void DoSetScreenRadius(float screenRadius)
        {
            // The fish animation gets every update; the bubble animator is toggled only when the
            // paused state flips.
            bool isPausedToSet = screenRadius < radiusForPausedAnimation;

            _fishAnimation.SetAnimation(isPausedToSet, screenRadius);
            if(isPausedToSet != isPaused)
            {
                isPaused = isPausedToSet;
                _bubbleAnimation.enabled = !isPaused;
            }
        }

        /// <summary>
        /// Layers above the base order are: fish +1, crown +2, invisibility meshes +3 upward by
        /// index, electro +4, text +5, shield +6, slow debuff +7.
        /// </summary>
        protected override void SetOrders(int order)
        {
            _textMeshRenderer.sortingOrder = order + 5;
            _electroShockMeshRenderer.sortingOrder = order + 4;
            _fishAnimation.SetOrders(order + 1);
            for(int i = 0; i < _meshesForInvisiblity.Length; i++)
                _meshesForInvisiblity[i].SetSortingOrder(order + 3 + i);
            _crown.sortingOrder = order + 2;
            _defenceMeshAlpha.SetSortingOrder(order + 6);
            _slowDebuffMeshAlpha.SetSortingOrder(order + 7);
        }

        protected override void DoTryPlayEmotion(BlobEmotion emotion)
        {
            _fishAnimation.TryPlayEmotion(emotion);
        }

        /// <summary>
        /// Clears per-life state when the blob becomes active. It also caches the electro object's
        /// parent, which TryChangeElecticFieldRadius scales.
        /// </summary>
        private void Reset()
        {
            _curFishType = FishType.None;
            ResetRadius();
            _isImmortal = false;
            _isVisible = true;
            isPaused = false;
            _defence.SetActive(false);
            _slowDebuff.SetActive(_isImmortal);
            _electroShockAnimationParent = _electroShockAnimation.gameObject.transform.parent;
            _electroShockAnimation.gameObject.SetActive(false);
            _isElectroShockAnimObjActive = false;
            _isElectroHitAnimationStarted = false;
            // Each blob's bubbles run at a random speed between 0.8 and 1.2.
            _bubbleAnimation.speed = 1f + Random.Range(-0.2f, 0.2f);
            _isFriend = false;
            _isSetName = false;
            // Text is scaled to zero until SetTextScale sizes it.
            _text.transform.localScale = new Vector3(0f, 0f, 1f);
            _text.color = Color.white;
            _bubbleAnimation.enabled = true;
            _coopTrianglesGO.SetActive(false);
        }

        /// <summary>
        /// Clears everything when the blob goes inactive so a reused object starts clean. It stops
        /// the immortal and flashing coroutines along with any others.
        /// </summary>
        private void Release()
        {
            StopAllCoroutines();
            _isClientBlob = false;
            _isFriend = false;
            _isImmortal = false;
            _isUnderSlowDebuff = false;
            _isSetName = false;
            _text.text = string.Empty;
            _text.transform.localScale = new Vector3(0f, 0f, 1f);
            _text.color = Color.white;
            _defence.SetActive(false);
            _slowDebuff.SetActive(false);

            // ChangeVisibilityAlphaOne calls into _fishAnimation, so it must run before the field
            // is nulled below. Without an animation, the variant that skips it is used.
            if(_animPool != null && _fishAnimation != null)
            {
                _fishAnimation.StopFishAnim();
                _animPool.ReleaseFishAnimObj(_fishAnimation);
                ChangeVisibilityAlphaOne();
            }
            else
                ChangeVisibilityAlphaWithoutAnim(1f);
            _fishAnimation = null;
            _curFishType = FishType.None;
            _bubbleAnimation.enabled = false;
            _electroShockAnimation.AnimationName = null;
            _isElectroHitAnimationStarted = false;
            TryChangeElectricAnimationEnabled(false);
            _coopMode = false;
            _flashCoopMode = false;
            _curCoopColorIndex = -1;
            _curFlashCoopColorIndex = -1;
            _coFlashCoop = _coImmortal = null;
            _isVisible = true;
            isPaused = false;
            _coopTrianglesGO.SetActive(false);
        }

        /// <summary>
        /// Does nothing if the type is unchanged. Otherwise it takes an animation from the pool and
        /// remembers the pool so Release can return it.
        /// </summary>
        private void TrySetFishType(FishType fishType, PsAnimationPool animPool)
        {
            if (fishType != _curFishType)
            {
                _animPool = animPool;
                _curFishType = fishType;
                _fishAnimation = animPool.GetFishAnimObj(_curFishType, true);

                // SetParent keeps world position by default, which alters localScale, so the
                // pooled scale is saved and put back.
                Vector3 localScale = _fishAnimation.transform.localScale;
                _fishAnimation.transform.SetParent(_playerFishTransform);
                _fishAnimation.transform.localPosition = new Vector3(0f, _fishAnimation.yOffset, 0f);
                _fishAnimation.transform.localScale = localScale;

                // The ignore-direction flag is pushed before Reset and StartFishAnim, so the new
                // animation starts with it.
                _fishAnimation.SetIsNeedIgnoreDirection(_isNeedIgnoreDirection);
                _fishAnimation.Reset();
                _fishAnimation.StartFishAnim();
            }
        }

        /// <summary>
        /// Changes only the alpha channel, so coop and friend tints stay. Text and triangles are
        /// touched only while their objects are active.
        /// </summary>
        private void ChangeVisibilityAlpha(float alpha)
        {
            for (int i = 0; i < _meshesForInvisiblity.Length; i++)
                _meshesForInvisiblity[i].SetAlpha(alpha);

            _crown.color = ColorWithAlpha(_crown.color, alpha);
            if (_text.gameObject.activeSelf)
                _text.color = ColorWithAlpha(_text.color, alpha);

            if (_coopTrianglesGO.activeSelf)
            {
                for (int i = 0; i < _coopTriangles.Length; i++)
                    _coopTriangles[i].color = ColorWithAlpha(_coopTriangles[i].color, alpha);
            }

            _fishAnimation.SetAlpha(alpha);
            _defenceMeshAlpha.SetAlpha(alpha);
            _slowDebuffMeshAlpha.SetAlpha(alpha);
        }

        /// <summary>
        /// Besides alpha 1, it resets active triangles to white and re-applies the sprite for
        /// curColorIndex.
        /// </summary>
        private void ChangeVisibilityAlphaOne()
        {
            for (int i = 0; i < _meshesForInvisiblity.Length; i++)
                _meshesForInvisiblity[i].SetAlpha(1f);

            _crown.color = ColorWithAlpha(_crown.color, 1f);
            if (_text.gameObject.activeSelf)
                _text.color = ColorWithAlpha(_text.color, 1f);

            if (_coopTrianglesGO.activeSelf)
            {
                for (int i = 0; i < _coopTriangles.Length; i++)
                {
                    _coopTriangles[i].color = Color.white; 
                    _coopTriangles[i].sprite = _spritesForCoopCircle[curColorIndex];
                }
            }

            _fishAnimation.SetAlpha(1f);
            _defenceMeshAlpha.SetAlpha(1f);
            _slowDebuffMeshAlpha.SetAlpha(1f);
        }

        /// <summary>
        /// Same as ChangeVisibilityAlphaOne's triangle reset plus the given alpha, but it leaves
        /// _fishAnimation alone, for use when no animation is attached.
        /// </summary>
        private void ChangeVisibilityAlphaWithoutAnim(float alpha)
        {
            for (int i = 0; i < _meshesForInvisiblity.Length; i++)
                _meshesForInvisiblity[i].SetAlpha(alpha);

            _crown.color = ColorWithAlpha(_crown.color, alpha);
            if (_text.gameObject.activeSelf)
                _text.color = ColorWithAlpha(_text.color, alpha);

            if (_coopTrianglesGO.activeSelf)
            {
                for (int i = 0; i < _coopTriangles.Length; i++)
                {
                    _coopTriangles[i].color = Color.white;
                    _coopTriangles[i].sprite = _spritesForCoopCircle[curColorIndex];
                }
            }

            _defenceMeshAlpha.SetAlpha(alpha);
            _slowDebuffMeshAlpha.SetAlpha(alpha);
        }

        private Color ColorWithAlpha(Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }

        private Color ColorWithMaxAlpha(Color color, float alpha, float maxAlpha)
        {
            color.a = maxAlpha * alpha;
            return color;
        }

        private IEnumerator CoImmortal()
        {
            float alpha = 1f;
            float t = 0f;
            while (true)
            {
                // |sin t| scaled into [min, 1]. With min 0.3, t = 0 gives 0.3 and t = π/2 gives 1.
                // _immortalChangeAlphaSpeed sets how fast t advances per second.
                alpha = Mathf.Abs(Mathf.Sin(t)) * (1f - _immortalMinAlpha) + _immortalMinAlpha;

                t += Time.deltaTime * _immortalChangeAlphaSpeed;
                ChangeVisibilityAlpha(alpha);
                yield return null;
            }
        }

        /// <summary>
        /// Same pulse as CoImmortal, but frames are skipped while invisible so the invisibility
        /// alpha is not overwritten.
        /// </summary>
        private IEnumerator CoFlashingCoop()
        {
            float alpha = 1f;
            float t = 0f;
            while (true)
            {
                alpha = Mathf.Abs(Mathf.Sin(t)) * (1f - _immortalMinAlpha) + _immortalMinAlpha;

                t += Time.deltaTime * _immortalChangeAlphaSpeed;
                if (_isVisible)
                    ChangeVisibilityAlpha(alpha);
                yield return null;
            }
        }

        /// <summary>
        /// Switches the object only on change. Hiding it also clears the animation name, so the
        /// next enable starts from whatever name the caller sets.
        /// </summary>
        private void TryChangeElectricAnimationEnabled(bool isEnabledToSet)
        {
            if(isEnabledToSet != _isElectroShockAnimObjActive)
            {
                _electroShockAnimation.gameObject.SetActive(isEnabledToSet);
                _isElectroShockAnimObjActive = isEnabledToSet;
                if (!_isElectroShockAnimObjActive)
                    _electroShockAnimation.AnimationName = null;
            }
        }
    }
}
