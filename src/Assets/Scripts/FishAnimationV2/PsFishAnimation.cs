/*
 * Drives a Spine-animated fish that can switch between a live skeleton animation and a static
 * sprite, play emotion animations, turn as it moves and fade its mesh. Init runs once, either from
 * Awake or from the first state change, and hooks the skeleton's Complete event so that every
 * finished animation falls back to the looping idle. Update compares the current x position with
 * the last two samples, and TryStartTurnAnimation then either mirrors the sprite or plays a turn
 * clip. A new emotion via TryPlayEmotion starts only while the fish is idle or has none, so turns
 * and emotions run to completion first. SetAnimation picks the playback speed from the screen
 * radius and chooses sprite or skeleton mode.
 */
using System;
using UnityEngine;

namespace ValbeZo
{
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(SkeletonAnimation))]
    internal class PsFishAnimation : MonoBehaviour
    {
        /// <summary>
        /// The emotion or turn now playing; TryPlayEmotion accepts a new emotion only while this is
        /// IDLE or NONE, and TURN keeps SetAnimation from changing the time scale.
        /// </summary>
        private BlobEmotion _curEmotion = BlobEmotion.IDLE;
        [SerializeField] private float _yOffset;
        [SerializeField] private GameObject _turnEffectPrefab;

        /// <summary>
        /// The x positions from the last two frames; a turn is detected only when the current x
        /// lies on the same side of both.
        /// </summary>
        private float _prevPos;
        private float _prevPrevPos;
        /// <summary>
        /// 0 while no direction is known yet, otherwise 1 or -1 as set by TryStartTurnAnimation; in
        /// sprite mode it is also the sign given to the x scale.
        /// </summary>
        private int _direction;
        private SkeletonAnimation _skeletonAnimation;
        private PsMeshAlpha _meshAlpha;
        /// <summary>
        /// Time scale for emotions, taken from the last SetAnimation call.
        /// </summary>
        private float _animationSpeed = 1f;

        [SerializeField]
        private VerAnim[] _verAnims;
        /// <summary>
        /// Sum of all VerAnim weights, filled once in Init and used as the upper bound of the
        /// random roll in SetAnim.
        /// </summary>
        private int summVer = 0;
        [SerializeField]
        private bool _ignoreDirection = false;

        [SerializeField]
        private SpriteRenderer _staticFishSpriteRenderer;

        private State _curState;

        public bool isAnimStarted { get; private set; }
        public FishType fishType { get; set; }

        private bool _isInit = false;

        private Spine.Slot _slot;
        private Spine.Slot _slotTeeth_1;
        private Spine.Slot _slotTeeth_2;

        public float yOffset
        {
            get { return _yOffset; }
        }

        [Serializable]
        private class VerAnim
        {
            [SerializeField]
            private string _animName;
            [SerializeField]
            private int _verInPercent;
            [SerializeField]
            private bool _loop = false;

            public string animName
            {
                get { return _animName; }
            }

            public int verInPercent
            {
                get { return _verInPercent; }
            }

            public bool loop
            {
                get { return _loop; }
            }
        }

        private State curState
        {
            get
            {
                return _curState;
            }
            set
            {
                // The switch only runs on a real change, so setting the same state again does not
                // re-enable or re-scale anything.
                if (value != _curState)
                {
                    // Init guards itself, so this call does nothing when the setter is reached
                    // from inside Init.
                    Init();

                    switch (value)
                    {
                        case State.ShowSprite:
                            {
                                _skeletonAnimation.enabled = false;
                                _meshAlpha.SetMeshRendererEnabled(false);
                                _staticFishSpriteRenderer.gameObject.SetActive(true);
                                // With no known direction, the current scale is left as it is.
                                if (_direction != 0)
                                {
                                    transform.localScale = new Vector3(_direction * Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
                                }
                            }
                            break;
                        default:
                            {
                                _meshAlpha.SetMeshRendererEnabled(true);
                                _skeletonAnimation.enabled = true;
                                // Skeleton mode shows the turn through animations, so any
                                // mirroring left over from sprite mode is cleared.
                                transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
                                _staticFishSpriteRenderer.gameObject.SetActive(false);
                              }
                            break;
                    }

                    _curState = value;
                }
            }
        }

        private void Awake()
        {
            Init();
        }

        private void Update()
        {
            if (!_ignoreDirection)
            {
                int newDirection = 0;
                // Example: samples 0 then 1, current x 2, so x grew past both and the direction
                // becomes -1; a lone step back and forth leaves it 0 and nothing turns.
                if (_prevPrevPos < transform.position.x && _prevPos < transform.position.x)
                    newDirection = -1;
                if (_prevPrevPos > transform.position.x && _prevPos > transform.position.x)
                    newDirection = 1;

                TryStartTurnAnimation(newDirection);

                // The samples shift only while direction is tracked, so after a period of ignoring
                // direction the first comparison uses old positions.
                _prevPrevPos = _prevPos;
                _prevPos = transform.position.x;
            }
        }

        /// <summary>
        /// Both samples are set to the current x so that the next Update sees no movement, and with
        /// direction 0 the first real movement always counts as a turn.
        /// </summary>
        public void Reset()
        {
            _direction = 0;
            _prevPrevPos = transform.position.x;
            _prevPos = transform.position.x;

            SetAnimation(false, 1);

            PlayEmotion(BlobEmotion.IDLE);
        }

        public void TryStartTurnAnimation(int dir)
        {
            // A zero direction or a repeat of the current one does nothing.
            if (dir != 0 && dir != _direction)
            {
                _direction = dir;

                switch (curState)
                {
                    // In Undefined state only _direction changes.
                    case State.ShowSprite:
                        transform.localScale = new Vector3(_direction * Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
                        break;
                    case State.ShowAnimation:
                        string animName = null;

                        switch (_direction)
                        {
                            case 1:
                                {
                                    animName = "turn2";
                                }
                                break;
                            case -1:
                                {
                                    animName = "turn";
                                }
                                break;
                        }

                        // A turn plays at normal speed whatever the screen speed, and since it
                        // does not loop, its Complete event returns the fish to idle.
                        _skeletonAnimation.timeScale = 1;
                        _skeletonAnimation.loop = false;
                        _skeletonAnimation.AnimationName = animName;

                        _curEmotion = BlobEmotion.TURN;
                        break;
                }
            }
        }

        public void StartFishAnim()
        {
            isAnimStarted = true;

            PlayEmotion(BlobEmotion.IDLE);
        }

        public void StopFishAnim()
        {
            isAnimStarted = false;
        }

        /// <summary>
        /// Speed is the inverse of screenRadius, capped at 3: radius 2 gives 0.5, radius 0.5 gives
        /// 2, radius 0.2 would give 5 and is cut to 3, and radius 0 gives infinity, which is also
        /// cut to 3.
        /// </summary>
        public void SetAnimation(bool isPause, float screenRadius)
        {
            _animationSpeed = 1f / screenRadius;

            if (_animationSpeed > 3)
            {
                _animationSpeed = 3;
            }

            // A turn in progress keeps its time scale of 1; the new speed is applied by
            // PlayEmotion once the turn completes.
            if (_curEmotion != BlobEmotion.TURN)
            {
                _skeletonAnimation.timeScale = _animationSpeed;
            }

            if (isPause)
            {
                curState = State.ShowSprite;
            }
            else
            {
                curState = State.ShowAnimation;
            }
        }

        public void SetOrders(int order)
        {
            _meshAlpha.SetSortingOrder(order);
        }

        public void SetAlpha(float alpha)
        {
            // Alpha 0 marks the animation as stopped; any other alpha restarts it with idle only
            // while the GameObject is inactive.
            if (alpha == 0)
            {
                StopFishAnim();
            }
            else if (!gameObject.activeSelf)
            {
                StartFishAnim();
            }

            if (fishType == FishType.Shark)
            {
                // Each slot is looked up until it is found, and then the result is cached.
                if (_slot == null)
                {
                    _slot = _skeletonAnimation.skeleton.FindSlot("Layer 74");
                }
                if (_slotTeeth_1 == null)
                {
                    _slotTeeth_1 = _skeletonAnimation.skeleton.FindSlot("Layer 72 copy");
                }
                if (_slotTeeth_2 == null)
                {
                    _slotTeeth_2 = _skeletonAnimation.skeleton.FindSlot("Layer 73");
                }
                if (_slot != null)
                {
                    if (alpha == 1)
                    {
                        _slot.a = 1;
                    }
                    else
                    {
                        // The body slot stays faint while fading: alpha 0.8 gives 0.2, and only
                        // full opacity gives 1; the teeth slots follow alpha directly.
                        _slot.a = alpha * 0.25f;
                    }
                }
                if (_slotTeeth_1 != null)
                {
                    _slotTeeth_1.a = alpha;
                }
                if (_slotTeeth_2 != null)
                {
                    _slotTeeth_2.a = alpha;
                }
            }

            _meshAlpha.SetAlpha(alpha);
        }

        public void TryPlayEmotion(BlobEmotion emotion)
        {
            // Turns and other emotions are not interrupted; they finish, the Complete handler
            // plays idle, and then new emotions are accepted again.
            bool isNewEmotionAllowed = _curEmotion == BlobEmotion.NONE || _curEmotion == BlobEmotion.IDLE;

            if (isNewEmotionAllowed)
            {
                PlayEmotion(emotion);
            }
        }

        public void SetIsNeedIgnoreDirection(bool isNeedIgnoreDirection)
        {
            _ignoreDirection = isNeedIgnoreDirection;
        }

        private void Init()
        {
            if (!_isInit)
            {
                // The flag is set before the curState assignment at the end, because that setter
                // calls Init again.
                _isInit = true;

                _skeletonAnimation = GetComponent<SkeletonAnimation>();
                _meshAlpha = GetComponent<PsMeshAlpha>();
                // Called directly because this component's Awake may run before PsMeshAlpha's own
                // Awake.
                _meshAlpha.Init();

                for (int i = 0; i < _verAnims.Length; i++)
                {
                    summVer += _verAnims[i].verInPercent;
                }

                // Every completed animation on any track, including each lap of the looping idle,
                // calls back into PlayEmotion with IDLE.
                _skeletonAnimation.state.Complete += OnAnimationComplete;

                // _curState starts as Undefined, so this assignment is a real change and enables
                // the skeleton and mesh.
                curState = State.ShowAnimation;
            }
        }

        private void PlayEmotion(BlobEmotion emotion)
        {
            // Only idle loops; any other emotion plays once, and its Complete event brings back
            // idle.
            _skeletonAnimation.loop = emotion == BlobEmotion.IDLE;

            string animationName = AnimationNameForEmotion(emotion);
            try
            {
                // Assigning only on a change keeps a running idle from restarting when idle is
                // requested again, for example from the Complete handler.
                if (_skeletonAnimation.AnimationName != animationName)
                {
                    _skeletonAnimation.AnimationName = animationName;
                }
            }
            catch (Exception)
            {
                Debug.LogWarning("cant find corresponding animation named - " + animationName);
            }
            // The emotion is recorded even if no clip was found, so a failed emotion still blocks
            // TryPlayEmotion until a Complete arrives.
            _curEmotion = emotion;

            // Restores the screen-based speed, which a turn had set to 1.
            _skeletonAnimation.timeScale = _animationSpeed;            
        }

        private void OnAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
        {
            PlayEmotion(BlobEmotion.IDLE);
        }

        /// <summary>
        /// Weighted random pick: with weights 50, 30 and 20, summVer is 100, and a roll of 65
        /// passes the running totals 50 and 80, so index 1 is chosen.
        /// </summary>
        private void SetAnim(Spine.AnimationState state, int trackIndex, int loopCount)
        {
            int rand = UnityEngine.Random.Range(0, summVer);
            int maxVer = 0;
            int verIndex = -1;
            for (int i = 0; i < _verAnims.Length; i++)
            {
                maxVer += _verAnims[i].verInPercent;
                if (rand < maxVer)
                {
                    verIndex = i;
                    break;
                }
            }

            if (verIndex >= 0 && verIndex < _verAnims.Length)
            {
                // Clearing the name first makes even a repeat pick of the current clip a change of
                // name.
                _skeletonAnimation.AnimationName = string.Empty;
                _skeletonAnimation.loop = _verAnims[verIndex].loop;
                _skeletonAnimation.AnimationName = _verAnims[verIndex].animName;
            }
            else
            {
                // Reached when no entry is picked, for example with no entries or all-zero
                // weights, where Range(0, 0) returns 0 and 0 < 0 never holds.
                Debug.LogWarning(state + " ti:" + trackIndex + " lc:" + loopCount + " index:" + verIndex + " al:" + _verAnims.Length);
            }
        }

        /// <summary>
        /// Emotions without a case here, such as NONE and TURN, log a warning and return null.
        /// </summary>
        private string AnimationNameForEmotion(BlobEmotion emotion)
        {
            string str = null;
            switch (emotion)
            {
                case BlobEmotion.IDLE:
                {
                    str = "idle"; 
                }
                break;
                case BlobEmotion.ANGER:
                {
                    str = "anger"; 
                }
                break;
                case BlobEmotion.FRIGHT:
                {
                    str = "scary"; 
                }
                break;
                case BlobEmotion.SORROW:
                {
                    str = "sad"; 
                }
                break;
                case BlobEmotion.GLOAT:
                {
                    str = "gloat"; 
                }
                break;
                case BlobEmotion.SATISFACTION:
                {
                    str = "satisfaction"; 
                }
                break;
                case BlobEmotion.SURPRISE:
                {
                    str = "surprise"; 
                }
                break;
                case BlobEmotion.SHOCK:
                {
                    str = "shock"; 
                }
                break;
                default:
                {
                    Debug.LogWarning("unhandled emotion - " + emotion);
                }
                break;
            }
            return str;
        }

        private enum State
        {
            /// <summary>
            /// The default value of _curState, so the first assignment of either real state is
            /// always applied.
            /// </summary>
            Undefined,

            ShowAnimation,
            ShowSprite
        }
    }
}
