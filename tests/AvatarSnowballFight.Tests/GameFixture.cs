using System;
using System.IO;
using DRARAVAN.Games.AvatarSnowballFight;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarSnowballFight.Tests
{
    /// <summary>
    /// One game for the whole run (the game keeps static state), started as Program does and driven
    /// frame by frame through the pad stand-in of player one.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public GameFixture()
        {
            SaveDir = Path.Combine(Path.GetTempPath(), "asf-tests-" + Guid.NewGuid().ToString("N"));
            System.Environment.SetEnvironmentVariable("ASF_SAVE_DIR", SaveDir);
            DRARAVAN.Reflection.CommonAssembly.Initalize();
            DRARAVAN.Avatars.AvatarsAssembly.Initalize();
            Game = new AvatarSnowballFightGame();
            // One update a frame: a slow frame is not caught up with extra updates.
            Game.MaxElapsedTime = Game.TargetElapsedTime;
            Frames(5);
        }

        public AvatarSnowballFightGame Game { get; private set; }

        public string SaveDir { get; private set; }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Game.RunOneFrame();
            }
        }

        /// <summary>Holds the buttons down for one frame, then lets go for one.</summary>
        public void Press(params Buttons[] buttons)
        {
            Buttons held = 0;
            foreach (Buttons b in buttons)
            {
                held |= b;
            }
            Hold(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, held));
            Frames(1);
            Hold(new GamePadState());
            Frames(1);
        }

        /// <summary>Sets player one's pad from the next frame on.</summary>
        public void Hold(GamePadState state)
        {
            Game.InputManager.Controllers[0].SetState(state);
        }

        /// <summary>Leaves any game and dialog, and stands on the main menu with trial on.</summary>
        public void ToMainMenu()
        {
            Guide.SimulateTrialMode = true;
            Frames(3);
            while (Game.DialogManager.Title != null)
            {
                Press(Buttons.B);
            }
            if (Game.CurrentNetworkSession != null)
            {
                Game.EndCurrentGame();
            }
            Frames(1);
            while (Game._menuGroup.CurrentScreen != Game._startScreen)
            {
                // The ad screen is the group's last; its Back puts the start screen back on.
                if (Game._menuGroup.CurrentScreen == Game._adScreen)
                {
                    Press(Buttons.Back);
                }
                else
                {
                    Game._menuGroup.PopScreen();
                }
            }
            Press(Buttons.Start);
            Assert.Same(Game._mainMenu, Game._menuGroup.CurrentScreen);
        }

        public void Dispose()
        {
            Game.Dispose();
            if (Directory.Exists(SaveDir))
            {
                Directory.Delete(SaveDir, true);
            }
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
