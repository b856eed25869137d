/*
 * Drives the game's menus with simulated pad presses through the shared GameFixture and checks the
 * current screen of each screen group, the dialog title and what was printed to the console.
 * Choose always resets the menu's selection to the top before walking down, so a test's choices do
 * not depend on where an earlier press left the selection. StartPractice and Printed are also
 * reused by ProfileTests, and StartPractice goes back to the main menu itself before choosing.
 * Trial mode is the state these tests expect, and a test that turns Guide.SimulateTrialMode off
 * turns it back on in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using DRARAVAN.Games.AvatarSnowballFight;
using DRARAVAN.Games.AvatarSnowballFight.Network.Messages;
using DRARAVAN.Net;
using DRARAVAN.Drawing.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace AvatarSnowballFight.Tests
{
    [Collection("Game")]
    public class MenuTests
    {
        readonly GameFixture _f;

        public MenuTests(GameFixture fixture)
        {
            _f = fixture;
        }

        /// <summary>Moves the menu's selection from the top down to that item and presses A.</summary>
        internal static void Choose(GameFixture f, int index, MenuScreen menu = null)
        {
            (menu ?? f.Game._mainMenu).SelectedIndex = 0;
            // Each DPadDown moves one item down from 0, so the index must be below the menu's item
            // count; the MenuScreen shown wraps past the last item, so index 6 on a five-item menu
            // would end on item 1.
            for (int i = 0; i < index; i++)
            {
                f.Press(Buttons.DPadDown);
            }
            f.Press(Buttons.A);
        }

        void Choose(int index, MenuScreen menu = null)
        {
            Choose(_f, index, menu);
        }

        /// <summary>Starts a practice round from the main menu (a SystemLink session hosted here).</summary>
        internal static void StartPractice(GameFixture f)
        {
            // Returning to the main menu first makes item 0 of that menu the practice entry,
            // whatever screen the previous test left.
            f.ToMainMenu();
            Choose(f, 0);
            // Five frames pass before the session is checked, so it need not exist right after the
            // press; the assert fails the calling test when no session was made.
            f.Frames(5);
            Assert.NotNull(f.Game.CurrentNetworkSession);
        }

        /// <summary>Runs the action and returns what the game console printed meanwhile.</summary>
        internal static string Printed(Action action)
        {
            // Console.Out is put back in finally even when the action throws, so a failing
            // assertion inside does not leave later output captured.
            TextWriter old = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(old);
            }
            return output.ToString();
        }

        [Fact]
        public void TrialGreysPlayOnlineAndTopPlayers()
        {
            _f.ToMainMenu();
            // The colours are read after one more frame; items 1 and 4 are grey, the same two that
            // the trial test below expects to answer with the Full Version Required dialog.
            _f.Frames(1);
            Assert.Equal(new[] { Color.White, Color.Gray, Color.White, Color.White, Color.Gray },
                _f.Game._mainMenu.Controls.ConvertAll(c => c.Color).ToArray());
        }

        [Fact]
        public void ControlsOpensAndBackOrBReturns()
        {
            _f.ToMainMenu();
            // Both buttons are tried in turn, reopening Controls (item 2) each time, so after a
            // return by Back the main menu must still take the next choice.
            foreach (Buttons back in new[] { Buttons.Back, Buttons.B })
            {
                Choose(2);
                Assert.Same(_f.Game._controlsScreen, _f.Game._menuGroup.CurrentScreen);
                _f.Press(back);
                Assert.Same(_f.Game._mainMenu, _f.Game._menuGroup.CurrentScreen);
            }
        }

        [Fact]
        public void TrialWarnsOnOnlineAndTopPlayersAndPurchaseOpensTheMarketplace()
        {
            _f.ToMainMenu();
            foreach (int item in new[] { 1, 4 })
            {
                // Items 1 and 4 must raise the trial dialog instead of opening their screens; B
                // closes it so the next Choose reaches the menu again.
                Choose(item);
                Assert.Equal("Full Version Required", _f.Game.DialogManager.Title);
                _f.Press(Buttons.B);
            }
            // Purchase is seen only through console output; with trial mode still on the main menu
            // stays current and item 3 keeps its Purchase Now text.
            Assert.Contains("Marketplace", Printed(() => Choose(3)));
            Assert.Same(_f.Game._mainMenu, _f.Game._menuGroup.CurrentScreen);
            Assert.Equal("Purchase Now", _f.Game._mainMenu.Controls[3].Text);
        }

        [Fact]
        public void BackWalksStartUpsellAdAndAdBackReturnsToStart()
        {
            _f.ToMainMenu();
            // The chain checked: B from the main menu to the start screen, Back to the upsell, Y
            // there opens the marketplace, Back to the ad, and Back from the ad to the start
            // screen.
            _f.Press(Buttons.B);
            Assert.Same(_f.Game._startScreen, _f.Game._menuGroup.CurrentScreen);
            _f.Press(Buttons.Back);
            Assert.Same(_f.Game._upSellScreen, _f.Game._menuGroup.CurrentScreen);
            Assert.Contains("Marketplace", Printed(() => _f.Press(Buttons.Y)));
            _f.Press(Buttons.Back);
            Assert.Same(_f.Game._adScreen, _f.Game._menuGroup.CurrentScreen);
            _f.Press(Buttons.Back);
            Assert.Same(_f.Game._startScreen, _f.Game._menuGroup.CurrentScreen);
        }

        [Fact]
        public void UpsellPassesOnInTheFullVersion()
        {
            _f.ToMainMenu();
            _f.Press(Buttons.B);
            // What Start records on a full version; pressing it would drop Purchase from the menu for good.
            _f.Game._startInTrial = false;
            // Trial is off only around the Back press; finally turns it back on so later tests
            // still run in trial.
            Guide.SimulateTrialMode = false;
            try
            {
                _f.Press(Buttons.Back);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
            // In the full version Back skips the upsell and lands straight on the ad screen.
            Assert.Same(_f.Game._adScreen, _f.Game._menuGroup.CurrentScreen);
        }

        [Fact]
        public void InGameControlsSendANeutralStick()
        {
            StartPractice(_f);
            // The remote gamer gives the round a peer whose received messages the test can read
            // afterwards.
            NetworkGamer remote = _f.Game.CurrentNetworkSession.AddRemoteGamer("Remote");
            ((ReviewState)_f.Game.CurrentGameState).reviewTime = TimeSpan.Zero;
            // The cast above needs the round to still be in review, and a zero reviewTime lets it
            // move into play; Start then opens the in-game menu.
            _f.Press(Buttons.Start);
            Choose(2, _f.Game._inGameMenu);
            Assert.Same(_f.Game._controlsScreenInGame, _f.Game._gameUIGRoup.CurrentScreen);
            // Left stick fully up for three frames while the in-game controls screen is shown,
            // then released.
            _f.Hold(new GamePadState(new Vector2(0, 1), Vector2.Zero, 0, 0, 0));
            _f.Frames(3);
            _f.Hold(new GamePadState());
            // A peer's copy of us is played here by the remote gamer's own entity.
            PlayerEntity copy = _f.Game._netPlayers[remote];
            // The last update the peer received is applied to the entity that stands for us there;
            // IsMoving false means the stick sent during those frames was neutral.
            Message.ReceivedBy(remote).OfType<PlayerUpdateMessage>().Last().Apply(copy);
            Assert.False(copy.IsMoving);
        }

        [Fact]
        public void InGameMenuItemsDoWhatTheySay()
        {
            StartPractice(_f);
            _f.Press(Buttons.Start);
            Assert.True(_f.Game.InGameMenuActive);
            // Item 1 resumes play and closes the in-game menu.
            Choose(1, _f.Game._inGameMenu);
            Assert.False(_f.Game.InGameMenuActive);

            _f.Press(Buttons.Start);
            Choose(2, _f.Game._inGameMenu);
            Assert.Same(_f.Game._controlsScreenInGame, _f.Game._gameUIGRoup.CurrentScreen);
            // B from the in-game controls screen goes back to the in-game menu, which is still
            // active.
            _f.Press(Buttons.B);
            Assert.True(_f.Game.InGameMenuActive);

            // Item 3 only prints a message in this setup.
            Assert.Contains("no friends service", Printed(() => Choose(3, _f.Game._inGameMenu)));
            // After item 4 toggles invert Y once, the selection is still on item 4, so pressing A
            // again toggles it back, and the item text follows each toggle.
            Choose(4, _f.Game._inGameMenu);
            Assert.True(_f.Game._player.InvertYControls);
            Assert.Equal("Invert Y Axis(Inverted)", _f.Game._inGameMenu.Controls[4].Text);
            _f.Press(Buttons.A);
            Assert.Equal("Invert Y Axis(Regular)", _f.Game._inGameMenu.Controls[4].Text);

            // Item 5 leaves the round: the session is gone, the menu group is the screen manager's
            // top screen again and shows the main menu.
            Choose(5, _f.Game._inGameMenu);
            Assert.Null(_f.Game.CurrentNetworkSession);
            Assert.Same(_f.Game._mainMenu, _f.Game._menuGroup.CurrentScreen);
            Assert.Same(_f.Game._menuGroup, _f.Game.ScreenManager.CurrentScreen);
        }
    }
}
