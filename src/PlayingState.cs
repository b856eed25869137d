using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarSnowballFight
{
    /// <summary>
    /// A round in play. The game mode runs on every machine; the host ends the round when the
    /// mode is complete and the others follow its GameStateMessage.
    /// </summary>
    public class PlayingState : GameState
    {
        public PlayingState(AvatarSnowballFightGame game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            Game._gameMode.Update(gameTime);
            if (Game._gameMode.GameComplete && Game._player.Gamer != null && Game._player.Gamer.IsHost)
            {
                Game.EndRound();
            }
        }
    }
}
