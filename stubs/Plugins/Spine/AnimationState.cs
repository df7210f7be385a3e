// Stands in for the Spine runtime (Spine): an animation state with tracks that play named animations
// as time is given to it (Update), raising Complete whenever an animation reaches its end (each loop
// of a looping one); a skeleton that keeps its skin. There is no skeleton data here, so every
// animation lasts AnimationDuration seconds.
using System.Collections.Generic;

namespace Spine
{
    public delegate void TrackEntryDelegate(TrackEntry trackEntry);

    public class TrackEntry
    {
        public int TrackIndex { get; internal set; }
        public string AnimationName { get; internal set; }
        public bool Loop { get; internal set; }
        public float TrackTime { get; internal set; }
    }

    public class AnimationState
    {
        public const float AnimationDuration = 1f;

        readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public float TimeScale { get; set; } = 1f;

        public event TrackEntryDelegate Complete;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            TrackEntry entry = new TrackEntry { TrackIndex = trackIndex, AnimationName = animationName, Loop = loop };
            while (tracks.Count <= trackIndex) tracks.Add(null);
            tracks[trackIndex] = entry;
            return entry;
        }

        public void ClearTracks()
        {
            tracks.Clear();
        }

        // An empty animation plays nothing and never completes: the tracks stop.
        public void SetEmptyAnimations(float mixDuration)
        {
            for (int i = 0; i < tracks.Count; i++) tracks[i] = null;
        }

        public void Update(float delta)
        {
            List<TrackEntry> completed = new List<TrackEntry>();
            foreach (TrackEntry entry in tracks)
            {
                if (entry == null) continue;
                float before = entry.TrackTime;
                entry.TrackTime += delta * TimeScale;
                bool ended = entry.Loop
                    ? (int)(entry.TrackTime / AnimationDuration) > (int)(before / AnimationDuration)
                    : before < AnimationDuration && entry.TrackTime >= AnimationDuration;
                if (ended) completed.Add(entry);
            }
            foreach (TrackEntry entry in completed)
                if (Complete != null) Complete(entry);
        }
    }

    public class Skeleton
    {
        public string SkinName { get; private set; }

        public void SetSkin(string skinName)
        {
            SkinName = skinName;
        }

        // No bones or slots are kept here, so there is no pose to reset.
        public void SetToSetupPose()
        {
        }
    }
}
