// Stand-in for the in-house engine's avatar library (DRARAVAN.Avatars): a custom avatar animation's keys and length.
using System;
using System.Collections.Generic;

namespace DRARAVAN.Avatars
{
    public class CustomAvatarAnimationData
    {
        public CustomAvatarAnimationData(string name, TimeSpan length, List<AvatarKeyFrame> keyframes)
        {
            Name = name;
            Length = length;
            Keyframes = keyframes;
        }

        public string Name { get; private set; }
        public TimeSpan Length { get; private set; }
        public List<AvatarKeyFrame> Keyframes { get; private set; }
    }
}
