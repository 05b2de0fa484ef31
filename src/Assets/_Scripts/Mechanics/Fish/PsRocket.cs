/*
 * Shows a rocket on the game field by toggling its rotating child and turning it about Z.
 */
using UnityEngine;

namespace ValbeZo
{
    internal class PsRocket : PsGameFieldObjectBase
    {
        [SerializeField] private Transform _transformToRotate;

        private Vector3 _prevPos = Vector3.zero;

        protected override void DoSetActive(bool isActive)
        {
            _transformToRotate.gameObject.SetActive(isActive);
        }

        public void SetAngle(float angle)
        {
            // Offsets the angle by 90 degrees: 90 gives 0, and 180 gives 90.
            _transformToRotate.localEulerAngles = new Vector3(0f, 0f, angle - 90f);
        }
    }
}
