using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace DRARAVAN.Games.AvatarSnowballFight.GameModes
{
    /// <summary>
    /// Represents a game type, with inner game mechanics
    /// </summary>
    public abstract class GameMode
    {
        /// <summary>
        /// How many points the player receives per kill
        /// </summary>
        public const int PointsPerKill = 10;
        
        /// <summary>
        /// indicates if the game is complete
        /// </summary>
        public abstract bool GameComplete { get; }
        /// <summary>
        /// Indicates if the game has a time limit or not
        /// </summary>
        public abstract bool IsTimed { get; }
        /// <summary>
        /// How long the game should last
        /// </summary>
        private TimeSpan _gameLength = TimeSpan.FromMinutes(10);
        /// <summary>
        /// The total game length
        /// </summary>
        public TimeSpan GameLength
        {
            get { return _gameLength; }
            set { _gameLength = value; }
        }
        /// <summary>
        /// The time remaining for the game
        /// </summary>
        public TimeSpan TimeRemaining
        {
            // Derived from the elapsed time, so it goes negative once elapsed exceeds the length;
            // a 10 minute game after 10.5 minutes reports -30 seconds.
            get { return _gameLength - _timeElasped; }
            // Stores the value as elapsed time, so setting 2 minutes remaining on a 10 minute game
            // sets elapsed to 8 minutes; changing GameLength afterwards shifts the remaining time.
            set { _timeElasped = _gameLength - value; }
        }
        private TimeSpan _timeElasped = TimeSpan.Zero;
        /// <summary>
        /// The amount of time that has alasped from the game mode
        /// </summary>
        public TimeSpan TimeElasped
        {
            get { return _timeElasped; }
            set { _timeElasped = value; }
        }
        /// <summary>
        /// Resets the game mode to its "First" state
        /// </summary>
        public virtual void Reset()
        {
            // Only elapsed time is cleared; GameLength keeps whatever was last set.
            _timeElasped = TimeSpan.Zero;
        }
        /// <summary>
        /// Ends the current game
        /// </summary>
        public virtual void EndGame() { }
        /// <summary>
        /// Makes the game mode apply valid changes when a hit registers
        /// </summary>
        /// <param name="shooter">The player doing the hitting</param>
        /// <param name="playHit">The player hit</param>
        public virtual void ScoreHit(PlayerEntity shooter, PlayerEntity playHit)
        {
            // Logs only; subclasses decide the scoring, and PointsPerKill is not applied here.
            GameConsole.WriteLine(shooter.PlayerName + " Hit " + playHit.PlayerName);
        }

        /// <summary>
        /// Updates the game mode
        /// </summary>
        /// <param name="gameTime"></param>
        public virtual void Update(GameTime gameTime)
        {
            //time is almost up, play heartbeat sound
            if (TimeRemaining < TimeSpan.FromSeconds(18.5))
            {
                // Only starts a new heartbeat when none exists or the last one finished, so it
                // loops across frames instead of stacking a new instance every update.
                if (AvatarSnowballFightGame.Instance._heartBeat == null || !AvatarSnowballFightGame.Instance._heartBeat.IsPlaying)
                {
                    AvatarSnowballFightGame.Instance._heartBeat = DRARAVAN.Audio.SoundManager.Instance.PlayInstance("Heartbeat");
                }
            }
            // Time advances after the heartbeat check, so the check sees the remaining time as of
            // the start of this frame.
            _timeElasped += gameTime.ElapsedGameTime;
        }
    }
}
