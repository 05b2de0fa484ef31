/*
 * A purchase-result screen that Setup fills in before it is shown. OK and the back button both pop
 * it and then call the stored callback.
 */
using UnityEngine;
using UnityEngine.UI;

using Belvatix.Audio;

namespace ValbeZo
{
    /// <summary>Shows what a purchase brought; OK closes it.</summary>
    internal class PsScreenBuyConfirm : PsUiScreen
    {
        [SerializeField]
        private Text _vipText;
        [SerializeField]
        private Image _logo;
        [SerializeField]
        private Text _countText;
        [SerializeField]
        private Image _resIcon;

        private System.Action _onOk;

        public override Type type
        {
            get { return Type.BuyConfirm; }
        }

        public void Setup(string vipText, Sprite logo, int count, Sprite resIcon, System.Action onOk)
        {
            _vipText.text = vipText;
            _logo.sprite = logo;
            _countText.text = count.ToString();
            // The count is shown only when the VIP text is empty, so a VIP purchase shows its text
            // instead of a number.
            _countText.gameObject.SetActive(vipText.Length == 0);
            _resIcon.sprite = resIcon;
            _onOk = onOk;
        }

        public void OnBtnClickOk()
        {
            SpCommonAudioManager.PlayBtnClick();
            PsUiController.StPopScreen();
            if (_onOk != null)
            {
                _onOk();
            }
        }

        protected override void DoPressBackBtn()
        {
            OnBtnClickOk();
        }
    }
}
