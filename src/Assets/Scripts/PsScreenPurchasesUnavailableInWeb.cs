/*
 * Screen shown in place of purchases. It offers buttons that open the game's Android or iOS store
 * page and a button that pushes the device-linking screen; Back simply pops it.
 */
using UnityEngine;
using UnityEngine.UI;

using Belvatix.Global;
using Belvatix.Debug;
using Belvatix.Audio;
using Belvatix.Platform;

namespace ValbeZo {
    class PsScreenPurchasesUnavailableInWeb : PsUiScreen {
        [SerializeField]
        private Button _buttonIos;

        public override Type type {
            get {
                return Type.PurchasesUnavailableInWeb;
            }
        }

        protected override void DoPressBackBtn() {
            PsUiController.sharedInstance.PopScreen();
        }

        public void OnBtnClickAndroid() {
            SpCommonAudioManager.PlayBtnClick();

            SpPlatformManager.sharedInstance.OpenUrl("https://play.google.com/store/apps/details?id=com.example.game");
        }

        public void OnBtnClickIos() {
            SpCommonAudioManager.PlayBtnClick();

            SpPlatformManager.sharedInstance.OpenUrl("https://itunes.apple.com/cy/app/example-game/id0000000000");
        }

        /// <summary>
        /// Pushes the link-device screen with the same flag that the options screen's link button
        /// passes.
        /// </summary>
        public void OnBtnClickLinkDevice() {
            SpCommonAudioManager.PlayBtnClick();

            PsUiController.sharedInstance.PushScreenType(Type.LinkDeviceToProfile, true);
        }
    }
}
