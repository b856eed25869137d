/*
 * Drives a practice round through simulated gamepad input and checks what the world does with it:
 * speeds, jumping, turning, aiming, throwing, bursts, respawning, shadows, the accuracy indicator
 * and the menu camera. Every world test begins with StartPractice and then holds pad states and
 * steps frames through the fixture. Move times motion against the trial clock rather than counting
 * frames. The Game collection keeps these tests from running in parallel with others that use the
 * fixture.
 */
using System;
using System.Linq;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.Animation;
using DRARAVAN.Drawing.Particles;
using DRARAVAN.Games.AvatarSnowballFight;
using DRARAVAN.Avatars;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarSnowballFight.Tests
{
    [Collection("Game")]
    public class WorldTests
    {
        readonly GameFixture _f;

        public WorldTests(GameFixture fixture)
        {
            _f = fixture;
        }

        AvatarSnowballFightGame Game { get { return _f.Game; } }
        /// <summary>
        /// The game screen's scene, where players, snowballs and bursts appear as children.
        /// </summary>
        Scene Scene { get { return Game._gameScreen.Scene; } }

        /// <summary>Practice Mode from the main menu, on to the playing state; returns the local player.</summary>
        PlayerEntity StartPractice()
        {
            _f.ToMainMenu();
            // StartTests shows index 0 is Practice Mode.
            while (Game._mainMenu.SelectedIndex != 0)
                _f.Press(Buttons.DPadUp);
            _f.Press(Buttons.A);
            // Zeroing reviewTime lets the round move on to PlayingState, which the next RunUntil
            // waits for.
            RunUntil(() => Game.CurrentGameState is ReviewState, 60);
            ((ReviewState)Game.CurrentGameState).reviewTime = TimeSpan.Zero;
            RunUntil(() => Game.CurrentGameState is PlayingState, 60);
            // Tests get the player only after forty frames of play.
            _f.Frames(40);
            return Game._player;
        }

        /// <summary>Game time in the round so far (counted in trial, which ToMainMenu switches on).</summary>
        double Clock { get { return Game._player.Stats.TimeInTrial.TotalSeconds; } }

        /// <summary>
        /// Steps one frame at a time until done holds or maxFrames run out, then asserts done, so a
        /// condition that never comes true fails instead of hanging. With maxFrames 60 and done
        /// never true, done is called 61 times.
        /// </summary>
        void RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !done(); i++)
                _f.Frames(1);
            Assert.True(done());
        }

        /// <summary>
        /// Builds the pad state with a left trigger of 0, so trigger feeds the right trigger;
        /// Hold(0, 0) centres both sticks and releases everything.
        /// </summary>
        void Hold(float lx, float ly, float rx = 0, float ry = 0, float trigger = 0, Buttons buttons = 0)
        {
            _f.Hold(new GamePadState(new Vector2(lx, ly), new Vector2(rx, ry), 0, trigger, buttons));
        }

        /// <summary>Holds the stick for a second; returns the speed moved at and the velocity in the player's frame.</summary>
        Tuple<float, Vector3> Move(PlayerEntity p, float x, float y, Buttons buttons = 0)
        {
            // Two frames let the input take effect before the start point and clock are read.
            Hold(x, y, 0, 0, 0, buttons);
            _f.Frames(2);
            Vector3 start = p.WorldPosition;
            double time = Clock;
            _f.Frames(60);
            // Speed is distance over elapsed trial time, e.g. 3 units in 0.5 s gives 6. The
            // velocity is read while the stick is still held.
            Tuple<float, Vector3> result = Tuple.Create(Vector3.Distance(start, p.WorldPosition) / (float)(Clock - time), p.PlayerPhysics.LocalVelocity);
            // Releasing and stepping two frames means the next Move starts with the stick centred.
            Hold(0, 0);
            _f.Frames(2);
            return result;
        }

        /// <summary>
        /// Distance on the ground plane only, so a shadow on the floor can be matched to a caster
        /// above it.
        /// </summary>
        static float Flat(Vector3 a, Vector3 b)
        {
            return new Vector2(a.X - b.X, a.Z - b.Z).Length();
        }

        [Fact]
        public void PlayerStandsOnTheFloorAndTheStickRunsWalksStrafesAndSprints()
        {
            PlayerEntity p = StartPractice();
            // Room to run whichever way the spawn faces.
            p.LocalPosition = Vector3.Zero;
            // Standing still is checked first, so later distances show only the stick's effect.
            _f.Frames(2);
            Vector3 stood = p.WorldPosition;
            _f.Frames(60);
            Assert.True(Vector3.Distance(stood, p.WorldPosition) < 0.01f);
            Assert.Equal(Vector3.Zero, p.PlayerPhysics.WorldVelocity);

            // The four moves run one after another, each starting where the last stopped.
            Tuple<float, Vector3> run = Move(p, 0, 1);
            Tuple<float, Vector3> walk = Move(p, 0, 0.5f);
            Tuple<float, Vector3> strafe = Move(p, 0.5f, 0);
            Tuple<float, Vector3> sprint = Move(p, 0, 1, Buttons.LeftStick);
            // Forward is the player's -Z, strafing its +X; each moves as far as its speed says.
            foreach (Tuple<float, Vector3> m in new[] { run, walk, sprint })
            {
                // LocalVelocity is in the player's own frame, so forward reads as negative Z
                // whichever way the spawn faces.
                Assert.True(m.Item2.Z < 0 && Math.Abs(m.Item2.X) < 0.01f);
            }
            // Strafing may drift forward or back by at most a quarter of its sideways speed.
            Assert.True(strafe.Item2.X > 0 && Math.Abs(strafe.Item2.Z) < strafe.Item2.X / 4);
            foreach (Tuple<float, Vector3> m in new[] { run, walk, strafe, sprint })
            {
                // Measured speed within 5% of the velocity's length, e.g. 3.8 to 4.2 for length 4,
                // shows the reported velocity is the one that moved the player.
                Assert.InRange(m.Item1, m.Item2.Length() * 0.95f, m.Item2.Length() * 1.05f);
            }
            Assert.True(sprint.Item1 > run.Item1 && run.Item1 > walk.Item1 && walk.Item1 > 0);
            Assert.True(Math.Abs(p.WorldPosition.Y - stood.Y) < 0.1f);
            Assert.False(p.IsMoving);
        }

        [Fact]
        public void PlayerJumpsOnlyFromTheGroundTurnsAndAims()
        {
            PlayerEntity p = StartPractice();
            float floor = p.WorldPosition.Y;
            // The lift is immediate: upward speed and height are both above the start right after
            // the press.
            _f.Press(Buttons.A);
            Assert.True(p.PlayerPhysics.WorldVelocity.Y > 0 && p.WorldPosition.Y > floor);
            _f.Frames(10);
            float up = p.PlayerPhysics.WorldVelocity.Y;
            // A second press in the air adds no lift, so upward speed keeps falling.
            _f.Press(Buttons.A);
            Assert.True(p.PlayerPhysics.WorldVelocity.Y < up);
            // After 120 frames the player is back within 0.15 of the floor and at rest.
            _f.Frames(120);
            Assert.True(Math.Abs(p.WorldPosition.Y - floor) < 0.15f);
            Assert.Equal(Vector3.Zero, p.PlayerPhysics.WorldVelocity);

            // Full right stick turns right at 180 degrees a second.
            Vector3 forward = p.LocalToWorld.Forward;
            double time = Clock;
            Hold(0, 0, 1, 0);
            _f.Frames(20);
            // Rotating about Down by a positive angle turns forward toward +X, the right; pi times
            // elapsed seconds is 180 degrees a second, e.g. 1/3 s gives 60 degrees.
            forward = Vector3.Transform(forward, Matrix.CreateFromAxisAngle(Vector3.Down, (float)(Math.PI * (Clock - time))));
            // A dot above 0.999 allows about 2.6 degrees of error.
            Assert.True(Vector3.Dot(Vector3.Normalize(p.LocalToWorld.Forward), forward) > 0.999f);

            // Pushing the stick up raises the aim, up to the limit.
            float pitch = p.torsoPitch;
            float aimed = Vector3.Normalize(p.LookingAt - p.Camera3rdPerson.WorldPosition).Y;
            Hold(0, 0, 0, 1);
            _f.Frames(15);
            Assert.True(p.torsoPitch > pitch && Vector3.Normalize(p.LookingAt - p.Camera3rdPerson.WorldPosition).Y > aimed);
            // Sixty more frames pin torsoPitch at exactly 1, its upper bound.
            _f.Frames(60);
            Assert.Equal(1f, p.torsoPitch);
            Hold(0, 0);
        }

        [Fact]
        public void BackShowsScoresRightStickTheFrontCameraAndInvertYFlipsTheAim()
        {
            PlayerEntity p = StartPractice();
            // Back and a right-stick click held together; one frame later both take effect, and
            // releasing undoes both within a frame.
            Hold(0, 0, 0, 0, 0, Buttons.Back | Buttons.RightStick);
            _f.Frames(1);
            Assert.True(Game._gameUI.ShowScores);
            Assert.Same(p.CameraFront, Scene.ActiveCamera);
            Hold(0, 0);
            _f.Frames(1);
            Assert.False(Game._gameUI.ShowScores);
            Assert.NotSame(p.CameraFront, Scene.ActiveCamera);
            // The same push raises the aim, then, once Invert Y Axis is chosen, lowers it.
            foreach (float way in new[] { 1f, -1f })
            {
                // Resetting pitch to 0.5 each pass leaves room both ways, so a change above 0.1 in
                // the sign of way can show.
                p.torsoPitch = 0.5f;
                Hold(0, 0, 0, 1);
                _f.Frames(10);
                Hold(0, 0);
                Assert.True((p.torsoPitch - 0.5f) * way > 0.1f);
                // The two Choose calls on the in-game menu run after both passes, so the Invert Y
                // choice is made twice.
                _f.Press(Buttons.Start);
                MenuTests.Choose(_f, 4, Game._inGameMenu);
                MenuTests.Choose(_f, 1, Game._inGameMenu);
            }
        }

        [Fact]
        public void TriggerThrowsAtTheGunsSpeedRateAndSpread()
        {
            PlayerEntity p = StartPractice();
            Gun gun = p.Gun;
            int fired = p.Stats.ShotsFired;
            Vector3[] directions = new Vector3[3];
            for (int i = 0; i < directions.Length; i++)
            {
                Vector3 target = p.LookingAt;
                Hold(0, 0, 0, 0, 1);
                _f.Frames(1);
                // The newest snowball is the last SnowBall child.
                SnowBall ball = Scene.Children.OfType<SnowBall>().Last();
                Assert.InRange(ball.SnowballPhysics.WorldVelocity.Length(), gun.ProjectileSpeed - 0.5f, gun.ProjectileSpeed + 0.5f);
                directions[i] = Vector3.Normalize(ball.SnowballPhysics.WorldVelocity);
                // Min clamps rounding above 1 that would make Acos return NaN; the angle may reach
                // 1.5 times the gun's accuracy plus 0.02 radians.
                float off = (float)Math.Acos(Math.Min(1, Vector3.Dot(directions[i], Vector3.Normalize(target - ball.WorldPosition))));
                Assert.True(off <= gun.Accuracy.Radians * 1.5f + 0.02f);
                // Held or pressed again within the fire rate, the trigger throws nothing more.
                _f.Frames(5);
                Hold(0, 0);
                _f.Frames(2);
                Hold(0, 0, 0, 0, 1);
                _f.Frames(2);
                // Counting only one more shot shows the held and re-pulled trigger threw nothing
                // within the fire rate.
                Assert.Equal(fired + i + 1, p.Stats.ShotsFired);
                Hold(0, 0);
                // With 1+5+2+2 frames already past, this wait puts the next pull FireRate·60+2
                // frames after the last, taking 60 frames a second; e.g. 0.5 s waits 22 here, next
                // throw at frame 32.
                _f.Frames((int)(gun.FireRate.TotalSeconds * 60) - 8);
            }
            // Consecutive directions differ, so each throw gets its own spread.
            Assert.NotEqual(directions[0], directions[1]);
            Assert.NotEqual(directions[1], directions[2]);
        }

        [Fact]
        public void BallMeetingTheFloorBurstsAndGoesAndSoDoesTheBurst()
        {
            PlayerEntity p = StartPractice();
            // With pitch 0 the ball reaches the floor within the 30 frames allowed below.
            p.torsoPitch = 0;
            _f.Frames(2);
            Hold(0, 0, 0, 0, 1);
            _f.Frames(1);
            Hold(0, 0);
            // Single also fails if any other snowball is in the scene.
            SnowBall ball = Scene.Children.OfType<SnowBall>().Single();
            // The ball losing its parent marks its removal from the scene.
            RunUntil(() => ball.Parent == null, 30);
            ParticleEmitter[] bursts = Scene.Children.OfType<ParticleEmitter>().ToArray();
            Assert.Equal(2, bursts.Length);
            // Both bursts sit within 0.05 of height zero.
            Assert.All(bursts, b => Assert.True(Math.Abs(b.WorldPosition.Y) < 0.05f));
            _f.Frames(120);
            Assert.Empty(Scene.Children.OfType<ParticleEmitter>());
        }

        [Fact]
        public void PlayerFallingBelowTheFloorIsPutBackAtASpawnPoint()
        {
            PlayerEntity p = StartPractice();
            // A point at (1000, 0, 1000), far from the spawn points.
            p.LocalPosition = new Vector3(1000, 0, 1000);
            // Contains compares exactly, so this waits up to 150 frames for a position equal to a
            // spawn point.
            RunUntil(() => Game._spawnPoints.Contains(p.LocalPosition), 150);
            _f.Frames(30);
            // Thirty frames on, the player is still near a spawn point with zero velocity, so the
            // fall speed was cleared too.
            Assert.Contains(Game._spawnPoints, s => Vector3.Distance(s, p.LocalPosition) < 0.1f);
            Assert.Equal(Vector3.Zero, p.PlayerPhysics.WorldVelocity);
        }

        [Fact]
        public void ShadowsFollowPlayersAndItems()
        {
            PlayerEntity p = StartPractice();
            // Moving first checks that shadows keep up with motion.
            Move(p, 0, 1);
            // Casters are every player and every active item.
            Entity[] casters = Scene.Children.Where(e => e is PlayerEntity || (e is GameItemEntity && ((GameItemEntity)e).IsActive)).ToArray();
            ShadowEntity[] shadows = Game._environment._shadows.Where(s => s.Visible).ToArray();
            // Each caster needs a visible shadow within 0.01 of it on the ground and no higher
            // than 0.2 above it.
            Assert.All(casters, c => Assert.Contains(shadows, s => Flat(s.WorldPosition, c.WorldPosition) < 0.01f && s.WorldPosition.Y < c.WorldPosition.Y + 0.2f));
        }

        [Fact]
        public void AccuracyIndicatorTurnsTowardTheNearestSnowman()
        {
            PlayerEntity p = StartPractice();
            // The indicator is the player's child drawn with the second power-up model.
            ModelEntity indicator = p.Children.OfType<ModelEntity>().Single(m => m.Model == Game._powerUpModels[1]);
            // A snowman active for over two seconds is picked.
            DummyAvatar dummy = Game._environment._gameItems.Values.OfType<DummyAvatar>().First(d => d.IsActive && d.LifeTime > TimeSpan.FromSeconds(2));
            // The offset gives the snowman a clear horizontal bearing from the player.
            p.LocalPosition = dummy.WorldPosition + new Vector3(1.5f, 0, 1);
            // Checked once standing and once while turning at full right stick, so the indicator
            // must follow the turn.
            foreach (float turn in new[] { 0f, 1f })
            {
                Hold(0, 0, turn, 0);
                _f.Frames(20);
                Vector3 toward = dummy.WorldPosition - p.WorldPosition;
                // The indicator points along its local Left; dropping Y compares bearings only,
                // with a dot above 0.99 allowing about 8 degrees.
                Vector3 pointing = Vector3.TransformNormal(Vector3.Left, indicator.LocalToWorld);
                Assert.True(Vector3.Dot(Vector3.Normalize(new Vector3(pointing.X, 0, pointing.Z)), Vector3.Normalize(new Vector3(toward.X, 0, toward.Z))) > 0.99f,
                    "toward " + toward + ", pointing " + pointing + ", at " + p.WorldPosition);
            }
            Hold(0, 0);
            // A snowman right underfoot gives no direction: the round goes on.
            p.LocalPosition = dummy.WorldPosition;
            _f.Frames(2);
            Assert.IsType<PlayingState>(Game.CurrentGameState);
        }

        [Fact]
        public void MenuCameraMovesAlongTheCameraPath()
        {
            _f.ToMainMenu();
            Camera camera = Game._menuBack.Scene.ActiveCamera;
            // Keyframes of the CameraPath1 model's Take 001 clip, read from its SkinningData tag.
            AvatarKeyFrame[] path = ((SkinningData)Game.Content.Load<Model>("CameraPath1").Tag).AnimationClips["Take 001"].Keyframes.ToArray();
            // The largest step between consecutive keyframes, under the same scaling used below,
            // bounds how far any point on the path can be from some keyframe.
            float gap = path.Zip(path.Skip(1)).Max(k => Vector3.Distance(k.First.Transform.Translation, k.Second.Transform.Translation)) * 0.003048f;
            Vector3 last = camera.WorldPosition;
            for (int i = 0; i < 40; i++)
            {
                _f.Frames(1);
                Vector3 at = camera.WorldPosition;
                // Every frame a step, near the path scaled to the scene.
                Assert.True(Vector3.Distance(last, at) > 0.001f);
                // Keyframes are scaled by the same factor as gap before comparing.
                Assert.Contains(path, k => Vector3.Distance(k.Transform.Translation * 0.003048f, at) < gap);
                last = at;
            }
        }
    }
}
