/*
 * Drives an on-screen joystick made of a base that can move inside a bounded move area and a stick
 * that is offset from that base. Init sizes the move and touch rects from the grandparent rect and
 * can re-anchor them. After that, CheckTouchInJoystick decides whether a screen point grabs the
 * joystick and, when the base is movable, jumps the base to that point. SetOffset or
 * SetNormalizedOffset then place the stick and publish normalizeOffset, and ReleaseStick animates
 * the stick back to center. All the animations are coroutines on this component, so each entry
 * point calls StopAllCoroutines before starting a new one.
 */
using System.Collections;
using Belvatix.Global;
using UnityEngine;

namespace ValbeZo
{
    class Joystick : MonoBehaviour
    {
        [SerializeField]
        private Transform _stick;

        [SerializeField]
        private RectTransform _moveRectTransform;

        [SerializeField]
        private RectTransform _touchRectTransform;

        [SerializeField]
        private RectTransform _joystickRectTransform;

        /// <summary>
        /// Largest stick distance from the base in local units, and also the divisor that maps
        /// stick position to normalizeOffset, so a stick 150 units out reads as length 1.
        /// </summary>
        [SerializeField]
        private float _maxOffset = 150f;
        /// <summary>
        /// Dead-zone radius: stick offsets shorter than this report a zero normalizeOffset while
        /// the stick graphic still moves.
        /// </summary>
        [SerializeField]
        private float _minOffset = 10f;

        /// <summary>
        /// Growth per second of the lerp factor in CoMoveJoystick; at 5 the factor reaches 1 after
        /// 0.2 s and the base lands on its target.
        /// </summary>
        [SerializeField]
        private float _moveJoystickSpeed = 5f;
        /// <summary>
        /// Same for CoReturnStick: at 3 the stick reaches center after about a third of a second.
        /// </summary>
        [SerializeField]
        private float _returnStickSpeed = 3f;

        private bool _isVisible = true;
        private bool _isMovable = true;
        private bool _isNeedReturnStick = true;

        /// <summary>
        /// Stick direction and strength in units of _maxOffset; written by SetOffset,
        /// SetNormalizedOffset and each frame of CoReturnStick.
        /// </summary>
        public Vector2 normalizeOffset { get; private set; }

        public void Init(bool isVisible, bool isMovable, bool isNeedReturnStick, bool isLeft)
        {
            _isVisible = isVisible;
            _isNeedReturnStick = isNeedReturnStick;

            gameObject.SetActive(isVisible);

            // Example: with a 1920x1080 grandparent and the move rect anchored at (150,150), the
            // move rect becomes (1920/3-150-75, 1080/2-150) = (415,390) and the touch rect
            // (150*2+415, 150*2+390) = (715,690), a margin equal to the anchor offset on every
            // side.
            var size = ((RectTransform)_moveRectTransform.parent.parent).rect.size;
            _moveRectTransform.sizeDelta = new Vector2(size.x / 3 - _moveRectTransform.anchoredPosition.x - 75, size.y / 2 - _moveRectTransform.anchoredPosition.y);
            _touchRectTransform.sizeDelta = new Vector2(_moveRectTransform.anchoredPosition.x * 2 + _moveRectTransform.sizeDelta.x, _moveRectTransform.anchoredPosition.y * 2 + _moveRectTransform.sizeDelta.y);

            if (isLeft)
            {
                // Runs after the sizes are set because MirrorMoveRect keeps those sizes while
                // swapping anchors.
                MirrorMoveRect();
            }

            _isMovable = isMovable;

            // A hidden joystick never moves its base, whatever isMovable says.
            if (!isVisible)
            {
                _isMovable = false;
            }
        }

        /// <summary>
        /// Returns false for points outside the touch rect. Inside it, the result is whether the
        /// point hits the joystick rect itself, except that a movable joystick always accepts the
        /// point and jumps its base there, clamped to the move area.
        /// </summary>
        public bool CheckTouchInJoystick(Vector2 screenPoint)
        {
            var inTouchRectangle = RectTransformUtility.RectangleContainsScreenPoint(_touchRectTransform, screenPoint, SpScriptSingleton<PsUiController>.sharedInstance.uiCamera);
            if (inTouchRectangle)
            {
                inTouchRectangle = RectTransformUtility.RectangleContainsScreenPoint(_joystickRectTransform, screenPoint, SpScriptSingleton<PsUiController>.sharedInstance.uiCamera);

                if (_isMovable)
                {
                    Vector2 localMousePosition;
                    // The local point is relative to the joystick rect, so adding its anchored
                    // position gives the target in the parent's anchored space.
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(_joystickRectTransform, screenPoint, SpScriptSingleton<PsUiController>.sharedInstance.uiCamera, out localMousePosition);

                    inTouchRectangle = true;
                    SetPosition(_joystickRectTransform.anchoredPosition + localMousePosition);
                }
           }

            return inTouchRectangle;
        }

        public Vector2 GetJoystickLocalPos()
        {
            return _joystickRectTransform.anchoredPosition;
        }

        public Vector2 ScreenPointToJoystickLocalPos(Vector2 point)
        {
            Vector2 localMousePosition;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_joystickRectTransform, point, SpScriptSingleton<PsUiController>.sharedInstance.uiCamera, out localMousePosition);

            return localMousePosition; 
        }

        /// <summary>
        /// Example with the defaults: offset (300,0) puts the stick at (150,0), normalizeOffset
        /// becomes (1,0) and the difference (150,0) goes to CoMoveJoystick to drag the base toward
        /// the finger; offset (3,4) has length 5, below the 10 dead zone, so normalizeOffset is
        /// zero.
        /// </summary>
        public void SetOffset(Vector2 offset)
        {
            var clampOffset = Vector2.ClampMagnitude(offset, _maxOffset);
            _stick.localPosition = clampOffset;

            if (clampOffset.sqrMagnitude < _minOffset * _minOffset)
            {
                clampOffset = Vector2.zero;
            }
            
            normalizeOffset = clampOffset / _maxOffset;

            // Cancels a running return or move animation so a new drag takes over at once.
            StopAllCoroutines();
            if (gameObject.activeInHierarchy && _isMovable && offset.sqrMagnitude > clampOffset.sqrMagnitude)
            {
                StartCoroutine(CoMoveJoystick(offset - clampOffset));
            }
        }

        /// <summary>
        /// Expects an already-normalized offset and applies no clamping and no dead zone, so (1,1)
        /// puts the stick at (150,150), farther than _maxOffset, and normalizeOffset is stored as
        /// given.
        /// </summary>
        public void SetNormalizedOffset(Vector2 offset)
        {
            var curOffset = offset * _maxOffset;
            _stick.localPosition = curOffset;
            normalizeOffset = offset;
        }

        public void ReleaseStick()
        {
            StopAllCoroutines();
            // Without the return option, the stick and normalizeOffset stay where the last offset
            // left them.
            if (_isNeedReturnStick && gameObject.activeInHierarchy)
            {
                StartCoroutine(CoReturnStick());
            }
        }

        private void SetPosition(Vector2 pos)
        {
            StopAllCoroutines();
            _joystickRectTransform.anchoredPosition = JoystickClampPos(pos);
        }

        private IEnumerator CoMoveJoystick(Vector2 moveOffset)
        {
            var newPos = JoystickClampPos(_joystickRectTransform.anchoredPosition + moveOffset);

            var time = 0f;
            while (((RectTransform)transform).anchoredPosition != newPos)
            {
                time += Time.deltaTime * _moveJoystickSpeed;
                if (time > 1)
                {
                    time = 1;
                }

                _joystickRectTransform.anchoredPosition = Vector2.Lerp(_joystickRectTransform.anchoredPosition, newPos, time);
                yield return null;
            }
        }

        /// <summary>
        /// Keeps the base inside the move area: with a (415,390) move rect, x stays in [-207.5,
        /// 207.5] and y in [-195, 195].
        /// </summary>
        private Vector2 JoystickClampPos(Vector2 pos)
        {
            var newPos = new Vector2(Mathf.Clamp(pos.x, -_moveRectTransform.sizeDelta.x / 2, _moveRectTransform.sizeDelta.x / 2),
                Mathf.Clamp(pos.y, -_moveRectTransform.sizeDelta.y / 2, _moveRectTransform.sizeDelta.y / 2));

            return newPos;
        }

        private IEnumerator CoReturnStick()
        {
            var time = 0f;
            // The lerp factor grows each frame and is capped at 1, where Lerp returns exactly zero
            // and the loop ends; normalizeOffset follows the stick down so readers see the input
            // decay.
            while (_stick.localPosition != Vector3.zero)
            {
                time += Time.deltaTime * _returnStickSpeed;
                if (time > 1)
                {
                    time = 1;
                }

                _stick.localPosition = Vector3.Lerp(_stick.localPosition, Vector3.zero, time);
                normalizeOffset = _stick.localPosition / _maxOffset;
                yield return null;
            }
        }

        /// <summary>
        /// Re-anchors both rects to the bottom-right corner with a bottom-right pivot and places
        /// the move rect 150 units left of and above that corner; each size is saved first and
        /// written back after the anchor and pivot changes.
        /// </summary>
        private void MirrorMoveRect()
        {
            var tmp = _touchRectTransform.sizeDelta;
            _touchRectTransform.anchorMax = new Vector2(1, 0);
            _touchRectTransform.anchorMin = new Vector2(1, 0);
            _touchRectTransform.pivot = new Vector2(1, 0);
            _touchRectTransform.anchoredPosition = Vector2.zero;
            _touchRectTransform.sizeDelta = tmp;

            tmp = _moveRectTransform.sizeDelta;
            _moveRectTransform.anchorMax = new Vector2(1, 0);
            _moveRectTransform.anchorMin = new Vector2(1, 0);
            _moveRectTransform.pivot = new Vector2(1, 0);
            _moveRectTransform.anchoredPosition = new Vector2(-150f, 150f);
            _moveRectTransform.sizeDelta = tmp;
        }
    }
}
