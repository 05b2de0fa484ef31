/*
 * Shows a VIP countdown, read every frame from the current profile, or a fixed endless text.
 * SetUpVip must run first: it stores the label key and the end callback, and decides whether
 * Update counts. Update then redraws the text each frame. Once the profile's time reaches zero, it
 * stops counting, hides the object and calls the callback once.
 */
using System;
using Belvatix.Global;
using UnityEngine;
using UnityEngine.UI;

namespace ValbeZo
{
    /// <summary>Shows the time of VIP the profile has left, counting down, or that it is endless.</summary>
    class PsVipTimer : MonoBehaviour
    {
        [SerializeField] private Text _timerText;

        private string _timerKey;
        private Action _onTimerEnded;
        private bool _isCounting;

        public void SetUpVip(string timerKey, string endlessKey, Action onTimerEnded = null)
        {
            _timerKey = timerKey;
            _onTimerEnded = onTimerEnded;

            PsPlayerProfile profile = SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile;
            // Counting is on only for a timed VIP with time left, so an endless VIP or zero time
            // leaves Update idle.
            _isCounting = !profile.isEndlessVip && profile.vipTime > 0;
            gameObject.SetActive(profile.isVip);
            if (profile.isEndlessVip)
            {
                _timerText.text = SpScriptSingleton<PsLocalization>.sharedInstance[endlessKey];
            }
            else if (_isCounting)
            {
                UpdateTimerText(profile.vipTime);
            }
        }

        private void Update()
        {
            if (!_isCounting)
            {
                return;
            }

            int vipTime = SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.vipTime;
            UpdateTimerText(vipTime);
            if (vipTime <= 0)
            {
                _isCounting = false;
                gameObject.SetActive(false);
                if (_onTimerEnded != null)
                {
                    _onTimerEnded();
                }
            }
        }

        private void UpdateTimerText(int seconds)
        {
            // Seconds are split into hours, minutes and seconds after the label text, so 3725
            // gives 1:02:05.
            _timerText.text = string.Format("{0} {1}:{2:D2}:{3:D2}", SpScriptSingleton<PsLocalization>.sharedInstance[_timerKey],
                seconds / 3600, seconds / 60 % 60, seconds % 60);
        }
    }
}
