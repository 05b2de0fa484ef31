/*
 * Game-field object drawn as a colored circle. Its material is chosen by color index, and it flags
 * itself paused when its on-screen radius is small. Subclasses can override the index property and
 * SetCircle.
 */
using UnityEngine;

namespace ValbeZo
{
    internal class PsBlob : PsGameFieldObjectBase
    {
        [SerializeField]
        private Material[] _materialsForCircle;
        [SerializeField]
        private Transform _circleTransform;
        [SerializeField]
        private MeshRenderer _circleMeshRenderer;
        [SerializeField]
        private MeshRenderer _circleSmallMeshRenderer;
        [SerializeField]
        private MeshRenderer _circleSmall2MeshRenderer;

        private int _curColorIndex;

        protected Material[] materialsForCircle
        {
            get
            {
                return _materialsForCircle;
            }
        }
        protected virtual int curColorIndex
        {
            get
            {
                return _curColorIndex;
            }
        }
        protected bool isPaused { get; set; }

        [SerializeField]
        private float _radiusForPausedAnimation = 0.3f;
        protected float radiusForPausedAnimation
        {
            get
            {
                return _radiusForPausedAnimation;
            }
        }

        public void Init(int color)
        {
            TrySetColor(color);
        }

        protected override void DoSetScreenRadius(float screenRadius)
        {
            // Below the threshold (0.3 by default) isPaused becomes true. The flag is only written
            // when the result differs from its current value.
            bool needPaused = (screenRadius < _radiusForPausedAnimation);
            if (needPaused != isPaused)
            {
                isPaused = needPaused;
            }
        }

        protected void TrySetColor(int colorIndex)
        {
            // Passing the current index does nothing, and an index past the end of the material
            // array wraps to 0. The index starts at 0, so Init(0) leaves the renderer's material
            // as it is.
            if (colorIndex != _curColorIndex)
            {
                if (colorIndex >= _materialsForCircle.Length)
                {
                    colorIndex = 0;
                }
                _curColorIndex = colorIndex;
                SetCircle(_curColorIndex);
            }
        }

        protected virtual void SetCircle(int index)
        {
            _circleMeshRenderer.material = _materialsForCircle[index];
        }
    }
}
