// Stand-in for the in-house engine's screen stack (DRARAVAN.Drawing.UI): a stack of screens that is itself a screen.
using System.Collections.Generic;
using DRARAVAN.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing.UI
{
    /// <summary>
    /// Draws and updates its screens from the topmost that is not a popup upward; input goes to the
    /// top screen and on down while each screen passes it.
    /// </summary>
    public class ScreenGroup : Screen
    {
        readonly List<Screen> _screens = new List<Screen>();

        public ScreenGroup(bool isPopup)
            : base(isPopup, false)
        {
            BackgroundColor = null;
        }

        public Screen CurrentScreen
        {
            get { return _screens.Count == 0 ? null : _screens[_screens.Count - 1]; }
        }

        public void PushScreen(Screen screen)
        {
            if (screen.Group != null)
            {
                screen.Group.Remove(screen);
            }
            screen.Group = this;
            _screens.Add(screen);
        }

        public void PopScreen()
        {
            if (_screens.Count > 0)
            {
                Remove(CurrentScreen);
            }
        }

        public void Clear()
        {
            while (_screens.Count > 0)
            {
                PopScreen();
            }
        }

        void Remove(Screen screen)
        {
            _screens.Remove(screen);
            screen.Group = null;
            screen.RaiseDeActivated();
        }

        List<Screen> Visible()
        {
            int first = _screens.Count - 1;
            while (first > 0 && _screens[first].IsPopup)
            {
                first--;
            }
            return _screens.GetRange(System.Math.Max(first, 0), _screens.Count - System.Math.Max(first, 0));
        }

        public override void Update(TASGame game, GameTime gameTime)
        {
            foreach (Screen screen in Visible())
            {
                screen.Update(game, gameTime);
            }
            base.Update(game, gameTime);
        }

        public override bool HandleInput(InputManager input, GameTime gameTime)
        {
            for (int i = _screens.Count - 1; i >= 0; i--)
            {
                if (i < _screens.Count && !_screens[i].HandleInput(input, gameTime))
                {
                    return false;
                }
            }
            return true;
        }

        public override void Draw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            foreach (Screen screen in Visible())
            {
                screen.Draw(device, spriteBatch, gameTime);
            }
        }
    }
}
