/*
 * Ratings screen that rebuilds its rows every time it comes to the foreground, taking the rows for
 * _currRatingType from the configuration's rating table. The player's own row, when present, is
 * centered in the scroll view one frame after the rows are created.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using System.Collections.Generic;
using System.Collections;

using Belvatix.Global;

namespace ValbeZo {
    class PsScreenRating : PsUiScreen {
        [SerializeField]
        private PsRatingItem _ratingItemPrefab = null;
        [SerializeField]
        private GameObject _dividerPrefab = null;
        [SerializeField]
        private Transform _itemsParent = null;

        List<GameObject> _items = new List<GameObject>();
        PsUsersRatingTable.RatingType _currRatingType;

        [SerializeField]
        private ScrollRectEnsureVisible _scrollRectEnsureVisible;

        [SerializeField]
        private Button _closeButton;

        public override Type type {
            get {
                return Type.Ratings;
            }
        }

        /// <summary>
        /// Focus goes to the close button, and the list is rebuilt on each return to the foreground
        /// so the rows reflect the latest rating table.
        /// </summary>
        protected override void DoOnDidEnterForeground() {
            EventSystem.current.SetSelectedGameObject(_closeButton.gameObject);
            CreateRatingTableList(_currRatingType);
        }

        protected override void DoPressBackBtn() {
            PsUiController.sharedInstance.PopScreen();
        }

        void CreateRatingTableList(PsUsersRatingTable.RatingType ratingType) {
            // Rows and dividers from the previous build are destroyed so that repeated
            // foregrounding does not stack rows.
            for (int i = 0; i < _items.Count; ++i) {
                Destroy(_items[i]);
            }
            _items.Clear();

            RectTransform userItemTrans = null;
            int userPosition;
            List<PsUsersRatingTable.PlayerInfo> list =  PsConfigurations.sharedInstance.GetUserRatingTable(ratingType, out userPosition);

            for (int i = 0; i < list.Count; i++) {
                // A divider goes before the player's own row only when their place is beyond 50.
                // For example, place 73 gets one and place 12 does not.
                if (list[i].isI && list[i].place > 50) {
                    GameObject divider = Instantiate(_dividerPrefab);
                    divider.transform.SetParent(_itemsParent);
                    divider.transform.localScale = Vector3.one;
                    _items.Add(divider);
                }

                PsRatingItem item = Instantiate(_ratingItemPrefab.gameObject).GetComponent<PsRatingItem>();
                item.transform.SetParent(_itemsParent);
                item.transform.localScale = Vector3.one;
                item.Init(list[i]);
                _items.Add(item.gameObject);

                // If several rows are flagged as the player, the last one is the one centered.
                if (list[i].isI) {
                    userItemTrans = (RectTransform)item.transform;
                }
            }

            if (userItemTrans != null) {
                StartCoroutine (CoScrollPlayersToNormalizedPositionDelayed(userItemTrans));
            }
        }

        private IEnumerator CoScrollPlayersToNormalizedPositionDelayed(RectTransform obj) {
            // Waits one frame so the new rows have been laid out before centering on the player's
            // row.
            yield return null;
            _scrollRectEnsureVisible.CenterOnItem(obj);
        }
    }
}
