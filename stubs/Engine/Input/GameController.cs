// Stand-in for the in-house engine's pad reader (DRARAVAN.Input): MonoGame's GamePad, and the keyboard for player one.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DRARAVAN.Input
{
    /// <summary>
    /// Holds this frame's and last frame's pad state. Player one's keyboard stands in for a pad:
    /// Enter Start, Escape Back, Space A, Backspace B, X, Y, arrows/WASD left stick and D-pad,
    /// I J K L right stick, Left Ctrl right trigger, Left Shift left-stick press, R right-stick press.
    /// </summary>
    public class GameController
    {
        GamePadState? _setState;

        public GameController(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex { get; private set; }
        public GamePadState CurrentState { get; private set; }
        public GamePadState LastState { get; private set; }

        /// <summary>Buttons down this frame that were up last frame.</summary>
        public GamePadButtons PressedButtons { get; private set; }

        public bool MenuUp
        {
            get { return Edge(CurrentState.DPad.Up, LastState.DPad.Up) || (CurrentState.ThumbSticks.Left.Y > 0.5f && LastState.ThumbSticks.Left.Y <= 0.5f); }
        }

        public bool MenuDown
        {
            get { return Edge(CurrentState.DPad.Down, LastState.DPad.Down) || (CurrentState.ThumbSticks.Left.Y < -0.5f && LastState.ThumbSticks.Left.Y >= -0.5f); }
        }

        /// <summary>Replaces the pad (and keyboard) with the given state from the next update on; null reads the devices again.</summary>
        public void SetState(GamePadState? state)
        {
            _setState = state;
        }

        public void Update()
        {
            LastState = CurrentState;
            CurrentState = _setState ?? Read();
            Buttons pressed = 0;
            foreach (Buttons button in new[] { Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.Start, Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.LeftStick, Buttons.RightStick, Buttons.BigButton })
            {
                if (CurrentState.IsButtonDown(button) && LastState.IsButtonUp(button))
                {
                    pressed |= button;
                }
            }
            PressedMask = pressed;
            PressedButtons = new GamePadButtons(pressed);
        }

        internal Buttons PressedMask { get; private set; }

        static bool Edge(ButtonState now, ButtonState last)
        {
            return now == ButtonState.Pressed && last == ButtonState.Released;
        }

        GamePadState Read()
        {
            GamePadState pad = GamePad.GetState(PlayerIndex);
            if (PlayerIndex != PlayerIndex.One)
            {
                return pad;
            }
            KeyboardState keys = Keyboard.GetState();
            Buttons buttons = 0;
            Keys[] keyOf = { Keys.Enter, Keys.Escape, Keys.Space, Keys.Back, Keys.X, Keys.Y, Keys.LeftShift, Keys.R };
            Buttons[] buttonOf = { Buttons.Start, Buttons.Back, Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.LeftStick, Buttons.RightStick };
            for (int i = 0; i < keyOf.Length; i++)
            {
                if (keys.IsKeyDown(keyOf[i]) || pad.IsButtonDown(buttonOf[i]))
                {
                    buttons |= buttonOf[i];
                }
            }
            Vector2 left = pad.ThumbSticks.Left + Axis(keys, Keys.D, Keys.A, Keys.W, Keys.S) + Axis(keys, Keys.Right, Keys.Left, Keys.Up, Keys.Down);
            Vector2 right = pad.ThumbSticks.Right + Axis(keys, Keys.L, Keys.J, Keys.I, Keys.K);
            if (keys.IsKeyDown(Keys.Up) || keys.IsKeyDown(Keys.W) || pad.DPad.Up == ButtonState.Pressed)
            {
                buttons |= Buttons.DPadUp;
            }
            if (keys.IsKeyDown(Keys.Down) || keys.IsKeyDown(Keys.S) || pad.DPad.Down == ButtonState.Pressed)
            {
                buttons |= Buttons.DPadDown;
            }
            if (keys.IsKeyDown(Keys.Left) || keys.IsKeyDown(Keys.A) || pad.DPad.Left == ButtonState.Pressed)
            {
                buttons |= Buttons.DPadLeft;
            }
            if (keys.IsKeyDown(Keys.Right) || keys.IsKeyDown(Keys.D) || pad.DPad.Right == ButtonState.Pressed)
            {
                buttons |= Buttons.DPadRight;
            }
            float trigger = keys.IsKeyDown(Keys.LeftControl) ? 1 : pad.Triggers.Right;
            return new GamePadState(Vector2.Clamp(left, -Vector2.One, Vector2.One), Vector2.Clamp(right, -Vector2.One, Vector2.One), pad.Triggers.Left, trigger, buttons);
        }

        static Vector2 Axis(KeyboardState keys, Keys right, Keys left, Keys up, Keys down)
        {
            return new Vector2((keys.IsKeyDown(right) ? 1 : 0) - (keys.IsKeyDown(left) ? 1 : 0), (keys.IsKeyDown(up) ? 1 : 0) - (keys.IsKeyDown(down) ? 1 : 0));
        }
    }
}
