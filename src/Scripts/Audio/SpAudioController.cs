/*
 * Builds one SpAudioPlayer for each configured SpAudioItem at Awake. It then forwards Play and
 * Stop requests to the player matching the item's itemType string, and unknown types only log a
 * warning.
 */
namespace Belvatix.Audio
{
    using System.Collections.Generic;
    using Belvatix.Debug;
    using UnityEngine;
    using UnityEngine.Audio;

    /** SpAudioController plays SpAudioItems by type.*/
    internal class SpAudioController : MonoBehaviour
    {
        [SerializeField] private SpAudioItem[] _audioItems;
        /** Dictionary for fast access to SpAudioPlayer by type.*/
        private Dictionary<string, SpAudioPlayer> _itemsDictionary;

        /**Init SpAudioPlayers for all SpAudioItems.*/
        void Awake()
        {
            _itemsDictionary = new Dictionary<string, SpAudioPlayer>(_audioItems.Length);
            foreach(var audioItem in _audioItems)
            {
                //add SpAudioPlayer
                var player = audioItem.exampleSource.gameObject.AddComponent<SpAudioPlayer>();
                // Init runs right after AddComponent, so the template's GameObject becomes the
                // parent of the clones it creates.
                player.Init(audioItem);
                // Dictionary.Add throws ArgumentException on a repeated itemType, so item types
                // must be unique.
                _itemsDictionary.Add(audioItem.itemType, player);
            }
        }

        /**Play audio by type.*/
        public void Play(string type)
        {
            SpAudioPlayer player = null;
            if(_itemsDictionary.TryGetValue(type, out player))
            {
                player.Play();
            }
            else
            {
                SpDebug.LogWarning("This AudioController not setup AudioItem type :" + type);
            }
        }

        /**Stop sound audio by type.*/
        public void Stop(string type)
        {
            SpAudioPlayer player = null;
            if (_itemsDictionary.TryGetValue(type, out player))
            {
                player.Stop();
            }
            else
            {
                SpDebug.LogWarning("This AudioController not setup AudioItem type :" + type);
            }
        }
    }
}
