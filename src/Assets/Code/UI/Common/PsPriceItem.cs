/*
 * Displays one price either as a localized real-money string or as an amount with a currency icon.
 * The amount can optionally be coloured by whether the current profile can afford it. Icons come
 * from a serialized type-to-sprite table that GetIcon searches; PsShopItem also calls GetIcon to
 * look up resource icons.
 */
using Belvatix.Global;
using UnityEngine;
using UnityEngine.UI;

namespace ValbeZo
{
    class PsPriceItem : MonoBehaviour
    {
        [SerializeField] private Image _icon;
        [SerializeField] private Text _price;
        [SerializeField] private Text _priceString;
        [SerializeField] private PriceIcon[] _priceIcons;
        [SerializeField] private Color _enoughPriceColor = Color.green;
        [SerializeField] private Color _notEnoughPriceColor = Color.red;

        /// <summary>
        /// For real money only the string label shows and fontSize is applied to it; the numeric
        /// price is not displayed.
        /// </summary>
        public void Init(ResourceType resType, int price, bool checkPriceCount, string localizedPriceString = "", int fontSize = 37)
        {
            _icon.sprite = GetIcon(resType);

            if(resType == ResourceType.MONEY_REAL)
            {
                _priceString.text = localizedPriceString;
                _price.gameObject.SetActive(false);
                _icon.gameObject.SetActive(false);
                _priceString.gameObject.SetActive(true);
                _priceString.fontSize = fontSize;
            }
            else
            {
                _price.gameObject.SetActive(true);
                _icon.gameObject.SetActive(true);
                _priceString.gameObject.SetActive(false);
                _price.text = price.ToString();


                // With checking on, the amount turns red when the profile lacks that many of the
                // resource and green otherwise. With checking off, whatever colour the label
                // already had is kept.
                if (checkPriceCount)
                {
                    if (!SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.CheckHaveResource(resType
                       , (uint)price))
                    {
                        _price.color = _notEnoughPriceColor;
                    }
                    else
                    {
                        _price.color = _enoughPriceColor;
                    }
                }
            }


        }

        /// <summary>
        /// Linear search that returns the first entry for the type, or null when none matches.
        /// </summary>
        public Sprite GetIcon(ResourceType resType)
        {
            Sprite result = null;
            for (int I = 0; I < _priceIcons.Length; I++)
            {
                if(_priceIcons[I].resourceType == resType)
                {
                    result = _priceIcons[I].icon;
                    break;
                }
            }
            return result;
        }

        [System.Serializable]
        public class PriceIcon
        {
            [SerializeField] private ResourceType _resourceType;
            [SerializeField] private Sprite _icon;

            public ResourceType resourceType { get { return _resourceType; } }
            public Sprite icon { get { return _icon; } }
        }
    }
}
