/*
 * Start launches a coroutine that waits _destroyTime seconds (5 by default) and then destroys the
 * whole GameObject.
 */
using UnityEngine;
using System.Collections;

namespace ValbeZo
{
	/// <summary>
	/// Destroys itself after given time
	/// </summary>
	internal class PsAutoDestructParticles : MonoBehaviour
	{
		[SerializeField]
		private float _destroyTime = 5;
        
        private void Start()
        {
            StartCoroutine(CoWaitParticlesEnd());
        }
        
        private IEnumerator CoWaitParticlesEnd()
        {
            // WaitForSeconds uses scaled time, so a time scale of 0 holds the destruction back.
            yield return new WaitForSeconds(_destroyTime);
            Destroy(gameObject);
        }
	}
}
