/*
 * Plays one SpAudioItem through a fixed pool of cloned AudioSources, each wrapped in an
 * AudioSourcePlayer that tracks its start time, current sub item and the coroutine handles for
 * playing and fading. Init must run first to build the pool. Play takes a free or stolen source
 * through GetSource, chooses a sub item and clip, randomizes pitch and volume, and starts CoPlay,
 * which may launch CoFadeIn and CoFadeOut. A source counts as busy while any of its three handles
 * is set, so clearing the handles is what returns it to the pool. Stop fades out every busy
 * source.
 */
namespace Belvatix.Audio
{
    using System.Collections;
    using System.Collections.Generic;
    using Belvatix.Debug;
    using UnityEngine;

    /** SpAudioPlayer manage playing sound from one SpAudioItem.
      *AudioSources stored into this object.        
      */
    internal class SpAudioPlayer : MonoBehaviour
    {
        /// <summary>
        /// SpAudioSourcePlayer assotiated with AudioSource Unity component.
        /// </summary>
        public class AudioSourcePlayer
        {
            private SpAudioPlayer _player;
            /// <summary>
            /// Time.time when Play was last called, or -1 after Stop. GetSource compares these
            /// values to choose which busy source to steal.
            /// </summary>
            public float startTime;

            public AudioSourcePlayer(SpAudioPlayer player, AudioSource source)
            {
                _player = player;
                this.source = source;
            }

            /// <summary>
            /// Busy means at least one coroutine handle is set, not that the AudioSource is
            /// sounding. A source fading out after Stop still counts as busy until CoFadeOut clears
            /// its handle.
            /// </summary>
            public bool IsPlaying
            {
                get { return coPlay != null || coFadeIn != null || coFadeOut != null; }
            }

            /// <summary>
            /// Coroutine play.
            /// </summary>
            /// <value>The co play.</value>
            public Coroutine coPlay { get; set; }

            /// <summary>
            /// Coroutine fade in.
            /// </summary>
            /// <value>The co fade in.</value>
            public Coroutine coFadeIn { get; set; }

            /// <summary>
            /// Coroutine Fade Out.
            /// </summary>
            /// <value>The co fade out.</value>
            public Coroutine coFadeOut { get; set; }

            /// <summary>
            /// Current play sub item.
            /// </summary>
            public SpAudioItem.SubItem currSubItem { get; set; }

            /// <summary>
            /// Source.
            /// </summary>
            public AudioSource source { get; private set; }

            /// <summary>
            /// Current clip length.
            /// </summary>
            public float curClipLength
            {
                // Real playback duration: clip length divided by pitch, so a 4 s clip at pitch 2
                // lasts 2 s. Zero when no clip is assigned.
                get
                {
                    float length = 0;
                    if(source.clip != null)
                        length = source.clip.length / source.pitch;
                    return length;
                }
            }

            /// <summary>
            /// Current clip length without pitch.
            /// </summary>
            public float curClipLengthWithoutPitch
            {
                // Length in clip seconds, the same units that AudioSource.time counts. This is why
                // CoPlay compares against it rather than against the pitched length.
                get
                {
                    float length = 0;
                    if(source.clip != null)
                        length = source.clip.length;
                    return length;
                }
            }

            public void Play()
            {
                startTime = Time.time;
            }

            /// <summary>
            /// Cancels the coroutines and clears the handles so the entry reads as idle. It leaves
            /// the AudioSource itself running, so callers stop it or fade it out afterwards.
            /// </summary>
            public void Stop()
            {
                startTime = -1;
                if(coPlay != null)
                    _player.StopCoroutine(coPlay);
                if(coFadeIn != null)
                    _player.StopCoroutine(coFadeIn);
                if(coFadeOut != null)
                    _player.StopCoroutine(coFadeOut);
                coPlay = null;
                coFadeIn = null;
                coFadeOut = null;
            }
        }

        /// <summary>
        /// SpAudioItem class contains data(like fade duration, playback limits) for SpAudioPlayer.
        /// </summary>
        private SpAudioItem _audioItem;

        /// <summary>
        /// Pool built by Init. Its order decides which idle source GetSource takes first and which
        /// entry wins ties when stealing.
        /// </summary>
        private List<AudioSourcePlayer> _newSources = new List<AudioSourcePlayer>();
        /// <summary>
        /// Current play sub item index.
        /// </summary>
        private int _currSubItemIndex = -1;

        void Awake() { }

        /// <summary>
        /// Builds max(1, maxPlayBack) clones of the template source, each routed to the item's
        /// mixer group. It then parents them under this object and moves them to the world origin.
        /// Example: maxPlayBack 0 gives one source and 3 gives three.
        /// </summary>
        public void Init(SpAudioItem item)
        {
            _audioItem = item;
            int maxPlayBack = item.maxPlayBack;
            if(maxPlayBack < 1)
            {
                maxPlayBack = 1;
            }
            // create audiosource copies
            for(int i = 0; i < maxPlayBack; i++)
            {
                AudioSource source = GameObject.Instantiate<AudioSource>(_audioItem.exampleSource);
                source.outputAudioMixerGroup = _audioItem.output;
                var audioPlayer = new AudioSourcePlayer(this, source);
                _newSources.Add(audioPlayer);
            }
            foreach(var audioPlayer in _newSources)
            {
                audioPlayer.source.transform.SetParent(transform);
                audioPlayer.source.transform.position = Vector3.zero;
            }
        }

        /// <summary>
        /// currSubItem is assigned before Play(clip, source) because the pitch and volume
        /// randomization and CoPlay all read it. A null from GetSource, which happens under
        /// JustFail when all sources are busy, drops the request.
        /// </summary>
        public void Play()
        {
            AudioSourcePlayer source = GetSource();
            if(source == null)
                return;
            SpAudioItem.SubItem subItem = GetNextSubItem(source);
            AudioClip clip = GetClip(subItem);
            source.currSubItem = subItem;
            Play(clip, source);
        }

        /// <summary>
        /// Each busy entry has its coroutines cancelled and then a fade-out started using its
        /// current sub item's fadeOutTime. With no fade time the source stops at once.
        /// </summary>
        public void Stop()
        {
            foreach(var audioPlayer in _newSources)
            {
                if(audioPlayer.IsPlaying)
                {
                    audioPlayer.Stop();
                    audioPlayer.coFadeOut = StartCoroutine(CoFadeOut(audioPlayer));
                }
            }
        }

        /// <summary>
        /// Return the next AudioSource which can play.
        /// </summary>
        /// <returns></returns>
        private AudioSourcePlayer GetSource()
        {
            // Takes the first idle entry in pool order. The steal rule applies only when none is
            // idle. A stolen entry has its coroutines cancelled and its AudioSource stopped at
            // once, with no fade.
            AudioSourcePlayer source = null;
            foreach(var audioPlayer in _newSources)
            {
                if(!audioPlayer.IsPlaying)
                {
                    source = audioPlayer;
                    break;
                }
            }
            if(source == null)
            {
                switch(_audioItem.maxPlayBackType)
                {
                    case SpAudioItem.MaxPlayBackType.StealNewest:
                        // Picks the entry with the largest startTime above zero, and the first
                        // entry found wins ties.
                        float max = 0;
                        foreach(var audioPlayer in _newSources)
                        {
                            if(audioPlayer.startTime > max)
                            {
                                max = audioPlayer.startTime;
                                source = audioPlayer;
                            }
                        }
                        break;
                    case SpAudioItem.MaxPlayBackType.StealOldest:
                        // Starting one above the first entry's time makes that entry qualify, so a
                        // source is always chosen here. The smallest startTime wins and ties go to
                        // the earlier entry. Example: times 5, 3, 3 select the second entry.
                        float min = _newSources[0].startTime + 1;
                        foreach(var audioPlayer in _newSources)
                        {
                            if(audioPlayer.startTime < min)
                            {
                                min = audioPlayer.startTime;
                                source = audioPlayer;
                            }
                        }
                        break;
                }
                if(source != null)
                {
                    source.Stop();
                    source.source.Stop();
                }
            }
            return source;
        }

        /**Coroutine for play music.*/
        private IEnumerator CoPlay(AudioSourcePlayer sourcePlayer)
        {
            // Loop count, fades and clip timing all come from the sub item, so without one the
            // coroutine ends after a warning.
            if(sourcePlayer.currSubItem == null)
            {
                SpDebug.LogWarning("sub item for sound is null - " + _audioItem.itemType);
                yield break;
            }
            // Negative loop counts play once, and zero means loop forever.
            int loopsCount = sourcePlayer.currSubItem.loopsCount;
            if(loopsCount < 0)
            {
                loopsCount = 1;
            }
            //Wait start delay.
            yield return new WaitForSeconds(_audioItem.startDelay);

            // Endless mode: the AudioSource loops by itself while the coroutine idles every frame.
            // This keeps coPlay set and the source busy until Stop cancels it.
            if(loopsCount == 0)
            {
                if(sourcePlayer.currSubItem.fadeInTime > 0)
                {
                    //coroutine for volume
                    sourcePlayer.coFadeIn = StartCoroutine(CoFadeIn(sourcePlayer));
                }
                sourcePlayer.source.loop = true;
                sourcePlayer.source.Play();
                while(true)
                {
                    yield return null;
                }
            }

            // Each pass restarts the clip from the beginning and, when a fade-in time is set,
            // fades in again, so three loops give three fade-ins.
            while(loopsCount > 0)
            {
                if(sourcePlayer.currSubItem.fadeInTime > 0)
                {
                    sourcePlayer.coFadeIn = StartCoroutine(CoFadeIn(sourcePlayer));
                }
                sourcePlayer.source.Play();

                // if clip is long after this time start Fade and wait fade
                if(sourcePlayer.currSubItem.fadeOutTime > 0 && loopsCount == 1)
                {
                    // AudioSource.time runs in unpitched clip seconds, hence the unpitched length.
                    // Example: a 10 s clip with fadeOutTime 2 starts fading when time reaches 8,
                    // and the loop then waits for the fade to finish.
                    while(sourcePlayer.source.time < sourcePlayer.curClipLengthWithoutPitch - sourcePlayer.currSubItem.fadeOutTime)
                    {
                        yield return null;
                    }
                    sourcePlayer.coFadeOut = StartCoroutine(CoFadeOut(sourcePlayer));
                    yield return sourcePlayer.coFadeOut;
                }
                else
                {
                    // Waits the pitched duration, which is the real time one pass of the clip
                    // takes.
                    yield return new WaitForSeconds(sourcePlayer.curClipLength);
                }
                loopsCount--;
            }
            ////clear
            sourcePlayer.Stop();
            // Together with the handle reset just above, this returns the entry to the pool after
            // the last loop.
            sourcePlayer.source.Stop();
        }

        /**Courutine for fade in sound.*/
        private IEnumerator CoFadeIn(AudioSourcePlayer sourcePlayer)
        {
            // Captures the volume that Play randomized as the fade target, drops to silence, then
            // raises the volume linearly. t is clamped so the last step lands exactly on the
            // target. Example: target 0.8, a 1 s fade and steps of 0.25 s give 0.2, 0.4, 0.6, 0.8.
            float volume = sourcePlayer.source.volume;
            sourcePlayer.source.volume = 0f;
            float t = 0f;
            while(t < sourcePlayer.currSubItem.fadeInTime)
            {
                t += Time.deltaTime;
                if(t > sourcePlayer.currSubItem.fadeInTime)
                {
                    t = sourcePlayer.currSubItem.fadeInTime;
                }
                sourcePlayer.source.volume = Mathf.Lerp(0, volume, t / sourcePlayer.currSubItem.fadeInTime);
                yield return null;
            }
            // Clearing the handle lets IsPlaying turn false once the other handles are clear too.
            sourcePlayer.coFadeIn = null;
        }

        /**Coroutine foe fade out sound.*/
        private IEnumerator CoFadeOut(AudioSourcePlayer sourcePlayer)
        {
            // Fades linearly from the current volume to zero, stops the source, then restores the
            // captured volume so the AudioSource is not left silent. Example: 0.6 over 2 s at 0.5
            // s steps gives 0.45, 0.3, 0.15, 0.
            float volume = sourcePlayer.source.volume;
            float t = 0f;
            while(t < sourcePlayer.currSubItem.fadeOutTime)
            {
                t += Time.deltaTime;
                if(t > sourcePlayer.currSubItem.fadeOutTime)
                {
                    t = sourcePlayer.currSubItem.fadeOutTime;
                }
                sourcePlayer.source.volume = Mathf.Lerp(volume, 0, t / sourcePlayer.currSubItem.fadeOutTime);
                yield return null;
            }
            sourcePlayer.source.Stop();
            sourcePlayer.source.volume = volume;
            sourcePlayer.coFadeOut = null;
        }

        /// <summary>
        /// Pitch and volume are each the base value plus a uniform draw within the spread, so pitch
        /// 1 with randomPitch 0.1 yields a value from 0.9 to 1.1. startTime, which the steal rules
        /// compare, is recorded after the coroutine starts.
        /// </summary>
        private void Play(AudioClip clip, AudioSourcePlayer sourcePlayer)
        {
            sourcePlayer.source.clip = clip;
            sourcePlayer.source.pitch = sourcePlayer.currSubItem.pitch + UnityEngine.Random.Range(-sourcePlayer.currSubItem.randomPitch, sourcePlayer.currSubItem.randomPitch);
            sourcePlayer.source.volume = sourcePlayer.currSubItem.volume + UnityEngine.Random.Range(-sourcePlayer.currSubItem.randomVolume, sourcePlayer.currSubItem.randomVolume);
            sourcePlayer.coPlay = StartCoroutine(CoPlay(sourcePlayer));
            sourcePlayer.Play();
        }

        /**
         * Get next sub item.
         * Select next sub item by behaviour.
         */
        private SpAudioItem.SubItem GetNextSubItem(AudioSourcePlayer sourcePlayer)
        {
            // The index lives on this player, not on the source, so Sequence order and the
            // RandomNoRepeat memory carry across every source in the pool.
            SpAudioItem.SubItem subItem = null;

            SpDebug.Assert(_audioItem.subItems != null && _audioItem.subItems.Length > 0, "Subitems for item: " + _audioItem.itemType + " not set! ");

            switch(_audioItem.subItemPlayBehaviour)
            {
                case SpAudioItem.PlayBehaviour.Sequence:
                    // Starting from -1, three sub items play as 0, 1, 2, 0. The lower-bound check
                    // also resets any negative value.
                    _currSubItemIndex++;
                    if(_currSubItemIndex < 0 || _currSubItemIndex >= _audioItem.subItems.Length)
                    {
                        _currSubItemIndex = 0;
                    }
                    subItem = _audioItem.subItems[_currSubItemIndex];
                    break;
                case SpAudioItem.PlayBehaviour.Random:
                    _currSubItemIndex = UnityEngine.Random.Range(0, _audioItem.subItems.Length);
                    subItem = _audioItem.subItems[_currSubItemIndex];
                    break;
                case SpAudioItem.PlayBehaviour.RandomNoRepeat:
                    subItem = GetRandomNoRepeatSubItem(sourcePlayer);
                    break;
                default:
                    // An unrecognized behaviour value leaves subItem null.
                    Debug.LogWarning("Unknown play behaviour: " + _audioItem.subItemPlayBehaviour);
                    break;
            }
            return subItem;
        }

        /**
         * Get next sub item in random order: prevent the same items.
         */
        private SpAudioItem.SubItem GetRandomNoRepeatSubItem(AudioSourcePlayer sourcePlayer)
        {
            // Redraws until the index differs from the previous pick. With one sub item a repeat
            // is allowed, so the loop ends on the first draw.
            SpAudioItem.SubItem subItem = null;
            while(true)
            {
                int index = UnityEngine.Random.Range(0, _audioItem.subItems.Length);
                if(_currSubItemIndex != index || _audioItem.subItems.Length <= 1)
                {
                    subItem = _audioItem.subItems[index];
                    _currSubItemIndex = index;
                    break;
                }
            }
            return subItem;
        }

        /**Returns next clip for subItem.
         **/
        private AudioClip GetClip(SpAudioItem.SubItem subItem)
        {
            AudioClip clip = null;
            // No clips gives null after a warning, and one clip needs no choice. Two or more use
            // the sub item's random or sequential mode.
            switch(subItem.clips.Length)
            {
                case 0:
                    SpDebug.LogWarning("Clips for " + _audioItem.itemType + " not setup!");
                    break;
                case 1:
                    clip = subItem.clips[0];
                    break;
                default:
                    clip = subItem.isRandomPlay ? GetRandomClip(subItem) : GetNextClip(subItem);
                    break;
            }
            return clip;
        }

        /**Returns random clip for subItem.
         */
        private AudioClip GetRandomClip(SpAudioItem.SubItem subItem)
        {
            // Only reached with at least two clips, so a differing index always exists. The
            // starting value of -1 lets any clip be chosen first.
            AudioClip clip = null;
            while(true)
            {
                int index = UnityEngine.Random.Range(0, subItem.clips.Length);
                if(index != subItem.lastPlayIndex)
                {
                    subItem.lastPlayIndex = index;
                    clip = subItem.clips[index];
                    break;
                }
            }
            return clip;
        }

        /**Returns next clip for subItem in sequence.
         */
        private AudioClip GetNextClip(SpAudioItem.SubItem subItem)
        {
            // Advances from the remembered index and wraps, so from -1 with three clips the order
            // is 0, 1, 2, 0.
            subItem.lastPlayIndex++;
            if(subItem.lastPlayIndex >= subItem.clips.Length)
            {
                subItem.lastPlayIndex = 0;
            }
            return subItem.clips[subItem.lastPlayIndex];
        }
    }
}
