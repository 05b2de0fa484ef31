using UnityEngine;
using UnityEngine.UI;

namespace ValbeZo
{
    /// <summary>Scrolls a vertical scroll view so that an item of its content stands in the middle.</summary>
    class ScrollRectEnsureVisible : MonoBehaviour
    {
        [SerializeField] private ScrollRect _scrollRect;

        public void CenterOnItem(RectTransform target)
        {
            RectTransform content = _scrollRect.content;
            int count = content.childCount;
            if (count < 2)
            {
                return;
            }
            int index = target.GetSiblingIndex();
            _scrollRect.verticalNormalizedPosition = 1f - (float)index / (count - 1);
        }
    }
}
