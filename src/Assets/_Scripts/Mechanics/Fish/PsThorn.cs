/*
 * Shows a thorn on the game field through a fish animation. Activation starts or stops the
 * animation, and emotions are forwarded to it.
 */
using UnityEngine;

namespace ValbeZo
{
    internal class PsThorn : PsGameFieldObjectBase
    {
        [SerializeField] private PsFishAnimation _fishAnimation;

        protected override void DoSetActive(bool isActive)
        {
            if (isActive)
            {
                _fishAnimation.StartFishAnim();
            }
            else
            {
                _fishAnimation.StopFishAnim();
            }
        }

        protected override void DoTryPlayEmotion(BlobEmotion emotion)
        {
            _fishAnimation.TryPlayEmotion(emotion);
        }
    }
}
