// A stand-in for the keyboard and mouse input of XNA Framework 3.1; they report the current frame of
// InputText.
using System;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// Only this subset of XNA's Keys is defined, so InputText rejects any other key name as an
    /// unknown token.
    /// </summary>
    public enum Keys
    {
        Back = 8,
        Enter = 13,
        Escape = 27,
        Space = 32,
        Left = 37,
        Up = 38,
        Right = 39,
        Down = 40,
        D0 = 48, D1 = 49, D2 = 50, D3 = 51, D4 = 52, D5 = 53, D6 = 54, D7 = 55, D8 = 56, D9 = 57,
        A = 65, B = 66, C = 67, D = 68, E = 69, F = 70, G = 71, H = 72, I = 73, J = 74, K = 75, L = 76, M = 77,
        N = 78, O = 79, P = 80, Q = 81, R = 82, S = 83, T = 84, U = 85, V = 86, W = 87, X = 88, Y = 89, Z = 90,
        F1 = 112,
        OemMinus = 189,
        OemPeriod = 190,
    }

    public struct KeyboardState
    {
        private Keys[] keys;

        internal KeyboardState(Keys[] keys)
        {
            this.keys = keys;
        }

        public bool IsKeyDown(Keys key)
        {
            return keys != null && Array.IndexOf(keys, key) >= 0;
        }

        public bool IsKeyUp(Keys key)
        {
            return !IsKeyDown(key);
        }

        public Keys[] GetPressedKeys()
        {
            return keys == null ? new Keys[0] : (Keys[])keys.Clone();
        }
    }

    public static class Keyboard
    {
        public static KeyboardState GetState()
        {
            return new KeyboardState(InputText.KeysDown.ToArray());
        }

        public static KeyboardState GetState(PlayerIndex playerIndex)
        {
            return GetState();
        }
    }

    public struct MouseState
    {
        public int X { get; internal set; }
        public int Y { get; internal set; }
        public ButtonState LeftButton { get; internal set; }
    }

    public static class Mouse
    {
        public static MouseState GetState()
        {
            MouseState state = new MouseState();
            state.X = (int)InputText.MousePosition.X;
            state.Y = (int)InputText.MousePosition.Y;
            state.LeftButton = InputText.Click ? ButtonState.Pressed : ButtonState.Released;
            return state;
        }
    }
}
