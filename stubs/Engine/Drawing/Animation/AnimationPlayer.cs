// Stand-in for the in-house engine's animation player (DRARAVAN.Drawing.Animation): plays a clip's keyframes onto the bones.
using System;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing.Animation
{
    public class AnimationPlayer
    {
        private SkinningData _skinningData;
        private AnimationClip _clip;
        private TimeSpan _time;
        private int _keyframe;
        private Matrix[] _boneTransforms;
        private Matrix[] _worldTransforms;

        public AnimationPlayer(SkinningData skinningData)
        {
            _skinningData = skinningData;
            _boneTransforms = new Matrix[skinningData.BindPose.Count];
            _worldTransforms = new Matrix[skinningData.BindPose.Count];
        }

        public void StartClip(AnimationClip clip)
        {
            _clip = clip;
            _time = TimeSpan.Zero;
            _keyframe = 0;
            _skinningData.BindPose.CopyTo(_boneTransforms);
        }

        /// <summary>
        /// Moves the clip on (looping) and works out each bone's world transform under rootTransform.
        /// </summary>
        public void Update(TimeSpan time, bool relativeToCurrentTime, Matrix rootTransform)
        {
            if (relativeToCurrentTime)
            {
                time += _time;
            }
            if (_clip.Duration > TimeSpan.Zero)
            {
                time = TimeSpan.FromTicks(time.Ticks % _clip.Duration.Ticks);
            }
            if (time < _time)
            {
                _keyframe = 0;
                _skinningData.BindPose.CopyTo(_boneTransforms);
            }
            _time = time;
            while (_keyframe < _clip.Keyframes.Count && _clip.Keyframes[_keyframe].Time <= _time)
            {
                Keyframe keyframe = _clip.Keyframes[_keyframe++];
                _boneTransforms[keyframe.Bone] = keyframe.Transform;
            }
            for (int bone = 0; bone < _worldTransforms.Length; bone++)
            {
                int parent = _skinningData.SkeletonHierarchy[bone];
                _worldTransforms[bone] = _boneTransforms[bone] * (parent < 0 ? rootTransform : _worldTransforms[parent]);
            }
        }

        public Matrix[] GetWorldTransforms()
        {
            return _worldTransforms;
        }
    }
}
