// A stand-in for the input devices of XNA Framework 3.1 (and the DirectInput pads read by the Soopah
// stand-in): standard input, one line per frame, is what the pads, keyboard and mouse hold.
// Environment: GYMNAST_XPADS = Xbox pads plugged in (0-4, default 4),
//              GYMNAST_DIPADS = DirectInput pads plugged in (default 0).
// A line "[N] token token ... [# comment]" holds for N frames (default 1); an empty line is one idle
// frame and a line holding only a comment is no frame. The mouse stays where the last mouse=x,y put it.
using System;
using System.Collections.Generic;
using System.Globalization;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Soopah")]

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// What one pad holds this frame. Raw buttons are used by DirectInput pads only.
    /// </summary>
    internal class PadInput
    {
        public Buttons Buttons;
        public ButtonState[] DPad = new ButtonState[4];
        public float LeftTrigger;
        public float RightTrigger;
        public Vector2 Left;
        public Vector2 Right;
        public Vector2 Third;
        public List<ButtonState> Raw = new List<ButtonState>(new ButtonState[32]);
    }

    /// <summary>
    /// Reads the frames from Console.In and keeps the current one.
    /// </summary>
    internal static class InputText
    {
        /// <summary>
        /// The count is capped at 4 because PlayerIndex, as in XNA, names only four pads.
        /// </summary>
        public static PadInput[] Pads = newPads(Math.Min(count("GYMNAST_XPADS", 4), 4));
        public static PadInput[] DiPads = newPads(count("GYMNAST_DIPADS", 0));
        public static List<Keys> KeysDown = new List<Keys>();
        public static Vector2 MousePosition;
        public static bool Click;
        public static bool Show;

        private static int repeat;

        private static int count(string variable, int fallback)
        {
            int n;
            return int.TryParse(Environment.GetEnvironmentVariable(variable), out n) && n >= 0 ? n : fallback;
        }

        private static PadInput[] newPads(int n)
        {
            PadInput[] pads = new PadInput[n];
            for (int i = 0; i < n; i++)
            {
                pads[i] = new PadInput();
            }
            return pads;
        }

        /// <summary>
        /// Moves to the next frame; false when the input has ended.
        /// </summary>
        public static bool nextFrame()
        {
            while (repeat == 0)
            {
                string line = Console.In.ReadLine();
                int n;
                if (line == null)
                {
                    return false;
                }
                int hash = line.IndexOf('#');
                if (hash >= 0 && line.Substring(0, hash).Trim().Length == 0)
                {
                    continue;
                }
                string[] tokens = (hash >= 0 ? line.Substring(0, hash) : line).Split(new char[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                int first = 0;
                repeat = 1;
                if (tokens.Length > 0 && int.TryParse(tokens[0], NumberStyles.None, CultureInfo.InvariantCulture, out n))
                {
                    first = 1;
                    repeat = n;
                }
                // Each new line starts from fresh pads, no keys and no click, unlike real devices
                // that hold their state; a held button must be repeated on every line, and only
                // the mouse position carries over.
                Pads = newPads(Pads.Length);
                DiPads = newPads(DiPads.Length);
                KeysDown.Clear();
                Click = false;
                Show = false;
                for (int i = first; i < tokens.Length; i++)
                {
                    if (!parse(tokens[i]))
                    {
                        Console.Error.WriteLine("input: unknown token, or pad not plugged in: " + tokens[i]);
                    }
                }
            }
            repeat--;
            return true;
        }

        private static bool parse(string token)
        {
            int colon = token.IndexOf(':');
            string who = colon < 0 ? "1" : token.Substring(0, colon);
            string what = token.Substring(colon + 1);
            int n;
            if (colon < 0 && what == "show")
            {
                Show = true;
                return true;
            }
            if (colon < 0 && what == "click")
            {
                Click = true;
                return true;
            }
            if (colon < 0 && what.StartsWith("mouse="))
            {
                Vector2 m;
                if (!vector(what.Substring(6), out m))
                {
                    return false;
                }
                MousePosition = m;
                return true;
            }
            if (who == "key")
            {
                Keys k;
                if (!Enum.TryParse(what, out k) || !Enum.IsDefined(typeof(Keys), k) || char.IsDigit(what[0]))
                {
                    return false;
                }
                KeysDown.Add(k);
                return true;
            }
            if (who.StartsWith("di"))
            {
                return int.TryParse(who.Substring(2), out n) && n >= 1 && n <= DiPads.Length && pad(DiPads[n - 1], what, true);
            }
            return int.TryParse(who, out n) && n >= 1 && n <= Pads.Length && pad(Pads[n - 1], what, false);
        }

        private static bool pad(PadInput p, string what, bool directInput)
        {
            int eq = what.IndexOf('=');
            string name = eq < 0 ? what : what.Substring(0, eq);
            string value = eq < 0 ? null : what.Substring(eq + 1);
            int dpad = Array.IndexOf(new string[] { "Up", "Down", "Left", "Right" }, name);
            if (dpad >= 0 && value == null)
            {
                p.DPad[dpad] = ButtonState.Pressed;
                return true;
            }
            switch (name)
            {
                case "L":
                    return vector(value, out p.Left);
                case "R":
                    return vector(value, out p.Right);
                case "T":
                    return directInput && vector(value, out p.Third);
            }
            if (directInput)
            {
                int b;
                if (value != null || !name.StartsWith("b") || !int.TryParse(name.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out b) || b >= p.Raw.Count)
                {
                    return false;
                }
                p.Raw[b] = ButtonState.Pressed;
                return true;
            }
            if (name == "LT" || name == "RT")
            {
                float t = 1.0f;
                if (value != null && !float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out t))
                {
                    return false;
                }
                if (name == "LT")
                {
                    p.LeftTrigger = t;
                }
                else
                {
                    p.RightTrigger = t;
                }
                return true;
            }
            string[] names = { "A", "B", "X", "Y", "Start", "Back", "LB", "RB", "LS", "RS" };
            Buttons[] buttons = { Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Start, Buttons.Back,
                Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.LeftStick, Buttons.RightStick };
            int i = Array.IndexOf(names, name);
            if (i < 0 || value != null)
            {
                return false;
            }
            p.Buttons |= buttons[i];
            return true;
        }

        private static bool vector(string text, out Vector2 v)
        {
            v = Vector2.Zero;
            string[] xy = text == null ? new string[0] : text.Split(',');
            return xy.Length == 2
                && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out v.X)
                && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out v.Y);
        }
    }
}
