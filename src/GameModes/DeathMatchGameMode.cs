using System;

namespace DRARAVAN.Games.AvatarSnowballFight.GameModes
{
    /// <summary>
    /// Every player for themselves against the clock: each hit is a kill worth PointsPerKill to
    /// the shooter, and the round is over when GameLength has run out.
    /// </summary>
    public class DeathMatchGameMode : GameMode
    {
        public override bool GameComplete
        {
            get { return TimeRemaining <= TimeSpan.Zero; }
        }

        public override bool IsTimed
        {
            get { return true; }
        }

        public override void ScoreHit(PlayerEntity shooter, PlayerEntity playHit)
        {
            base.ScoreHit(shooter, playHit);
            shooter.AddPoints(PointsPerKill);
            shooter.Stats.Kills++;
        }
    }
}
