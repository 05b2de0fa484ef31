/*
 * Holds the inspector-set data for one playable sound: a template AudioSource and mixer group, a
 * start delay, a cap on simultaneous plays with the rule for reaching it, and sub items that each
 * carry clips, fade times, base pitch and volume with random spread, and a loop count.
 * SpAudioController keys players by itemType, and SpAudioPlayer reads the other values when it
 * builds and starts its sources. Every property is read-only except SubItem.lastPlayIndex, which
 * the player writes.
 */
namespace Belvatix.Audio
{
    using System;
    using UnityEngine;
    using UnityEngine.Audio;

    /** SpAudioItem is class for create sound with more complicate use: custom mixer outpurt, custom subitem behaviour,
      * custom subitem, random effects, and custom play behaviour.*/
    [Serializable]
    internal class SpAudioItem
    {
        /// <summary>
        /// Consulted by SpAudioPlayer.GetSource only when every pooled source is busy. StealOldest
        /// cuts the source with the earliest start time and StealNewest the latest. JustFail has no
        /// branch there, so the play request is dropped.
        /// </summary>
        [Serializable]
        public enum MaxPlayBackType
        {
            StealOldest,
            StealNewest,
            JustFail,
        }

        /// <summary>
        /// Sequence walks sub items in order and wraps. Random may pick the same one twice in a
        /// row. RandomNoRepeat redraws until the index differs from the previous pick.
        /// </summary>
        [Serializable]
        public enum PlayBehaviour
        {
            Sequence,
            Random,
            RandomNoRepeat,
        }

        [Serializable]
        public class SubItem
        {
            [SerializeField] private bool _isRandomPlay;
            [SerializeField] private AudioClip[] _clips;
            [SerializeField] private float _fadeInTime;
            [SerializeField] private float _fadeOutTime;

            /** Default pitch.*/
            [SerializeField] private float _pitch = 1.0f;
            /** Randmo picth. +-.*/
            [SerializeField] private float _randomPitch;

            /** Default volume.*/
            [SerializeField] private float _volume = 1.0f;
            /// <summary>
            /// Spread around _volume: each play adds a uniform draw in [-_randomVolume,
            /// _randomVolume], as _randomPitch does for pitch.
            /// </summary>
            [SerializeField] private float _randomVolume;

            /**Count of loops, 0 is infinity loop */
            [SerializeField] private int _loopsCount = 1;

            /** random exept last*/
            private int _lastPlayIndex = -1;

            public bool isRandomPlay { get { return _isRandomPlay; } }
            public AudioClip[] clips { get { return _clips; } }
            public float fadeInTime { get { return _fadeInTime; } }
            public float fadeOutTime { get { return _fadeOutTime; } }
            public float pitch { get { return _pitch; } }
            public float randomPitch { get { return _randomPitch; } }
            public float volume { get { return _volume; } }
            public float randomVolume { get { return _randomVolume; } }
            public int loopsCount { get { return _loopsCount; } }
            /// <summary>
            /// Writable because SpAudioPlayer stores the chosen clip index here. The sub item is
            /// shared, so the index carries over between plays and across every source that plays
            /// it.
            /// </summary>
            public int lastPlayIndex { get { return _lastPlayIndex; } set { _lastPlayIndex = value; } }
        }

        [SerializeField] private string _itemType;
        [SerializeField] private string _comment;
        [SerializeField] private float _startDelay;
        /// <summary>
        /// Template that SpAudioPlayer.Init clones once per allowed simultaneous play.
        /// </summary>
        [SerializeField] private AudioSource _source;
        [SerializeField] private AudioMixerGroup _output;

        /**Maximum simultaneous plays back.*/
        [SerializeField] private int _maxPlayBack;
        /**Behaviour for stealing sounds when playback limit has been reached.*/
        [SerializeField] private MaxPlayBackType _maxPlayBackType;

        /** How select next sub item.*/
        [SerializeField] private PlayBehaviour _subItemPlayBehaviour;
        /** Sub items list.*/
        [SerializeField] private SubItem[] _subItems;


        private SpAudioPlayer _player;
        private int _currSubItemIndex;

        public string itemType { get { return _itemType; } }
        public int maxPlayBack { get { return _maxPlayBack; } }
        public AudioSource exampleSource { get { return _source; } }
        public AudioMixerGroup output { get { return _output; } }
        public MaxPlayBackType maxPlayBackType { get { return _maxPlayBackType; } }
        public float startDelay { get { return _startDelay; } }
        public SubItem[] subItems { get { return _subItems; } }
        public PlayBehaviour subItemPlayBehaviour { get { return _subItemPlayBehaviour; } }
    }
}
