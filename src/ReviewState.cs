using System;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarSnowballFight
{
    /// <summary>
    /// The time between rounds. The countdown runs on every machine; the host starts the next
    /// round at zero and the others follow its GameStateMessage.
    /// </summary>
    public class ReviewState : GameState
    {
        /// <summary>
        /// Long enough for the scores, then the gun preview InGameUI opens in the last 10 seconds.
        /// </summary>
        static readonly TimeSpan ReviewLength = TimeSpan.FromSeconds(20);
        public TimeSpan reviewTime = ReviewLength;

        public ReviewState(AvatarSnowballFightGame game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            reviewTime -= gameTime.ElapsedGameTime;
            if (reviewTime <= TimeSpan.Zero)
            {
                reviewTime = TimeSpan.Zero;
                if (Game._player.Gamer != null && Game._player.Gamer.IsHost)
                {
                    Game.StartRound();
                }
            }
        }
    }
}
