/*
 * Maps a remote or gamepad to BaseInput: the Horizontal and Vertical axes become a normalized
 * joystick offset, and the Jump, Fire1 and Submit buttons send AnyBoost, CFire and CAttack presses
 * on the frame they go down.
 */
using UnityEngine;

namespace ValbeZo
{
    class TvOsInput : MonoBehaviour
    {
        [SerializeField]
        private BaseInput _baseInput;

        private bool _isTouchInJoystick;

        private void Start()
        {
            Debug.Log("joystick init tvos");
            _baseInput.InitJoystick(true, true, false, false);
        }

        private void Update()
        {
            UpdateRemote();
        }

        private void UpdateRemote()
        {
            var input = Vector2.zero;
            input.x = Input.GetAxis("Horizontal");
            input.y = Input.GetAxis("Vertical");
            // A zero reading is skipped, so the last non-zero offset stays in place when the axes
            // return to rest.
            if (input != Vector2.zero)
            {
                _baseInput.SetJoystickNormalizedOffset(input);
            }

            if (Input.GetButtonDown("Jump"))
            {
                _baseInput.PressButton(BoostType.AnyBoost);
            }

            if (Input.GetButtonDown("Fire1"))
            {
                _baseInput.PressButton(BoostType.CFire);
            }

            if (Input.GetButtonDown("Submit"))
            {
                _baseInput.PressButton(BoostType.CAttack);
            }
        }
    }
}
