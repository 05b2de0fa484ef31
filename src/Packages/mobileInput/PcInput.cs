/*
 * Maps keyboard and mouse to BaseInput for desktop play. Each frame the keyboard direction is
 * pushed as a normalized joystick offset. When no direction key is held and the mouse has moved
 * since the last frame a key was held, the cursor's position relative to screen center replaces
 * that offset. Space or N and Q then send one-shot button presses.
 */
using UnityEngine;

namespace ValbeZo
{
    class PcInput : MonoBehaviour
    {
        [SerializeField]
        private BaseInput _baseInput;

        private bool _wasPressButton;
        private Vector3 _lastMousePos;
        private Vector2 _lastJoystickDirection = Vector2.zero;

        private void Start()
        {
            Debug.Log("joystick init");
            _baseInput.InitJoystick(false, false, true, false);
        }

        private void Update()
        {
            // When no key is held, UpdateWASDStatus has already sent a zero offset, so the mouse
            // branch overwrites it in the same frame.
            if (!UpdateWASDStatus())
            {
                if (_lastMousePos != Input.mousePosition)
                {
                    UpdateJoytickThumbPosition();
                }
            }
            else
            {
                _wasPressButton = true;
                // Storing the cursor position while keys are held keeps a still mouse from taking
                // over once the keys are released.
                _lastMousePos = Input.mousePosition;
            }

            UpdateFireButtonStatus();
            UpdateAttackButtonStatus();
            UpdateBoostButtonStatus();
        }

        private bool UpdateWASDStatus()
        {
            bool wasPressed = false;
            var dirVector = Vector2.zero;

            // Up beats down and left beats right when both are held; diagonals give (±1,±1),
            // length about 1.41, and are not normalized.
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
            {
                dirVector.y = 1;
                wasPressed = true;
            }
            else if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
            {
                dirVector.y = -1;
                wasPressed = true;
            }

            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
            {
                dirVector.x = -1;
                wasPressed = true;
            }
            else if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
            {
                dirVector.x = 1;
                wasPressed = true;
            }

            if (wasPressed)
            {
                // Starting from rest snaps to the new direction; later changes blend at 6*dt, so
                // at 60 fps going from (0,1) to (1,1) first gives (0.1,1).
                if (_lastJoystickDirection == Vector2.zero)
                {
                    _lastJoystickDirection = dirVector;
                }
                else
                {
                    _lastJoystickDirection = Vector2.Lerp(_lastJoystickDirection, dirVector, Time.deltaTime * 6);
                }
            }
            else
            {
                _lastJoystickDirection = Vector2.zero;
            }
            
            _baseInput.SetJoystickNormalizedOffset(_lastJoystickDirection);

            return wasPressed;
        }

        private void UpdateJoytickThumbPosition()
        {
            // Move joystick and thumb to mouse position
            var offset = Input.mousePosition - new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            // Each axis lands in -1..1 while the cursor is on screen: at (1440,810) on 1920x1080
            // the offset (480,270) divides to (0.5,0.5).
            offset.x /= (Screen.width / 2f);
            offset.y /= (Screen.height / 2f);

            _baseInput.SetJoystickNormalizedOffset(offset);
        }

        private void UpdateFireButtonStatus()
        {
        }

        private void UpdateAttackButtonStatus()
        {
            // GetKeyDown fires once per press, so holding the key sends a single press.
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.N))
            {
                _baseInput.PressButton(BoostType.CAttack);
            }
        }

        private void UpdateBoostButtonStatus()
        {
            if (Input.GetKeyDown(KeyCode.Q))
            {
                _baseInput.PressButton(BoostType.AnyBoost);
            }
        }
    }
}
