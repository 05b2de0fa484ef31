using System.Collections;
using UnityEngine;

namespace Belvatix
{
    /// <summary>A component that only runs coroutines for plain classes.</summary>
    class CoroutineStarter : MonoBehaviour
    {
    }

    /// <summary>Starts coroutines on a shared CoroutineStarter object.</summary>
    static class CoroutineCreator
    {
        private static CoroutineStarter _starter;

        public static Coroutine StartCoroutine(IEnumerator routine)
        {
            if (_starter == null)
            {
                _starter = new GameObject("CoroutineCreator").AddComponent<CoroutineStarter>();
            }
            return _starter.StartCoroutine(routine);
        }
    }
}
