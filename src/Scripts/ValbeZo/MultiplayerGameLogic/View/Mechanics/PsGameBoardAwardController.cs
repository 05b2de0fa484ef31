/*
 * Shows the expected award, the earned money and a countdown on the game board. SetUp reads the
 * expected money and the time in seconds from the data model, then restarts the countdown.
 * SetEarnedMoney only replaces the earned text and can be called at any time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ValbeZo
{
    class PsGameBoardAwardController : MonoBehaviour
    {
        [SerializeField]
        private Text _timerText;
        [SerializeField]
        private Text _earnedMoneyText;
        [SerializeField]
        private Text _expectedMoneyText;
        private float _time;
        private Coroutine _coTimer;

        public void SetUp(Belvatix.SpDataModel awards)
        {
            _expectedMoneyText.text = awards.Get<int>("iExpectedMoney").ToString();
            _time = awards.Get<int>("iTime");
            SetUpTimer();
        }

        public void SetEarnedMoney(int earnedMoney)
        {
            _earnedMoneyText.text = earnedMoney.ToString();
        }

        private void SetUpTimer()
        {
            // Coroutines cannot start on an inactive object, so an inactive board gets no
            // countdown. A running countdown is stopped first so that two never tick at once.
            if (gameObject.activeInHierarchy)
            {
                if (_coTimer != null)
                    StopCoroutine(_coTimer);

                _coTimer = StartCoroutine(CoTimer());
            }
        }

        private IEnumerator CoTimer()
        {
            bool isSetColor = false;
            _timerText.color = Color.yellow;
            while (_time > 0)
            {
                _time -= Time.deltaTime;
                // The timer is formatted as minutes:seconds with a zero-padded second, so 65.4
                // seconds shows 1:05.
                if ((int)_time % 60 < 10)
                    _timerText.text = (int)_time / 60 + ":0" + (int)_time % 60;
                else
                    _timerText.text = (int)_time / 60 + ":" + (int)_time % 60;
                // The color changes once, on the first frame with 10 seconds or less left.
                if (_time <= 10 && !isSetColor)
                {
                    isSetColor = true;
                    _timerText.color = Color.green;
                }
                yield return null;
            }
            _coTimer = null;
        }
    }
}
