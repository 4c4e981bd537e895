// A small replacement for the Soopah DirectInput gamepad library (Soopah.Xna.Input): the pads plugged
// in (GYMNAST_DIPADS) report the "diN:" tokens of the current input frame of the XNA stand-in.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Soopah.Xna.Input
{
    /// <summary>
    /// One DirectInput pad, found by its position in Gamepads.
    /// </summary>
    public class DirectInputGamepad
    {
        private static List<DirectInputGamepad> gamepads = new List<DirectInputGamepad>();
        private int index;

        static DirectInputGamepad()
        {
            ReloadGamepads();
        }

        private DirectInputGamepad(int index)
        {
            this.index = index;
        }

        public static List<DirectInputGamepad> Gamepads { get { return gamepads; } }

        /// <summary>
        /// Lists the pads plugged in again.
        /// </summary>
        public static void ReloadGamepads()
        {
            gamepads.Clear();
            for (int i = 0; i < InputText.DiPads.Length; i++)
            {
                gamepads.Add(new DirectInputGamepad(i));
            }
        }

        public string ProductName { get { return "DirectInput Pad " + (index + 1); } }
        public DirectInputButtons Buttons { get { return new DirectInputButtons(InputText.DiPads[index].Raw); } }
        public DirectInputDPad DPad { get { return new DirectInputDPad(InputText.DiPads[index].DPad); } }
        public DirectInputThumbSticks ThumbSticks { get { return new DirectInputThumbSticks(InputText.DiPads[index]); } }
    }

    /// <summary>
    /// The raw buttons, by DirectInput index.
    /// </summary>
    public class DirectInputButtons
    {
        internal DirectInputButtons(List<ButtonState> list)
        {
            List = new List<ButtonState>(list);
        }

        public List<ButtonState> List { get; private set; }
    }

    public class DirectInputDPad
    {
        internal DirectInputDPad(ButtonState[] dpad)
        {
            Up = dpad[0];
            Down = dpad[1];
            Left = dpad[2];
            Right = dpad[3];
        }

        public ButtonState Up { get; private set; }
        public ButtonState Down { get; private set; }
        public ButtonState Left { get; private set; }
        public ButtonState Right { get; private set; }
    }

    public class DirectInputThumbSticks
    {
        internal DirectInputThumbSticks(PadInput pad)
        {
            Left = pad.Left;
            Right = pad.Right;
            Third = pad.Third;
        }

        public Vector2 Left { get; private set; }
        public Vector2 Right { get; private set; }
        public Vector2 Third { get; private set; }
    }
}
