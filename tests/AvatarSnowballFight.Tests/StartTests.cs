/*
 * Checks that the fixture's ToMainMenu ends on a main menu whose controls read exactly these five
 * entries.
 */
using DRARAVAN.Games.AvatarSnowballFight.Screens;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarSnowballFight.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        readonly GameFixture _f;

        public StartTests(GameFixture fixture)
        {
            _f = fixture;
        }

        [Fact]
        public void StartScreenLeadsToTheMainMenu()
        {
            _f.ToMainMenu();
            // The arrays are compared element by element, so a reordered menu fails as well.
            Assert.Equal(new[] { "Practice Mode", "Play Online", "Controls", "Purchase Now", "Top Players" },
                _f.Game._mainMenu.Controls.ConvertAll(c => c.Text).ToArray());
        }
    }
}
