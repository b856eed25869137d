/*
 * Sets up the generic high-score table for snowball player stats, passing a limit of 100 and the
 * SnowballPlayerStats.CompareByScore ordering to the base.
 */
using System;
using DRARAVAN;

namespace DRARAVAN.Games.AvatarSnowballFight
{
    public class ASFHighScoreManager : HighScoreManager<SnowballPlayerStats>
    {
        const int MaxHighScores = 100;

        public ASFHighScoreManager()
            : base(MaxHighScores, new Comparison<SnowballPlayerStats>(SnowballPlayerStats.CompareByScore))
        {
        }
    }
}
