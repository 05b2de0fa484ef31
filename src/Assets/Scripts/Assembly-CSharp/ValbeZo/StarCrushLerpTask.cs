/*
 * Moves a Transform with two parallel interpolations. The real one runs from the last computed
 * real position to each new target. The fake one is what the transform shows; it starts from the
 * displayed position and moves by the same delta, so any offset between the shown and real paths
 * is kept. Each new target also retunes the duration by how far the previous step overran or
 * underran, and UpdatePositions can pass the real position to a PsPlayer on the same object.
 * Unlike PsLerpTask, InitTask starts movement at once.
 */
using UnityEngine;

namespace ValbeZo
{
	class StarCrushLerpTask
	{
		private const int LAST_REAL_POS_STORE_COUNT = 100;
		private float MAX_FAKE_END_POS_DEVIATION_KOEFF = 2f;
		private float MAX_FAKE_END_POS_DEVIATION = 0.1f;

		private Transform _transformToLerp;
		private Vector3 _movementDirectionOriginal;
        private float _realSpeed;
        private float _fakeSpeed;
		private int _packetsCount;
		private int _zeroPacketUpdatesCount;
		private Vector3 _prevPosToLerp;
		private Vector3 _fakeLerpStartPos;
		private Vector3 _fakeLerpEndPos;
		private float _elapsedFromFakeLerpStart;
		private float _fakeLerpDuration;
		private Vector3 _realMoveVect;
		private Vector3 _fakeMoveVector;
		private bool _isExtrapolationOn;
		private float[] _lastRealPosDists = new float[LAST_REAL_POS_STORE_COUNT];
		private bool _isNeedApplyCorrection;
		private bool _isFirstUpdateAfterChangeTaskPos;
		private int _lastRealPosDistIndex;
		private bool _isLastRealPostDistsFull;
		private PsPlayer _targetAsBlob;

		private Vector3 _realTargetPosDelta;

		private Vector3 _realLerpStartPos;
		private Vector3 _realLerpEndPos;

		private Vector3 _realCurPos;

		private float _realLerpDuration;
		private float _elapsedFromRealLerpStart;

		private int _lastAppliedTickNumber = -1;
		private int _iTstTickCounter;

		private bool _wasStarted;
		private float _startTime;
		private bool _isDead;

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

		public StarCrushLerpTask(bool isNeedApplyCorrection)
		{
			_isNeedApplyCorrection = isNeedApplyCorrection;
		}

		public void InitTask(Transform transformToLerp, Vector3 positionToLerp, float averageTime)
		{
			InitTask(transformToLerp, positionToLerp, averageTime, Vector3.zero, 0);
		}

		public void InitTask(Transform transformToLerp, Vector3 positionToLerp, float averageTime, Vector3 correctionVect, int tickNumber)
		{
			_targetAsBlob = transformToLerp.GetComponent<PsPlayer>();

			_realCurPos = transformToLerp.position;
			// _transformToLerp must be set before ChangeTaskPosition runs, because that method
			// reads the transform's position.
			_transformToLerp = transformToLerp;

			_lastAppliedTickNumber = tickNumber;

			ChangeTaskPosition(positionToLerp, averageTime, correctionVect, tickNumber, 0f);
		}

		public void UpdateTask(float deltaTime)
		{
			if (_wasStarted)
			{
				_elapsedFromFakeLerpStart += deltaTime;
				_elapsedFromRealLerpStart += deltaTime;
			}
		}

		public void UpdatePositions()
		{
			if (_wasStarted)
			{
				CalcPositions();

				if (_targetAsBlob != null && _isNeedApplyCorrection)
				{
					_targetAsBlob.SetRealPosition(_realCurPos);
				}
			}
		}
	
		public void ChangeTaskPosition(Vector3 positionToLerp, float lerpTime, int applyTickNumber, float elapsed)
		{
			ChangeTaskPosition(positionToLerp, lerpTime, Vector3.zero, applyTickNumber, elapsed);
		}
	
		public void ChangeTaskPosition(Vector3 positionToLerp, float lerpTime, Vector3 correctionVect, int applyTickNumber, float elapsed)
		{
			_realLerpStartPos = _realCurPos;
			_realTargetPosDelta = positionToLerp - _realLerpStartPos;
			_realLerpEndPos = positionToLerp;

			// Retiming example with lerpTime 0.1: a previous duration of 0.1 with 0.13 elapsed
			// gives an overrun of 0.03 and a new duration of 0.07. With 0.35 elapsed, the overrun
			// of 0.25 is more than twice lerpTime and is cut to 0.245. Then 0.1 - 0.245 clamps to
			// 0, which is below 0.1 * lerpTime, so the plain 0.1 is used.
			float diffRealLerpDur = _elapsedFromRealLerpStart - _realLerpDuration;
			if (Mathf.Abs(diffRealLerpDur / lerpTime) > 2f)
			{
				diffRealLerpDur *= 0.98f;
			}
			_realLerpDuration = Mathf.Clamp(lerpTime - diffRealLerpDur, 0f, 10f * lerpTime);
			if (_realLerpDuration < 0.1f * lerpTime)
			{
				_realLerpDuration = lerpTime;
			}

			_elapsedFromRealLerpStart = 0f;

			_fakeLerpStartPos = _transformToLerp.position;
			// The fake end keeps the current gap between the shown and real positions, since both
			// move by the same delta.
			_fakeLerpEndPos = _fakeLerpStartPos + _realTargetPosDelta;

			// Applies the same retiming to the fake timer as to the real one.
			float diffFakeLerpDur = _elapsedFromFakeLerpStart - _fakeLerpDuration;
			if (Mathf.Abs(diffFakeLerpDur / lerpTime) > 2f)
			{
				diffFakeLerpDur *= 0.98f;
			}
			_fakeLerpDuration = Mathf.Clamp(lerpTime - diffFakeLerpDur, 0f, 10f * lerpTime);
			if (_fakeLerpDuration < 0.1f * lerpTime)
			{
				_fakeLerpDuration = lerpTime;
			}

			_elapsedFromFakeLerpStart = 0f;

			_wasStarted = true;

			_lastAppliedTickNumber = applyTickNumber;
		}
	
		public void EndTask()
		{
		}
		
        private void CalcPositions()
		{
			float percent = 0f;
			if (_fakeLerpDuration > 0.01f)
			{
				percent = _elapsedFromFakeLerpStart / _fakeLerpDuration;
				if (percent > 10f)
				{
					// A dead task stops writing positions, and this flag is only ever set, never
					// cleared.
					_isDead = true;
				}
			}
			else
			{
				_isDead = true;
			}

			// Between 3 and 10 durations the factor falls back to 1, so the object rests at the
			// end; between 1 and 3 it extrapolates past the end.
			if (percent > 3f)
			{
				percent = 1f;
			}

			if (!_isDead)
			{
				// Both positions use the factor from the fake timer.
				Vector3 fakePos = _fakeLerpStartPos + _realTargetPosDelta * percent;
				_transformToLerp.position = fakePos;

				_realCurPos = _realLerpStartPos + _realTargetPosDelta * percent;
			}
		}
	}
}
