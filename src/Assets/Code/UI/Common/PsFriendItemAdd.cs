/*
 * Tile that stores a callback in Init and runs it on OnClick; Init must come first.
 */
using UnityEngine;

namespace ValbeZo
{
    class PsFriendItemAdd : MonoBehaviour
    {
        private System.Action _onClick = null;

        public void Init(System.Action onClick)
        {
            _onClick = onClick;
        }

        public void OnClick()
        {
            _onClick();
        }
    }
}
