/*
 * Keeps a single PsPriceItem child, created on the first Init and reused afterwards, and sets it
 * up from a fish shop slot's price.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ValbeZo
{
    class PsPriceController : MonoBehaviour
    {
        [SerializeField] private PsPriceItem _priceItemPrefab;
        private PsPriceItem _priceItem;

        /// <summary>
        /// Real-money prices sit at the origin and other currencies are shifted 20 units right. The
        /// item always gets the slot's price, a count check and font size 56; PsPriceItem applies
        /// the font size only to the real-money string.
        /// </summary>
        public void Init(PsFishShopSlot slot)
        {
            if(_priceItem == null)
            {
                _priceItem = Instantiate(_priceItemPrefab.gameObject).GetComponent<PsPriceItem>();
                _priceItem.transform.SetParent(transform);
                _priceItem.transform.localScale = Vector3.one;
            }

            if(slot.priceResType == ResourceType.MONEY_REAL)
            {
                _priceItem.transform.localPosition = new Vector3(0, 0, 0);
            }
            else
            {
                _priceItem.transform.localPosition = new Vector3(20, 0, 0);
            }

            _priceItem.Init(slot.priceResType, slot.priceResCount, true, slot.localizedPriceString, 56);
        }
    }
}
