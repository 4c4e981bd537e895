/*
 * Turns either an XNA GamePadState or a DirectInput pad into one DorsalixPadState value that uses
 * the XNA button, stick, trigger and d-pad types. For a DirectInput pad, an InputMapping gives the
 * physical button index for each XNA button, per-axis invert flags, and a ThumbStickMode that
 * picks which raw stick becomes the right stick and whether its axes swap. Both constructors end
 * in the DorsalixThumbSticks constructor, where the chosen dead-zone mode zeroes small stick
 * readings. Values are copied out when the state is built, and no reference to the pad or the
 * mapping is kept.
 */
using System;
using System.Collections.Generic;
using Soopah.Xna.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Dorsalix
{
    /// <summary>
    /// Per-device layout read by the DirectInput constructor of DorsalixPadState. Its public fields
    /// can be changed at any time, and the change applies to the next state built.
    /// </summary>
    public class InputMapping
    {
        public bool InvertLeftX;
        public bool InvertLeftY;

        public bool InvertRightX;
        public bool InvertRightY;

        /// <summary>
        /// 0 or any other unlisted value: Right stick as it is; 1: Third stick as the right stick;
        /// 2: Right stick with X and Y swapped; 3: Third stick with X and Y swapped. In the
        /// swapping modes the invert flags act after the swap, so InvertRightX flips the value that
        /// came from the raw Y axis.
        /// </summary>
        public int ThumbStickMode;
     
        /// <summary>
        /// XNA button to a zero-based index into the DirectInput button list. The constructor fills
        /// ten buttons; LeftTrigger and RightTrigger get no entry, so triggers read as released
        /// until entries are added.
        /// </summary>
        public Dictionary<Buttons, int> Map;

        public InputMapping()
        {
            Map = new Dictionary<Buttons, int>();

            Map[Buttons.A] = 0;
            Map[Buttons.B] = 1;
            Map[Buttons.X] = 2;
            Map[Buttons.Y] = 3;

            Map[Buttons.LeftShoulder] = 4;
            Map[Buttons.RightShoulder] = 5;

            Map[Buttons.Back] = 6;
            Map[Buttons.Start] = 7;
            Map[Buttons.LeftStick] = 8;
            Map[Buttons.RightStick] = 9;
        }

        /// <summary>
        /// Returns Released when b has no entry or its index is past the pad's button count, for
        /// example index 9 on an 8-button pad.
        /// </summary>
        public ButtonState pressed(DirectInputButtons pad, Buttons b)
        {
            if (!Map.ContainsKey(b)) return ButtonState.Released;

            int idx = Map[b];

            if (idx >= pad.List.Count) return ButtonState.Released;
            return pad.List[idx];
        }
    }

    public struct DorsalixPadState
    {
        public GamePadButtons Buttons;
        public DorsalixThumbSticks ThumbSticks;
        public GamePadTriggers Triggers;
        public GamePadDPad DPad;
        public bool IsConnected;

        /// <summary>
        /// Passes GamePadDeadZone.None, so no stick values are zeroed on this path.
        /// </summary>
        public DorsalixPadState(GamePadState gs)
        {
            Buttons = gs.Buttons;
            ThumbSticks = new DorsalixThumbSticks(gs.ThumbSticks.Left, gs.ThumbSticks.Right, GamePadDeadZone.None);
            Triggers = gs.Triggers;
            DPad = gs.DPad;
            IsConnected = gs.IsConnected;
        }

        public DorsalixPadState(DirectInputGamepad pad, InputMapping map, GamePadDeadZone deadMode)
        {
            DirectInputButtons buttons = pad.Buttons;
            DirectInputDPad dpad = pad.DPad;
            DirectInputThumbSticks sticks = pad.ThumbSticks;

            // ORs together each XNA button whose mapped DirectInput button is pressed, using the
            // literal 0 as the empty flag for released ones. Only these ten buttons are checked,
            // so no other button flag can be set.
            Buttons = new GamePadButtons(
                (map.pressed(buttons, Microsoft.Xna.Framework.Input.Buttons.A) == ButtonState.Pressed ? Microsoft.Xna.Framework.Input.Buttons.A : 0) |
                (map.pressed(buttons, Microsoft.Xna.Framework.Input.Buttons.B) == ButtonState.Pressed ? Microsoft.Xna.Framework.Input.Buttons.B : 0) |
                (map.pressed(buttons, Microsoft.Xna.Framework.Input.Buttons.X) == ButtonState.Pressed ? Microsoft.Xna.Framework.Input.Buttons.X : 0) |
                (map.pressed(buttons, Microsoft.Xna.Framework.Input.Buttons.Y) == ButtonState.Pressed ? Microsoft.Xna.Framework.Input.Buttons.Y : 0) |
                (map.pressed(buttons, Microsoft.Xna.Framework.Input.Buttons.LeftShoulder) == ButtonState.Pressed ? Microsoft.Xna.Framework.Input.Buttons.LeftShoulder : 0) |
                (map.pressed(buttons, Microsoft.Xna.Framework.Input.Buttons.RightShoulder) == ButtonState.Pressed ? Microsoft.Xna.Framework.Input.Buttons.RightShoulder : 0) |
                (map.pressed(buttons, Microsoft.Xna.Framework.Input.Buttons.Start) == ButtonState.Pressed ? Microsoft.Xna.Framework.Input.Buttons.Start : 0) |
                (map.pressed(buttons, Microsoft.Xna.Framework.Input.Buttons.Back) == ButtonState.Pressed ? Microsoft.Xna.Framework.Input.Buttons.Back : 0) |
                (map.pressed(buttons, Microsoft.Xna.Framework.Input.Buttons.LeftStick) == ButtonState.Pressed ? Microsoft.Xna.Framework.Input.Buttons.LeftStick : 0) |
                (map.pressed(buttons, Microsoft.Xna.Framework.Input.Buttons.RightStick) == ButtonState.Pressed ? Microsoft.Xna.Framework.Input.Buttons.RightStick : 0));

            
            // Example with mode 2, sticks.Right = (0.2, 0.8) and InvertRightX set: the right stick
            // becomes (0.8 * -1, 0.2) = (-0.8, 0.2). The left stick is built the same way in every
            // mode.
            if (map.ThumbStickMode == 3)
            {
                ThumbSticks = new DorsalixThumbSticks(
                    sticks.Left * new Vector2(map.InvertLeftX ? -1 : 1, map.InvertLeftY ? -1 : 1),
                    new Vector2(sticks.Third.Y * (map.InvertRightX ? -1 : 1), sticks.Third.X * (map.InvertRightY ? -1 : 1)),
                    deadMode);
            }
            else if(map.ThumbStickMode == 2)
            {
                ThumbSticks = new DorsalixThumbSticks(
                    sticks.Left * new Vector2(map.InvertLeftX ? -1 : 1, map.InvertLeftY ? -1 : 1),
                    new Vector2(sticks.Right.Y * (map.InvertRightX ? -1 : 1), sticks.Right.X * (map.InvertRightY ? -1 : 1)),
                    deadMode);
            }
            else if(map.ThumbStickMode == 1)
            {
                ThumbSticks = new DorsalixThumbSticks(
                    sticks.Left * new Vector2(map.InvertLeftX ? -1 : 1, map.InvertLeftY ? -1 : 1),
                    sticks.Third * new Vector2(map.InvertRightX ? -1 : 1, map.InvertRightY ? -1 : 1),
                    deadMode);
            }
            else
            {
                ThumbSticks = new DorsalixThumbSticks(
                    sticks.Left * new Vector2(map.InvertLeftX ? -1 : 1, map.InvertLeftY ? -1 : 1),
                     sticks.Right * new Vector2(map.InvertRightX ? -1 : 1, map.InvertRightY ? -1 : 1),
                    deadMode);
            }

            DPad = new GamePadDPad(
                    dpad.Up, 
                    dpad.Down, 
                    dpad.Left, 
                    dpad.Right);

            // DirectInput buttons are digital, so each trigger is exactly 1.0 when its mapped
            // button is pressed and 0.0 otherwise.
            Triggers = new GamePadTriggers(
                    map.pressed(buttons, Microsoft.Xna.Framework.Input.Buttons.LeftTrigger) == ButtonState.Pressed ? 1.0f : 0.0f,
                    map.pressed(buttons, Microsoft.Xna.Framework.Input.Buttons.RightTrigger) == ButtonState.Pressed ? 1.0f : 0.0f);

            IsConnected = true;
        }

        public struct DorsalixThumbSticks
        {
            public Vector2 Left;
            public Vector2 Right;

            /// <summary>
            /// Uses a fixed 0.15 threshold with no rescaling, so a reading just past it jumps from
            /// 0 to about 0.15. Circular zeroes a whole stick when its length is under 0.15: (0.1,
            /// 0.1) has length about 0.141 and becomes zero. IndependentAxes zeroes each axis on
            /// its own: (0.1, 0.9) becomes (0, 0.9). Any other mode leaves both sticks unchanged.
            /// </summary>
            public DorsalixThumbSticks(Vector2 l, Vector2 r, GamePadDeadZone deadMode)
            {
                Left = l;
                Right = r;

                switch (deadMode)
                {
                    case GamePadDeadZone.Circular:
                        if(Left.Length() < 0.15f)
                        {
                            Left = Vector2.Zero;
                        }
                        if(Right.Length() < 0.15f)
                        {
                            Right = Vector2.Zero;
                        }
                        break;

                    case GamePadDeadZone.IndependentAxes:
                        if (Math.Abs(Left.X) < 0.15f)
                        {
                            Left.X = 0;
                        }
                        if (Math.Abs(Left.Y) < 0.15f)
                        {
                            Left.Y = 0;
                        }

                        if (Math.Abs(Right.X) < 0.15f)
                        {
                            Right.X = 0;
                        }
                        if (Math.Abs(Right.Y) < 0.15f)
                        {
                            Right.Y = 0;
                        }
                        break;
                }
            }
        }
    }
}
