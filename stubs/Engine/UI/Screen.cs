// Stand-in for the in-house engine's screen base (DRARAVAN.Drawing.UI): update, draw and input of one screen on a stack.
using System;
using DRARAVAN.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing.UI
{
    /// <summary>
    /// A screen on a ScreenGroup. A popup lets the screens below it draw and update; a screen that
    /// passes input lets the screens below it take input too. Only the top screen takes input first.
    /// </summary>
    public class Screen
    {
        public Screen(bool isPopup, bool passesInput)
        {
            IsPopup = isPopup;
            PassesInput = passesInput;
            BackgroundColor = isPopup ? (Color?)null : Color.Black * 0.6f;
        }

        public bool IsPopup { get; private set; }
        public bool PassesInput { get; private set; }
        public PlayerIndex SelectedPlayer { get; set; }
        public bool AcceptInput { get; set; } = true;
        public Color? BackgroundColor { get; set; }

        /// <summary>The group this screen is on, or null.</summary>
        public ScreenGroup Group { get; internal set; }

        public event EventHandler<UpdateEventArgs> Updating;
        public event EventHandler<ControllerInputEventArgs> ProcessingPlayerInput;
        public event EventHandler<DrawEventArgs> BeforeDraw;
        public event EventHandler DeActivated;

        public virtual void Update(TASGame game, GameTime gameTime)
        {
            OnUpdate(game, gameTime);
            if (Updating != null)
            {
                Updating(this, new UpdateEventArgs(gameTime));
            }
        }

        /// <summary>Takes input; returns whether the screens below may take it too.</summary>
        public virtual bool HandleInput(InputManager input, GameTime gameTime)
        {
            OnInput(input, gameTime);
            if (AcceptInput)
            {
                GameController controller = input.Controllers[(int)SelectedPlayer];
                OnPlayerInput(controller, gameTime);
                if (ProcessingPlayerInput != null)
                {
                    ProcessingPlayerInput(this, new ControllerInputEventArgs(controller, gameTime));
                }
            }
            return PassesInput;
        }

        public virtual void Draw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (BackgroundColor.HasValue)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(TASGame.Instance.DummyTexture, device.Viewport.Bounds, BackgroundColor.Value);
                spriteBatch.End();
            }
            if (BeforeDraw != null)
            {
                BeforeDraw(this, new DrawEventArgs(device));
            }
            OnDraw(device, spriteBatch, gameTime);
        }

        internal void RaiseDeActivated()
        {
            if (DeActivated != null)
            {
                DeActivated(this, EventArgs.Empty);
            }
        }

        /// <summary>Takes this screen off its group.</summary>
        public void Close()
        {
            if (Group != null && Group.CurrentScreen == this)
            {
                Group.PopScreen();
            }
        }

        protected virtual void OnUpdate(TASGame game, GameTime gameTime)
        {
        }

        protected virtual void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
        }

        protected virtual void OnInput(InputManager inputManager, GameTime gameTime)
        {
        }

        protected virtual void OnPlayerInput(GameController controller, GameTime gameTime)
        {
        }
    }
}
