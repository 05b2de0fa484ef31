/*
 * Credits screen that fades in when it comes to the foreground and scrolls its content up every
 * frame. It fades out and pops itself when the content passes a height or the back button is
 * pressed. The _isHide flag makes the exit run once. Starting the exit stops the fade-in, so the
 * two never both write the canvas alpha.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Belvatix.Global;

namespace ValbeZo
{
    class PsScreenCredits : PsUiScreen
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private Transform _scrollTransform;
        [SerializeField] private float _scrollSpeed = 3f;
        [SerializeField] private float _showAlphaSpeed = 3f;
        [SerializeField] private float _hideAlphaSpeed = 3f;
        [SerializeField] private float _autoExitYPos = 1600f;

        private bool _isHide = false;

        public override Type type { get { return Type.Credits; } }

        //Override------------------------------------------------------
        protected override void DoOnDidEnterForeground()
        { 
            StartCoroutine(CoShow());
        }

        /// <summary>
        /// Each frame the content rises by _scrollSpeed times deltaTime, so at the default of 3 it
        /// moves 3 units per second, and z is forced to 0. Once y passes _autoExitYPos, HideCredits
        /// is called every frame, but it does nothing after the first call.
        /// </summary>
        protected override void DoUpdate()
        {
            _scrollTransform.localPosition = new Vector3(_scrollTransform.localPosition.x,
                _scrollTransform.localPosition.y + Time.deltaTime * _scrollSpeed,
                0);
            if(_scrollTransform.localPosition.y > _autoExitYPos) 
            {
                HideCredits();
            }
        }

        protected override void DoPressBackBtn()
        {
            HideCredits();
        }
        //---------------------------------------------------------------

        private void HideCredits()
        {
            if (_isHide == false)
            {
                _isHide = true;
                StopAllCoroutines();
                StartCoroutine(CoHide());
            }
        }

        /// <summary>
        /// Alpha starts at 0, not at the current value, and grows by _showAlphaSpeed per second,
        /// clamped at 1. At the default of 3 the fade takes about a third of a second.
        /// </summary>
        private IEnumerator CoShow()
        {
            float alpha = 0;
            while(alpha < 1)
            {
                alpha = alpha + Time.deltaTime * _showAlphaSpeed;
                if (alpha > 1)
                    alpha = 1;

                _canvasGroup.alpha = alpha;
                yield return null;
            }
        }

        /// <summary>
        /// Starts from the current alpha, so an interrupted fade-in continues down from where it
        /// stopped. After alpha reaches 0 it pops the top screen from the UI controller.
        /// </summary>
        private IEnumerator CoHide()
        {
            float alpha = _canvasGroup.alpha;
            while (alpha > 0)
            {
                alpha = alpha - Time.deltaTime * _hideAlphaSpeed;
                if (alpha < 0)
                    alpha = 0;

                _canvasGroup.alpha = alpha;
                yield return null;
            }

            SpScriptSingleton<PsUiController>.sharedInstance.PopScreen();
        }
    }
}
