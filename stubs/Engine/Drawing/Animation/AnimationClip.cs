// Stand-in for the in-house engine's animation data (DRARAVAN.Drawing.Animation): a clip of bone keyframes.
using System;
using System.Collections.Generic;
using DRARAVAN.Avatars;

namespace DRARAVAN.Drawing.Animation
{
    public class AnimationClip
    {
        /// <param name="keyframes">Each bone's transform relative to its parent from a time on, sorted by time.</param>
        public AnimationClip(TimeSpan duration, List<AvatarKeyFrame> keyframes)
        {
            Duration = duration;
            Keyframes = keyframes;
        }

        public TimeSpan Duration { get; private set; }
        public List<AvatarKeyFrame> Keyframes { get; private set; }
    }
}
