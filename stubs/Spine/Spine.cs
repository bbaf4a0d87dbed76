// Stand-in for the Spine runtime (spine-csharp: namespace Spine; spine-unity: Spine.Unity): skeleton data whose
// animations are made on first use (Duration 0 unless set), animation states that play tracks on game time and
// raise Complete and Event, and SkeletonAnimation, which advances its state each frame; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    /// <summary>
    /// A named animation: its length in seconds and the events it raises.
    /// </summary>
    public class Animation
    {
        /// <summary>
        /// The events keyed on this animation, by time (the stand-in's own list; empty unless filled).
        /// </summary>
        public readonly List<Event> Events = new List<Event>();

        public Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; private set; }

        public float Duration { get; set; }
    }

    public class EventData
    {
        public EventData(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// An event keyed at a time of an animation.
    /// </summary>
    public class Event
    {
        public Event(float time, EventData data)
        {
            Time = time;
            Data = data;
        }

        public float Time { get; private set; }

        public EventData Data { get; private set; }

        public override string ToString()
        {
            return Data.Name;
        }
    }

    /// <summary>
    /// A named set of attachments; AddSkin merges another skin's parts into it.
    /// </summary>
    public class Skin
    {
        public string name;
        private readonly List<string> parts = new List<string>();

        public Skin(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// The names of the skins merged into this one.
        /// </summary>
        public IList<string> Parts
        {
            get { return parts.AsReadOnly(); }
        }

        public void AddSkin(Skin skin)
        {
            if (!parts.Contains(skin.name))
            {
                parts.Add(skin.name);
            }
        }

        public void Clear()
        {
            parts.Clear();
        }
    }

    /// <summary>
    /// A skeleton's animations and skins; names not yet known are added on first use.
    /// </summary>
    public class SkeletonData
    {
        private readonly Dictionary<string, Animation> animations = new Dictionary<string, Animation>();
        private readonly Dictionary<string, Skin> skins = new Dictionary<string, Skin>();

        public Animation FindAnimation(string animationName)
        {
            if (!animations.TryGetValue(animationName, out Animation animation))
            {
                animation = new Animation(animationName, 0f);
                animations[animationName] = animation;
            }
            return animation;
        }

        public Skin FindSkin(string skinName)
        {
            if (!skins.TryGetValue(skinName, out Skin skin))
            {
                skin = new Skin(skinName);
                skins[skinName] = skin;
            }
            return skin;
        }
    }

    public class AnimationStateData
    {
        public AnimationStateData(SkeletonData skeletonData)
        {
            SkeletonData = skeletonData;
        }

        public SkeletonData SkeletonData { get; private set; }
    }

    /// <summary>
    /// A posed skeleton: its skin and its color alpha.
    /// </summary>
    public class Skeleton
    {
        public Skeleton(SkeletonData data)
        {
            Data = data;
        }

        public SkeletonData Data { get; private set; }

        public Skin Skin { get; private set; }

        public float R { get; set; } = 1f;

        public float G { get; set; } = 1f;

        public float B { get; set; } = 1f;

        public float A { get; set; } = 1f;

        /// <summary>
        /// True while the pose differs from the setup pose (set by playing animations).
        /// </summary>
        public bool Posed { get; internal set; }

        public void SetSkin(string skinName)
        {
            SetSkin(string.IsNullOrEmpty(skinName) ? null : Data.FindSkin(skinName));
        }

        public void SetSkin(Skin newSkin)
        {
            Skin = newSkin;
        }

        public void SetToSetupPose()
        {
            Posed = false;
        }

        public void SetSlotsToSetupPose()
        {
            Posed = false;
        }
    }

    /// <summary>
    /// An animation playing on a track.
    /// </summary>
    public class TrackEntry
    {
        public event AnimationState.TrackEntryDelegate Complete;
        public event AnimationState.TrackEntryEventDelegate Event;
        internal TrackEntry next;
        internal float delay;
        internal float lastTime = -1f;

        internal TrackEntry(int trackIndex, Animation animation, bool loop)
        {
            TrackIndex = trackIndex;
            Animation = animation;
            Loop = loop;
        }

        public int TrackIndex { get; private set; }

        public Animation Animation { get; private set; }

        public bool Loop { get; set; }

        public float TimeScale { get; set; } = 1f;

        /// <summary>
        /// Seconds this entry has played.
        /// </summary>
        public float TrackTime { get; set; }

        public TrackEntry Next
        {
            get { return next; }
        }

        public bool IsComplete
        {
            get { return TrackTime >= Animation.Duration; }
        }

        internal void OnComplete()
        {
            Complete?.Invoke(this);
        }

        internal void OnEvent(Event e)
        {
            Event?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Plays animations on tracks. Update(delta) moves them on and raises, entry first then state: Event for each
    /// event time passed, and Complete when an animation reaches its end (a loop: at each end; Duration 0: at the
    /// first update); a queued entry then takes over the track.
    /// </summary>
    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

        public event TrackEntryDelegate Complete;
        public event TrackEntryEventDelegate Event;
        private readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public AnimationState(AnimationStateData data)
        {
            Data = data;
        }

        public AnimationStateData Data { get; private set; }

        public float TimeScale { get; set; } = 1f;

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < tracks.Count ? tracks[trackIndex] : null;
        }

        /// <summary>
        /// Plays the animation on the track at once, dropping what was playing or queued there.
        /// </summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            TrackEntry entry = new TrackEntry(trackIndex, Data.SkeletonData.FindAnimation(animationName), loop);
            while (tracks.Count <= trackIndex)
            {
                tracks.Add(null);
            }
            tracks[trackIndex] = entry;
            return entry;
        }

        /// <summary>
        /// Queues the animation after the track's last entry: delay seconds after that entry starts, or, for a
        /// delay of 0 or less, when it ends (plus delay).
        /// </summary>
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            TrackEntry last = GetCurrent(trackIndex);
            if (last == null)
            {
                TrackEntry first = SetAnimation(trackIndex, animationName, loop);
                first.delay = Math.Max(0f, delay);
                return first;
            }
            while (last.next != null)
            {
                last = last.next;
            }
            TrackEntry entry = new TrackEntry(trackIndex, Data.SkeletonData.FindAnimation(animationName), loop);
            if (delay <= 0f)
            {
                float duration = last.Animation.Duration;
                delay += duration <= 0f ? 0f : last.Loop ? duration * (1 + (int)(last.TrackTime / duration)) : Math.Max(duration, last.TrackTime);
            }
            entry.delay = delay;
            last.next = entry;
            return entry;
        }

        /// <summary>
        /// Moves every track on by delta * TimeScale, raising what the time passed reached; a queued entry that is
        /// due then takes over its track (its own events come from the next update).
        /// </summary>
        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry entry = tracks[i];
                if (entry == null)
                {
                    continue;
                }
                float d = delta;
                if (entry.delay > 0f)
                {
                    entry.delay -= d;
                    if (entry.delay > 0f)
                    {
                        continue;
                    }
                    d = -entry.delay;
                    entry.delay = 0f;
                }
                entry.TrackTime += d * entry.TimeScale;
                Raise(entry);
                TrackEntry next = entry.next;
                if (i < tracks.Count && tracks[i] == entry && next != null && entry.TrackTime >= next.delay)
                {
                    next.TrackTime = entry.TrackTime - next.delay;
                    next.delay = 0f;
                    tracks[i] = next;
                }
            }
        }

        /// <summary>
        /// Raises the entry's events and completion for the time passed since it was last raised.
        /// </summary>
        private void Raise(TrackEntry entry)
        {
            float last = entry.lastTime, time = entry.TrackTime, duration = entry.Animation.Duration;
            entry.lastTime = time;
            bool loops = entry.Loop && duration > 0f;
            int first = loops ? (int)(Math.Max(last, 0f) / duration) : 0, end = loops ? Math.Min((int)(time / duration), first + 1000) : 0;
            for (int k = first; k <= end; k++)
            {
                foreach (Event e in entry.Animation.Events.ToArray())
                {
                    float t = e.Time + k * duration;
                    if (last < t && t <= time)
                    {
                        entry.OnEvent(e);
                        Event?.Invoke(entry, e);
                    }
                }
            }
            bool complete = entry.Loop
                ? (duration <= 0f ? time > last || last < 0f : (int)(time / duration) > (int)(Math.Max(last, 0f) / duration))
                : last < duration && time >= duration;
            if (complete)
            {
                entry.OnComplete();
                Complete?.Invoke(entry);
            }
        }
    }
}

namespace Spine.Unity
{
    /// <summary>
    /// Holds a skeleton made from its own skeleton data (created at Awake).
    /// </summary>
    public class SkeletonRenderer : MonoBehaviour
    {
        public string initialSkinName = "default";

        [NonSerialized]
        public Skeleton skeleton;

        public Skeleton Skeleton
        {
            get
            {
                Initialize();
                return skeleton;
            }
        }

        protected SkeletonData skeletonData;

        protected virtual void Awake()
        {
            skeletonData = null;
            skeleton = null;
            Initialize();
        }

        public virtual void Initialize()
        {
            if (skeletonData != null)
            {
                return;
            }
            skeletonData = new SkeletonData();
            skeleton = new Skeleton(skeletonData);
            skeleton.SetSkin(initialSkinName);
        }
    }

    /// <summary>
    /// A skeleton with an animation state that each frame moves on by Time.deltaTime * timeScale unless paused.
    /// </summary>
    public class SkeletonAnimation : SkeletonRenderer
    {
        public float timeScale = 1f;

        [NonSerialized]
        public Spine.AnimationState state;

        /// <summary>
        /// While true the state is not advanced by the frame loop.
        /// </summary>
        public bool paused { get; set; }

        public Spine.AnimationState AnimationState
        {
            get
            {
                Initialize();
                return state;
            }
        }

        protected override void Awake()
        {
            state = null;
            base.Awake();
        }

        public override void Initialize()
        {
            base.Initialize();
            if (state == null)
            {
                state = new Spine.AnimationState(new AnimationStateData(skeletonData));
            }
        }

        protected virtual void Update()
        {
            if (!paused)
            {
                Update(Time.deltaTime);
            }
        }

        /// <summary>
        /// Moves the animation state on by deltaTime * timeScale.
        /// </summary>
        public virtual void Update(float deltaTime)
        {
            Initialize();
            skeleton.Posed = true;
            state.Update(deltaTime * timeScale);
        }
    }
}
