// Stand-in for the in-house engine's avatar library (DRARAVAN.Avatars): one key of a custom avatar animation.
using System;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Avatars
{
    public class AvatarKeyFrame
    {
        public AvatarKeyFrame(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }

        public int Bone { get; private set; }
        public TimeSpan Time { get; private set; }
        public Matrix Transform { get; private set; }
    }
}
