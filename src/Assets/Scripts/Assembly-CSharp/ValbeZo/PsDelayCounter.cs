/*
 * Keeps recent delay samples in a 40-slot ring buffer and derives their maximum, a central average
 * and a spread. TryAddDiffToBuffer marks each sample as regular or spike against the statistics
 * from the last Update call, so the statistics change only when Update runs. SkipNextDelay makes
 * the next sample be dropped, and Reset restores the state of a new instance.
 */
using UnityEngine;

namespace ValbeZo
{
	public class PsDelayCounter
	{
		private enum DelayType
		{
			Regular,
			Spike,
			Unknown = -1
		}
	
		private const int DELAYS_BUFFER_SIZE = 40;
	
		private float[] _delays = new float[DELAYS_BUFFER_SIZE];
		private DelayType[] _delayTypes = new DelayType[DELAYS_BUFFER_SIZE];
		private int _delaysIndex;
		private bool _isFullDelaysBuffer;
		private float _curMaxDelay;
		private float _averageDelay;
		/// <summary>
		/// Starts at 1 so that, while the average is still 0, early samples up to 3 count as
		/// regular.
		/// </summary>
		private float _delayDeviation = 1f;
		private bool _isNeedSkipNextDelay;

		public PsDelayCounter()
		{
			Reset();
		}

		public float curMaxDelay
		{
			get
			{
				return _curMaxDelay;
			}
		}

		public float curAverageDelay
		{
			get
			{
				return _averageDelay;
			}
		}

		public void TryAddDiffToBuffer(float diff)
		{
			if (_isNeedSkipNextDelay)
			{
				_isNeedSkipNextDelay = false;
			}
			else
			{
				// The tolerance is the larger of the measured spread and 20% of the average, and
				// never less than 0.03. Example: average 0.1 and spread 0.01 give a tolerance of
				// 0.03, so a sample of 0.2 lies 3.33 tolerances away and is stored as a spike.
				float relDev = 0.2f * _averageDelay;
				if (relDev < 0.03f)
				{
					relDev = 0.03f;
				}
				float dev = _delayDeviation < relDev ? relDev : _delayDeviation;
				float folds = Mathf.Abs(diff - _averageDelay) / dev;
				bool isRegular = folds <= 3;
				_delays[_delaysIndex] = diff;
				_delayTypes[_delaysIndex] = isRegular ? DelayType.Regular : DelayType.Spike;
				_delaysIndex++;
				if (_delaysIndex >= DELAYS_BUFFER_SIZE)
				{
					_delaysIndex = 0;
					_isFullDelaysBuffer = true;
				}
			}
		}

		public void Update()
		{
			_curMaxDelay = 0f;
			float regularDelaySum = 0f;
			int regularDelaysCount = 0;
			float spikeDelaySum = 0f;
			int spikeDelaysCount = 0;
			// Before the first wrap only the slots below _delaysIndex hold samples. Reset marks
			// all other slots Unknown, and both sums skip Unknown slots.
			int len = _isFullDelaysBuffer ? _delays.Length : _delaysIndex;
			for (int i = 0; i < len; i++)
			{
				if (_delayTypes[i] == DelayType.Regular)
				{
					regularDelaySum += _delays[i];
					regularDelaysCount++;
				}
				else if (_delayTypes[i] == DelayType.Spike)
				{
					spikeDelaySum += _delays[i];
					spikeDelaysCount++;
				}

				if (_delays[i] > _curMaxDelay)
				{
					_curMaxDelay = _delays[i];
				}
			}

			if (regularDelaysCount != 0 && spikeDelaysCount != 0)
			{
				// When both kinds are present, the average is the midpoint of the two means, not
				// the mean of all samples. A regular mean of 0.1 and a spike mean of 0.5 give 0.3
				// whatever the counts are.
				_averageDelay = (regularDelaySum / regularDelaysCount + spikeDelaySum / spikeDelaysCount) / 2f;
			}
			else
			{
				if (regularDelaysCount != 0 && spikeDelaysCount == 0)
				{
					_averageDelay = regularDelaySum / regularDelaysCount;
				}
				else if (regularDelaysCount == 0 && spikeDelaysCount != 0)
				{
					_averageDelay = spikeDelaySum / spikeDelaysCount;
				}
				else if (regularDelaysCount == 0 && spikeDelaysCount == 0)
				{
					_averageDelay = 0f;
				}
			}

			if (len > 0)
			{
				float deviationSum = 0;
				for (int i = 0; i < len; i++)
				{
					float diff = _delays[i] - _averageDelay;
					deviationSum += diff * diff;
				}
				// The spread is the root-mean-square distance of every stored sample from that
				// average, spikes included.
				_delayDeviation = Mathf.Sqrt(deviationSum / len);
			}
		}

		public void SkipNextDelay()
		{
			_isNeedSkipNextDelay = true;
		}

		public void Reset()
		{
			for (int i = 0; i < DELAYS_BUFFER_SIZE; i++)
			{
				_delays[i] = 0f;
				_delayTypes[i] = DelayType.Unknown;
			}
		
			_delaysIndex = 0;
			_isFullDelaysBuffer = false;
			_curMaxDelay = 0f;
			_averageDelay = 0f;
			_delayDeviation = 1f;
			_isNeedSkipNextDelay = false;
		}
	}
}
