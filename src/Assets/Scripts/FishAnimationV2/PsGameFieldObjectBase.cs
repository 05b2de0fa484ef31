/*
 * Holds the shared radius, physics radius and scaling for objects on the game field, and passes
 * sorting order, screen radius, active state and emotions to virtual hooks that do nothing here
 * and are meant for subclasses. SetRadius sets the scale of every listed transform at once, then
 * calls the order hook and the screen radius hook in that order. CoSetRadius is a coroutine that
 * grows or shrinks the same transforms over several frames.
 */
using System.Collections;
using UnityEngine;

namespace ValbeZo
{
    internal class PsGameFieldObjectBase : MonoBehaviour
    {
        public FieldObjectType type { get; set; }
        private Transform _cachedTransform;

        [SerializeField]
        private Transform[] _scalableObjects;

        private float _radiusLerpSpeed = 4f;
        private float _radius;
        public float radius { get { return _radius; } }
        public float physicsRadius { get; private set; }
        private Coroutine _coSetRadius;

        public Transform cachedTransform
        {
            get
            {
                if (_cachedTransform == null)
                {
                    _cachedTransform = transform;
                }
                return _cachedTransform;
            }
        }

        /// <summary>
        /// The scale applies instantly to every listed transform, and the screen radius hook runs
        /// last, after the physics radius has been stored.
        /// </summary>
        public void SetRadius(float newRadius, int order, float physicsRadius, float screenRadius)
        {
            _radius = newRadius;
            for (int i = 0; i < _scalableObjects.Length; i++)
            {
                _scalableObjects[i].localScale = Vector3.one * _radius;
            }
            SetOrders(order);
            this.physicsRadius = physicsRadius;

            DoSetScreenRadius(screenRadius);
        }

        /// <summary>
        /// Only the stored values are cleared; the transform scales stay as they are until the next
        /// SetRadius.
        /// </summary>
        public void ResetRadius()
        {
            _radius = 0;
            physicsRadius = 0;
        }

        public void TryPlayEmotion(BlobEmotion emotion)
        {
            DoTryPlayEmotion(emotion);
        }

        public void SetActive(bool isActive)
        {
            DoSetActive(isActive);
        }

        protected virtual void DoSetActive(bool isActive)
        {
        }

        protected virtual void SetOrders(int order)
        {
        }

        protected virtual void DoSetScreenRadius(float screenRadius)
        {

        }

        protected virtual void DoTryPlayEmotion(BlobEmotion emotion)
        {
            
        }

        /// <summary>
        /// Moves from the first listed transform's current x scale to _radius at 4 units of t per
        /// second, about a quarter second; with frames of 0.1 s, t goes 0.4, 0.8, then is clamped
        /// to 1 so the last frame lands exactly on _radius.
        /// </summary>
        private IEnumerator CoSetRadius()
        {
            Debug.Log("CoSetRadius");
            float startRadius = _scalableObjects[0].localScale.x;
            float curRadius = startRadius;
            float t = 0;
            while (t < 1)
            {
                t += Time.deltaTime * _radiusLerpSpeed;
                if (t > 1)
                {
                    t = 1;
                }
                curRadius = Mathf.Lerp(startRadius, _radius, t);
                for (int i = 0; i < _scalableObjects.Length; i++)
                {
                    _scalableObjects[i].localScale = Vector3.one * curRadius;
                }
                Debug.Log(curRadius + " " + _radius);
                yield return null;
            }

            _coSetRadius = null;
        }
    }
}
