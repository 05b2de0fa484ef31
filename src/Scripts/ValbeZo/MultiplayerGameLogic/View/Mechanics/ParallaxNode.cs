/*
 * A single background tile whose rect is kept at the tile's world position, so its owner can test
 * which tile contains the camera.
 */
using UnityEngine;

namespace ValbeZo
{
    class ParallaxNode : MonoBehaviour
    {
        [SerializeField] private Rect   _rectangleSize;

        public Rect rectangleSize { get { return _rectangleSize; } }

        public void PlaceNodeOnCameraCenter()
        {
            GameObject camera = Camera.main.gameObject;
            Vector3 position = camera.transform.position;
            position.z = 0;
            position.x -= _rectangleSize.size.x / 2;
            position.y -= _rectangleSize.size.y / 2;
            transform.position = position;
            UpdateRectPosition();
        }

        /// <summary>
        /// Call this after every move of the transform. The rect's position is its lower-left
        /// corner, and Contains checks go stale without this call.
        /// </summary>
        public void UpdateRectPosition()
        {
            _rectangleSize.position = transform.position;
        }
    }
}
