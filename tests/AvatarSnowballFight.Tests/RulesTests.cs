/*
 * Drives one shared game through GameFixture's pad input and frame stepping to check the practice
 * round cycle, scoring, levelling and power-ups. The helpers move between states by cutting a
 * timer to 1 ms and running frames (NextRound, TimeUp), add or impersonate a rival through the
 * session, and read private UI text by reflection. Every test starts by going back to the main
 * menu because the game is shared. Tests that change lasting values, such as trial mode, total
 * points or the game's Random, put them back in finally blocks so later tests start from the
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.Particles;
using DRARAVAN.Games.AvatarSnowballFight;
using DRARAVAN.Games.AvatarSnowballFight.Effects;
using DRARAVAN.Games.AvatarSnowballFight.GameModes;
using DRARAVAN.Games.AvatarSnowballFight.Network.Messages;
using DRARAVAN.Games.AvatarSnowballFight.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace AvatarSnowballFight.Tests
{
    /// <summary>Rounds, scoring, levels and power-ups, played in Practice Mode.</summary>
    [Collection("Game")]
    public class RulesTests
    {
        /// <summary>
        /// Shared through the "Game" xUnit collection, so every test in that collection acts on the
        /// same game instance, one test at a time.
        /// </summary>
        readonly GameFixture _f;

        public RulesTests(GameFixture fixture)
        {
            _f = fixture;
        }

        AvatarSnowballFightGame G
        {
            get { return _f.Game; }
        }

        LocalNetworkGamer Me
        {
            // Valid only once a session exists; before that CurrentNetworkSession is null and this
            // property throws.
            get { return G.CurrentNetworkSession.LocalGamers[0]; }
        }

        /// <summary>From the main menu into Practice Mode, and (when asked) on into the first round.</summary>
        void Practice(bool play)
        {
            // Presses up until index 0, Practice Mode, is selected.
            while (G._mainMenu.SelectedIndex != 0)
            {
                _f.Press(Buttons.DPadUp);
            }
            _f.Press(Buttons.A);
            // Choosing Practice opens the pre-round review, not play.
            Assert.IsType<ReviewState>(G.CurrentGameState);
            if (play)
            {
                NextRound();
            }
        }

        /// <summary>
        /// Ends the review: with 1 ms left the review timer runs out on the next update, and two
        /// frames are stepped before checking that the game is now in PlayingState.
        /// </summary>
        void NextRound()
        {
            ((ReviewState)G.CurrentGameState).reviewTime = TimeSpan.FromMilliseconds(1);
            _f.Frames(2);
            Assert.IsType<PlayingState>(G.CurrentGameState);
        }

        void TimeUp()
        {
            // Same approach for the round clock: 1 ms left ends the round, which sends the game
            // back to ReviewState.
            G._gameMode.TimeRemaining = TimeSpan.FromMilliseconds(1);
            _f.Frames(2);
            Assert.IsType<ReviewState>(G.CurrentGameState);
        }

        PlayerEntity AddRival(out NetworkGamer rival)
        {
            // Two frames give the game time to handle the join and create the rival's
            // PlayerEntity, which is then looked up by gamer.
            rival = G.CurrentNetworkSession.AddRemoteGamer("Rival");
            _f.Frames(2);
            return G._netPlayers[rival];
        }

        void Hit(NetworkGamer shooter, NetworkGamer hit)
        {
            // A local shooter sends with null, a remote one is impersonated, so the hit arrives as
            // sent by whoever threw.
            G.CurrentNetworkSession.SendAsRemoteGamer(shooter.IsLocal ? null : shooter, () => PlayerHitMessage.Send(Me, hit));
            _f.Frames(2);
        }

        void HitSnowman()
        {
            // Reports the first DummyAvatar as consumed, which scores a snowman without aiming a
            // ball.
            ItemConsumedMessage.Send(Me, G._environment._gameItems.Values.First(i => i is DummyAvatar), true);
            _f.Frames(2);
        }

        string Message(string field)
        {
            // If the name is not an instance field of InGameUI, GetField returns null and the
            // GetValue call throws.
            return (string)typeof(InGameUI).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(G._gameUI);
        }

        static int Emitters(DRARAVAN.Drawing.Entity e)
        {
            // Counts only emitters attached directly to the entity; the winner effect adds two,
            // which the tests compare against a count taken earlier.
            return e.Children.OfType<ParticleEmitter>().Count();
        }

        int Poofs()
        {
            // Stealth starting and stealth ending each add one smoke puff, so tests compare
            // against a count taken beforehand.
            return G._environment.Children.OfType<ParticleEmitter>().Count(e => e.Effect is SmokePuffEffect);
        }

        /// <summary>
        /// Where the player is moved once an item has been taken.
        /// </summary>
        static readonly Vector3 Away = new Vector3(35, 0, 45);

        /// <summary>Into a full-mode round whose spawn draws every power-up kind.</summary>
        void FullModeRound()
        {
            _f.ToMainMenu();
            // Power-ups can only be collected with trial mode off; callers switch it back on in
            // their finally block.
            Guide.SimulateTrialMode = false;
            Practice(false);
            Random random = G._rand;
            // Seeding with 1 makes the first round's spawn the same on every run, and the tests
            // count on it containing every power-up kind; the old generator is restored even if
            // the round fails to start.
            G._rand = new Random(1);
            try
            {
                NextRound();
            }
            finally
            {
                G._rand = random;
            }
        }

        int Powerups()
        {
            return G._environment._gameItems.Values.OfType<Powerup>().Count();
        }

        /// <summary>Stands the player on an item of that kind until it is taken and the host puts
        /// a new one in, then steps away; gives where the player ends up.</summary>
        Vector3 Touch(GameItemTypes type)
        {
            // First throws if the spawn holds no active item of this kind.
            Powerup item = G._environment._gameItems.Values.OfType<Powerup>().First(p => p.ItemType == type && p.IsActive);
            int count = Powerups();
            G._player.LocalPosition = item.WorldPosition;
            // Allows up to five frames for the pickup to be handled and the item removed.
            for (int i = 0; i < 5 && G._environment._gameItems.ContainsValue(item); i++)
            {
                _f.Frames(1);
            }
            Assert.False(G._environment._gameItems.ContainsValue(item));
            // An unchanged count means the host has already placed a replacement item.
            Assert.Equal(count, Powerups());
            G._player.LocalPosition = Away;
            // Zeroing velocity keeps the player parked at Away. A teleport picked up here is
            // applied during the next two frames, so the returned position can differ from Away.
            G._player.PlayerPhysics.LocalVelocity = Vector3.Zero;
            _f.Frames(2);
            return G._player.LocalPosition;
        }

        /// <summary>Throws one ball and stands the target just ahead of it.</summary>
        SnowBall Throw(PlayerEntity target)
        {
            // Balls already in the scene are recorded so the new ball can be found by difference.
            SnowBall[] before = G._gameScreen.Scene.Children.OfType<SnowBall>().ToArray();
            // Right trigger fully pressed for one frame fires a single throw, then it is released.
            _f.Hold(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 1, 0));
            _f.Frames(1);
            _f.Hold(new GamePadState());
            SnowBall ball = G._gameScreen.Scene.Children.OfType<SnowBall>().Except(before).First();
            // Velocity times 0.1 gives where the ball will be a tenth of a second later; the
            // target is put there at ground level so the ball runs into it.
            Vector3 ahead = ball.LocalPosition + ball.SnowballPhysics.LocalVelocity * 0.1f;
            target.LocalPosition = new Vector3(ahead.X, 0, ahead.Z);
            return ball;
        }

        [Fact]
        public void PracticeRoundsCountDownPlayEndOnTheWinnerOrOverheadAndStartAgainCleared()
        {
            _f.ToMainMenu();
            Practice(false);
            ReviewState review = (ReviewState)G.CurrentGameState;
            TimeSpan left = review.reviewTime;
            _f.Frames(30);
            // 30 frames at XNA's default 60 updates a second are 0.5 s, so the clock must have
            // dropped by at least 0.49 s while staying above 10 s.
            Assert.InRange(review.reviewTime, TimeSpan.FromSeconds(10), left - TimeSpan.FromSeconds(0.49));
            Assert.False(G._gameUI.ChooseGunMode);
            // Gun choice was still off at over 10 s; at 9.5 s it must switch on within one frame.
            review.reviewTime = TimeSpan.FromSeconds(9.5);
            int total = G._player.Stats.TotalPoints;
            List<string> shown = new List<string>();
            Action<string, Vector2> seen = (text, at) => shown.Add(text);
            // For requirements of 1000 and 3000, setting total points to 1200 means the drawn text
            // must include " 1800". Every string drawn during that single frame is recorded.
            G._player.Stats.TotalPoints = PlayerEntity.LevelRequirement[1] + 200;
            DrawingTools.TextDrawn += seen;
            try
            {
                _f.Frames(1);
            }
            finally
            {
                // Stats last across tests on the shared game, so the hook and the total are
                // restored even if the frame throws.
                DrawingTools.TextDrawn -= seen;
                G._player.Stats.TotalPoints = total;
            }
            Assert.True(G._gameUI.ChooseGunMode);
            // The summary counts the points left to the next level's requirement.
            Assert.Contains(" " + (PlayerEntity.LevelRequirement[2] - PlayerEntity.LevelRequirement[1] - 200), shown);

            NextRound();
            Assert.True(G._gameMode.IsTimed);
            left = G._gameMode.TimeRemaining;
            _f.Frames(30);
            Assert.InRange(G._gameMode.TimeRemaining, TimeSpan.FromMinutes(9), left - TimeSpan.FromSeconds(0.49));
            // One snowman point makes the only player the winner, so time-up must add two emitters
            // to them, switch to their front camera, deactivate them and clear the items.
            HitSnowman();
            int emitters = Emitters(G._player);
            TimeUp();
            Assert.Equal(emitters + 2, Emitters(G._player));
            Assert.Same(G._player.CameraFront, G._gameScreen.Scene.ActiveCamera);
            Assert.False(G._player.IsActive);
            Assert.Empty(G._environment._gameItems);

            // The new round resets points, removes the winner emitters, reactivates the player and
            // places TotalPowerUps power-ups.
            NextRound();
            Assert.Equal(0, G._player.Points);
            Assert.Equal(emitters, Emitters(G._player));
            Assert.True(G._player.IsActive);
            Assert.Equal(AvatarSnowballFightGame.TotalPowerUps, Powerups());

            // With no one scoring, the round ends on the overhead camera and no emitters are
            // added.
            TimeUp();
            Assert.Same(G._overheadCamera, G._gameScreen.Scene.ActiveCamera);
            Assert.Equal(emitters, Emitters(G._player));
        }

        [Fact]
        public void HitsScoreTenAndAKillForTheShooterAndSnowmenOne()
        {
            _f.ToMainMenu();
            Practice(true);
            int total = G._player.Stats.TotalPoints;
            // A snowman is worth one point both in the round and in career TotalPoints.
            HitSnowman();
            Assert.Equal(1, G._player.Points);
            Assert.Equal(total + 1, G._player.Stats.TotalPoints);

            NetworkGamer rival;
            PlayerEntity other = AddRival(out rival);
            // Downing the rival adds 10 on top of the snowman point, so 11, plus one kill, and the
            // rival goes inactive.
            Hit(Me, rival);
            Assert.Equal(11, G._player.Points);
            Assert.Equal(1, G._player.Stats.Kills);
            Assert.Equal(total + 11, G._player.Stats.TotalPoints);
            Assert.False(other.IsActive);

            // The rival's hit credits only the rival; our 11 points stay the same.
            Hit(rival, Me);
            Assert.Equal(10, other.Points);
            Assert.Equal(1, other.Stats.Kills);
            Assert.Equal(11, G._player.Points);
        }

        [Fact]
        public void ABallHitsASnowmanBesideTheThrowerDownsTheRivalForAKillButBouncesOffAShield()
        {
            _f.ToMainMenu();
            Practice(true);
            _f.Frames(30);
            // A snowman between the thrower and where the ball appears is hit by the first frame's scan.
            Gun gun = G._player.Gun;
            // The barrel tip is private and is read by reflection. The ball appears at the tip
            // plus BulletSaftyOffset in world space, so a point a quarter of the way there from
            // the player lies between the two.
            Vector3 tip = (Vector3)typeof(Gun).GetField("BarrelTipLocation", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gun);
            Vector3 beside = Vector3.Lerp(G._player.LocalPosition, Vector3.Transform(tip + Gun.BulletSaftyOffset, gun.LocalToWorld), 0.25f);
            DummyAvatar snowman = G._environment._gameItems.Values.OfType<DummyAvatar>().First();
            snowman.LocalPosition = new Vector3(beside.X, 0, beside.Z);
            _f.Hold(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 1, 0));
            _f.Frames(1);
            _f.Hold(new GamePadState());
            _f.Frames(1);
            // One firing frame and one more must have removed the snowman and added its point.
            Assert.False(G._environment._gameItems.ContainsValue(snowman));
            Assert.Equal(1, G._player.Points);

            NetworkGamer rival;
            PlayerEntity other = AddRival(out rival);
            _f.Frames(30);
            int points = G._player.Points;
            // With the shield on, frames are run until the ball's velocity points against the
            // direction it was thrown, for at most 8 frames.
            other.GiveShieldPowerUp();
            SnowBall ball = Throw(other);
            Vector3 thrown = ball.SnowballPhysics.LocalVelocity;
            for (int i = 0; i < 8 && Vector3.Dot(thrown, ball.SnowballPhysics.LocalVelocity) > 0; i++)
            {
                _f.Frames(1);
            }
            Assert.True(Vector3.Dot(thrown, ball.SnowballPhysics.LocalVelocity) < 0);
            // The frame after a bounce checks no hits, so the shield just ahead on the way back doesn't turn the ball again yet.
            Vector3 back = ball.SnowballPhysics.LocalVelocity;
            // Y is dropped so the rival is placed on the ground 0.8 units along the ball's
            // horizontal path back.
            back.Y = 0;
            Vector3 ahead = ball.LocalPosition + Vector3.Normalize(back) * 0.8f;
            other.LocalPosition = new Vector3(ahead.X, 0, ahead.Z);
            _f.Frames(1);
            Assert.True(Vector3.Dot(thrown, ball.SnowballPhysics.LocalVelocity) < 0);
            // Seven more frames: the rival must still be up with its shield, and we must have
            // gained nothing.
            _f.Frames(7);
            Assert.True(other.IsActive);
            Assert.True(other.HasShieldPowerUp);
            Assert.Equal(points, G._player.Points);

            // With the shield gone, the same throw downs the rival and adds PointsPerKill.
            other.ClearPowerUps();
            _f.Frames(30);
            Throw(other);
            _f.Frames(15);
            Assert.False(other.IsActive);
            Assert.Equal(points + DeathMatchGameMode.PointsPerKill, G._player.Points);
        }

        [Fact]
        public void APeersScoreMessageSetsItsPointsAndKillsHere()
        {
            _f.ToMainMenu();
            Practice(true);
            NetworkGamer rival;
            PlayerEntity other = AddRival(out rival);
            // A separate entity only carries the values to send; the message must update the
            // rival's own entity.
            PlayerEntity theirs = new PlayerEntity(G._avatarAnimations) { Points = 7 };
            theirs.Stats.Kills = 2;
            G.CurrentNetworkSession.SendAsRemoteGamer(rival, () => ScoreMessage.Send(Me, theirs));
            _f.Frames(2);
            Assert.Equal(7, other.Points);
            Assert.Equal(2, other.Stats.Kills);
        }

        [Fact]
        public void OnlyTheWinnerGetsStarsAndTheNextRoundClearsEveryonesPoints()
        {
            _f.ToMainMenu();
            Practice(true);
            NetworkGamer rival;
            PlayerEntity other = AddRival(out rival);
            // We score 10 and the rival 20, so only the rival gets the winner emitters and camera.
            Hit(Me, rival);
            Hit(rival, Me);
            Hit(rival, Me);
            int mine = Emitters(G._player), theirs = Emitters(other);
            TimeUp();
            Assert.Equal(mine, Emitters(G._player));
            Assert.Equal(theirs + 2, Emitters(other));
            Assert.Same(other.CameraFront, G._gameScreen.Scene.ActiveCamera);

            NextRound();
            Assert.Equal(0, other.Points);
            Assert.Equal(0, other.Stats.Kills);
            Assert.Equal(0, G._player.Points);
        }

        [Fact]
        public void CrossingEachLevelRequirementLevelsUpWithItsGun()
        {
            _f.ToMainMenu();
            Practice(true);
            string[] guns = { "Quick Throw", "Fast Ball", "Bullseye", "Rapidfire" };
            try
            {
                for (int level = 1; level <= guns.Length; level++)
                {
                    // One point below each requirement, so the snowman point crosses it and each
                    // pass goes up exactly one level.
                    G._player.Stats.TotalPoints = PlayerEntity.LevelRequirement[level] - 1;
                    HitSnowman();
                    Assert.Equal(level, G._player.PlayerLevel);
                    Assert.Equal(guns[level - 1], G._player.Gun.Name);
                    Assert.Equal("Level Up!!", Message("_onScreenMessage"));
                    Assert.Equal("New Skill: " + guns[level - 1], Message("_onScreenMessage2"));
                }
            }
            finally
            {
                // Career points persist on the shared game, so they are reset after the loop.
                G._player.Stats.TotalPoints = 0;
            }
        }

        [Fact]
        public void InFullModeEachPowerUpWorksForEightSecondsThenEnds()
        {
            try
            {
                FullModeRound();
                PlayerEntity me = G._player;
                // Single means the player must own exactly one bubble, shown only while shielded.
                ShieldBubble bubble = me.Children.OfType<ShieldBubble>().Single();
                int puffs = Poofs();
                Touch(GameItemTypes.PowerUpSpeed);
                Touch(GameItemTypes.PowerUpAccuracy);
                Touch(GameItemTypes.PowerUpShield);
                Touch(GameItemTypes.PowerUpStealth);
                // Only the stealth pickup adds a smoke puff.
                Assert.Equal(puffs + 1, Poofs());
                Touch(GameItemTypes.PowerUpBounce);
                // Each power-up lasts eight seconds; frames spent on the later pickups wear the
                // earlier timers down, which the 6–8 s range allows for.
                foreach (TimeSpan timer in new[] { me.SpeedPowerUpTimer, me.AccuracyPowerUpTimer, me.ShieldPowerUpTimer, me.StealthPowerUpTimer, me.BouncePowerUpTimer })
                {
                    Assert.InRange(timer, TimeSpan.FromSeconds(6), TimeSpan.FromSeconds(8));
                }
                // Active values; after expiry the test expects 1.25 and 1.
                Assert.Equal(2.5f, me.SpeedMult);
                Assert.Equal(0.5f, me.AccuracyMult);
                Assert.True(bubble.Visible);
                Assert.False(me.Visible);
                // Three frames of trigger with bounce active must produce at least one ball with
                // Bounces set to 2.
                _f.Hold(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 1, 0));
                _f.Frames(3);
                _f.Hold(new GamePadState());
                Assert.Contains(G._gameScreen.Scene.Children.OfType<SnowBall>(), b => b.Bounces == 2);

                // 1 ms on every timer makes all power-ups end within the next two frames.
                me.SpeedPowerUpTimer = me.AccuracyPowerUpTimer = me.ShieldPowerUpTimer = me.StealthPowerUpTimer = me.BouncePowerUpTimer = TimeSpan.FromMilliseconds(1);
                _f.Frames(2);
                Assert.Equal(1.25f, me.SpeedMult);
                Assert.Equal(1f, me.AccuracyMult);
                Assert.False(bubble.Visible);
                Assert.True(me.Visible);
                Assert.False(me.HasBouncePowerUp);
                // Stealth ending adds the second puff.
                Assert.Equal(puffs + 2, Poofs());
            }
            finally
            {
                // Put back to the trial state the other tests start from.
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void InFullModeTheTeleportPowerUpSendsThePlayerToASpawn()
        {
            try
            {
                FullModeRound();
                Vector3 landed = Touch(GameItemTypes.PowerUpTeleport);
                // The returned position must match one of the spawn points exactly, and there must
                // be one PraxisWave in the environment.
                Assert.Contains(landed, G._spawnPoints);
                Assert.Single(G._environment.Children.OfType<PraxisWave>());
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void InTrialATouchedPowerUpShowsTheFullModeMessageAndStays()
        {
            _f.ToMainMenu();
            Practice(true);
            // Trial mode is on here, so touching the item only shows a message.
            Powerup item = G._environment._gameItems.Values.OfType<Powerup>().First();
            G._player.LocalPosition = item.WorldPosition;
            _f.Frames(3);
            Assert.Equal("Powerups available in full mode only", Message("_onScreenMessage"));
            // The item stays registered under its ID and no power-up is granted.
            Assert.Same(item, G._environment._gameItems[item.ID]);
            Assert.False(G._player.HasSpeedPowerUp || G._player.HasAccuracyPowerUp || G._player.HasShieldPowerUp || G._player.HasStealthPowerUp || G._player.HasBouncePowerUp);
        }
    }
}
