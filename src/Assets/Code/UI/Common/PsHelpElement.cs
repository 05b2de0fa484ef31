/*
 * Marks one swipe-help point and moves its arrow meshes between the Default and UI sorting layers
 * according to where the point sits relative to the selected index. Only the selected point puts
 * its arrows on Default; the neighbours and all other points use UI.
 */
using System.Collections;
using UnityEngine;

namespace ValbeZo
{
    class PsHelpElement : MonoBehaviour
    {
        [SerializeField] private Animator _animator;
        [SerializeField] private MeshRenderer[] _meshArrows;
        [SerializeField] private float _selectedShaderColor = 255f;
        [SerializeField] private float _notSelectedShaderColor = 56f;

        public float alpha { get; set; }

        public void Init()
        {
        }

        /// <summary>
        /// The selected index maps to _selectedShaderColor and the Default layer. The two
        /// neighbours map to _notSelectedShaderColor and the UI layer, and anything else maps to 0
        /// and UI. The method ends by stopping any coroutines this component runs.
        /// </summary>
        public void SetPointIndex(PsSwipeHelps.PointIndex pointIndex, float moveTime)
        {
            float color = 0f;

            switch (pointIndex)
            {
                case PsSwipeHelps.PointIndex.index:
                    color = _selectedShaderColor;
                    SetArrowsSortingLayer("Default");
                    break;
                case PsSwipeHelps.PointIndex.indexMinusOne:
                case PsSwipeHelps.PointIndex.indexPlusOne:
                    color = _notSelectedShaderColor;
                    SetArrowsSortingLayer("UI");
                    break;
                default:
                    color = 0f;
                    SetArrowsSortingLayer("UI");
                    break;
            }

            StopAllCoroutines();
        }

        public void SetUIForArrows()
        {
            SetArrowsSortingLayer("UI");
        }

        /// <summary>
        /// Skips a null or empty array; otherwise every arrow renderer gets the given layer name.
        /// </summary>
        private void SetArrowsSortingLayer(string sortingLayerName)
        {
            if (_meshArrows != null && _meshArrows.Length > 0)
            {
                for (int I = 0; I < _meshArrows.Length; I++)
                {
                    _meshArrows[I].sortingLayerName = sortingLayerName;
                }
            }
        }

        /// <summary>
        /// Progress t grows by deltaTime / moveTime each frame and is clamped to 1. A moveTime of 0
        /// or less finishes after one frame.
        /// </summary>
        private IEnumerator CoChangeColors(float moveTime, float fishColor, float buttonAlpha)
        {
            float t = 0f;
            while (t < 1.0f)
            {
                if (moveTime > 0.0f)
                    t += Time.deltaTime / moveTime;
                else
                    t = 1.0f;

                if (t > 1.0f)
                    t = 1.0f;

                yield return null;
            }
        }
    }
}
