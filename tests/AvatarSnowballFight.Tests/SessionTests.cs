/*
 * Checks how the game opens, joins, hosts and leaves network sessions, and how messages from
 * simulated peers drive a round. It uses the fixture's pad input and frame stepping together with
 * the session's test hooks, which register available sessions, add or remove remote gamers and
 * send messages as them. Tests share one game through the "Game" collection, so each starts at the
 * main menu and restores trial mode, fixed time step and the available-session list in finally
 * blocks. PlayOnline and RemoteJoinsRound set up the online path, and Practice leaves a practice
 * session in its review.
 */
using System;
using System.Linq;
using DRARAVAN.Games.AvatarSnowballFight;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using DRARAVAN.Games.AvatarSnowballFight.Network.Messages;
using DRARAVAN.Games.AvatarSnowballFight.GameModes;
using DRARAVAN.Avatars;
using DRARAVAN.Games.AvatarSnowballFight.Actions;
using Xunit;

namespace AvatarSnowballFight.Tests
{
    [Collection("Game")]
    public class SessionTests
    {
        readonly GameFixture _f;

        public SessionTests(GameFixture fixture)
        {
            _f = fixture;
        }

        AvatarSnowballFightGame G
        {
            get { return _f.Game; }
        }

        [Fact]
        public void PracticeHostsReviewsThenPlaysThroughMessages()
        {
            _f.ToMainMenu();
            // Index 0 is Practice Mode, which runs on a SystemLink session that we host.
            G._mainMenu.SelectedIndex = 0;
            _f.Press(Buttons.A);
            _f.Frames(1);
            NetworkSession session = G.CurrentNetworkSession;
            Assert.NotNull(session);
            Assert.Equal(NetworkSessionType.SystemLink, session.SessionType);
            Assert.True(session.IsHost);
            Assert.Same(G._gameGroup, G.ScreenManager.CurrentScreen);
            ReviewState review = Assert.IsType<ReviewState>(G.CurrentGameState);
            // A 10 ms review ends within the following three frames.
            review.reviewTime = TimeSpan.FromSeconds(0.01);
            _f.Frames(3);
            Assert.IsType<PlayingState>(G.CurrentGameState);
            Assert.True(G._player.IsActive);
            _f.Frames(40);
            DummyAvatar dummy = G._environment._gameItems.Values.OfType<DummyAvatar>().First();
            int points = G._player.Points;
            _f.Hold(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 1, 0));
            _f.Frames(1);
            _f.Hold(new GamePadState());
            SnowBall ball = Assert.Single(G._gameScreen.Scene.Children.OfType<SnowBall>());
            // The snowman is put where the ball will be a tenth of a second later, on the ground.
            Vector3 ahead = ball.LocalPosition + ball.SnowballPhysics.LocalVelocity * 0.1f;
            dummy.LocalPosition = new Vector3(ahead.X, 0, ahead.Z);
            int id = dummy.ID, down = G._player.Stats.TargetsDown;
            // Allows up to 15 frames for the ball to reach the snowman and remove it by ID.
            for (int i = 0; i < 15 && G._environment._gameItems.ContainsKey(id); i++)
            {
                _f.Frames(1);
            }
            Assert.False(G._environment._gameItems.ContainsKey(id));
            Assert.True(dummy.Consumed);
            // A particle emitter must be left at the hit point, within 0.01 in X plus Z.
            Assert.Contains(G._environment.Children, e => e is DRARAVAN.Drawing.Particles.ParticleEmitter && Math.Abs(e.WorldPosition.X - ahead.X) + Math.Abs(e.WorldPosition.Z - ahead.Z) < 0.01f);
            Assert.Equal(down + 1, G._player.Stats.TargetsDown);
            Assert.Equal(points + 1, G._player.Points);
            // Two more frames detach the consumed snowman and place a replacement, so the count is
            // back to TotalDummies.
            _f.Frames(2);
            Assert.Null(dummy.Parent);
            Assert.Equal(AvatarSnowballFightGame.TotalDummies, G._environment._gameItems.Values.OfType<DummyAvatar>().Count());
        }

        /// <summary>Main menu, trial off, Play Online chosen with the pad.</summary>
        void PlayOnline(params bool[] registered)
        {
            _f.ToMainMenu();
            // Registers one session per flag, named Host0, Host1 and so on. In these tests true
            // marks a session that cannot be joined and false one that can.
            NetworkSession.ClearAvailableSessions();
            for (int i = 0; i < registered.Length; i++)
            {
                NetworkSession.RegisterAvailableSession(NetworkSessionType.PlayerMatch, "Host" + i, registered[i]);
            }
            G._mainMenu.SelectedIndex = 0;
            // Moving down from Practice selects Play Online.
            _f.Press(Buttons.DPadDown);
            // Trial is on again once chosen: a main menu that sees the full game drops Purchase for good.
            Guide.SimulateTrialMode = false;
            try
            {
                // A is held for exactly one frame instead of using Press, so the choice is handled
                // while trial is off and trial goes back on right after.
                _f.Hold(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A));
                _f.Frames(1);
            }
            finally
            {
                _f.Hold(new GamePadState());
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void OnlineWithoutOnlinePrivilegesWarnsAndStartsNoSession()
        {
            _f.ToMainMenu();
            GamerPrivileges privileges = Gamer.SignedInGamers[PlayerIndex.One].Privileges;
            // Trial goes back on as soon as the game has handled the choice, before the menu updates.
            EventHandler<DRARAVAN.Drawing.UI.SelectedControlArgs> trialAgain = delegate { Guide.SimulateTrialMode = true; };
            G._mainMenu.MenuItemSelected += trialAgain;
            // The signed-in gamer is not allowed online sessions; this is restored in finally.
            privileges.AllowOnlineSessions = false;
            try
            {
                G._mainMenu.SelectedIndex = 1;
                Guide.SimulateTrialMode = false;
                _f.Press(Buttons.A);
                _f.Frames(2);
            }
            finally
            {
                G._mainMenu.MenuItemSelected -= trialAgain;
                privileges.AllowOnlineSessions = true;
                Guide.SimulateTrialMode = true;
            }
            // The choice ends in a warning dialog, no session, and the main menu still showing.
            Assert.Equal("Xbox LIVE Gold Account Required", G.DialogManager.Title);
            Assert.Null(G.CurrentNetworkSession);
            Assert.Same(G._mainMenu, G._menuGroup.CurrentScreen);
        }

        [Fact]
        public void OnlineWithNoSessionHosts()
        {
            // With no sessions registered, the search finds nothing and the game hosts a
            // PlayerMatch.
            PlayOnline();
            _f.Frames(2);
            Assert.True(G.CurrentNetworkSession.IsHost);
            Assert.Equal(NetworkSessionType.PlayerMatch, G.CurrentNetworkSession.SessionType);
            Assert.Same(G._gameGroup, G.ScreenManager.CurrentScreen);
        }

        [Fact]
        public void OnlineJoinsAFoundSessionAndFollowsItsHost()
        {
            PlayOnline(false);
            _f.Frames(2);
            NetworkSession session = G.CurrentNetworkSession;
            Assert.False(session.IsHost);
            // The found session's host is the first remote gamer and carries its registered name.
            NetworkGamer host = session.RemoteGamers[0];
            Assert.Equal("Host0", host.Gamertag);
            ReviewState review = Assert.IsType<ReviewState>(G.CurrentGameState);
            // A joiner does not end the review on its own clock: even with zero time left it stays
            // in ReviewState until the host says otherwise.
            review.reviewTime = TimeSpan.Zero;
            _f.Frames(2);
            Assert.IsType<ReviewState>(G.CurrentGameState);
            // The host's machine, in its round with 42 s left, sends its state.
            session.SendAsRemoteGamer(host, delegate
            {
                // Inside the send callback the game is briefly put into the host's playing state
                // so GameStateMessage captures it, then the review is put back; the received
                // message is therefore the only thing that can move it on.
                G.CurrentGameState = new PlayingState(G);
                G._gameMode.TimeRemaining = TimeSpan.FromSeconds(42);
                GameStateMessage.Send(session.LocalGamers[0], G);
                G.CurrentGameState = review;
            });
            _f.Frames(1);
            Assert.IsType<PlayingState>(G.CurrentGameState);
            // The range allows for a frame of countdown after the state arrives.
            Assert.InRange(G._gameMode.TimeRemaining.TotalSeconds, 41.9, 42);
            NetworkSession.ClearAvailableSessions();
        }

        [Fact]
        public void OnlineFailedJoinsTryEachThenHost()
        {
            try
            {
                PlayOnline(true, true);
                // An update a try: still on the second session one update after hosting could have begun.
                _f.Frames(3);
                // No session yet, and still on the join screen.
                Assert.Null(G.CurrentNetworkSession);
                Assert.Same(G._joinScreen, G._menuGroup.CurrentScreen);
                _f.Frames(1);
            }
            finally
            {
                // Cleared in finally so the failing sessions don't reach later tests; one more
                // frame has already let the game host.
                NetworkSession.ClearAvailableSessions();
            }
            Assert.True(G.CurrentNetworkSession.IsHost);
        }

        [Fact]
        public void BackOnTheJoinScreenCancelsToTheMenu()
        {
            // The join ends two updates after A: one update a frame, with no catch-up, so B lands in between.
            G.IsFixedTimeStep = false;
            try
            {
                PlayOnline(false);
                // The join is still pending when B is pressed.
                Assert.Same(G._joinScreen, G._menuGroup.CurrentScreen);
                // B while joining cancels the join.
                _f.Press(Buttons.B);
            }
            finally
            {
                G.IsFixedTimeStep = true;
                NetworkSession.ClearAvailableSessions();
            }
            Assert.Null(G.CurrentNetworkSession);
            Assert.Same(G._mainMenu, G._menuGroup.CurrentScreen);
        }

        [Fact]
        public void BackWhileHostingCancelsToTheMenu()
        {
            // Same timing as above: one update per frame lets B arrive before hosting completes.
            G.IsFixedTimeStep = false;
            try
            {
                PlayOnline();
                _f.Press(Buttons.B);
            }
            finally
            {
                G.IsFixedTimeStep = true;
            }
            Assert.Null(G.CurrentNetworkSession);
            Assert.Same(G._mainMenu, G._menuGroup.CurrentScreen);
        }

        /// <summary>Hosts an online round alone (with snowmen), then a remote gamer joins.</summary>
        NetworkGamer RemoteJoinsRound()
        {
            PlayOnline();
            _f.Frames(2);
            ((ReviewState)G.CurrentGameState).reviewTime = TimeSpan.Zero;
            // Unlike a joiner, a host ends its review on its own clock when no time is left.
            _f.Frames(2);
            Assert.IsType<PlayingState>(G.CurrentGameState);
            // Snowmen are present while the host plays alone.
            Assert.NotEmpty(G._environment._gameItems.Values.OfType<DummyAvatar>());
            NetworkGamer remote = G.CurrentNetworkSession.AddRemoteGamer("Remote");
            _f.Frames(1);
            return remote;
        }

        [Fact]
        public void RemoteGamerJoinsGetsOurStateAndLeaves()
        {
            NetworkGamer remote = RemoteJoinsRound();
            PlayerEntity them = G._netPlayers[remote];
            Assert.Contains(them, G._gameScreen.Scene.Children);
            // Paint colors follow join order: the host gets the first and the remote gamer the
            // second.
            Assert.Equal(G._paintColors[0], G._player.PaintColor);
            Assert.Equal(G._paintColors[1], them.PaintColor);
            _f.Frames(10);
            // Within 10 frames of a remote gamer joining, all snowmen are removed.
            Assert.Empty(G._environment._gameItems.Values.OfType<DummyAvatar>());
            var got = DRARAVAN.Net.Message.ReceivedBy(remote);
            // The newcomer must have been sent our avatar description bytes, our score and the
            // high score.
            Assert.Contains(got, m => m is AvatarDescriptionMessage && ((AvatarDescriptionMessage)m).AvatarDescriptionData.SequenceEqual(G._player.Description.Description));
            Assert.Contains(got, m => m is ScoreMessage);
            Assert.Contains(got, m => m is HighScoreMessage);

            // Once they leave, their entity is gone from the scene and the full set of
            // TotalDummies snowmen is back.
            G.CurrentNetworkSession.RemoveRemoteGamer(remote);
            _f.Frames(1);
            Assert.DoesNotContain(them, G._gameScreen.Scene.Children);
            Assert.Equal(AvatarSnowballFightGame.TotalDummies, G._environment._gameItems.Values.OfType<DummyAvatar>().Count());
        }

        [Fact]
        public void RemoteGamerMovesThrowsAndHitsUs()
        {
            NetworkGamer remote = RemoteJoinsRound();
            NetworkSession session = G.CurrentNetworkSession;
            PlayerEntity them = G._netPlayers[remote];
            PlayerEntity theirs = new PlayerEntity(G._avatarAnimations);
            // A separate entity placed one unit off spawn point 1 carries the position; after one
            // frame the remote gamer's entity must be within 0.1 of it.
            theirs.LocalPosition = G._spawnPoints[1] + Vector3.One;
            session.SendAsRemoteGamer(remote, delegate { PlayerUpdateMessage.Send(session.LocalGamers[0], theirs, G.InputManager.Controllers[1]); });
            _f.Frames(1);
            Assert.InRange(Vector3.Distance(theirs.LocalPosition, them.LocalPosition), 0, 0.1f);

            int balls = G._gameScreen.Scene.Children.OfType<SnowBall>().Count();
            // The shoot message must add exactly two balls to the scene.
            session.SendAsRemoteGamer(remote, delegate { ShootMessage.Send(session.LocalGamers[0], 7, 2, G._player.LocalPosition); });
            _f.Frames(1);
            Assert.Equal(balls + 2, G._gameScreen.Scene.Children.OfType<SnowBall>().Count());

            DRARAVAN.Net.Message.ReceivedBy(remote);
            // The nudge takes the player off any spawn point, so the final check shows that a
            // respawn really moved them.
            G._player.LocalPosition += new Vector3(0.3f, 0, 0.3f);
            // The remote gamer reports that it hit us.
            session.SendAsRemoteGamer(remote, delegate { PlayerHitMessage.Send(session.LocalGamers[0], session.LocalGamers[0]); });
            _f.Frames(3);
            Assert.False(G._player.IsActive);
            Assert.Contains(G._player.ActionQueue, a => a is TeleportAction);
            AnimationID[] deaths = { AnimationID.Stunned, AnimationID.KO, AnimationID.Facepalm, AnimationID.Dead };
            // We must tell the remote gamer which knock-down animation plays; any of these four is
            // accepted.
            Assert.Contains(DRARAVAN.Net.Message.ReceivedBy(remote), m => m is PlayAnimationMessage && deaths.Contains(((PlayAnimationMessage)m).AnimID));
            Assert.Equal(DeathMatchGameMode.PointsPerKill, them.Points);
            // Waits up to 600 frames for reactivation, then one more so the teleport has placed us
            // on a spawn point.
            int frames = 0;
            while (!G._player.IsActive && frames++ < 600)
            {
                _f.Frames(1);
            }
            _f.Frames(1);
            Assert.True(G._player.IsActive);
            Assert.Contains(G._player.LocalPosition, G._spawnPoints);
        }

        /// <summary>Main menu, Practice Mode chosen with the pad, in its review.</summary>
        NetworkSession Practice()
        {
            _f.ToMainMenu();
            G._mainMenu.SelectedIndex = 0;
            _f.Press(Buttons.A);
            _f.Frames(1);
            Assert.Same(G._gameGroup, G.ScreenManager.CurrentScreen);
            return G.CurrentNetworkSession;
        }

        [Fact]
        public void AcceptedInviteEndsTheGameAndJoinsTheInvitedSession()
        {
            NetworkSession practice = Practice();
            // Registering creates the session to accept; clearing the list leaves the invite as
            // the only route to it.
            AvailableNetworkSession invited = NetworkSession.RegisterAvailableSession(NetworkSessionType.PlayerMatch, "Inviter", false);
            NetworkSession.ClearAvailableSessions();
            // Trial is off for the accept and the frames that follow, and restored in finally.
            Guide.SimulateTrialMode = false;
            try
            {
                NetworkSession.AcceptInvite(Gamer.SignedInGamers[PlayerIndex.One], invited);
                _f.Frames(3);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
            // Accepting the invite disposes the practice session and joins the inviter's session
            // as a non-host, with practice mode off.
            Assert.True(practice.IsDisposed);
            NetworkSession session = G.CurrentNetworkSession;
            Assert.False(session.IsHost);
            Assert.Equal("Inviter", session.RemoteGamers[0].Gamertag);
            Assert.False(G.PracticeMode);
            Assert.Same(G._gameGroup, G.ScreenManager.CurrentScreen);
            Assert.Same(G._mainMenu, G._menuGroup.CurrentScreen);
        }

        [Fact]
        public void EndedSessionSavesAndReturnsToTheMenu()
        {
            NetworkSession session = Practice();
            string save = System.IO.Path.Combine(DRARAVAN.SaveManager.FolderOf(Gamer.SignedInGamers[PlayerIndex.One]), "savegame.sav");
            // Deleting the save first means its presence afterwards shows that ending the session
            // wrote it.
            System.IO.File.Delete(save);
            // Ending the session as if the host ended it must save, drop the session and return to
            // the main menu within one frame.
            session.EndSession(NetworkSessionEndReason.HostEndedSession);
            _f.Frames(1);
            Assert.True(System.IO.File.Exists(save));
            Assert.Null(G.CurrentNetworkSession);
            Assert.Same(G._menuGroup, G.ScreenManager.CurrentScreen);
            Assert.Same(G._mainMenu, G._menuGroup.CurrentScreen);
        }
    }
}
