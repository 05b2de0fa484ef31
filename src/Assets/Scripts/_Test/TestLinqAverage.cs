/*
 * Compares LINQ Average with a hand-written sum loop. A click fills a 30-element array and starts
 * a coroutine. Once per frame, without end, the coroutine runs 100 averages with each approach and
 * logs the real time taken and the change in Mono heap size and used size. Each click starts
 * another coroutine, so several clicks run loops side by side.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using Belvatix;

class TestLinqAverage : SpTestBtnAction 
{
	// ====== FIELDS - PRIVATE
	private		float[]		testArray	= new float[30];
	
	// ====== OVERRIDED METHODS - PROTECTED
	protected override void DoBtnClick ()
	{
		for(int i = 0; i < testArray.Length; i++) 
		{
			// Values are i / 1000, so the array holds 0, 0.001, up to 0.029.
			testArray[i] = i / 1000f;
		}

		StartCoroutine(CoTest());
	}

	// ====== PRIVATE METHODS	
	private		IEnumerator	CoTest()
	{
		while(true)
		{
			Debug.Log("linq implementation");
			float		timeBefore			= Time.realtimeSinceStartup;
			uint 		memoryHeapBefore	= UnityEngine.Profiler.GetMonoHeapSize();
			uint 		memoryMonoBefore	= UnityEngine.Profiler.GetMonoUsedSize();
			
			for(int i = 0; i < 100; i++)
			{
				var average	= testArray.Average();
			}
			
			float		timeAfter			= Time.realtimeSinceStartup;
			uint 		memoryHeapAfter	= UnityEngine.Profiler.GetMonoHeapSize();
			uint 		memoryMonoAfter	= UnityEngine.Profiler.GetMonoUsedSize();
			
			// Casting to long before subtracting turns a shrinking size into a negative difference
			// instead of a wrapped unsigned value.
			Debug.Log(string.Format("time - {0:f6}, heap - {1}, memory - {2}", 
			                        timeAfter - timeBefore, 
			                        (long)memoryHeapAfter - memoryHeapBefore, 
			                        (long)memoryMonoAfter - memoryMonoBefore));
			
			
			Debug.Log("self implementation");
			timeBefore			= Time.realtimeSinceStartup;
			memoryHeapBefore	= UnityEngine.Profiler.GetMonoHeapSize();
			memoryMonoBefore	= UnityEngine.Profiler.GetMonoUsedSize();
			
			for(int i = 0; i < 100; i++)
			{
				float sum	= 0;
				for(int j = 0; j < testArray.Length; j++) 
				{
					sum	+= testArray[j];
				}
				var average	= sum / testArray.Length;
			}
			
			timeAfter			= Time.realtimeSinceStartup;
			memoryHeapAfter	= UnityEngine.Profiler.GetMonoHeapSize();
			memoryMonoAfter	= UnityEngine.Profiler.GetMonoUsedSize();
			
			Debug.Log(string.Format("time - {0:f6}, heap - {1}, memory - {2}", 
			                        timeAfter - timeBefore, 
			                        (long)memoryHeapAfter - memoryHeapBefore, 
			                        (long)memoryMonoAfter - memoryMonoBefore));

			// Yielding null waits one frame, which keeps the endless loop from freezing the game.
			yield return null;
		}
	}
}
