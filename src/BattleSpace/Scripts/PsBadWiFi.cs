/*
 * Shows or hides its own GameObject and starts hidden from Awake. Each method changes the active
 * state only when it differs, so repeated calls leave it unchanged.
 */
using UnityEngine;

namespace ValbeZo
{
    internal class PsBadWiFi : MonoBehaviour
    {
        private void Awake()
        {
            TryHide();
        }

        public void TryShow()
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
        }

        public void TryHide()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
