/*
 * Switches plant animations on only when they are near the view. Awake gathers the child
 * SkeletonAnimations and starts a loop that idles until Init supplies the camera. After that, on
 * every pause the loop rebuilds a region around the view and activates the plants inside it while
 * deactivating the rest.
 */
using System.Collections;
using UnityEngine;

namespace ValbeZo
{
    class PlantsManager : MonoBehaviour
    {
        SkeletonAnimation[] _skeletonAnimations;
        StarCrushCameraInterpollation _cameraInterpolation;

        float _pauseTime = 0.5f;

        void Awake()
        {
            _skeletonAnimations = GetComponentsInChildren<SkeletonAnimation>();
            // This gives each instance its own pause of between 0.4 and 0.6 seconds.
            _pauseTime += Random.Range(-0.1f, 0.1f);
            StartCoroutine(CoManagePlants());
        }


        public void Init(StarCrushCameraInterpollation cameraInterpolation)
        {
            _cameraInterpolation = cameraInterpolation;
        }

        IEnumerator CoManagePlants()
        {
            while (_cameraInterpolation == null)
            {
                yield return new WaitForSeconds(_pauseTime);
            }

            while (true)
            {
                yield return new WaitForSeconds(_pauseTime);

                Rect cameraRect = new Rect();
                // Viewport coordinates -1 to 2 cover three view widths and three view heights
                // centered on the view, which is a margin of one whole view on every side.
                cameraRect.min = _cameraInterpolation.battleCamera.ViewportToWorldPoint(new Vector3(-1f, -1f));
                cameraRect.max = _cameraInterpolation.battleCamera.ViewportToWorldPoint(new Vector3(2f, 2f));

                for (int i = 0; i < _skeletonAnimations.Length; ++i)
                {
                    SetVisiblePlant(cameraRect, _skeletonAnimations[i].gameObject);
                }
            }
        }

        private void SetVisiblePlant(Rect cameraRect, GameObject gameObject)
        {
            // The bounds are strict, so a plant exactly on an edge counts as outside. The
            // activeSelf checks skip SetActive calls that would change nothing.
            if (cameraRect.min.x < gameObject.transform.position.x &&
                cameraRect.max.x > gameObject.transform.position.x &&
                cameraRect.min.y < gameObject.transform.position.y &&
                cameraRect.max.y > gameObject.transform.position.y)
            {
                if (!gameObject.activeSelf)
                    gameObject.SetActive(true);
            }
            else
            {
                if (gameObject.activeSelf)
                    gameObject.SetActive(false);
            }
        }
    }
}
