// A stand-in for the Xbox 360 pad input (GamePad and its state types) of XNA Framework 3.1; the pads
// report the current frame of InputText.
using System;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex
    {
        One = 0,
        Two = 1,
        Three = 2,
        Four = 3,
    }
}

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState
    {
        Released = 0,
        Pressed = 1,
    }

    /// <summary>
    /// XNA's Buttons also has the D-pad flags (DPadUp and its siblings) and BigButton; none are
    /// defined here, so D-pad presses exist only in GamePadDPad.
    /// </summary>
    [Flags]
    public enum Buttons
    {
        Start = 16,
        Back = 32,
        LeftStick = 64,
        RightStick = 128,
        LeftShoulder = 256,
        RightShoulder = 512,
        A = 4096,
        B = 8192,
        X = 16384,
        Y = 32768,
        RightTrigger = 4194304,
        LeftTrigger = 8388608,
    }

    public enum GamePadDeadZone
    {
        None = 0,
        IndependentAxes = 1,
        Circular = 2,
    }

    public enum GamePadType
    {
        Unknown = 0,
        GamePad = 1,
    }

    public struct GamePadCapabilities
    {
        public GamePadType GamePadType { get; internal set; }
    }

    public struct GamePadButtons
    {
        private Buttons buttons;

        public GamePadButtons(Buttons buttons)
        {
            this.buttons = buttons;
        }

        public ButtonState A { get { return state(Buttons.A); } }
        public ButtonState B { get { return state(Buttons.B); } }
        public ButtonState X { get { return state(Buttons.X); } }
        public ButtonState Y { get { return state(Buttons.Y); } }
        public ButtonState Start { get { return state(Buttons.Start); } }
        public ButtonState Back { get { return state(Buttons.Back); } }
        public ButtonState LeftShoulder { get { return state(Buttons.LeftShoulder); } }
        public ButtonState RightShoulder { get { return state(Buttons.RightShoulder); } }
        public ButtonState LeftStick { get { return state(Buttons.LeftStick); } }
        public ButtonState RightStick { get { return state(Buttons.RightStick); } }

        private ButtonState state(Buttons b)
        {
            return (buttons & b) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }
    }

    public struct GamePadDPad
    {
        public GamePadDPad(ButtonState upValue, ButtonState downValue, ButtonState leftValue, ButtonState rightValue)
        {
            Up = upValue;
            Down = downValue;
            Left = leftValue;
            Right = rightValue;
        }

        public ButtonState Up { get; private set; }
        public ButtonState Down { get; private set; }
        public ButtonState Left { get; private set; }
        public ButtonState Right { get; private set; }
    }

    public struct GamePadTriggers
    {
        public GamePadTriggers(float leftTrigger, float rightTrigger)
        {
            Left = leftTrigger;
            Right = rightTrigger;
        }

        public float Left { get; private set; }
        public float Right { get; private set; }
    }

    public struct GamePadThumbSticks
    {
        internal GamePadThumbSticks(Vector2 leftThumbstick, Vector2 rightThumbstick)
        {
            Left = leftThumbstick;
            Right = rightThumbstick;
        }

        public Vector2 Left { get; private set; }
        public Vector2 Right { get; private set; }
    }

    public struct GamePadState
    {
        public bool IsConnected { get; internal set; }
        public GamePadButtons Buttons { get; internal set; }
        public GamePadDPad DPad { get; internal set; }
        public GamePadThumbSticks ThumbSticks { get; internal set; }
        public GamePadTriggers Triggers { get; internal set; }
    }

    public static class GamePad
    {
        /// <summary>
        /// The XInput dead zones of the left and right stick, as fractions of full travel.
        /// </summary>
        private const float LeftDeadZone = 7849.0f / 32767.0f;
        private const float RightDeadZone = 8689.0f / 32767.0f;

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return GetState(playerIndex, GamePadDeadZone.IndependentAxes);
        }

        /// <summary>
        /// A pad that is not plugged in gives a default state with IsConnected false.
        /// </summary>
        public static GamePadState GetState(PlayerIndex playerIndex, GamePadDeadZone deadZoneMode)
        {
            GamePadState state = new GamePadState();
            // Pads are read from the current InputText frame rather than from hardware: every slot
            // below GYMNAST_XPADS reports IsConnected true, and any slot at or past it gives the
            // default, disconnected state.
            if ((int)playerIndex >= InputText.Pads.Length)
            {
                return state;
            }
            PadInput p = InputText.Pads[(int)playerIndex];
            state.IsConnected = true;
            state.Buttons = new GamePadButtons(p.Buttons);
            state.DPad = new GamePadDPad(p.DPad[0], p.DPad[1], p.DPad[2], p.DPad[3]);
            state.ThumbSticks = new GamePadThumbSticks(deadZone(p.Left, LeftDeadZone, deadZoneMode), deadZone(p.Right, RightDeadZone, deadZoneMode));
            state.Triggers = new GamePadTriggers(p.LeftTrigger, p.RightTrigger);
            return state;
        }

        public static GamePadCapabilities GetCapabilities(PlayerIndex playerIndex)
        {
            GamePadCapabilities caps = new GamePadCapabilities();
            // Only GamePadType is filled in; XNA's capabilities also report IsConnected and more,
            // which this struct does not carry.
            caps.GamePadType = (int)playerIndex < InputText.Pads.Length ? GamePadType.GamePad : GamePadType.Unknown;
            return caps;
        }

        /// <summary>
        /// Zeroes what lies inside the dead zone: each axis alone, or the whole stick by its length.
        /// </summary>
        private static Vector2 deadZone(Vector2 v, float zone, GamePadDeadZone mode)
        {
            if (mode == GamePadDeadZone.IndependentAxes)
            {
                return new Vector2(Math.Abs(v.X) < zone ? 0.0f : v.X, Math.Abs(v.Y) < zone ? 0.0f : v.Y);
            }
            if (mode == GamePadDeadZone.Circular && v.Length() < zone)
            {
                return Vector2.Zero;
            }
            return v;
        }
    }
}
