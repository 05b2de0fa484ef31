/*
 * In Awake, collects every ParallaxLayer below this object, scales the serialized field size down
 * by 100 and initialises each layer with it. After that, each camera update is forwarded to all
 * layers.
 */
using UnityEngine;

namespace ValbeZo
{
    class ParallaxManager : MonoBehaviour
    {
        [SerializeField]
        private Vector2 _fieldSize;

        private ParallaxLayer[] _layers;

        private void Awake()
        {
            _layers = GetComponentsInChildren<ParallaxLayer>();

            _fieldSize.x /= 100;
            _fieldSize.y /= 100;

            for (int i = 0; i < _layers.Length; ++i)
            {
                _layers[i].Init(_fieldSize);
            }
        }

        public void UpdatePositions(StarCrushCameraInterpollation cameraInterpolation)
        {
            for (int i = 0; i < _layers.Length; ++i)
            {
                _layers[i].UpdatePositions(cameraInterpolation);
            }
        }

    }
}
