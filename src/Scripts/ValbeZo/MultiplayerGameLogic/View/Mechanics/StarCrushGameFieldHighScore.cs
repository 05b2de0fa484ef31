/*
 * Shows a leaderboard of up to six rows from LeaderBoardPlayerInfo lists and fades it in on the
 * first non-empty update. UpdateHighScores rebuilds a row's name, crown and color only when the
 * player or place in that slot changes; otherwise it just refreshes the score.
 * UpdateScoreForPlayerId patches one score between full updates, using the id stored for each row.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ValbeZo
{
    class StarCrushGameFieldHighScore : MonoBehaviour
    {
        [SerializeField]
        private Text[]          _names;

        [SerializeField]
        private Text[]          _scores;

        [SerializeField]
        private GameObject[]    _crowns;

        [SerializeField]
        private GameObject      _delimeterNames;

        [SerializeField]
        private GameObject      _delimeterScores;

        [SerializeField]
        private CanvasGroup     _canvasGroup;


        private bool _isHasFirstUpdate = false;

        /// <summary>
        /// These hold the id and place last drawn in each row, with -1 for an empty row. They have
        /// size 6, so the row arrays must not be longer.
        /// </summary>
        int[] _playerIds =      new int[6];
        int[] _playerPlaces =   new int[6];

        public StarCrushGameFieldHighScore() { }

        private void Awake()
        {
            // _scores and _crowns are indexed alongside _names, so they must be at least as long.
            for (int i = 0; i < _names.Length; ++i)
            {
                _playerIds[i] = -1;
                _playerPlaces[i] = -1;
                _names[i].text = string.Empty;
                _scores[i].text = string.Empty;
                _crowns[i].SetActive(false);
            }
            _canvasGroup.alpha = 0;
        }

        /// <summary>
        /// Rows are matched to infos by index, so the order of the list is the display order.
        /// </summary>
        public void UpdateHighScores(List<StarCrushGameFieldManager.LeaderBoardPlayerInfo> infos)
        {
            if (!_isHasFirstUpdate && infos.Count > 0)
            {
                _isHasFirstUpdate = true;
                StartCoroutine(CoShowLeaderBoard());
            }

            // This is the row of the entry with isI set, or -1 when there is none.
            int idDelimeterIdx = -1;
            for (int i = 0; i < _names.Length; ++i)
            {
                if (i < infos.Count)
                {
                    if (infos[i].isI)
                    {
                        idDelimeterIdx = i;
                    }

                    // A changed id or place rebuilds the whole row. VIP rows get a crown and extra
                    // spaces after the place number, with wider padding from row index 5 on.
                    if (_playerIds[i] != infos[i].id || _playerPlaces[i] != infos[i].place)
                    {
                        _playerIds[i] = infos[i].id;
                        _playerPlaces[i] = infos[i].place;
                        if (infos[i].isVip)
                        {
                            if (!_crowns[i].activeSelf) _crowns[i].SetActive(true);
                        }
                        else
                        {
                            if (_crowns[i].activeSelf) _crowns[i].SetActive(false);
                        }
                        if (infos[i].isI)
                        {
                            _names[i].color = Color.yellow;
                            _scores[i].color = Color.yellow;
                        }
                        else
                        {
                            _names[i].color = Color.white;
                            _scores[i].color = Color.white;
                        }
                        if (i > 4)
                        {
                            _names[i].text = infos[i].isVip ? infos[i].place + ".         " + infos[i].name : infos[i].place + ". " + infos[i].name;
                        }
                        else
                        {
                            _names[i].text = infos[i].isVip ? infos[i].place + ".       " + infos[i].name : infos[i].place + ". " + infos[i].name;
                        }
                        _scores[i].text = infos[i].score.ToString();
                    }
                    else if(_scores[i].text != string.Empty && infos[i].score != int.Parse(_scores[i].text))
                    {
                        _scores[i].text = infos[i].score.ToString();
                    }
                }
                else if (_names[i].text != string.Empty)
                {
                    _names[i].text = string.Empty;
                    _scores[i].text = string.Empty;
                    _crowns[i].SetActive(false);
                    _playerIds[i] = -1;
                    _playerPlaces[i] = -1;
                }

                // The delimiters show only when the isI entry sits in the last row, such as index
                // 5 of six rows. The check repeats on every iteration, but the last iteration
                // settles it.
                if (idDelimeterIdx >= _names.Length - 1)
                {
                    if (!_delimeterNames.activeSelf)
                    {
                        _delimeterNames.SetActive(true);
                        _delimeterScores.SetActive(true);
                    }
                }
                else
                {
                    if (_delimeterNames.activeSelf)
                    {
                        _delimeterNames.SetActive(false);
                        _delimeterScores.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the first row whose stored id matches. An id not on the board changes nothing.
        /// </summary>
        public void UpdateScoreForPlayerId(int id, int score)
        {
            for (int i = 0; i < _playerIds.Length; ++i)
            {
                if (_playerIds[i] == id)
                {
                    _scores[i].text = score.ToString();
                    break;
                }
            }
        }

        private IEnumerator CoShowLeaderBoard()
        {
            float alpha = 0;

            while (alpha < 1)
            {
                // Alpha rises by half the frame time, so it reaches 1 after two seconds and is
                // clamped there.
                alpha += Time.deltaTime / 2;
                if (alpha > 1) alpha = 1;
                _canvasGroup.alpha = alpha;
                yield return null;
            }
        }
    }
}
