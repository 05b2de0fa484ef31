/*
 * Shifts a background layer against the camera for a parallax effect, and every few seconds
 * spreads its bubble particle systems along the bottom of the view. Init fixes the layer's speed
 * ratio and starts the bubble loop. UpdatePositions moves the layer and stores the camera that the
 * loop reads.
 */
using System.Collections;
using UnityEngine;


namespace ValbeZo
{
    class ParallaxLayer : MonoBehaviour
    {
        [SerializeField] private Vector2 _layerSize;
        private Vector2 _layerCoeff;

        [SerializeField] private ParticleSystem[] _bubles;

        StarCrushCameraInterpollation _cameraInterpolation;

        [SerializeField]
        float        _updateBublesTime  = 3; 



        public void Init(Vector2 fieldSize)
        {
            // Init must run only once, because it scales the serialized size in place by the same
            // 100 that ParallaxManager applies to the field size.
            _layerSize.x /= 100;
            _layerSize.y /= 100;

            // This is layer size over field size on each axis, since the halves cancel: a layer 20
            // wide on a field 40 wide gives 0.5.
            _layerCoeff = new Vector2(_layerSize.x / 2 / (fieldSize.x / 2), _layerSize.y / 2 / (fieldSize.y / 2));

            StartCoroutine(UpdateBubles());
        }

        public void UpdatePositions(StarCrushCameraInterpollation cameraInterpolation)
        {
            _cameraInterpolation = cameraInterpolation; 
            // The layer sits at camera position times (1 - coeff): with coeff 0.5 and camera x at
            // 10, the layer is at 5. A layer as large as the field stays at 0.
            transform.localPosition = new Vector2(cameraInterpolation.transform.position.x - cameraInterpolation.transform.position.x * _layerCoeff.x,
                                                  cameraInterpolation.transform.position.y - cameraInterpolation.transform.position.y * _layerCoeff.y);
        }

        IEnumerator UpdateBubles()
        {
            // With zero or one bubble the coroutine ends at once, which keeps the divisor Length -
            // 1 from being zero.
            if (_bubles.Length > 1)
            {
                while (true)
                {
                    yield return new WaitForSeconds(_updateBublesTime);
                    for (int i = 0; i < _bubles.Length; ++i)
                    {
                        var       buble = _bubles[i];
                        // Viewport x runs evenly from 0 to 1 with ±0.1 jitter, and y sits below
                        // the view. Three bubbles get x values of 0, 0.5 and 1.
                        Vector3    pos = new Vector3((float)i / (_bubles.Length - 1) + Random.Range(-0.1f, 0.1f), -0.3f, 0f);

                        pos = _cameraInterpolation.battleCamera.ViewportToWorldPoint(pos);
                        if (pos.y > 30) { pos.y = 30; }

                        buble.transform.position = pos;
                    }
                }
            }
        }
    }
}
