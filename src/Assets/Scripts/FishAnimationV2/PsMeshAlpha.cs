/*
 * Fades a MeshRenderer: below full alpha it writes the alpha into the renderer's per-instance
 * material color, and at full alpha it assigns the stored material back. Init is guarded by the
 * null renderer check, so other components can call it before this one's Awake. The stored
 * material defaults to the renderer's shared material.
 */
using UnityEngine;

namespace ValbeZo
{
    [RequireComponent(typeof(MeshRenderer))]
    internal class PsMeshAlpha : MonoBehaviour
    {
        private MeshRenderer _meshRenderer;
        [SerializeField]
        private Material _material;
        [SerializeField]
        private float _maxAlpha = 1f;
        private bool _isInit = false;

        private void Awake()
        {
            Init();
        }

        public void Init()
        {
            if (_meshRenderer == null)
            {
                _meshRenderer = GetComponent<MeshRenderer>();

                if (_material == null)
                {
                    _material = _meshRenderer.sharedMaterial;
                }
            }
        }

        public void SetMaterial(Material material)
        {
            _material = material;
        }

        /// <summary>
        /// Alpha is scaled by _maxAlpha, so 0.5 with a maximum of 0.8 becomes 0.4; an alpha of 1 or
        /// more assigns the stored material back instead of the tinted instance.
        /// </summary>
        public void SetAlpha(float alpha)
        {
            if (alpha < 1)
            {
                alpha *= _maxAlpha;
                _meshRenderer.material.color = new Color(_meshRenderer.material.color.r, _meshRenderer.material.color.g, _meshRenderer.material.color.b, alpha);
            }
            else
            {
                _meshRenderer.material = _material;
            }
        }

        public void SetSortingOrder(int sortingOrder)
        {
            _meshRenderer.sortingOrder = sortingOrder;
        }

        public void SetMeshRendererEnabled(bool isEnabled)
        {
            _meshRenderer.enabled = isEnabled;
        }
    }
}
