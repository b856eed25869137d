// Stand-in for the in-house engine's avatar library (DRARAVAN.Avatars): a custom avatar animation's length (its keys are not kept).
using System;
using System.Collections.Generic;

namespace DRARAVAN.Avatars
{
    public class CustomAvatarAnimationData
    {
        public CustomAvatarAnimationData(string name, TimeSpan length, List<AvatarKeyFrame> keyframes)
        {
            Length = length;
        }

        public TimeSpan Length { get; private set; }
    }
}
