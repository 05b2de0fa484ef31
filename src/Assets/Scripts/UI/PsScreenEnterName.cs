/*
 * A name screen with two paths, chosen by whether the front-end already has a client session guid.
 * With no guid, OK locks the screen and asks the front-end to create a profile. On success it logs
 * in again, stores the new guid and moves on to receiving the game configuration, and a failure at
 * either step unlocks the screen. With a guid, OK sends a rename and a stats request through the
 * event dispatcher, then goes straight to the main menu or a battle. Each reply handler
 * unsubscribes itself first, so it runs once per request.
 */
using UnityEngine;
using UnityEngine.UI;

using Belvatix.Audio;
using Belvatix.Global;
using Belvatix.Platform;

namespace ValbeZo
{
    /// <summary>
    /// Takes the player's name: on the first login it creates the profile and logs in again; from the main
    /// menu it renames the profile, then goes back to the menu or on to a battle.
    /// </summary>
    class PsScreenEnterName : PsUiScreen
    {
        [SerializeField]
        private InputField _inputField;
        [SerializeField]
        private Button _buttonOk;

        /// <summary>
        /// Stays false until DoStart has filled in the current name, so a text change made during
        /// DoStart plays no typing sound.
        /// </summary>
        bool _playChangeNameSound;
        /// <summary>
        /// Set by SetGoToBattleAfterEnterName; GoOn then opens a game room instead of the main
        /// menu.
        /// </summary>
        bool _isGoToBattleAfterEnterName;

        public override Type type
        {
            get { return Type.EnterName; }
        }

        private bool isNewProfile
        {
            get { return string.IsNullOrEmpty(PsSessionController.sharedInstance.frontend.clientSessionGuid); }
        }

        public void SetGoToBattleAfterEnterName()
        {
            _isGoToBattleAfterEnterName = true;
        }

        protected override void DoStart()
        {
            if (!isNewProfile)
            {
                _inputField.text = PsProfileManager.sharedInstance.currProfile.name;
            }
            SetButtonInteractable();
            _playChangeNameSound = true;
        }

        public void OnInputFieldTextChanged()
        {
            if (_playChangeNameSound)
            {
                SpCommonAudioManager.sharedInstance.Play("usr_name_char_enter");
            }
            SetButtonInteractable();
        }

        public void OnBtnClickOk()
        {
            SpCommonAudioManager.PlayBtnClick();

            // The name is trimmed, so a name of only spaces is ignored, which is the same test
            // that keeps the OK button off.
            string name = _inputField.text.Trim();
            if (name.Length == 0)
            {
                return;
            }

            if (isNewProfile)
            {
                Lock();
                // Subscribing before sending the request means a reply that comes at once still
                // reaches the handler.
                SpEventDispatcher.sharedInstance.Subscribe("on_create_profile_result", OnCreateProfileResult);
                PsSessionController.sharedInstance.frontend.CreateProfile(name, deviceGuid, guidType);
            }
            else
            {
                SpEventDispatcher.sharedInstance.Send("on_need_fe_update_profile", "new_player_name", name);
                SpEventDispatcher.sharedInstance.Send("on_need_fe_get_client_stats", false);
                PsGlobalData.sharedInstance.clientCustomData.SetChangeName(true);
                GoOn();
            }
        }

        private string deviceGuid
        {
            get { return SpPlatformManager.sharedInstance.userId; }
        }

        private string guidType
        {
            get { return ((int)SpPlatformManager.sharedInstance.platformType).ToString(); }
        }

        private void GoOn()
        {
            if (_isGoToBattleAfterEnterName)
            {
                PsScreenEnterToGameRoom screen = (PsScreenEnterToGameRoom)PsUiController.sharedInstance.ReplacePeekScreenWithType(Type.EnterToGameRoom);
                FishType fish = PsGlobalData.sharedInstance.clientCustomData.GetLastUsedFish();
                // With no fish used before, the battle starts with the Piranha ship id, 1, and an
                // empty friend code.
                screen.Enter(fish == FishType.None ? (int)FishType.Piranha : (int)fish, string.Empty);
            }
            else
            {
                PsUiController.sharedInstance.ReplacePeekScreenWithType(Type.MainMenu);
            }
        }

        private void OnCreateProfileResult(SpEventParam param)
        {
            SpEventDispatcher.sharedInstance.Unsubscribe("on_create_profile_result", OnCreateProfileResult, true);
            CreateProfileResult result = param.GetValue<CreateProfileResult>("create_profile_result");
            if (result != CreateProfileResult.Success)
            {
                Unlock();
                // The message key is built from the enum name, for example
                // enter_name_error_NameIsNotValid.
                PsUiController.sharedInstance.ShowMessagebox(PsLocalization.sharedInstance["error_title"], PsLocalization.sharedInstance["enter_name_error_" + result]);
                return;
            }

            SpEventDispatcher.sharedInstance.Subscribe("on_auth_result", OnAuthResult);
            PsSessionController.sharedInstance.frontend.Login(deviceGuid, guidType);
        }

        private void OnAuthResult(SpEventParam param)
        {
            SpEventDispatcher.sharedInstance.Unsubscribe("on_auth_result", OnAuthResult, true);
            if (param.GetValue<AuthResult>("auth_result") == AuthResult.Success)
            {
                PsGlobalData.sharedInstance.clientCustomData.UpdateLocalCustomData();
                // Storing the guid makes isNewProfile false from here on, so later visits take the
                // rename path.
                PsSessionController.sharedInstance.frontend.clientSessionGuid = param.GetValue<string>("guid");
                PsUiController.sharedInstance.ReplacePeekScreenWithType(Type.ReceiveGameConfiguration);
            }
            else
            {
                Unlock();
            }
        }

        private void SetButtonInteractable()
        {
            _buttonOk.interactable = _inputField.text.Trim().Length > 0;
        }
    }
}
