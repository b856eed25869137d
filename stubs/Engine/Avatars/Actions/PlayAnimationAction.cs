// Stand-in for the in-house engine's avatar library (DRARAVAN.Avatars.Actions): plays one animation on an avatar.
using Microsoft.Xna.Framework;

namespace DRARAVAN.Avatars.Actions
{
    /// <summary>
    /// Puts its animation into the avatar's CurrentAnimations (after clearing them when
    /// clearAnimations is set). With waitForEnd it finishes once the animation's length has played
    /// at the avatar's AnimationSpeed, otherwise at once. The animation stays in the list when done,
    /// holding its last pose.
    /// </summary>
    public class PlayAnimationAction : State
    {
        bool _clearAnimations;
        bool _waitForEnd;
        double _played;

        public PlayAnimationAction(AnimationID animationID, bool clearAnimations, bool waitForEnd)
        {
            AnimationID = animationID;
            _clearAnimations = clearAnimations;
            _waitForEnd = waitForEnd;
        }

        public AnimationID AnimationID { get; private set; }

        public override void Start(Avatar avatar)
        {
            if (_clearAnimations)
                avatar.CurrentAnimations.Clear();
            if (!avatar.CurrentAnimations.Contains(AnimationID))
                avatar.CurrentAnimations.Add(AnimationID);
            _played = 0;
        }

        public override bool Update(Avatar avatar, GameTime gameTime)
        {
            _played += gameTime.ElapsedGameTime.TotalSeconds * avatar.AnimationSpeed;
            return !_waitForEnd || _played >= avatar.AnimationManager.GetLength(AnimationID).TotalSeconds;
        }
    }
}
