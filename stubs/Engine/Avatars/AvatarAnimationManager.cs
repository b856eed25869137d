// Stand-in for the in-house engine's avatar library (DRARAVAN.Avatars): the custom animations, one per slot.
using System;
using System.Collections.Generic;

namespace DRARAVAN.Avatars
{
    /// <summary>
    /// Holds the custom animations in slot order: list index i is the animation of AnimationID i.
    /// Built-in animations have no data here and last DefaultLength.
    /// </summary>
    public class AvatarAnimationManager
    {
        internal const int SlotCount = 15;
        static readonly TimeSpan DefaultLength = TimeSpan.FromSeconds(3);

        List<CustomAvatarAnimationData> _animations;

        public AvatarAnimationManager(List<CustomAvatarAnimationData> animations)
        {
            _animations = animations;
        }

        internal TimeSpan GetLength(AnimationID id)
        {
            int slot = (int)id;
            if (slot < SlotCount && slot < _animations.Count)
                return _animations[slot].Length;
            return DefaultLength;
        }
    }
}
