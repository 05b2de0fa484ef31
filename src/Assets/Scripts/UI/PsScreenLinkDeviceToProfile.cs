/*
 * Two separate requests go through the event dispatcher, each subscribing to its reply just before
 * sending and unsubscribing in its handler. Get code asks the front-end for this profile's link
 * code and shows it. Link sends the entered code, shows a localized result and reloads the game
 * when linking succeeded. Destroying the screen removes both subscriptions in case a reply never
 * came.
 */
using UnityEngine;
using UnityEngine.UI;

using Belvatix.Audio;
using Belvatix.Global;
using Belvatix.Network;

namespace ValbeZo
{
    /// <summary>Shows this profile's link code, and links this device to the profile of an entered code.</summary>
    class PsScreenLinkDeviceToProfile : PsUiScreen
    {
        [SerializeField]
        private Text _linkCodeText;
        [SerializeField]
        private InputField _inputField;
        [SerializeField]
        private Text _resultText;

        public override Type type
        {
            get { return Type.LinkDeviceToProfile; }
        }

        protected override void DoStart()
        {
            _resultText.text = string.Empty;
        }

        protected override void DoPressBackBtn()
        {
            PsUiController.sharedInstance.PopScreen();
        }

        protected override void DoOnDestroy()
        {
            if (SpEventDispatcher.hasInstance)
            {
                SpEventDispatcher.sharedInstance.Unsubscribe("on_got_fe_get_link_device_code", OnGotLinkDeviceCode, true);
                SpEventDispatcher.sharedInstance.Unsubscribe("on_got_fe_link_device_result", OnGotLinkDeviceResult, true);
            }
        }

        public void OnBtnClickGetCode()
        {
            SpCommonAudioManager.PlayBtnClick();
            SpEventDispatcher.sharedInstance.Subscribe("on_got_fe_get_link_device_code", OnGotLinkDeviceCode);
            SpEventDispatcher.sharedInstance.Send("on_need_fe_get_link_device_code", false);
        }

        public void OnBtnClickLink()
        {
            SpCommonAudioManager.PlayBtnClick();
            string code = _inputField.text.Trim();
            // An empty or all-space code sends nothing and subscribes to nothing.
            if (code.Length == 0)
            {
                return;
            }
            SpEventDispatcher.sharedInstance.Subscribe("on_got_fe_link_device_result", OnGotLinkDeviceResult);
            SpEventDispatcher.sharedInstance.Send("on_need_fe_link_device", "code", code);
        }

        private void OnGotLinkDeviceCode(SpEventParam param)
        {
            SpEventDispatcher.sharedInstance.Unsubscribe("on_got_fe_get_link_device_code", OnGotLinkDeviceCode, true);
            _linkCodeText.text = param.GetValue<SpAction>("reply").data.Get<string>("sLinkCode");
        }

        private void OnGotLinkDeviceResult(SpEventParam param)
        {
            SpEventDispatcher.sharedInstance.Unsubscribe("on_got_fe_link_device_result", OnGotLinkDeviceResult, true);
            ActionFeLinkDevice.ErrorType result = (ActionFeLinkDevice.ErrorType)param.GetValue<SpAction>("reply").data.Get<int>("iResult");
            // The text key is link_device_result_ plus the result's enum name, for example
            // link_device_result_SUCCESS, so each result needs its own localization entry.
            _resultText.text = PsLocalization.sharedInstance["link_device_result_" + result];
            if (result == ActionFeLinkDevice.ErrorType.SUCCESS)
            {
                // Only a successful link reloads; on any other result the screen stays open
                // showing the message, so another code can be entered.
                PsStartGameManager.sharedInstance.ReloadGame();
            }
        }
    }
}
