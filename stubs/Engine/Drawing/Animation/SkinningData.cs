// Stand-in for the in-house engine's animation data (DRARAVAN.Drawing.Animation): a model's skeleton and clips, kept in Model.Tag.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing.Animation
{
    public class SkinningData
    {
        /// <param name="bindPose">Each bone's transform relative to its parent when no clip moves it.</param>
        /// <param name="skeletonHierarchy">Each bone's parent index; bone 0 is the root (-1).</param>
        public SkinningData(Dictionary<string, AnimationClip> animationClips, List<Matrix> bindPose, List<int> skeletonHierarchy)
        {
            AnimationClips = animationClips;
            BindPose = bindPose;
            SkeletonHierarchy = skeletonHierarchy;
        }

        public Dictionary<string, AnimationClip> AnimationClips { get; private set; }
        public List<Matrix> BindPose { get; private set; }
        public List<int> SkeletonHierarchy { get; private set; }
    }
}
