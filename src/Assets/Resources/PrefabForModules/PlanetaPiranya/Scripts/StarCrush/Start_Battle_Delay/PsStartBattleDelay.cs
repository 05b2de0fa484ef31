/*
 * Start-of-battle countdown overlay. Init stores two callbacks and starts a coroutine that shows
 * _delayTime down to 1, one number per second, and then the localized start text. After that it
 * plays the start sound, hands onHideSplash to onCountdownComplete, fades the image over half a
 * second and destroys its own object.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

using SpAudioManager = Belvatix.Audio.SpCommonAudioManager;

namespace ValbeZo
{
    class PsStartBattleDelay : MonoBehaviour
    {
        [SerializeField]
        private Image _image;

        [SerializeField]
        private Text _countdown;

        [SerializeField]
        private int _delayTime = 5;

        private Action<Action> _onCountdownComplete;
        private Action _onHideSplash;

        private void Awake()
        {
            _countdown.text = string.Empty;
        }

        public void Init(Action<Action> onCountdownComplete, Action onHideSplash)
        {
            _onCountdownComplete = onCountdownComplete;
            _onHideSplash = onHideSplash;

            StartCoroutine(CoStartCountdown());
        }

        private IEnumerator CoStartCountdown()
        {
            int curCountDown = _delayTime;

            // With _delayTime 5 the loop shows 5, 4, 3, 2, 1 and then the start text: six
            // one-second ticks, so completion comes about six seconds after Init.
            while ( curCountDown >= 0)
            {
                _countdown.text = ((curCountDown > 0) ? curCountDown.ToString() : PsLocalization.sharedInstance["battle_countdown_start"]);
                curCountDown--;

                yield return new WaitForSeconds(1.0f);
            }

            // Without a completion callback, the sound, text reset and callback are skipped, but
            // the overlay still fades and is destroyed.
            if (_onCountdownComplete != null)
            {
                SpAudioManager.sharedInstance.Play("game_start");

                _countdown.text = string.Empty;
                _onCountdownComplete(_onHideSplash);
            }

            _image.CrossFadeAlpha(0, 0.5f, true);

            yield return new WaitForSeconds(0.5f);

            Destroy(gameObject);
        }
    }
}
