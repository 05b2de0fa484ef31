/*
 * Fills one rating-table row with place, name and points. It highlights the local player's name
 * and colours the place badge for the top three.
 */
using UnityEngine;
using UnityEngine.UI;
using Belvatix.Global;

namespace ValbeZo
{
    class PsRatingItem : MonoBehaviour
    {
        [SerializeField] private Text _placeText;
        [SerializeField] private Text _nameText;
        [SerializeField] private Text _scoreText;
        [SerializeField] private Image _placeBack;
        [SerializeField] private Color _isIColor = Color.yellow;
        [SerializeField] private Color _firstPlaceColor = Color.yellow;
        [SerializeField] private Color _secondPlaceColor = Color.green;
        [SerializeField] private Color _thirdPlaceColor = Color.blue;

        private bool _isI = false;

        /// <summary>
        /// The name colour is set only for the local player; other rows keep the text's current
        /// colour.
        /// </summary>
        public void Init(PsUsersRatingTable.PlayerInfo playerInfo)
        {
            _isI = playerInfo.isI;
            _placeText.text = playerInfo.place.ToString();
            _nameText.text = playerInfo.name;
            _scoreText.text = playerInfo.points.ToString();
            if (_isI) 
            {
                _nameText.color = _isIColor;
            }
            // Places 1, 2 and 3 colour the badge; any other place, such as 4 or 0, hides it.
            switch (playerInfo.place)
            {
                case 1:
                {
                    _placeBack.color = _firstPlaceColor;
                    break;
                }
                case 2:
                {
                    _placeBack.color = _secondPlaceColor;
                    break;
                }
                case 3:
                {
                    _placeBack.color = _thirdPlaceColor;
                    break;
                }
                default:
                {
                    _placeBack.gameObject.SetActive(false);
                    break;
                }
            }
        }
    }
}
