/*
 * Builds one shop-slot tile. Init creates a price display from the slot and sets the count,
 * localized title and logo. For VIP slots it replaces the count with localized VIP text. The logo,
 * VIP text and resource icon are also kept in public properties for other code to read, and a
 * click passes the tile back to the Init callback.
 */
using Belvatix.Global;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValbeZo
{
    class PsShopItem : MonoBehaviour
    {

        [SerializeField] private Text _titleText;
        [SerializeField] private PsPriceItem _pricePrefab;
        [SerializeField] private Transform _priceParent;
        [SerializeField] private Image _logo;
        [SerializeField] private Text _addResCount;
        private System.Action<PsShopItem> _onClick;
        [SerializeField] private ShopItemIcons[] _shopItemIcons;
        [SerializeField] private Text _vipText;
        [SerializeField] private Button _buyButton;
        private System.Action<int> _onSelect;
        private int _index = 0;

        public PsShopSlot slot { get; private set; }
        public string vipText { get; private set; }
        public Sprite logo { get; private set; }
        public Sprite addResIconSprite { get; private set; }

        /// <summary>
        /// Each call instantiates a new price item under _priceParent, with the affordability check
        /// off. The title key joins the resource type and slot id, so type MONEY_PREMIUM with id 2
        /// gives shop_slot_MONEY_PREMIUM_2. The logo uses slotId - 1, so id 2 picks icons[1].
        /// </summary>
        public void Init(PsShopSlot slot, System.Action<PsShopItem> onClick, int index, System.Action<int> onSelect)
        {
            this.slot = slot;
            _onClick = onClick;
            _index = index;
            _onSelect = onSelect;

            PsPriceItem priceItem = Instantiate(_pricePrefab.gameObject).GetComponent<PsPriceItem>();
            priceItem.transform.SetParent(_priceParent);
            priceItem.transform.localPosition = Vector3.zero;
            priceItem.transform.localScale = Vector3.one;
            priceItem.Init(this.slot.priceResType, this.slot.priceResCount, false, this.slot.localizedPriceString);

            _addResCount.text = "x" + this.slot.addQuantity;
            _titleText.text = SpScriptSingleton<PsLocalization>.sharedInstance["shop_slot_" + this.slot.addResType + "_" + this.slot.slotId];
            _logo.sprite = GetLogoSprite(slot.addResType, slot.slotId - 1);
            logo = GetLogoSprite(slot.addResType, slot.slotId - 1);
            addResIconSprite = priceItem.GetIcon(slot.addResType);
            _logo.SetNativeSize();

            SetUpVip(slot.addResType, slot.slotId);

            _buyButton.animationTriggers.highlightedTrigger = null;
        }

        public void OnClick()
        {
            _onClick(this);
        }

        /// <summary>
        /// Leaves the button enabled and interactable whatever its state was before, by turning
        /// each property off and then on.
        /// </summary>
        public void ButtonSetInteractable()
        {
            // Fix button transition
            _buyButton.enabled = false;
            _buyButton.interactable = false;
            _buyButton.enabled = true;
            _buyButton.interactable = true;
        }

        public void OnSelect()
        {

        }

        public void OnSelectEvent()
        {

        }

        /// <summary>
        /// Returns the first icon whose type matches and whose index lies inside that entry's
        /// array. An out-of-range id falls through to later entries; with no hit the result is null
        /// and a warning is logged. For example, id -1, from slotId 0, never matches.
        /// </summary>
        private Sprite GetLogoSprite(ResourceType shopType, int id)
        {
            Sprite result = null;
            for (int I = 0; I < _shopItemIcons.Length; I++)
            {
                if(shopType == _shopItemIcons[I].shopType && id >= 0 &&
                   id < _shopItemIcons[I].icons.Length)
                {
                    result = _shopItemIcons[I].icons[id];
                    break;
                }
            }

            if (result == null)
            {
                Debug.LogWarning("Shop icons don't exist " + shopType + " " + id);
            }

            return result;
        }

        /// <summary>
        /// Non-VIP slots hide the VIP label and store an empty vipText. VIP slots hide the count
        /// and look up shop_slot_VIP_ plus the unshifted slotId.
        /// </summary>
        private void SetUpVip(ResourceType shopType, int id)
        {
            if (shopType != ResourceType.VIP)
            {
                _vipText.gameObject.SetActive(false);
                vipText = string.Empty;
            }
            else
            {
                _addResCount.gameObject.SetActive(false);
                _vipText.text = SpScriptSingleton<PsLocalization>.sharedInstance["shop_slot_VIP_" + id];
                vipText = _vipText.text;
            }
        }

        /// <summary>
        /// Inspector entry that pairs a resource type with its logo sprites, indexed by slotId - 1.
        /// </summary>
        [System.Serializable]
        class ShopItemIcons
        {
            [SerializeField] private ResourceType _shopType;
            [SerializeField] private Sprite[] _icons;

            public ResourceType shopType { get { return _shopType; } }
            public Sprite[] icons { get { return _icons; } }
        }
    }

}
