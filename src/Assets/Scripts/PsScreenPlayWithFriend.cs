/*
 * Screen where the player sees their own code, types a friend's code and starts a game with that
 * friend. Init supplies the ship id, and Play hands that id and the code to the room-entry screen
 * that replaces this one.
 */
using UnityEngine;
using UnityEngine.UI;

using Belvatix.Global;
using Belvatix.Audio;

namespace ValbeZo {
    class PsScreenPlayWithFriend : PsUiScreen {
        [SerializeField]
        private Button _buttonPlay;
        [SerializeField]
        private InputField _inputField;
        [SerializeField]
        private Text _yourCode;

        /// <summary>
        /// Stays false until DoStart has filled in the saved friend code, so that prefill plays no
        /// typing sound.
        /// </summary>
        bool _playChangeNameSound;

        /// <summary>
        /// Ship id given through Init; it stays 0 if Init is never called.
        /// </summary>
        int _currShipId;

        public override Type type {
            get {
                return Type.PlayWithFriend;
            }
        }

        protected override void DoStart() {
            _yourCode.text = PsProfileManager.sharedInstance.currProfile.userCode;
            if (PsProfileManager.sharedInstance.currProfile.friendCode != string.Empty) {
                _inputField.text = PsProfileManager.sharedInstance.currProfile.friendCode;
            }

            SetButtonInteractable();

            _buttonPlay.Select();
            _playChangeNameSound = true;
        }

        public void Init(int curShipId) {
            _currShipId = curShipId;
        }

        protected override void DoPressBackBtn() {
            PsUiController.sharedInstance.PopScreen();
        }

        public void OnBtnClickPlay() {
            SpCommonAudioManager.PlayBtnClick();

            // The typed code is stored in the profile first and then read back from it for Enter,
            // so the room receives whatever the profile keeps.
            PsProfileManager.sharedInstance.currProfile.SetFriendCode(_inputField.text);

            PsScreenEnterToGameRoom screen = (PsScreenEnterToGameRoom)PsUiController.sharedInstance.ReplacePeekScreenWithType(Type.EnterToGameRoom);
            screen.Enter(_currShipId, PsProfileManager.sharedInstance.currProfile.friendCode);
        }

        public void OnInputFieldTextChanged() {
            if (_playChangeNameSound) {
                SpCommonAudioManager.sharedInstance.Play("usr_name_char_enter");
            }
            Debug.LogWarning("OnInputFieldTextChanged");
            SetButtonInteractable();
        }

        /// <summary>
        /// Play is enabled only when IsNullOrWhiteSpace returns false. For example, "ab12x" enables
        /// it while "ab12" does not.
        /// </summary>
        void SetButtonInteractable () {
            if (!IsNullOrWhiteSpace(_inputField.text)) {
                Debug.LogWarning("SetButtonInteractable true");
                _buttonPlay.interactable = true;
            }
            else {
                Debug.LogWarning("SetButtonInteractable false");
                _buttonPlay.interactable = false;
            }
        }

        /// <summary>
        /// Despite its name, returns true for null, empty or all-whitespace text, and also for any
        /// text shorter than 5 characters. Only text of 5 or more characters with at least one
        /// non-whitespace character gives false.
        /// </summary>
        bool IsNullOrWhiteSpace(string value) {
            bool result = true;

            if (string.IsNullOrEmpty(value) == false) {
                Debug.LogWarning("string.IsNullOrEmpty(value) == false " + value.Length);
                for (int i = 0; i < value.Length; i++) {
                    if (char.IsWhiteSpace(value[i]) == false) {
                        result = false;
                        break;
                    }
                }
                if (value.Length < 5) {
                    result = true;
                }
            }

            return result;
        }
    }
}
