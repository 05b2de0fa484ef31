/*
 * Shows leader-quest frag progress as a text count and a slider, or shows a countdown while a
 * cooldown runs. SetUp stores the three frag thresholds from the quest data. UpdateFragsCounter
 * then chooses between the hidden state, the timer and the counter. When the countdown coroutine
 * finishes, it switches back to the counter at zero frags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Belvatix.Global;

namespace ValbeZo {

    internal class FragsCounter : MonoBehaviour {

        [SerializeField]
        private GameObject _fragCounterGO;
        [SerializeField]
        private GameObject _scoresEmptyGO;
        [SerializeField]
        private Text _fragText;
        [SerializeField]
        private Text _fragsCount;

        [SerializeField]
        private GameObject _timerTextGO;
        [SerializeField]
        private Text _timerText;

        private int _maxFrag_1;
        private int _maxFrag_2;
        private int _maxFrag_3;

        [SerializeField]
        private Color _palochkaOrange;
        [SerializeField]
        private Color _palochkaGray;

        private Coroutine _coTimer;

        [SerializeField]
        private Slider _slider;

        private string _timerLocalizationStr;

        void Start()
        {
            // The prefix is read in Start, so it is only available once Start has run.
            _timerLocalizationStr = SpScriptSingleton<PsLocalization>.sharedInstance["game_board_frags_time_to_next_try"];
        }

        public void SetUp(Belvatix.SpDataModel leaderQuestInfo)
        {
            _maxFrag_1 = leaderQuestInfo.Get<int>("iLeaderQuestFragStep1");
            _maxFrag_2 = leaderQuestInfo.Get<int>("iLeaderQuestFragStep2");
            _maxFrag_3 = leaderQuestInfo.Get<int>("iLeaderQuestFragStep3");
        }

        public void UpdateFragsCounter(int cooldownTime, int frags)
        {
            // When both values are negative, this object and the empty-scores object are hidden.
            // Any other input shows both again.
            if (cooldownTime < 0 && frags < 0)
            {
                if (gameObject.activeSelf)
                {
                    gameObject.SetActive(false);
                    _scoresEmptyGO.SetActive(false);
                }
                return;
            }
            else
            {
                if (!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                    _scoresEmptyGO.SetActive(true);
                }
            }

            // A running cooldown takes priority over the frag count. With the cooldown at or below
            // zero and a negative frag count, neither view is switched.
            if (cooldownTime > 0)
            {
                _fragCounterGO.SetActive(false);
                _timerTextGO.SetActive(true);
                SetupTimer(cooldownTime);
            }
            else if (frags >= 0)
            {
                _fragCounterGO.SetActive(true);
                _timerTextGO.SetActive(false);
                SetupFragCounter(frags);
            }
        }

        private void SetupFragCounter(int frags)
        {
            // Each tier shows the total against that tier's cap, while the slider shows progress
            // within the tier. Example with steps 5, 15 and 30 and 8 frags: the text reads 8/15,
            // the slider max is 10 and its value is 3. At or above the third step nothing is
            // updated.
            if (frags < _maxFrag_1)
            {
                _fragsCount.text = frags + "/" + _maxFrag_1;
                _slider.maxValue = _maxFrag_1;
                _slider.value = frags;
            }
            else if (frags < _maxFrag_2)
            {
                _fragsCount.text = frags + "/" + _maxFrag_2;
                _slider.maxValue = _maxFrag_2 - _maxFrag_1;
                _slider.value = frags - _maxFrag_1;
            }
            else if (frags < _maxFrag_3)
            {
                _fragsCount.text = frags + "/" + _maxFrag_3;
                _slider.maxValue = _maxFrag_3 - _maxFrag_2;
                _slider.value = frags - _maxFrag_2;
            }
        }

        private void SetupTimer(int cooldownTime)
        {
            // Coroutines cannot start on an inactive object, so the timer is skipped then. Any
            // previous countdown is stopped so that only one runs.
            if (gameObject.activeInHierarchy)
            {
                if (_coTimer != null)
                    StopCoroutine(_coTimer);

                _coTimer = StartCoroutine(CoTimer(cooldownTime));
            }
        }

        IEnumerator CoTimer(int cooldownTime)
        {
            // The cooldown is in milliseconds: 65000 gives 65 s, shown as 1:05 from the first
            // frame on. The first text set here has no prefix and no zero padding.
            float timeInSeconds = cooldownTime / 1000f;
            _timerText.text = (((int)timeInSeconds / 60) + ":" + ((int)timeInSeconds % 60) + "");
            while (timeInSeconds > 0)
            {
                timeInSeconds -= Time.deltaTime;
                if (((int)timeInSeconds % 60) < 10)
                    _timerText.text = _timerLocalizationStr + " " + ((int)timeInSeconds / 60) + ":0" + ((int)timeInSeconds % 60);
                else
                    _timerText.text = _timerLocalizationStr + " " + ((int)timeInSeconds / 60) + ":" + ((int)timeInSeconds % 60);

                yield return null;
            }
            _coTimer = null;
            _fragCounterGO.SetActive(true);
            _timerTextGO.SetActive(false);
            SetupFragCounter(0);
        }

    }

}
