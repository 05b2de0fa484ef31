/*
 * Owns one SpAudioController, instantiated from a prefab, for shared sounds such as the button
 * click. It also sets, saves and restores the mixer's SoundEffectsVolume and MusicVolume
 * parameters. DoLoad places the manager at the main camera, parents the controller under it and
 * starts CoLoadVolume. CoLoadVolume applies saved or default volumes, then tells the platform
 * manager that client sound is ready. The same strings name both the exposed mixer parameters and
 * the PlayerPrefs keys.
 */
namespace Belvatix.Audio
{
    using System.Collections;
    using Belvatix.Global;
    using UnityEngine;
    using UnityEngine.Audio;
    using Belvatix.Platform;

    /** Common Audio Manager used to play common sounds and manage sound channel,
      * like UI button sounds, and set volume to different sound channels.
      */
    internal class SpCommonAudioManager : SpScriptGlob<SpCommonAudioManager>
    {
        [SerializeField] private SpAudioController _audioControllerPrefab;
        private SpAudioController _audioController;

        [SerializeField] private AudioMixer _masterMixer;
        [SerializeField] private float _defaultMasterVolume = 1.0f;
        [SerializeField] private float _defaultMusicVolume = 0.5f;

        /// <summary>
        /// Hold the value read back from the mixer after a save or a music load. The exception is
        /// soundVolume after a load, which takes the stored or default value directly.
        /// </summary>
        public float soundVolume { get; private set; }
        public float musicVolume { get; private set; }

        #region init

        protected override void DoLoad()
        {
            //Initialize AudioController.
            transform.position = Camera.main.transform.position;
            // The controller is created at the manager's position, which was just set to the main
            // camera's, and then parented under the manager.
            _audioController = Instantiate(_audioControllerPrefab.gameObject, transform.position, Quaternion.identity).GetComponent<SpAudioController>();
            _audioController.transform.SetParent(transform);

			StartCoroutine (CoLoadVolume());
        }

        private IEnumerator CoLoadVolume()
        {
            // Volumes are applied one frame after DoLoad, and the platform manager is told three
            // frames after that.
            yield return null;
            LoadSoundEffectsVolume();
            LoadMusicVolume();
            yield return null;
            yield return null;
            yield return null;
            SpScriptSingleton<SpPlatformManager>.sharedInstance.OnClientSoundInitialized();
        }
        #endregion init

        //helper.
        public static void PlayBtnClick()
        {
            // Does nothing when the shared instance is null, so callers need no check of their
            // own.
            if (SpScriptSingleton<SpCommonAudioManager>.sharedInstance != null)
                SpScriptSingleton<SpCommonAudioManager>.sharedInstance.Play("btn_click");
        }

        public void Play(string itemType)
        {
            _audioController.Play(itemType);
        }

        public void Stop(string itemType)
        {
            _audioController.Stop(itemType);
        }

        /** Set volume to master audio group.*/
        public void SaveSoundEffectsVolume(float volume)
        {
            // The raw value goes to PlayerPrefs, while soundVolume takes whatever the mixer
            // reports back. The property therefore shows what the mixer holds, whatever SetFloat
            // returned.
            bool res = _masterMixer.SetFloat("SoundEffectsVolume", volume);
            PlayerPrefs.SetFloat("SoundEffectsVolume", volume);
            float value;
            _masterMixer.GetFloat("SoundEffectsVolume", out value);
            soundVolume = value;
            Debug.Log("SaveMasterVolume " + volume + " " + res + " " + value);
        }

        public float LoadSoundEffectsVolume()
        {
            // A saved value takes precedence over _defaultMasterVolume. In either case the mixer
            // parameter and soundVolume get the same value.
            if(PlayerPrefs.HasKey("SoundEffectsVolume"))
            {
                soundVolume = PlayerPrefs.GetFloat("SoundEffectsVolume");
                bool res = _masterMixer.SetFloat("SoundEffectsVolume", soundVolume);
            }
            else
            {
                bool res = _masterMixer.SetFloat("SoundEffectsVolume", _defaultMasterVolume);
                soundVolume = _defaultMasterVolume;
            }
            return soundVolume;
        }

        /** Set volume to music audio group. */
        public void SetMusicVolume(float volume)
        {
            // Changes the mixer only. Unlike SaveMusicVolume, it updates neither musicVolume nor
            // PlayerPrefs.
            _masterMixer.SetFloat("MusicVolume", volume);
		}

        /// <summary>
        /// Sets the music volume and save it to PlayerPrefs.
        /// </summary>
        /// <param name="volume">Volume.</param>
        public void SaveMusicVolume(float volume)
        {
            bool res = _masterMixer.SetFloat("MusicVolume", volume);
            PlayerPrefs.SetFloat("MusicVolume", volume);
            float value;
            _masterMixer.GetFloat("MusicVolume", out value);
            musicVolume = value;
            Debug.Log("SaveMusicVolume " + volume + " " + res + " " + value);
        }

        /** Load last save volume to music audio group. 
         * return saved music volume.
         */
        public float LoadMusicVolume()
        {
            // Returns the saved or default value that was applied, while musicVolume holds the
            // mixer's read-back.
            float volume;
            if(PlayerPrefs.HasKey("MusicVolume"))
            {
                volume = PlayerPrefs.GetFloat("MusicVolume");
                bool res = _masterMixer.SetFloat("MusicVolume", volume);
                float value;
                _masterMixer.GetFloat("MusicVolume", out value);
                musicVolume = value;
            }
            else
            {
                bool res = _masterMixer.SetFloat("MusicVolume", _defaultMusicVolume);
                volume = _defaultMusicVolume;
                float value;
                _masterMixer.GetFloat("MusicVolume", out value);
                musicVolume = value;
            }
            return volume;
        }
    }
}
