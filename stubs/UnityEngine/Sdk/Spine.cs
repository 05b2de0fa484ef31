// Stand-in for the Spine runtime (old API: the three-argument Complete event, the Unity components in
// the global namespace): skeletons draw
// nothing; they keep the animation they were given and report it back.
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

    public class TrackEntry
    {
        public string animationName { get; internal set; }
        public bool loop { get; internal set; }
    }

    public class AnimationState
    {
        readonly Dictionary<int, TrackEntry> _tracks = new Dictionary<int, TrackEntry>();

        public event CompleteDelegate Complete;

        public float TimeScale { get; set; } = 1f;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            TrackEntry e = new TrackEntry { animationName = animationName, loop = loop };
            _tracks[trackIndex] = e;
            return e;
        }

        /// <summary>
        /// The delay is ignored and the entry replaces the track's current one at once; Spine
        /// queues it to play after the current entry.
        /// </summary>
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            return SetAnimation(trackIndex, animationName, loop);
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            TrackEntry e;
            return _tracks.TryGetValue(trackIndex, out e) ? e : null;
        }

        public void ClearTracks() { _tracks.Clear(); }

        /// <summary>Ends the animations that do not loop, as time would (raises Complete).</summary>
        public void CompleteTracks()
        {
            foreach (var t in new List<KeyValuePair<int, TrackEntry>>(_tracks))
            {
                if (t.Value.loop) continue;
                if (Complete != null) Complete(this, t.Key, 1);
            }
        }
    }

    public class Slot
    {
        public string name { get; internal set; }
        public Attachment attachment { get; set; }
        public float a { get; set; } = 1f;
    }

    public class Attachment
    {
        public string Name { get; internal set; }
    }

    public class Skeleton
    {
        readonly Dictionary<string, Slot> _slots = new Dictionary<string, Slot>();

        public float Time { get; set; }
        public bool FlipX { get; set; }

        /// <summary>
        /// An unknown slot name creates and keeps an empty slot here; Spine's FindSlot returns
        /// null.
        /// </summary>
        public Slot FindSlot(string slotName)
        {
            Slot s;
            if (!_slots.TryGetValue(slotName, out s))
            {
                s = new Slot { name = slotName };
                _slots[slotName] = s;
            }
            return s;
        }

        /// <summary>
        /// Any attachment name is accepted here; Spine throws when the slot or the named attachment
        /// is not found.
        /// </summary>
        public void SetAttachment(string slotName, string attachmentName)
        {
            FindSlot(slotName).attachment = attachmentName == null ? null : new Attachment { Name = attachmentName };
        }

        public void SetToSetupPose() { }
    }
}

public class SkeletonAnimation : MonoBehaviour
{
    [SerializeField] string _animationName;
    readonly Spine.AnimationState _state = new Spine.AnimationState();
    readonly Spine.Skeleton _skeleton = new Spine.Skeleton();

    public Spine.AnimationState state { get { return _state; } }
    public Spine.AnimationState AnimationState { get { return _state; } }
    public Spine.Skeleton skeleton { get { return _skeleton; } }
    public Spine.Skeleton Skeleton { get { return _skeleton; } }
    public float timeScale { get; set; } = 1f;
    public bool loop { get; set; }

    public string AnimationName
    {
        get
        {
            Spine.TrackEntry e = _state.GetCurrent(0);
            return e == null ? _animationName : e.animationName;
        }
        set { _state.SetAnimation(0, value, loop); }
    }
}

public class SkeletonGraphic : UnityEngine.UI.MaskableGraphic
{
    readonly Spine.AnimationState _state = new Spine.AnimationState();
    readonly Spine.Skeleton _skeleton = new Spine.Skeleton();

    public bool freeze { get; set; }
    public Spine.AnimationState AnimationState { get { return _state; } }
    public Spine.Skeleton Skeleton { get { return _skeleton; } }
}
