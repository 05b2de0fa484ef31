/*
 * Feeds touch input into BaseInput's joystick: Start sets the joystick up from two stored
 * PlayerPrefs choices, and each frame every touch is handled according to its phase. At most one
 * finger owns the joystick at a time, tracked by its fingerId in _touchInJoystickId, with -1
 * meaning no owner. That finger's position is converted to joystick-local coordinates and sent as
 * the stick offset until the touch ends or is canceled, which releases the stick.
 */
using UnityEngine;

namespace ValbeZo
{
    class MobileInput : MonoBehaviour
    {
        [SerializeField]
        private BaseInput _baseInput;

        private int _touchInJoystickId = -1;

        private void Start()
        {
            Debug.Log("joystick init mobile");
            // A stored 0 makes the flag true; when the key is missing, the default 1 makes both
            // flags false.
            var isLeft = PlayerPrefs.GetInt("SelectedJoystick", 1) == 0;
            var isLeftPos = PlayerPrefs.GetInt("JoystickPosition", 1) == 0;
            _baseInput.InitJoystick(true, isLeft, false, isLeftPos);
        }

        private void Update()
        {
            UpdateTouches();
        }

        private void UpdateMouse()
        {
            if (_touchInJoystickId >= 0 && Input.GetMouseButton(0))
            {
                 _baseInput.SetJoystickOffset(_baseInput.ScreenPointToJoystickLocalPos(Input.mousePosition));
            }

            if (Input.GetMouseButtonDown(0))
            {
                if (_baseInput.CheckTouchInJoystick(Input.mousePosition))
                {
                    _touchInJoystickId = 0;
                }
            }

            if (_touchInJoystickId >= 0 && Input.GetMouseButtonUp(0))
            {
                _touchInJoystickId = -1;
                _baseInput.ReleaseStick();
            }
        }

        private void UpdateTouches()
        {
            if (Input.touchCount > 0)
            {
                foreach (var t in Input.touches)
                {
                    switch (t.phase)
                    {
                        case TouchPhase.Began:
                            CheckTouchInJoystick(t);
                            break;
                        case TouchPhase.Moved:
                        case TouchPhase.Stationary:
                            // A finger that did not begin on the joystick can still claim it while
                            // moving, but only while no other finger owns it.
                            if (_touchInJoystickId == -1)
                            {
                                CheckTouchInJoystick(t);
                            }

                            if (_touchInJoystickId == t.fingerId)
                            {
                                _baseInput.SetJoystickOffset(_baseInput.ScreenPointToJoystickLocalPos(t.position));
                            }
                            break;
                        case TouchPhase.Canceled:
                        case TouchPhase.Ended:
                            // Only the owning finger releases the stick; other fingers ending have
                            // no effect on it.
                            if (_touchInJoystickId == t.fingerId)
                            {
                                _touchInJoystickId = -1;
                                _baseInput.ReleaseStick();
                            }
                            break;
                        default:
                            Debug.LogWarning("Undefined touch behaviour");
                            break;
                    }
                }
            }
        }

        private void CheckTouchInJoystick(Touch touch)
        {
            if (_baseInput.CheckTouchInJoystick(touch.position))
            {
                _touchInJoystickId = touch.fingerId;
            }
        }
    }
}
