/*
 * Holds a Spine graphic on one pose. Every frame the skeleton time is forced to _timeToStop.
 * Whenever that value changes, the graphic is unfrozen for two frames so the new pose gets drawn,
 * then frozen again.
 */
using System.Collections;
using UnityEngine;

namespace ValbeZo
{
    [RequireComponent(typeof(SkeletonGraphic))]
    class PsFishAnimStopper : MonoBehaviour
    {
        [SerializeField]
        private float _timeToStop;

        private SkeletonGraphic _fishSkeletonGraphic;

        private float _lastTime;

        private void Start()
        {
            _fishSkeletonGraphic = GetComponent<SkeletonGraphic>();
        }

        private void Update()
        {
            // _lastTime starts at 0, so a nonzero _timeToStop triggers this refresh on the first
            // Update.
            if(_lastTime != _timeToStop)
            {
                _lastTime = _timeToStop;
                StartCoroutine(CoSetTime());
            }

            _fishSkeletonGraphic.Skeleton.Time = _timeToStop;
        }

        private IEnumerator CoSetTime()
        {
            _fishSkeletonGraphic.freeze = false;

            yield return null;

            _fishSkeletonGraphic.Skeleton.Time = _timeToStop;

            yield return null;

            _fishSkeletonGraphic.freeze = true;
        }
    }
}
