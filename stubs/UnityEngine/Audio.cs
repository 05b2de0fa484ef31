// Stand-in for Unity's audio: nothing sounds; sources and mixers keep what the code sets and report
// what is playing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;
        [SerializeField] bool m_Loop;
        [SerializeField] Audio.AudioMixerGroup m_OutputAudioMixerGroup;
        float _startTime;
        bool _playing;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get { return m_OutputAudioMixerGroup; } set { m_OutputAudioMixerGroup = value; } }

        /// <summary>Playing while the clip has not run out (or loops).</summary>
        public bool isPlaying
        {
            get { return _playing && m_Clip != null && (m_Loop || Time.time - _startTime < m_Clip.length); }
        }

        public float time
        {
            get { return isPlaying ? Time.time - _startTime : 0f; }
            set { _startTime = Time.time - value; }
        }

        public void Play()
        {
            _playing = true;
            _startTime = Time.time;
        }

        /// <summary>
        /// Plays nothing and changes no state, so isPlaying stays as it was; Unity plays the clip
        /// once.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { _playing = false; }
        public void Pause() { _playing = false; }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        /// <summary>
        /// Always returns true; Unity returns false when the mixer has no exposed parameter of that
        /// name.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            _values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) { return _values.TryGetValue(name, out value); }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }
}
