/*
 * Collects player input into a movement vector and a set of one-shot button presses, and publishes
 * them as an InputUpdateParam snapshot. Setting movementVector records a target direction and
 * length, flags turns larger than 10 degrees since the last flagged value, and refreshes the
 * snapshot. Update then turns the current vector toward that target at a speed proportional to the
 * angle gap measured when the target was set. Press latches a button in its InputCommand, rebuilds
 * the snapshot at once (which reads and clears every latch), and sends it through the event
 * dispatcher. The constructor's callback runs whenever a rebuilt snapshot reports isInputUpdated.
 */
using System;
using System.Collections.Generic;
using Belvatix.Global;
using UnityEngine;

namespace ValbeZo
{
    class StarCrushInputManager
    {
        private const float MIN_DIRECTION_CORRECTION_ANGLE = 10f;
        private const float LERP_ANGLE_SPEED = 15f;
        private const float LERP_MAGNITUDE_SPEED = 1f;

        /// <summary>
        /// Holds one latch per entry in _usedBoostTypes; Press or GetStateAndClean with any other
        /// BoostType throws KeyNotFoundException from the dictionary indexer.
        /// </summary>
        private Dictionary<BoostType, InputCommand> _inputCommandDictionary;

        /// <summary>
        /// Latched true by the setter and cleared only by ResetIsSignificantChange, so a caller
        /// sees each flagged turn until it resets the flag.
        /// </summary>
        private bool _isSignificantChange;

        private float _curMoveVectorAngle;
        private float _curMoveVectorMagnitude;

        private Vector3 _targetMoveVector;
        private float _targetMoveVectorAngle;
        private float _targetMoveVectorMagnitude;

        private Vector3 _prevSignificantChangeVectorVal = Vector3.zero;
        private Vector2 _curMoveVector = Vector2.zero;

        /// <summary>
        /// Angle gap at the time the target was set, and the side to turn toward: -1 turns
        /// clockwise, 1 turns counterclockwise.
        /// </summary>
        private float _angleDiff;
        private int _angleDiffSign;

        private Action _onUpdateInput;

        private BoostType[] _usedBoostTypes = {BoostType.CAttack, BoostType.CFire, BoostType.CShipBoostInvisibility, BoostType.CShipBoostMagnetism,
            BoostType.CCheatMass, BoostType.AnyBoost, BoostType.CCheatMassDown, BoostType.CCheatSelfKill, BoostType.CCheatResetCooldown};

        private InputUpdateParam _curParams = new InputUpdateParam();

        public StarCrushInputManager(Action onUpdateInput)
        {
            _onUpdateInput = onUpdateInput;
            _inputCommandDictionary = new Dictionary<BoostType, InputCommand>();

            for (int i = 0; i < _usedBoostTypes.Length; i++)
            {
                _inputCommandDictionary.Add(_usedBoostTypes[i], new InputCommand());
            }
        }

        public Vector2 movementVector
        {
            get
            {
                return _curMoveVector;
            }
            set
            {
                // Directions within 2 degrees of the current vector are dropped, so a change in
                // length alone reaches neither the target nor the snapshot.
                if (Vector2.Angle(value, _curMoveVector) < 2f)
                {
                    return;
                }

                // Measured against the last flagged value rather than the current vector, so small
                // turns that add up past 10 degrees still raise the flag.
                if (Vector3.Angle(_prevSignificantChangeVectorVal, value) > MIN_DIRECTION_CORRECTION_ANGLE)
                {
                    _isSignificantChange = true;
                    _prevSignificantChangeVectorVal = value;
                }

                _angleDiff = Vector2.Angle(value, _curMoveVector);
                // The z of the cross product is value.x*cur.y - value.y*cur.x; for cur (0,1) and
                // value (1,0) it is 1, so the sign is -1 and Update turns the angle down, which is
                // clockwise.
                _angleDiffSign = Vector3.Cross(value, _curMoveVector).z > 0 ? -1 : 1;
                _targetMoveVectorAngle = CalcAngle(value);
                _targetMoveVectorMagnitude = value.magnitude;
                _targetMoveVector = value;

                UpdateButtons(_targetMoveVector);
            }
        }

        public Vector3 targetMoveVector
        {
            get
            {
                return _targetMoveVector;
            }
        }

        public bool isSignificantChange
        {
            get
            {
                return _isSignificantChange;
            }
        }

        /// <summary>
        /// The snapshot is rebuilt with the current vector rather than the target, and the event is
        /// sent whether or not the callback fired.
        /// </summary>
        public void Press(BoostType type)
        {
            _inputCommandDictionary[type].Press();
            UpdateButtons(_curMoveVector);
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_need_gs_update_input_buttons", "input_param", _curParams);
        }

        public bool GetStateAndClean(BoostType type)
        {
            return _inputCommandDictionary[type].GetStateAndClean();
        }

        public InputUpdateParam GetCurrentParams()
        {
            return _curParams;
        }

        public void ResetIsSignificantChange()
        {
            _isSignificantChange = false;
        }

        public void Update(float dt)
        {
            // The step is _angleDiff*15*dt, capped at what is left: a 90-degree gap at dt 0.02
            // turns 27 degrees per frame and reaches the target in four frames, with the last step
            // cut to 9 degrees.
            var remainingAngle = Vector2.Angle(_curMoveVector, _targetMoveVector);
            var deltaAngle = Mathf.Min(_angleDiff * LERP_ANGLE_SPEED * dt, remainingAngle);
            deltaAngle *= _angleDiffSign;
            _curMoveVectorAngle += deltaAngle;

            // Wraps one full turn so the stored angle stays near the 0 to 360 range.
            if (_curMoveVectorAngle > 360f)
            {
                _curMoveVectorAngle -= 360f;
            }
            else if (_curMoveVectorAngle < 0f)
            {
                _curMoveVectorAngle += 360f;
            }

            // Length is not eased and jumps straight to the target.
            _curMoveVectorMagnitude = _targetMoveVectorMagnitude;
            _curMoveVector = CalcVector(_curMoveVectorAngle, _curMoveVectorMagnitude, _targetMoveVector);
        }

        /// <summary>
        /// Reading each latch clears it, so a press shows up in exactly one snapshot, built by
        /// either the next Press or the next accepted movementVector set.
        /// </summary>
        private void UpdateButtons(Vector2 resultVector)
        {
            var isFire = GetStateAndClean(BoostType.CFire);
            var isAttack = GetStateAndClean(BoostType.CAttack);
            var isCheatMass = GetStateAndClean(BoostType.CCheatMass);
            var isCheatMassDown = GetStateAndClean(BoostType.CCheatMassDown);
            var isCheatSelfKill = GetStateAndClean(BoostType.CCheatSelfKill);
            var isCheatResetCooldown = GetStateAndClean(BoostType.CCheatResetCooldown);
            var isAnyBoost = GetStateAndClean(BoostType.AnyBoost);

            _curParams.UpdateFields(isFire, isAttack, isCheatMass, isCheatMassDown, isAnyBoost, isCheatSelfKill, isCheatResetCooldown, resultVector);
            
            if (_curParams.isInputUpdated)
            {
                _onUpdateInput();
            }
        }

        /// <summary>
        /// Returns the counterclockwise angle from up in the range 0 to 360: (0,1) gives 0, (-1,0)
        /// gives 90, (0,-1) gives 180, and (1,0) gives 270 because its angle to right is under 90.
        /// </summary>
        private float CalcAngle(Vector2 from)
        {
            float angle = Vector2.Angle(from, Vector3.up);
            var angleToRight = Vector2.Angle(from, Vector3.right);
            if (angleToRight < 90)
            {
                angle = 180 + (180 - angle);
            }

            return angle;
        }

        private Vector2 CalcVector(float angle, float magnitude, Vector3 realVector)
        {
            // Builds a vector of the given length at the given angle, measured counterclockwise
            // from the +x axis.
            return magnitude * new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad));
        }
        
        /// <summary>
        /// A one-shot latch: several presses before a read collapse into a single true.
        /// </summary>
        private class InputCommand
        {
            private bool _isPressed;

            public void Press()
            {
                _isPressed = true;
            }

            public bool GetStateAndClean()
            {
                var res = _isPressed;
                _isPressed = false;

                return res;
            }
        }

        /// <summary>
        /// Holds the last published input; UpdateFields overwrites every field in place, and the
        /// same instance is returned by GetCurrentParams and sent with each event.
        /// </summary>
        public class InputUpdateParam
        {
            private bool _fire;
            private bool _attack;
            private bool _cheatMass;
            private bool _cheatMassDown;
            private bool _cheatSelfKill;
            private bool _cheatResetCooldown;
            private bool _anyBoost;
            private Vector2 _movementVector = Vector2.zero;

            public bool fire
            {
                get
                {
                    return _fire;
                }
            }

            public bool attack
            {
                get
                {
                    return _attack;
                }
            }

            public bool cheatMass
            {
                get
                {
                    return _cheatMass;
                }
            }

            public bool cheatMassDown
            {
                get
                {
                    return _cheatMassDown;
                }
            }

            public bool cheatSelfKill
            {
                get
                {
                    return _cheatSelfKill;
                }
            }

            public bool cheatResetCooldown
            {
                get
                {
                    return _cheatResetCooldown;
                }
            }

            public bool anyBoost
            {
                get
                {
                    return _anyBoost;
                }
            }

            public Vector2 movementVector
            {
                get
                {
                    return _movementVector;
                }
            }

            public bool isInputUpdated { get; private set; }

            public void UpdateFields(bool isFire, bool isAttack, bool isCheatMass, bool isCheatMassDown, bool isAnyBoost, bool isCheatSelfKill, bool isCheatResetCooldown, Vector2 moVector)
            {
                // isInputUpdated is cleared on each call and set again only by the Vector2
                // overload below, when the movement vector differs in x or y.
                isInputUpdated = false;

                SetValue(ref _fire, isFire);
                SetValue(ref _attack, isAttack);
                SetValue(ref _movementVector, moVector);
                SetValue(ref _cheatMass, isCheatMass);
                SetValue(ref _cheatMassDown, isCheatMassDown);
                SetValue(ref _cheatSelfKill, isCheatSelfKill);
                SetValue(ref _cheatResetCooldown, isCheatResetCooldown);
                SetValue(ref _anyBoost, isAnyBoost);
            }

            private void SetValue(ref bool variable, bool value)
            {
                if (variable != value)
                {
                    variable = value;
                }
            }

            private void SetValue(ref Vector2 variable, Vector2 value)
            {
                if (variable.x != value.x || variable.y != value.y)
                {
                    variable = value;
                    isInputUpdated = true;
                }
            }
        }
    }
}
