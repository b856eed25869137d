/*
 * In-game heads-up display. During play it shows the score, the round timer, a crosshair in
 * third-person view, two timed message lines and a trial purchase prompt. Pressing a button can
 * swap this view for a score list. During the review between rounds it shows a countdown and one
 * of three panels: the player summary with a spinning preview of the next gun, the controls help,
 * or the score list. OnUpdate counts the message timers down. OnDraw turns ChooseGunMode on during
 * the last ten seconds of review, and OnUpdate turns it off once play resumes, which also switches
 * input on and off. Cached number strings and a reused StringBuilder keep per-frame text from
 * allocating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DRARAVAN.Input;
using DRARAVAN.Drawing.UI;
using DRARAVAN.Drawing.UI.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using DRARAVAN.Drawing;
using DRARAVAN;

namespace DRARAVAN.Games.AvatarSnowballFight.Screens
{
    public class InGameUI : Screen
    {
        /// <summary>
        /// Created in the constructor from the console font and placed at the top-left of the
        /// title-safe area. It is drawn before the sprite batch opens in OnDraw.
        /// </summary>
        private ConsoleControl console;

        private SpriteFont _UIFont;
        private SpriteFont _smallFont;
        private AvatarSnowballFightGame _game;

        /// <summary>
        /// When true during play, the score list replaces the whole normal HUD.
        /// </summary>
        public bool ShowScores = false;

        /// <summary>
        /// Time left on the purchase prompt. ShowBuyMessage sets it to five seconds, OnUpdate
        /// counts it down to zero, and the prompt is drawn while it is above zero.
        /// </summary>
        TimeSpan _showBuy = TimeSpan.Zero;

        /// <summary>
        /// Replaces any message already on the first line and restarts its five-second timer. The
        /// line is drawn one line spacing below the top of the safe area.
        /// </summary>
        public void ShowScreenMessage(string message)
        {
            _onScreenMessage = message;
            _onScreenMessageTime = TimeSpan.FromSeconds(5);
        }

        /// <summary>
        /// Same as ShowScreenMessage, but for the second line, which is drawn two line spacings
        /// below the top.
        /// </summary>
        public void ShowScreenMessage2(string message)
        {
            _onScreenMessage2 = message;
            _onScreenMessageTime2 = TimeSpan.FromSeconds(5);
        }

        public void ShowBuyMessage()
        {
            _showBuy = TimeSpan.FromSeconds(5);
        }

        TimeSpan _onScreenMessageTime = TimeSpan.Zero;
        string _onScreenMessage = "";

        TimeSpan _onScreenMessageTime2 = TimeSpan.Zero;
        string _onScreenMessage2 = "";

        private Texture2D _purchaseSign;
        private Texture2D _crossHair;

        /// <summary>
        /// Reused for HUD text each frame. It is cleared by setting Length to zero before each use.
        /// </summary>
        private StringBuilder _builder = new StringBuilder();
        /// <summary>
        /// Scratch list that DrawScoreList refills from _game._netPlayers and sorts on every call.
        /// </summary>
        private List<PlayerEntity> players = new List<PlayerEntity>();

        /// <summary>
        /// Preview of the gun for the next level. The constructor and OnPlayerInput set it up,
        /// OnUpdate spins it, and the summary shows its Name as the next skill.
        /// </summary>
        private Gun _selectedGun;
        /// <summary>
        /// Starts as true.
        /// </summary>
        public bool ChooseGunMode = true;

        /// <summary>
        /// Lookup tables filled by the static constructor: "0" to "999", and "00" to "59".
        /// </summary>
        static string[] _numberStrings;
        static string[] _numberStrings00;

        static Texture2D _controlsScreen;

        /// <summary>
        /// One shared instance that orders players by points, highest first.
        /// </summary>
        static IComparer<PlayerEntity> comparer = new CompareByScore();

        private class CompareByScore : IComparer<PlayerEntity>
        {
            /// <summary>
            /// The operands are swapped to sort in descending order. Example: with a at 5 points
            /// and b at 9, the result is positive, so b comes first.
            /// </summary>
            public int Compare(PlayerEntity a, PlayerEntity b)
            {
                return b.Points.CompareTo(a.Points);
            }
        }

        /// <summary>
        /// Values from 0 to 999 return the cached string without allocating. Negative values or
        /// values of 1000 and above fall back to int.ToString, for example 1500 becomes a new
        /// "1500".
        /// </summary>
        public static string ToString(int value)
        {
            if (value >= 0 &&
                value < _numberStrings.Length)
            {
                return _numberStrings[value];
            }

            return value.ToString();
        }

        /// <summary>
        /// Values from 0 to 59 return a cached two-digit string, such as 7 giving "07". Anything
        /// else is formatted on the spot, such as 75 giving "75" and -3 giving "-03".
        /// </summary>
        public static string ToString00(int value)
        {
            if (value >= 0 &&
                value < _numberStrings00.Length)
            {
                return _numberStrings00[value];
            }

            return value.ToString("00");
        }

        /// <summary>
        /// Runs once before the type is first used. It needs the game instance's content manager to
        /// load the controls image.
        /// </summary>
        static InGameUI()
        {
            _controlsScreen = AvatarSnowballFightGame.Instance.Content.Load<Texture2D>("Controls");

            // 1000 entries cover scores and player counts up to 999. 60 entries cover every value
            // of TimeSpan.Minutes and TimeSpan.Seconds.
            _numberStrings = new string[1000];
            _numberStrings00 = new string[60];

            for (int i = 0; i < _numberStrings.Length; i++)
            {
                _numberStrings[i] = i.ToString();
            }

            for (int i = 0; i < _numberStrings00.Length; i++)
            {
                _numberStrings00[i] = i.ToString("00");
            }
        }

        /// <summary>
        /// Back saves player data first and then ends the current game.
        /// </summary>
        protected override void OnPlayerInput(GameController controller, GameTime gameTime)
        {
            GamePadButtons buttons = controller.PressedButtons;

            if (buttons.Back == ButtonState.Pressed)
            {
                AvatarSnowballFightGame.Instance.SavePlayerData();
                AvatarSnowballFightGame.Instance.EndCurrentGame();
            }

            if (ChooseGunMode)
            {
                // In trial mode, pressing X or Y opens the marketplace for the controller that
                // pressed it.
                if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                {
                    if (controller.PressedButtons.Y == ButtonState.Pressed ||
                        controller.PressedButtons.X == ButtonState.Pressed)
                    {
                        _game.ShowMarketPlace(controller.PlayerIndex);
                    }
                }

                // Previews the gun of the next level; past the last level it wraps to gun 0.
                int level = _game._player.PlayerLevel + 1;

                if (level > PlayerEntity.MaxPlayerLevels)
                {
                    level = 0;
                }

                // Rebuilds the preview on every input call while choosing, so it follows the
                // current PlayerLevel.
                _selectedGun.SetupGun(level);
            }

            base.OnPlayerInput(controller, gameTime);
        }

        /// <summary>
        /// Counts the three display timers down and clamps them at zero, because OnDraw draws each
        /// one only while it is above zero. Example: 0.01 s left and a 0.016 s frame gives -0.006
        /// s, which is clamped to zero.
        /// </summary>
        protected override void OnUpdate(TASGame game, GameTime gameTime)
        {
            if (_onScreenMessageTime > TimeSpan.Zero)
            {
                _onScreenMessageTime -= gameTime.ElapsedGameTime;

                if (_onScreenMessageTime < TimeSpan.Zero)
                {
                    _onScreenMessageTime = TimeSpan.Zero;
                }
            }

            if (_onScreenMessageTime2 > TimeSpan.Zero)
            {
                _onScreenMessageTime2 -= gameTime.ElapsedGameTime;

                if (_onScreenMessageTime2 < TimeSpan.Zero)
                {
                    _onScreenMessageTime2 = TimeSpan.Zero;
                }
            }

            if (_showBuy > TimeSpan.Zero)
            {
                _showBuy -= gameTime.ElapsedGameTime;

                if (_showBuy < TimeSpan.Zero)
                {
                    _showBuy = TimeSpan.Zero;
                }
            }

            // AcceptInput follows ChooseGunMode, and choose mode ends as soon as the game enters
            // PlayingState.
            if (ChooseGunMode)
            {
                if (_game.CurrentGameState is PlayingState)
                {
                    ChooseGunMode = false;
                }
                else
                {
                    AcceptInput = true;

                    Quaternion rot = _selectedGun.LocalRotation;
                    // Spins the preview gun about the Y axis at 3 radians per second, for example
                    // 0.05 radians in a 1/60 s frame.
                    rot = Quaternion.CreateFromAxisAngle(Vector3.UnitY, (float)(gameTime.ElapsedGameTime.TotalSeconds * 3)) * rot;
                    // Normalizing each frame keeps rounding errors from building up across many
                    // multiplications and distorting the rotation.
                    rot.Normalize();
                    _selectedGun.LocalRotation = rot;
                }
            }
            else
            {
                AcceptInput = false;
            }

            base.OnUpdate(game, gameTime);
        }

        public InGameUI(AvatarSnowballFightGame game, SpriteFont uifont, SpriteFont consoleFont)
            : base(true, true)
        {
            this._game = game;
            Viewport viewport = _game.GraphicsDevice.Viewport;
            Rectangle titleSafeArea = viewport.TitleSafeArea;

            this._UIFont = uifont;

            this.console = new ConsoleControl(consoleFont);
            this.console.GrabConsole();

            console.Location = new Vector2(titleSafeArea.Left, titleSafeArea.Top);
            // The console is 30% of the back buffer's width and 25% of its height, for example 384
            // by 180 on a 1280 by 720 buffer.
            console.Size = new Vector2(_game.GraphicsDevice.PresentationParameters.BackBufferWidth * 0.30f, _game.GraphicsDevice.PresentationParameters.BackBufferHeight * 0.25f);

            _crossHair = game.Content.Load<Texture2D>("CrossHair");
            _purchaseSign = game.Content.Load<Texture2D>("PressYToPurchase");

            // Only a back buffer exactly 1080 high gets the 1080 font. Every other height, such as
            // 900, uses the 720 font.
            if (_game.GraphicsDevice.PresentationParameters.BackBufferHeight == 1080)
            {
                _smallFont = game.Content.Load<SpriteFont>(@"Fonts\1080\Font1");
            }
            else
            {
                _smallFont = game.Content.Load<SpriteFont>(@"Fonts\720\Font1");
            }

            _selectedGun = new Gun(null);
            _selectedGun.SetupGun(0);
            // The preview starts at level 0, tipped -90 degrees about the X axis.
            _selectedGun.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -(float)(Math.PI / 2.0));
        }

        /// <summary>
        /// Scales the controls image's width by viewport height over 1080, centers it horizontally
        /// and stretches it over the safe area's height. Example: a 720-high viewport gives a
        /// factor of about 0.667, so a 1200-wide image is drawn 800 wide.
        /// </summary>
        private void DrawControlsHelp(SpriteBatch spriteBatch, Viewport viewport)
        {
            Rectangle safeArea = viewport.TitleSafeArea;

            float adjustment = viewport.Height / 1080f;

            int width = (int)(_controlsScreen.Width * adjustment);

            spriteBatch.Draw(_controlsScreen, new Rectangle((viewport.Width - width) / 2, safeArea.Top, width, safeArea.Height), Color.White);
        }

        /// <summary>
        /// Builds matching label and value lists. The widest label sets the column where values
        /// start, and the height of the last label measured sets every row's height.
        /// </summary>
        private void DrawPlayerSummary(GraphicsDevice device,
            SpriteBatch spriteBatch,
            GameTime gameTime,
            Viewport viewport)
        {
            List<string> labels = new List<string>();
            List<string> values = new List<string>();

            int currentLevel = _game._player.PlayerLevel;
            int nextLevel = currentLevel + 1;

            labels.Add("Current Level: ");
            // The level is shown counting from one, so PlayerLevel 0 is shown as "1".
            values.Add(nextLevel.ToString());

            labels.Add("Total Points: ");
            values.Add(_game._player.Stats.TotalPoints.ToString());

            labels.Add("Current Skill: ");
            values.Add(_game._player.Gun.Name);

            float percent = 1;

            // The progress rows and bar appear only while a higher entry exists in
            // LevelRequirement. At the last level, percent stays at 1 and the bar is left out.
            if (currentLevel < PlayerEntity.LevelRequirement.Length - 1)
            {
                int nextLevelRequirement = PlayerEntity.LevelRequirement[currentLevel + 1];
                int currentLevelRequirement = PlayerEntity.LevelRequirement[currentLevel];

                int levelDif = nextLevelRequirement - currentLevelRequirement;

                int pointDif = nextLevelRequirement - _game._player.Stats.TotalPoints;

                // Fraction of the current level's span already earned. Example: requirements of
                // 100 and 250 with 190 total points give levelDif 150 and pointDif 60, so percent
                // = 1 - 60/150 = 0.6.
                percent = 1 - (float)pointDif / levelDif;

                string pointDifString = " " + pointDif;

                labels.Add("Point to Next Level: ");
                values.Add(pointDifString);

                labels.Add("Next Skill: ");
                values.Add(_selectedGun.Name);
            }

            Rectangle titleSafeArea = viewport.TitleSafeArea;

            float adjustment = viewport.Height / 1080f;

            Vector2 center = new Vector2(viewport.Width / 2, viewport.Height / 2);

            string title = "Player Stats";

            Vector2 titleSize = _UIFont.MeasureString(title);

            // Centers the title using its measured width scaled by the viewport height over 1080.
            DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, "Player Stats", new Vector2(center.X - (titleSize.X * adjustment / 2), titleSafeArea.Top), Color.Green, Color.Black, 2);

            float sectionX = 0;
            float sectionY = 0;

            for (int i = 0; i < labels.Count; i++)
            {
                Vector2 size = _UIFont.MeasureString(labels[i]);

                if (size.X > sectionX)
                {
                    sectionX = size.X;
                }

                sectionY = size.Y;
            }

            if (currentLevel < PlayerEntity.LevelRequirement.Length - 1)
            {
                // Row i is drawn at (i + 1) times the row height, so the fourth row, "Point to
                // Next Level", starts at 4 row heights. The bar sits at 4.1, just below that row's
                // top. It spans from the value column to the right edge of the safe area.
                int candyY = (int)(titleSafeArea.Top + (sectionY * 4.1f));
                int candyX = (int)(titleSafeArea.Left + sectionX);
                int candyWidth = titleSafeArea.Right - candyX;
                int candyHeight = _UIFont.LineSpacing;

                AvatarSnowballFightGame.Instance.DrawCandyCaneProgress(spriteBatch, new Rectangle(candyX, candyY, candyWidth, candyHeight), percent);
            }

            // The first row starts one row height down, leaving the top row for the title.
            float LineY = sectionY;

            for (int i = 0; i < labels.Count; i++)
            {
                DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, labels[i], new Vector2(titleSafeArea.Left, titleSafeArea.Top + LineY), Color.White, Color.Black, 2);

                DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, values[i], new Vector2(titleSafeArea.Left + sectionX, titleSafeArea.Top + LineY), Color.Red, Color.Black, 2);

                LineY += sectionY;
            }

            // In trial mode the purchase sign is scaled for the viewport, centered, and placed so
            // its bottom sits one line spacing above the bottom of the safe area.
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
            {
                int width = (int)(adjustment * _purchaseSign.Width);
                int height = (int)(adjustment * _purchaseSign.Height);

                spriteBatch.Draw(_purchaseSign, new Rectangle((viewport.Width - width) / 2, titleSafeArea.Bottom - (_UIFont.LineSpacing + height), width, height), Color.White);
            }
        }

        private void DrawScoreList(SpriteBatch spriteBatch, Viewport viewport)
        {
            Rectangle titleSafeArea = viewport.TitleSafeArea;

            int current = _game.CurrentNetworkSession.AllGamers.Count;
            int max = _game.CurrentNetworkSession.MaxGamers;

            _builder.Length = 0;
            _builder.Append("Players ").Append(ToString(current)).Append("/").Append(ToString(max));

            Vector2 size = _smallFont.MeasureString(_builder);
            // Draws "Players current/max" in the bottom-right corner of the safe area.
            DrawingTools.DrawOutlinedText(spriteBatch, _smallFont, _builder, new Vector2(titleSafeArea.Right - size.X, titleSafeArea.Bottom - size.Y), Color.White, Color.Black, 2);

            float[] offsets = new float[2];
            float sum = 0;

            // The name column is as wide as nineteen X characters plus a space, and the score
            // column as wide as "999 ". Both columns are centered as a pair: x = (viewport width -
            // sum) / 2.
            sum += offsets[0] = _smallFont.MeasureString("XXXXXXXXXXXXXXXXXXX ").X;
            sum += offsets[1] = _smallFont.MeasureString("999 ").X;

            float x = (viewport.Width - sum) / 2;

            float y = titleSafeArea.Top;

            DrawingTools.DrawOutlinedText(spriteBatch, _smallFont, "Player", new Vector2(x, y), Color.Orange, Color.Black, 2);
            DrawingTools.DrawOutlinedText(spriteBatch, _smallFont, "Score", new Vector2(x + offsets[0], y), Color.Orange, Color.Black, 2);

            y += _smallFont.LineSpacing;

            players.Clear();
            foreach (var p in _game._netPlayers)
            {
                this.players.Add(p.Value);
            }

            players.Sort(comparer);

            for (int i = 0; i < players.Count; i++)
            {
                PlayerEntity p = players[i];

                // Local gamers are drawn in red and remote gamers in white.
                DrawingTools.DrawOutlinedText(spriteBatch, _smallFont, p.PlayerName, new Vector2(x, y), p.Gamer.IsLocal ? Color.Red : Color.White, Color.Black, 2);
                DrawingTools.DrawOutlinedText(spriteBatch, _smallFont, ToString(p.Points), new Vector2(x + offsets[0], y), p.Gamer.IsLocal ? Color.Red : Color.White, Color.Black, 2);

                // The gamer picture is drawn one line spacing left of the name, only when both the
                // profile and the picture exist. It is 90% of the line spacing and pushed down by
                // the other 10%; with a 30-pixel spacing it is 27 pixels, offset by 3.
                if (p.Profile != null)
                {
                    float pictureSize = _smallFont.LineSpacing * 0.90f;
                    float offset = (_smallFont.LineSpacing - pictureSize);

                    if (p.GamerPicture != null)
                    {
                        spriteBatch.Draw(p.GamerPicture, new Rectangle((int)(x - _smallFont.LineSpacing), (int)(y + offset), (int)(pictureSize), (int)(pictureSize)), Color.White);
                    }
                }

                y += _smallFont.LineSpacing;
            }
        }

        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            // Drawn outside the sprite batch that opens just below.
            console.Draw(device, spriteBatch, gameTime, false);

            spriteBatch.Begin();

            var viewport = device.Viewport;
            var titleSafeArea = viewport.TitleSafeArea;
            Vector2 center = new Vector2(viewport.Width / 2, viewport.Height / 2);

            // Scale for sprites made for a 1080-high screen, for example about 0.667 on a 720-high
            // viewport.
            float multiplier = viewport.Height / 1080f;

            if (_game.CurrentGameState is PlayingState)
            {
                if (ShowScores)
                {
                    DrawScoreList(spriteBatch, viewport);
                }
                else
                {
                    if (_onScreenMessageTime > TimeSpan.Zero)
                    {
                        var size = _UIFont.MeasureString(_onScreenMessage);

                        DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, _onScreenMessage, new Vector2((center.X - size.X / 2), (titleSafeArea.Top + _UIFont.LineSpacing)), Color.Red, Color.Black, 2);
                    }

                    if (_onScreenMessageTime2 > TimeSpan.Zero)
                    {
                        var size = _UIFont.MeasureString(_onScreenMessage2);

                        DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, _onScreenMessage2, new Vector2((center.X - size.X / 2), (titleSafeArea.Top + _UIFont.LineSpacing * 2)), Color.Red, Color.Black, 2);
                    }

                    if (_showBuy > TimeSpan.Zero)
                    {
                        if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                        {
                            int width = (int)(multiplier * _purchaseSign.Width);
                            int height = (int)(multiplier * _purchaseSign.Height);
                            spriteBatch.Draw(_purchaseSign, new Rectangle((int)(center.X - width / 2), titleSafeArea.Bottom - (_UIFont.LineSpacing + height), width, height), Color.White);
                        }
                        else
                        {
                            _onScreenMessageTime = TimeSpan.Zero;
                        }
                    }

                    // The crosshair is a square one-fortieth of the viewport width, for example 32
                    // pixels on a 1280-wide screen, centered on the screen. It is drawn only while
                    // the active camera is the player's third-person camera.
                    int halfWidth = viewport.Width / 40;

                    if (_game._gameScreen.Scene.ActiveCamera == _game._player.Camera3rdPerson)
                    {
                        spriteBatch.Draw(_crossHair, new Rectangle((int)(center.X - halfWidth / 2), (int)(center.Y - halfWidth / 2), halfWidth, halfWidth), Color.Gray);
                    }

                    _builder.Length = 0;
                    _builder.Append("Score: ").Append(ToString(_game._player.Points));
                    var textSize = _UIFont.MeasureString(_builder);
                    DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, _builder, new Vector2(titleSafeArea.Right - textSize.X, titleSafeArea.Top), Color.White, Color.Black, 2);

                    if (_game._gameMode.IsTimed)
                    {
                        TimeSpan timeRemaining = _game._gameMode.TimeRemaining;

                        _builder.Length = 0;
                        // The time is shown as two-digit minutes and seconds, for example 125
                        // seconds becomes "02:05".
                        _builder.Append(ToString00(timeRemaining.Minutes)).Append(":").Append(ToString00(timeRemaining.Seconds));

                        textSize = _UIFont.MeasureString(_builder);

                        float offsetX = titleSafeArea.Left + (titleSafeArea.Width / 2) - (textSize.X) / 2;

                        DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, _builder, new Vector2(offsetX, titleSafeArea.Top), Color.White, Color.Black, 2);
                    }
                }
            }
            if (_game.CurrentGameState is ReviewState)
            {
                ReviewState state = (ReviewState)_game.CurrentGameState;

                // Truncates the seconds left in the review, for example 9.7 becomes 9. This value
                // drives both the countdown text and ChooseGunMode.
                int seconds = (int)(state.reviewTime.TotalSeconds);

                // ChooseGunMode is reset on every review frame and turned on only in the last ten
                // seconds, so the panel switches to the player summary as the round nears.
                ChooseGunMode = false;

                if (seconds < 10)
                {
                    ChooseGunMode = true;
                }

                _builder.Length = 0;
                _builder.Append("Next Round In: ").Append(ToString(seconds));

                var textSize = _UIFont.MeasureString(_builder);
                DrawingTools.DrawOutlinedText(spriteBatch, _UIFont, _builder, new Vector2(titleSafeArea.Left, titleSafeArea.Bottom - textSize.Y), Color.White, Color.Black, 2);

                if (ChooseGunMode)
                {
                    DrawPlayerSummary(device, spriteBatch, gameTime, viewport);
                }
                else if (AvatarSnowballFightGame.Instance.PracticeMode)
                {
                    DrawControlsHelp(spriteBatch, viewport);
                }
                else
                {
                    DrawScoreList(spriteBatch, viewport);
                }
            }

            spriteBatch.End();

            base.OnDraw(device, spriteBatch, gameTime);
        }
    }
}
