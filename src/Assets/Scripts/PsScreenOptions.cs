/*
 * Options screen: it restores the joystick mode and side from PlayerPrefs into two pairs of
 * toggles, and lets the player switch audio, language and game server. It also shows client,
 * protocol and server version info. DoStart restores this state, fills the server combo box from a
 * JSON text asset and shows the current volume labels. Picking a server locks the screen until the
 * entry-point lookup reports completion; the version texts are then refreshed and the screen
 * unlocked. Joystick choices stay in fields until Back writes them to PlayerPrefs. Back also
 * restarts the frontend session if the chosen server differs from the one selected on open.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Linq;
using System.Collections.Generic;

using Belvatix.Global;
using Belvatix.Platform;
using Belvatix.Audio;

namespace ValbeZo {
    class PsScreenOptions : PsUiScreen {
        [SerializeField]
        private Text _selectedServerName;
        [SerializeField]
        private Text _selectedServerAddr;
        [SerializeField]
        private StyledComboBox _serverSelection;
        [SerializeField]
        private TextAsset _serverList;
        [SerializeField]
        private Toggle _staticJoystick;
        [SerializeField]
        private Toggle _dynamicJoystick;
        [SerializeField]
        private Toggle _leftJoystick;
        [SerializeField]
        private Toggle _rightJoystick;
        [SerializeField]
        private Text _versionClienText;
        [SerializeField]
        private Text _versionProtocolText;
        [SerializeField]
        private Text _versionServerText;
        [SerializeField]
        private Text _serverNameText;
        [SerializeField]
        private Text _userIdText;
        [SerializeField]
        private Text _musicOnOffText;
        [SerializeField]
        private Text _soundOnOffText;
        [SerializeField]
        private GameObject _selectJoystick;
        [SerializeField]
        private GameObject _restorePurchases;

        /// <summary>
        /// Joystick mode: 1 means static, 0 means dynamic. It defaults to 1 when no preference is
        /// stored.
        /// </summary>
        int _selectedJoystick = 1;
        /// <summary>
        /// Joystick side: 1 means left, 0 means right. It defaults to 1.
        /// </summary>
        int _joystickPosition = 1;
        /// <summary>
        /// Volumes as loaded from and saved through the audio manager. The switch buttons flip them
        /// between 0 and -80, and any value above -80 is shown as on.
        /// </summary>
        float _curSoundVolume;
        float _curMusicVolume;

        /// <summary>
        /// Parallel lists built from the server list asset: the same index gives a server's display
        /// name and its address.
        /// </summary>
        List<string> _serverNames = new List<string>();
        List<string> _serverAddreses = new List<string>();

        /// <summary>
        /// Combo box index selected when the screen opened. Back compares against it to decide
        /// whether the session must restart.
        /// </summary>
        int _startServerIndex = -1;

        public override Type type {
            get {
                return Type.Options;
            }
        }

        protected override void DoStart() {
            _selectedJoystick = PlayerPrefs.GetInt("SelectedJoystick", 1);
            _joystickPosition = PlayerPrefs.GetInt("JoystickPosition", 1);

            // Any stored mode other than 0 is treated as static, and each branch turns exactly one
            // toggle of the pair on.
            if (_selectedJoystick == 0) {
                _staticJoystick.isOn = false;
                _dynamicJoystick.isOn = true;
            }
            else {
                _staticJoystick.isOn = true;
                _dynamicJoystick.isOn = false;
            }

            // Same mapping for the side: 0 turns on the right toggle, anything else the left.
            if (_joystickPosition == 0) {
                _leftJoystick.isOn = false;
                _rightJoystick.isOn = true;
            }
            else {
                _leftJoystick.isOn = true;
                _rightJoystick.isOn = false;
            }

            _restorePurchases.SetActive(false);

            // Runs before UpdateVersionTexts and also starts an entry-point request for the
            // initial server. That request's completion refreshes the version texts again.
            InitServerSelectCombobox();

            UpdateVersionTexts();

            _curSoundVolume = SpCommonAudioManager.sharedInstance.LoadSoundEffectsVolume();
            _curMusicVolume = SpCommonAudioManager.sharedInstance.LoadMusicVolume();
            SetUpMusicAndSoundsText();
        }

        protected override void DoPressBackBtn() {
            // Joystick choices reach PlayerPrefs only here; the toggle handlers just update the
            // fields.
            PlayerPrefs.SetInt("SelectedJoystick", _selectedJoystick);
            PlayerPrefs.SetInt("JoystickPosition", _joystickPosition);

            PsUiController.sharedInstance.PopScreen();
            // A combo index different from the one on open means a new entry point was set. The
            // frontend session is then stopped and a session-start screen replaces the screen on
            // top.
            if (_serverSelection.SelectedIndex != _startServerIndex) {
                PsSessionController.sharedInstance.StopSession(PsSessionController.SessionType.Frontend);
                PsUiController.sharedInstance.ReplacePeekScreenWithType(Type.StartSessionFrontend);
            }

            SpCommonAudioManager.PlayBtnClick();
        }

        public void OnToggleStaticClick() {
            // Only the toggle being turned on changes the mode; a callback for it turning off
            // leaves the field as is. So the value follows whichever toggle of the pair is on.
            if (_staticJoystick.isOn == true) {
                _selectedJoystick = 1;
            }

            SpCommonAudioManager.PlayBtnClick();
        }

        public void OnToggleDynamicClick() {
            if (_dynamicJoystick.isOn == true) {
                _selectedJoystick = 0;
            }

            SpCommonAudioManager.PlayBtnClick();
        }

        public void OnToggleLeftClick() {
            if (_leftJoystick.isOn == true) {
                _joystickPosition = 1;
            }

            SpCommonAudioManager.PlayBtnClick();
        }

        public void OnToggleRightClick() {
            if (_rightJoystick.isOn == true) {
                _joystickPosition = 0;
            }

            SpCommonAudioManager.PlayBtnClick();
        }

        public void OnBtnClickLinkDevice() {
            PsUiController.sharedInstance.PushScreenType(Type.LinkDeviceToProfile, true);

            SpCommonAudioManager.PlayBtnClick();
        }

        public void OnBtnClickCredits() {
            PsUiController.sharedInstance.PushScreenType(Type.Credits, false);

            SpCommonAudioManager.PlayBtnClick();
        }

        public void OnBtnClickRestorePurchases() {
            SpCommonAudioManager.PlayBtnClick();

            SpPlatformManager.sharedInstance.RestorePurchases();
        }

        public void OnBtnClickHelp() {
            // Reports the button press, with this screen's type as the screen id, before opening a
            // support page.
            SpEventDispatcher.sharedInstance.Send("on_click_btn_support", "screen_id", type.ToString());
            Debug.LogWarning("Press to help, but help is unavalable!");

            SpCommonAudioManager.PlayBtnClick();

            // A language id of "en" picks one page; every other language gets the second.
            if (PsLocalization.sharedInstance.languageId == "en") {
                SpPlatformManager.sharedInstance.OpenUrl("https://www.facebook.com/examplegame");
            }
            else {
                SpPlatformManager.sharedInstance.OpenUrl("https://vk.com/examplegame");
            }
        }

        public void OnBtnClickChangeLanguageToRussian() {
            // The on/off labels are re-read after the switch so they appear in the new language.
            PsLocalization.sharedInstance.SetLanguage("ru");

            SpCommonAudioManager.PlayBtnClick();

            SetUpMusicAndSoundsText();
        }

        public void OnBtnClickChangeLanguageToEnglish() {
            PsLocalization.sharedInstance.SetLanguage("en");

            SpCommonAudioManager.PlayBtnClick();

            SetUpMusicAndSoundsText();
        }

        public void OnBtnClickSwitchMusic() {
            // Flips between 0 and -80: a value of 0 becomes -80 (off), while any other value, such
            // as -20 or -80, becomes 0 (on). The label is refreshed before the new value is saved.
            _curMusicVolume = (_curMusicVolume == 0f ? -80 : 0);
            SetUpMusicAndSoundsText();
            SpCommonAudioManager.sharedInstance.SaveMusicVolume(_curMusicVolume);

            SpCommonAudioManager.PlayBtnClick();
        }

        public void OnBtnClickSwitchSound() {
            // Same flip for sound effects: -80 becomes 0 and 0 becomes -80.
            _curSoundVolume = (_curSoundVolume == 0f ? -80 : 0);
            SetUpMusicAndSoundsText();
            SpCommonAudioManager.sharedInstance.SaveSoundEffectsVolume(_curSoundVolume);

            SpCommonAudioManager.PlayBtnClick();
        }

        public void OnBtnClickLicenses() {
            SpCommonAudioManager.PlayBtnClick();

            // Opens the privacy policy page matching the language: one for "en", another for every
            // other language.
            if (PsLocalization.sharedInstance.languageId == "en") {
                SpPlatformManager.sharedInstance.OpenUrl("http://www.studio.example/en-privacy-policy/");
            }
            else {
                SpPlatformManager.sharedInstance.OpenUrl("http://www.studio.example/ru/ru-privacy-policy/");
            }
        }

        /// <summary>
        /// Expects the asset to be JSON with a "strings" array whose entries carry "display_name"
        /// and "value". At least one entry is needed, since index 0 is used when the current entry
        /// point is not in the list.
        /// </summary>
        void InitServerSelectCombobox() {
            JSONObject serverList = new JSONObject(_serverList.text);
            foreach (JSONObject server in serverList["strings"].list) {
                _serverNames.Add(server["display_name"].str);
                _serverAddreses.Add(server["value"].str);
            }
            _serverSelection.AddItems(_serverNames.ToArray());

            // Looks up the address currently in use. If it is missing from the list, the first
            // server is selected instead, which also sends a new entry-point request for that
            // server.
            int index = _serverAddreses.IndexOf(PsStartGameManager.sharedInstance.curEntryPoint);
            if (index == -1) {
                index = 0;
            }
            _serverSelection.SelectedIndex = index;
            _startServerIndex = index;
            SetNewSelectedServer(index);
            // The change handler is attached only after the initial SelectedIndex assignment, so
            // that assignment cannot reach OnComboboxSelectionChanged. The initial server is
            // applied through the explicit call above instead.
            _serverSelection.OnSelectionChanged += OnComboboxSelectionChanged;
        }

        void OnComboboxSelectionChanged(StyledItem item) {
            SetNewSelectedServer(_serverSelection.SelectedIndex);
        }

        /// <summary>
        /// Subscribes to the completion event before asking for the new address, then locks the
        /// screen. OnGetEntryPointComplete later removes the subscription, refreshes the versions
        /// and unlocks.
        /// </summary>
        private void SetNewSelectedServer(int index) {
            SpEventDispatcher.sharedInstance.Subscribe("on_get_entrypoint_complete", OnGetEntryPointComplete);
            Lock();
            UpdateLabelsWithSelectedServerIndex(index);
            PsStartGameManager.sharedInstance.SetupNewEntryPointAddress(_serverAddreses[index]);
        }

        private void UpdateLabelsWithSelectedServerIndex(int index) {
            _selectedServerName.text = _serverNames[index];
            _selectedServerAddr.text = _serverAddreses[index];
        }

        /// <summary>
        /// Protocol and server versions depend on the current entry point, so this runs at start
        /// and again after each entry-point completion.
        /// </summary>
        private void UpdateVersionTexts() {
            var appData = PsGlobalData.sharedInstance.appData;
            _versionClienText.text = appData.appVersionFull;
            _versionProtocolText.text = PsStartGameManager.sharedInstance.curServerProtocolVersion;
            _versionServerText.text = appData.serverVersionFull;
            _serverNameText.text = appData.serverName;
            _userIdText.text = PsProfileManager.sharedInstance.currProfile.userTag;
        }

        private void SetUpMusicAndSoundsText() {
            // A volume of -80 or less shows the off label; for example, 0 or -20 shows on.
            _soundOnOffText.text = (_curSoundVolume > -80f ? PsLocalization.sharedInstance["options_btn_sound_on"] : PsLocalization.sharedInstance["options_btn_sound_off"]);
            _musicOnOffText.text = (_curMusicVolume > -80f ? PsLocalization.sharedInstance["options_btn_music_on"] : PsLocalization.sharedInstance["options_btn_music_off"]);
        }

        /// <summary>
        /// Unsubscribes first so each completion is handled once; Unlock pairs with the Lock in
        /// SetNewSelectedServer.
        /// </summary>
        void OnGetEntryPointComplete(SpEventParam param) {
            SpEventDispatcher.sharedInstance.Unsubscribe("on_get_entrypoint_complete", OnGetEntryPointComplete);
            UpdateVersionTexts();
            Unlock();
        }
    }
}
