// Stand-in for the in-house engine's animation player (DRARAVAN.Drawing.Animation): plays a clip's keyframes onto the bones, blending between them.
using System;
using DRARAVAN.Avatars;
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
        private TimeSpan[] _boneTimes;
        private Matrix[] _worldTransforms;

        public AnimationPlayer(SkinningData skinningData)
        {
            _skinningData = skinningData;
            _boneTransforms = new Matrix[skinningData.BindPose.Count];
            _boneTimes = new TimeSpan[skinningData.BindPose.Count];
            _worldTransforms = new Matrix[skinningData.BindPose.Count];
        }

        public void StartClip(AnimationClip clip)
        {
            _clip = clip;
            _time = TimeSpan.Zero;
            _keyframe = 0;
            _skinningData.BindPose.CopyTo(_boneTransforms);
            Array.Clear(_boneTimes);
        }

        /// <summary>
        /// Moves the clip on (looping), blends each bone between the keyframes around the time, and works out each bone's world transform under rootTransform.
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
                Array.Clear(_boneTimes);
            }
            _time = time;
            while (_keyframe < _clip.Keyframes.Count && _clip.Keyframes[_keyframe].Time <= _time)
            {
                AvatarKeyFrame keyframe = _clip.Keyframes[_keyframe++];
                _boneTransforms[keyframe.Bone] = keyframe.Transform;
                _boneTimes[keyframe.Bone] = keyframe.Time;
            }
            // Each bone goes on from its last keyframe towards its next one in the clip.
            Matrix[] pose = (Matrix[])_boneTransforms.Clone();
            bool[] blended = new bool[pose.Length];
            for (int i = _keyframe; i < _clip.Keyframes.Count; i++)
            {
                AvatarKeyFrame next = _clip.Keyframes[i];
                if (!blended[next.Bone])
                {
                    blended[next.Bone] = true;
                    pose[next.Bone] = Matrix.Lerp(_boneTransforms[next.Bone], next.Transform,
                        (float)((_time - _boneTimes[next.Bone]).Ticks / (double)(next.Time - _boneTimes[next.Bone]).Ticks));
                }
            }
            for (int bone = 0; bone < _worldTransforms.Length; bone++)
            {
                int parent = _skinningData.SkeletonHierarchy[bone];
                _worldTransforms[bone] = pose[bone] * (parent < 0 ? rootTransform : _worldTransforms[parent]);
            }
        }

        public Matrix[] GetWorldTransforms()
        {
            return _worldTransforms;
        }
    }
}
