/*
 * Records one player's left and right thumbstick positions as timed keyframes and replays them as
 * interpolated stick values. addKeyframe reads the pad through InputManager and stores each axis
 * scaled to a signed byte. It keeps a frame only when at least minFrameDelay has passed and a
 * stick's direction has changed enough. setTime finds the frames around a given time and lerps
 * them into the values that the Left and Right properties return. Frames can be saved to and
 * rebuilt from XML or a binary form of 8 bytes per frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Dorsalix;
using Microsoft.Xna.Framework.Input;
using System.Xml;
using System.IO;

namespace Gymnast
{
    //this class replays the gamepad thumbstick inputs. values are quantized to signed bytes (-127 thru 127 inc) - because NOONE will ever notice a difference!
    class ThumbstickReplay : ReplayableObject
    {
        //our frame data.
        private class Keyframe
        {
            public float time;
            /// <summary>
            /// Each axis is stored as value × 127 cast to sbyte, which drops the fraction: 0.5
            /// becomes 63 and reads back as 63 / 127 ≈ 0.496, and -1 becomes -127.
            /// </summary>
            public sbyte left_x;
            public sbyte left_y;
            public sbyte right_x;
            public sbyte right_y;

            public Keyframe(float t, Vector2 left, Vector2 right)
            {
                time = t;
                left_x = (sbyte)(left.X * 127f);
                left_y = (sbyte)(left.Y * 127f);

                right_x = (sbyte)(right.X * 127f);
                right_y = (sbyte)(right.Y * 127f);

            }

            public Vector2 Left
            {
                // divide by 127 for more preceeision (including sbyte.min)
                get { return new Vector2(left_x / 127f, left_y / 127f); }
            }

            public Vector2 Right
            {
                get { return new Vector2(right_x / 127f, right_y / 127f); }
            }
        }

        //vars.
        PlayerIndex player;

        //keyframes.
        private List<Keyframe> frames = new List<Keyframe>();

        //last frame we read.
        int lastFrame = 0;

        //current values.
        private Vector2 currentLeft;
        private Vector2 currentRight;

        //minimum frame delay time to prevent excesive space consumption from keyframes.
        private float minFrameDelay = 0.16f;
        
        //constructors.
        public ThumbstickReplay()
        {
            //default stuff.
        }

        /// <summary>
        /// Replaces the default spacing of 0.16 s, which allows at most about 6 frames per second;
        /// as with the parameterless constructor, player stays at the PlayerIndex default value.
        /// </summary>
        public ThumbstickReplay(float minDelay)
        {
            //custom minframe delay.
            minFrameDelay = minDelay;
        }

        public ThumbstickReplay(PlayerIndex p)
        {
            player = p;
        }

        public ThumbstickReplay(PlayerIndex p, float minDelay)
        {
            player = p;
            minFrameDelay = minDelay;
        }

        //add a new keyframe at given time, if min framerate is good.
        public override void addKeyframe(float currentTime)
        {
            //make sure it's time for a frame.
            if(frameDelayOK(currentTime))
            {
                //create a frame.
                DorsalixPadState state = InputManager.getPadState(player);

                //get thumbstick data.
                Keyframe k = new Keyframe(currentTime, state.ThumbSticks.Left, state.ThumbSticks.Right);

                //add.
                if (frameDeltaOK(k))
                    frames.Add(k);
            }
        }

        //see if time since last keyframe has been enough.
        private bool frameDelayOK(float currentTime)
        {
            // An empty list passes both checks, so the first sampled frame is always kept;
            // addKeyframe checks time before reading the pad and applies the direction filter to
            // the frame it has built.
            if (frames.Count == 0)
                return true;

            Keyframe lastFrame = frames[frames.Count - 1];

            return (currentTime - lastFrame.time >= minFrameDelay);
        }

        //see if this keyframe is different enough to be recorded.
        private bool frameDeltaOK(Keyframe potential)
        {
            if (frames.Count == 0)
                return true;

            Keyframe lastFrame = frames[frames.Count - 1];

            //Try movement-size-agnostic comparison.
            float pLeft, pRight, lastLeft, lastRight;
            // Lengths come from quantized values, so any non-zero axis gives at least 1/127 ≈
            // 0.0079; the 0.001 threshold therefore separates a centred stick from any deflection
            // and avoids normalizing a zero vector.
            pLeft = potential.Left.Length();
            pRight = potential.Right.Length();

            lastLeft = lastFrame.Left.Length();
            lastRight = lastFrame.Right.Length();

            float leftDot, rightDot;

            // A centred stick uses the zero vector, whose dot product with anything is 0 and so
            // counts as a change: moving a stick off centre, or letting it return, is recorded
            // once the time gate passes. Only direction is compared, so pushing further in the
            // same direction is not recorded.
            leftDot = Vector2.Dot(pLeft > 0.001f ? Vector2.Normalize(potential.Left) : Vector2.Zero, (lastLeft > 0.001f) ? Vector2.Normalize(lastFrame.Left) : Vector2.Zero);
            // A dot product below 0.9 means the direction turned by more than about 25.8 degrees
            // (arccos 0.9) on either stick.
            rightDot = Vector2.Dot(pRight > 0.001f ? Vector2.Normalize(potential.Right) : Vector2.Zero, (lastRight > 0.001f) ? Vector2.Normalize(lastFrame.Right) : Vector2.Zero);

            //2 conditions.  one, both near-zero.
            if (pLeft < 0.001f && pRight < 0.001f && lastLeft < 0.001f && lastRight < 0.001f)
                return false;

            //two, both very close in angle once normalized.
            if (leftDot < 0.9f || rightDot < 0.9f)
                return true;

            //no good.  this is not an interesting frame.
            return false;
        }
        //Clear keyframes.
        public override void clearKeyframes()
        {
            frames.Clear();
            // Resetting the cached index keeps setTime from starting past the end of the emptied
            // or rebuilt list.
            lastFrame = 0;
        }

        public override string getName()
        {
            return "ThumbstickReplay";
        }


        //Set time time.
        public override void setTime(float previoustime, float currenttime)
        {
            //get the two surrounding keyframes.
            int fi = lastFrame;
            // Needs at least one frame, as frames[fi] is read unchecked. From the cached index the
            // search steps towards the requested time until prevTime <= currenttime < nextTime.
            // Before the first frame or after the last, both indexes pin to that end frame, so its
            // values are held.
            int ni = (fi < frames.Count - 1) ? fi + 1 : fi;

            float prevTime = frames[fi].time;
            float nextTime = frames[ni].time;

            int direction = (prevTime > currenttime) ? -1 : 1;
            float lp = 0.0f;

            if (frames.Count > 1)
            {
                while (!((prevTime <= currenttime) && (nextTime > currenttime)))
                {
                    fi += direction;

                    if (fi < 0)
                    {
                        if (frames[0].time >= currenttime)
                        {
                            fi = 0;
                            ni = 0;
                            break;
                        }
                        else
                        {
                            fi = 0;
                            ni = 1;
                            break;
                        }
                    }
                    else if (fi >= frames.Count - 1)
                    {
                        if (frames[frames.Count - 1].time <= currenttime)
                        {
                            fi = ni = frames.Count - 1;
                            break;
                        }
                        else
                        {
                            fi = frames.Count - 2;
                            ni = frames.Count - 1;
                            break;
                        }
                    }
                    else
                    {
                        ni = (fi < frames.Count - 1) ? fi + 1 : fi;
                        prevTime = frames[fi].time;
                        nextTime = frames[ni].time;
                    }
                }
            }
            else
                fi = ni = 0;

            //get indexes and times
            prevTime = frames[fi].time;
            nextTime = frames[ni].time;
            lastFrame = fi;

            //get lerp
            if (prevTime != nextTime)
            {
                // Example: frames at 2.0 and 2.16 and a time of 2.04 give lp = 0.04 / 0.16 = 0.25.
                lp = (currenttime - prevTime) / (nextTime - prevTime);
            }

            //get values for in-betweenies.
            currentLeft = Vector2.Lerp(frames[fi].Left, frames[ni].Left, lp);
            // Interpolation runs on the dequantized vectors, so replayed values between keyframes
            // are not limited to steps of 1/127.
            currentRight = Vector2.Lerp(frames[fi].Right, frames[ni].Right, lp);
        }

        public override XmlElement serializeToXml(XmlDocument doc)
        {
            XmlElement myElem = doc.CreateElement(getName());

            XmlElement e;

            foreach (Keyframe k in frames)
            {
                e = doc.CreateElement("Keyframe");
                XmlValueParser.insert(e, k.time, "time");
                // XML stores the dequantized vectors; buildFromXml passes them back through the
                // constructor, which quantizes them again.
                XmlValueParser.insert(e, k.Left, "left");
                XmlValueParser.insert(e, k.Right, "right");

                myElem.AppendChild(e);
            }

            return myElem;
        }

        public override void serializeToBinary(BinaryWriter writer)
        {
            foreach (Keyframe k in frames)
            {
                writer.Write(k.time);
                // Each sbyte is written as one byte after the 4-byte time, giving the 8 bytes per
                // frame that getBinaryLength counts.
                writer.Write(k.left_x);
                writer.Write(k.left_y);
                writer.Write(k.right_x);
                writer.Write(k.right_y);
            }
        }

        public override float buildFromBinary(BinaryReader reader, uint length)
        {
            // length is the byte count from getBinaryLength; length / 8 frames are read, and any
            // remainder bytes are not.
            uint elements = length / 8;

            clearKeyframes();

            float maxTime = 0.0f;

            for (int i = 0; i < elements; ++i)
            {
                // The zero vectors are overwritten at once; assigning the raw sbytes from the
                // stream skips quantizing them again.
                Keyframe k = new Keyframe(0, Vector2.Zero, Vector2.Zero);

                k.time = reader.ReadSingle();
                k.left_x = reader.ReadSByte();
                k.left_y = reader.ReadSByte();
                k.right_x = reader.ReadSByte();
                k.right_y = reader.ReadSByte();

                frames.Add(k);

                maxTime = Math.Max(maxTime, k.time);
            }

            return maxTime;
        }

        public override float buildFromXml(XmlElement elem)
        {
            clearKeyframes();

            XmlNodeList nl = elem.ChildNodes;

            foreach (XmlElement e in nl)
            {
                // The value returned below is the last frame's time rather than a maximum, so it
                // matches buildFromBinary only when the child elements are in ascending time
                // order.
                frames.Add(new Keyframe(XmlValueParser.parseFloat(e, "time"), XmlValueParser.parseVector2(e, "left"), XmlValueParser.parseVector2(e, "right")));

            }

            //return we have data up to; an element with no keyframes gives 0, as in the binary form.
            return (frames.Count > 0) ? frames[frames.Count - 1].time : 0.0f;
        }

        public override uint getBinaryLength()
        {
            // Example: 50 frames give 400 bytes.
            uint ret = 8; // 4 bytes for time - 4 bytes for 4 signed bytes (2 ffor each thumb)

            return (uint)(ret * frames.Count);
        }


        public Vector2 Left
        {
            // Holds the value from the latest setTime call, and stays zero until setTime has run.
            get { return currentLeft; }
        }

        public Vector2 Right
        {
            get { return currentRight; }
        }
    }
}
