/*
 * Floats a piece of trash around its starting local position on an ellipse. Start sets a random
 * radius on each axis, a random speed and a random scale. An owner calls UpdatePosition each frame
 * to advance it.
 */
using UnityEngine;

namespace ValbeZo
{
    class PsTrashMover : MonoBehaviour
    {
        private Transform _trashTransform;
        private float _x;
        private float _y;
        private float _a;
        private float _b;
        private float _alpha;
        private Vector3 _resVector;
        private float _speed;
        
        private void Start()
        {
            _trashTransform = transform;
            
            _x = _trashTransform.localPosition.x;
            _y = _trashTransform.localPosition.y;
            _a = UnityEngine.Random.Range(-3f, 3f);
            _b = UnityEngine.Random.Range(-2f, 2f);
            _resVector = Vector3.zero;
            _resVector.z = _trashTransform.localPosition.z;
            _speed = UnityEngine.Random.Range(0.1f, 0.5f);

            float scale = UnityEngine.Random.Range(0.5f, 1f);
            _trashTransform.localScale = new Vector3(scale, scale, 1);
        }

        public void UpdatePosition()
        {
            // The angle grows by speed radians per second. At angle 0 the object sits a to the
            // side of its start, so a = 2 puts x at the start value plus 2. z keeps its start
            // value.
            _alpha += Time.deltaTime * _speed;
            _resVector.x = _x + _a * Mathf.Cos(_alpha);
            _resVector.y = _y + _b * Mathf.Sin(_alpha);

            _trashTransform.localPosition = _resVector;
        }



    }
}
