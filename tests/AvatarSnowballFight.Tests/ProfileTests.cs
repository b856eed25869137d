/*
 * Checks what is tied to the signed-in profile: the sign-in box for guest or signed-out pads,
 * writing and loading savegame.sav in the gamer's folder under the fixture's SaveDir, the score
 * table shown by Top Players and merged from peers, and the in-round purchase paths. It reuses
 * MenuTests.Choose, StartPractice and Printed on the same fixture, while PressOn targets one pad's
 * controller directly instead of the fixture's Press. Where a test changes trial mode, pad One's
 * sign-in or inserts table rows, it undoes that in a finally block, because later tests build
 * paths from pad One's gamertag and expect trial mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.UI;
using DRARAVAN.Games.AvatarSnowballFight;
using DRARAVAN.Games.AvatarSnowballFight.Network.Messages;
using DRARAVAN.Games.AvatarSnowballFight.Screens;
using DRARAVAN.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace AvatarSnowballFight.Tests
{
    [Collection("Game")]
    public class ProfileTests
    {
        readonly GameFixture _f;

        public ProfileTests(GameFixture fixture)
        {
            _f = fixture;
        }

        void Choose(int index, MenuScreen menu = null)
        {
            MenuTests.Choose(_f, index, menu);
        }

        void PressOn(PlayerIndex pad, Buttons button)
        {
            // That pad's state is set for one frame, then a neutral state for one more, so the
            // button is released before the next step and each PressOn counts as its own press.
            GameController controller = _f.Game.InputManager.Controllers[(int)pad];
            controller.SetState(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, button));
            _f.Frames(1);
            controller.SetState(new GamePadState());
            _f.Frames(1);
        }

        /// <summary>Start on that pad offers the sign-in box, not the menu; taking it signs a profile in there and Start then opens the menu.</summary>
        void SignInInsteadOfMenu(PlayerIndex pad)
        {
            Assert.Same(_f.Game._menuGroup, _f.Game.ScreenManager.CurrentScreen);
            Assert.Same(_f.Game._startScreen, _f.Game._menuGroup.CurrentScreen);
            // Start on the pad shows the Sign In dialog and leaves the start screen current; A
            // takes the sign-in, and only the second Start opens the main menu, which records that
            // pad as its SelectedPlayer.
            PressOn(pad, Buttons.Start);
            Assert.Equal("Sign In", _f.Game.DialogManager.Title);
            Assert.Same(_f.Game._startScreen, _f.Game._menuGroup.CurrentScreen);
            PressOn(pad, Buttons.A);
            PressOn(pad, Buttons.Start);
            Assert.Same(_f.Game._mainMenu, _f.Game._menuGroup.CurrentScreen);
            Assert.Equal(pad, _f.Game._mainMenu.SelectedPlayer);
        }

        [Fact]
        public void AGuestOrSignedOutPadGetsTheSignInBoxInsteadOfTheMenu()
        {
            try
            {
                _f.ToMainMenu();
                // A guest on pad One must get the sign-in box just like a pad with nobody signed
                // in.
                SignedInGamer.SignIn(PlayerIndex.One, true);
                SignInInsteadOfMenu(PlayerIndex.One);
                MenuTests.StartPractice(_f);
                // Signing out in the middle of a round must end the session, after which Start
                // again brings the sign-in box.
                SignedInGamer.SignOut(PlayerIndex.One);
                Assert.Null(_f.Game.CurrentNetworkSession);
                SignInInsteadOfMenu(PlayerIndex.One);
            }
            finally
            {
                // Pad One is left with a non-guest profile even when an assert failed, since other
                // tests build the save path from its Gamertag.
                if (Gamer.SignedInGamers[PlayerIndex.One] == null || Gamer.SignedInGamers[PlayerIndex.One].IsGuest)
                {
                    SignedInGamer.SignIn(PlayerIndex.One, false);
                }
            }
        }

        [Fact]
        public void RoundEndAndExitToMenuSaveAndTheNextStartLoads()
        {
            MenuTests.StartPractice(_f);
            // The save file sits in a folder named after pad One's gamertag under the fixture's
            // SaveDir.
            string file = Path.Combine(_f.SaveDir, Gamer.SignedInGamers[PlayerIndex.One].Gamertag, "savegame.sav");
            ((ReviewState)_f.Game.CurrentGameState).reviewTime = TimeSpan.Zero;
            // With a zero review time, two frames carry the round from review into play.
            _f.Frames(2);
            Assert.IsType<PlayingState>(_f.Game.CurrentGameState);
            SnowballPlayerStats stats = _f.Game._player.Stats;
            // Points equal to the level-2 requirement, so the loaded profile must come back at
            // level 2 with a level-2 gun.
            stats.TotalPoints = PlayerEntity.LevelRequirement[2];
            // Any earlier save is removed, so the file existing below proves this round end wrote
            // it.
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            // Running out the clock ends the round: one frame later it is in review and the save
            // exists.
            _f.Game._gameMode.TimeRemaining = TimeSpan.Zero;
            _f.Frames(1);
            Assert.IsType<ReviewState>(_f.Game.CurrentGameState);
            Assert.True(File.Exists(file));

            // Deleted again, so the file existing after in-game item 5 proves leaving the round
            // writes it too.
            File.Delete(file);
            _f.Press(Buttons.Start);
            Choose(5, _f.Game._inGameMenu);
            Assert.Null(_f.Game.CurrentNetworkSession);
            Assert.True(File.Exists(file));

            // Going back to the main menu loads the save into a new stats object; equal points,
            // games played, level, gun and a table row show the values came from the file, not
            // from the old object.
            _f.ToMainMenu();
            PlayerEntity player = _f.Game._player;
            Assert.NotSame(stats, player.Stats);
            Assert.Equal(stats.TotalPoints, player.Stats.TotalPoints);
            Assert.Equal(stats.GamesPlayed, player.Stats.GamesPlayed);
            Assert.Equal(2, player.PlayerLevel);
            Assert.Equal(2, player.Gun.GunLevel);
            Assert.Equal("Fast Ball", player.Gun.Name);
            Assert.Contains(_f.Game.HighScores.Scores, s => s.GamerTag == stats.GamerTag && s.TotalPoints == stats.TotalPoints);
        }

        [Fact]
        public void TopPlayersInFullModeListsTheTableWithPointsAndBReturns()
        {
            _f.ToMainMenu();
            // Inserted at indexes 0 and 1, so they are rows 1 and 2 of the table, expected on
            // screen as 1. Best and 2. Next.
            SnowballPlayerStats[] top = { new SnowballPlayerStats { GamerTag = "Best", TotalPoints = 900002 }, new SnowballPlayerStats { GamerTag = "Next", TotalPoints = 900001 } };
            _f.Game.HighScores.Scores.InsertRange(0, top);
            List<Tuple<string, Vector2>> shown = new List<Tuple<string, Vector2>>();
            Action<string, Vector2> seen = (text, at) => shown.Add(Tuple.Create(text, at));
            // Top Players is item 4; the selection is set directly rather than walked to with
            // Choose.
            _f.Game._mainMenu.SelectedIndex = 4;
            // Trial is off only for the press, so the main menu never sees the purchase and keeps its item.
            Guide.SimulateTrialMode = false;
            try
            {
                _f.Hold(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A));
                _f.Frames(1);
                _f.Hold(new GamePadState());
                // TextDrawn is hooked only for the one frame after the release, so shown holds
                // just the text drawn in that frame.
                DrawingTools.TextDrawn += seen;
                _f.Frames(1);
            }
            finally
            {
                DrawingTools.TextDrawn -= seen;
                Guide.SimulateTrialMode = true;
                // The two inserted rows are taken off the front again so later tests see the table
                // as before.
                _f.Game.HighScores.Scores.RemoveRange(0, 2);
            }
            HighScoresScreen screen = Assert.IsType<HighScoresScreen>(_f.Game._menuGroup.CurrentScreen);
            Assert.Equal(PlayerIndex.One, screen.SelectedPlayer);
            // Numbered in the table's order, each with its points on its line.
            float[] lines = top.Select((row, i) => shown.Single(s => s.Item1 == (i + 1) + ". " + row.GamerTag).Item2.Y).ToArray();
            // lines holds the Y of each numbered entry, such as 1. Best; Single fails if an entry
            // is drawn twice or not at all, and each row's points, such as 900002, must be drawn
            // at the same Y as its entry.
            Assert.True(lines[0] < lines[1]);
            Assert.All(top, (row, i) => Assert.Contains(shown, s => s.Item1 == row.TotalPoints.ToString() && s.Item2.Y == lines[i]));
            _f.Press(Buttons.B);
            Assert.Same(_f.Game._mainMenu, _f.Game._menuGroup.CurrentScreen);
        }

        [Fact]
        public void AReceivedTableIsMergedInOrderOurOwnRowKeptAndOurEchoIgnored()
        {
            MenuTests.StartPractice(_f);
            NetworkSession session = _f.Game.CurrentNetworkSession;
            NetworkGamer remote = session.AddRemoteGamer("Remote");
            // Two frames pass with the remote gamer in the session before any table is sent.
            _f.Frames(2);
            ASFHighScoreManager table = new ASFHighScoreManager();
            table.Scores.Add(new SnowballPlayerStats { GamerTag = "Low", TotalPoints = 1, LastGameTime = DateTime.UtcNow });
            table.Scores.Add(new SnowballPlayerStats { GamerTag = "High", TotalPoints = 1000000, LastGameTime = DateTime.UtcNow });
            // The peer stamped its copy of us later than our own round start.
            table.Scores.Add(new SnowballPlayerStats { GamerTag = _f.Game._player.Stats.GamerTag, TotalPoints = 2000000, LastGameTime = DateTime.UtcNow.AddMinutes(1) });
            // This table arrives as if from the remote gamer, while the echo below goes out from
            // our own local gamer and must be ignored.
            session.SendAsRemoteGamer(remote, () => HighScoreMessage.Send(session.LocalGamers[0], table));
            ASFHighScoreManager echo = new ASFHighScoreManager();
            echo.Scores.Add(new SnowballPlayerStats { GamerTag = "Echo", TotalPoints = 5, LastGameTime = DateTime.UtcNow });
            HighScoreMessage.Send(session.LocalGamers[0], echo);
            // Two frames for both messages to be received and merged.
            _f.Frames(2);

            // Our own row, not the peer's copy of us, and the peer's rows, not our echo.
            string[] tags = _f.Game.HighScores.Scores.ConvertAll(s => s.GamerTag).ToArray();
            // Our own stats object itself is still in the table, so the peer's 2000000 row for our
            // tag, stamped a minute later, did not replace it.
            Assert.Contains(_f.Game._player.Stats, _f.Game.HighScores.Scores);
            Assert.DoesNotContain(_f.Game.HighScores.Scores, s => s.TotalPoints == 2000000);
            Assert.Contains("High", tags);
            Assert.Contains("Low", tags);
            Assert.DoesNotContain("Echo", tags);
        }

        [Fact]
        public void ASaveCutShortInItsTableLoadsNothing()
        {
            _f.ToMainMenu();
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            // A complete stats record, then the value 3 with nothing after it, so the file ends
            // where the table should continue.
            new SnowballPlayerStats { GamerTag = "Cut", TotalPoints = 4321 }.Save(writer);
            writer.Write(3);
            string folder = Path.Combine(_f.SaveDir, Gamer.SignedInGamers[PlayerIndex.One].Gamertag);
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "savegame.sav");
            File.WriteAllBytes(file, stream.ToArray());
            // The table object before loading; the same object must still be there after the
            // failed load.
            ASFHighScoreManager table = _f.Game.HighScores;
            _f.ToMainMenu();
            // The file is removed right after loading so later tests do not read it.
            File.Delete(file);
            // Even the complete stats record is not applied: a file cut short loads nothing at
            // all.
            Assert.NotEqual(4321, _f.Game._player.Stats.TotalPoints);
            Assert.Same(table, _f.Game.HighScores);
        }

        [Fact]
        public void NoPurchasePathInARoundLeavesTrial()
        {
            MenuTests.StartPractice(_f);
            string printed = MenuTests.Printed(() =>
            {
                // X during the round and the Purchase item of the in-game menu are the purchase
                // paths whose output is counted.
                _f.Press(Buttons.X);
                _f.Press(Buttons.Start);
                Choose(0, _f.Game._inGameMenu);
            });
            // Counts mentions: splitting on the word gives one more piece than there are matches,
            // so two mentions give three pieces.
            Assert.Equal(2, printed.Split("Marketplace").Length - 1);
            // With trial mode still on, the in-game menu stays open and item 0 keeps its Purchase
            // Now text.
            Assert.True(_f.Game.InGameMenuActive);
            Assert.Equal("Purchase Now", _f.Game._inGameMenu.Controls[0].Text);
        }
    }
}
