/*
 * Moves one Transform toward the latest target position received for it. InitTask only records the
 * transform, the tick and whether the task may die. Movement starts with the first
 * ChangeTaskPosition, which lerps from the transform's current position to the new target over the
 * given time. UpdateTask advances time and UpdatePositions writes the position, so both must run
 * each frame in that order for any movement to show. Past the end of the lerp the position keeps
 * extrapolating along the same line until three durations have passed.
 */
using UnityEngine;

namespace ValbeZo
{
	class PsLerpTask
	{
		private Transform _transformToLerp;
		private bool _isNeedApplyCorrection;
		private PsPlayer _targetAsBlob;

		private Vector3 _targetPosDelta;

		private Vector3 _lerpTargetPos;
		private Vector3 _lerpStartPos;
		private Vector3 _realLerpEndPos;

		private Vector3 _curPos;

		private float _lerpDuration;
		private float _elapsedFromLerpStart;
		private bool _wasStarted;

		private bool _isDead;
		private bool _canDie;
		private bool _isActive;

		private int _lastCalcPosTickNumber;

		private int _lastAppliedTickNumber = -1;

		private float _prev = 1f;

		public int lastAppliedTickNumber
		{
			get
			{
				return _lastAppliedTickNumber;
			}
		}

		public bool isDead
		{
			get
			{
				return _isDead;
			}
		}

		private bool _isNeedEnableExtrapolation;

		private Vector3 _prevTargetPos = Vector3.zero;

		private bool _wasUpdatedPosition;
	
		public PsLerpTask(bool isNeedApplyCorrection)
		{
			_isNeedApplyCorrection = isNeedApplyCorrection;
		}

		public void InitTask(Transform transformToLerp, Vector3 positionToLerp, float averageTime, bool canDie)
		{
			InitTask(transformToLerp, positionToLerp, averageTime, Vector3.zero, 0, canDie);
		}

		public void InitTask(Transform transformToLerp, Vector3 positionToLerp, float averageTime, Vector3 correctionVect, int tickNumber, bool canDie = true)
		{
			_targetAsBlob = transformToLerp.GetComponent<PsPlayer>();

			_curPos = transformToLerp.position;
			_transformToLerp = transformToLerp;

			_lastAppliedTickNumber = tickNumber;

			_lastCalcPosTickNumber = _lastAppliedTickNumber;

			_canDie = canDie;

			_prevTargetPos = positionToLerp;

			_wasStarted = false;
		}

		public void UpdateTask(float deltaTime)
		{
			if (_wasStarted)
			{
				_elapsedFromLerpStart += deltaTime;
			}
		}

		public void UpdatePositions()
		{
			if (_wasStarted)
			{
				CalcPositions();
			}
			_lastCalcPosTickNumber = _lastAppliedTickNumber;
		}
	
		public void ChangeTaskPosition(Vector3 positionToLerp, float lerpTime, int applyTickNumber, int tickNumberInc, float elapsed, bool isNeedEnableExtrapolation)
		{
			ChangeTaskPosition(positionToLerp, lerpTime, Vector3.zero, applyTickNumber, tickNumberInc, elapsed, isNeedEnableExtrapolation);
		}
	
		public void ChangeTaskPosition(Vector3 positionToLerp, float lerpTime, Vector3 correctionVect, int applyTickNumber, int tickNumberInc, float elapsed, bool isNeedEnableExtrapolation)
		{
			_lerpDuration = lerpTime;
			// Because the lerp starts from the transform's current position rather than the
			// previous target, a new target received mid-lerp continues from where the object is
			// shown.
			_lerpStartPos = _transformToLerp.position;
			_lerpTargetPos = positionToLerp;
			_targetPosDelta = _lerpTargetPos - _lerpStartPos;

			_elapsedFromLerpStart = 0f;
			_wasStarted = true;
			_isActive = true;

			_lastAppliedTickNumber = applyTickNumber;

			// Extrapolation is turned on by every call here, so CalcFactor lets the factor run
			// past 1.
			_isNeedEnableExtrapolation = true;
		}
	
		public void EndTask()
		{
		
		}

		private void CalcPositions()
		{
			float percent = CalcFactor();
		
			if (!_isDead && _isActive)
			{
				_curPos = Vector3.LerpUnclamped(_lerpStartPos, _lerpTargetPos, percent);
				_transformToLerp.position = _curPos;
			}
			else
			{
				// Once inactive, each call snaps the transform to the target. A task whose canDie
				// is false stays alive and keeps snapping there until ChangeTaskPosition starts it
				// again.
				_transformToLerp.position = _lerpTargetPos;
			}
		}

		private float CalcFactor()
		{
			float result = 0f;

			if (_lerpDuration > 0.01f)
			{
				// Example: a duration of 0.1 with 0.15 elapsed gives a factor of 1.5, so a lerp
				// from x=0 to x=1 shows x=1.5. Once more than 0.3 has elapsed the factor passes 3,
				// the task turns inactive and, if allowed, dead.
				result = _elapsedFromLerpStart / _lerpDuration;
			if (result > 3f)
				{
					_isDead = _canDie;
					_isActive = false;
				}
			}
			else
			{
				// A duration of 0.01 or less ends the task at once, so the object jumps to the
				// target.
				_isDead = _canDie;
				_isActive = false;
			}
			
			if (result > 3f)
			{
				result = 3f;
			}

			if (result >= 1f && !_isNeedEnableExtrapolation)
			{
				result = 1f;
			}

			return result;
		}
	}
}
