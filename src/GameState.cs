/*
 * Base for game states; it broadcasts the game state about once per second while the local player
 * hosts. Subclasses must call base.Update for the countdown to run.
 */
#region Using Statements

using System;
using DRARAVAN;
using DRARAVAN.Drawing;
using DRARAVAN.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using DRARAVAN.Input;

using DRARAVAN.Games.AvatarSnowballFight.Network.Messages;
using DRARAVAN.Net.GamerServices;
#endregion

namespace DRARAVAN.Games.AvatarSnowballFight
{
    public abstract class GameState
    {
        static readonly TimeSpan sendStateDelay = TimeSpan.FromSeconds(1.0);
        protected AvatarSnowballFightGame Game;
        /// <summary>
        /// Starts at zero, so the first Update after construction sends at once.
        /// </summary>
        TimeSpan timeToNextStateSend = TimeSpan.Zero;
        public GameState(AvatarSnowballFightGame game)
        {
            Game = game;
        }

        public virtual void Update(GameTime gameTime)
        {
            // The countdown is reset to the full delay, not carried over. At 60 fps it fires about
            // every 60 frames, drifting by up to one frame each time.
            timeToNextStateSend -= gameTime.ElapsedGameTime;
            if (timeToNextStateSend <= TimeSpan.Zero)
            {
                timeToNextStateSend = sendStateDelay;
                // The timer resets even when this machine is not host, so a new host waits at most
                // one delay before its first send.
                if (Game._player.Gamer != null && Game._player.Gamer.IsHost)
                {
                    Game.SendGameState();
                }
            }
        }
    }
}
