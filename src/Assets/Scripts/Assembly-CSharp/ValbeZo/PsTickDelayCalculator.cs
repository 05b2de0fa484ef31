/*
 * Keeps the last ten tick-number differences in a ring buffer and recomputes their integer average
 * on every addition; Dump logs all ten slots.
 */
using System.Text;
using UnityEngine;

namespace ValbeZo
{
	class PsTickDelayCalculator
	{
		private static int DELAY_BUFFER_SIZE = 10;
		private static int DEFAULT_DELAY = 10;
	
		private int[] _tickNumberDiffs = new int[DELAY_BUFFER_SIZE];
		private int _index;
		private bool _bufferIsFull;

		private int _maxDelay = int.MinValue;
		private int _averageDelay;

		public int averageDelay
		{
			get
			{
				return _averageDelay;
			}
		}

		public void TryAddTickNumberDiff(int tickNumberDiff)
		{
			_tickNumberDiffs[_index] = tickNumberDiff;
			_index++;
			if (_index >= DELAY_BUFFER_SIZE)
			{
				_index = 0;
				_bufferIsFull = true;
			}

			int count = _bufferIsFull ? DELAY_BUFFER_SIZE : _index;
			int sum = 0;
			for (int i = 0; i < count; i++)
			{
				sum += _tickNumberDiffs[i];
			}
		
			// Integer division truncates, so differences 3 and 4 average to 3. count is at least 1
			// here because the index was just advanced.
			_averageDelay = sum / count;
		}

		public void Dump()
		{
			StringBuilder dump = new StringBuilder();
			for (int i = 0; i < _tickNumberDiffs.Length; i++)
			{
				dump.Append(" ");
				dump.Append(_tickNumberDiffs[i]);
			}

			Debug.Log(dump.ToString());
		}
	}
}
