/*
 * Records a physics body's position, rotation and velocities as timed keyframes and plays them
 * back onto the same body. addKeyframe is called with a rising clock and appends a frame only when
 * enough time has passed and the body has moved or turned enough since the last frame. setTime
 * later finds the pair of frames around a time, interpolates them and writes the result into the
 * body, adding the drawing offset to position. The frame list can be saved to and rebuilt from XML
 * or a 16-byte-per-frame binary form, but both keep only time, position and rotation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Dorsalix;
using System.Xml;
using System.IO;

namespace Gymnast
{
    //this class records and replays the motion of a physics body.
    class BodyReplay : ReplayableObject
    {
        //a single frame.
        private class Keyframe
        {
            /// <summary>
            /// Seconds on the recording clock; setTime's search relies on frames being in ascending
            /// time order, which addKeyframe gives when called with a rising clock.
            /// </summary>
            public float time;
            public Vector2 pos = Vector2.Zero;
            public float rot;
            /// <summary>
            /// vel and omega stay at zero for frames loaded from XML or binary, since only the
            /// five-argument constructor fills them.
            /// </summary>
            public Vector2 vel = Vector2.Zero;
            public float omega;

            public Keyframe(float t, Vector2 p, float r)
            {
                time = t;
                pos = p;
                rot = r;
            }

            public Keyframe(float t, Vector2 p, float r, Vector2 v, float o)
            {
                time = t;
                pos = p;
                rot = r;
                vel = v;
                omega = o;
            }

            /// <summary>
            /// Used by buildFromXml, which fills time, pos and rot after construction.
            /// </summary>
            public Keyframe()
            {
            }
        }

        //targets.
        private Body body;

        //frames.
        private List<Keyframe> frames = new List<Keyframe>();

        /// <summary>
        /// Index of the frame setTime last interpolated from; the next search starts here, so
        /// steady playback moves only a frame or two per call.
        /// </summary>
        int lastFrame = 0;

        //min time between recording a new keyframe - to reduce cpu usage.
        float minKeyframeDelay = 1f / 30f;
        
        //Drawing offset.
        private Vector2 offset = Vector2.Zero;

        //min change to record a new frame.
        float minMoveDist = 0.05f;
        /// <summary>
        /// Radians, compared against the change in TotalRotation; reaching either this or
        /// minMoveDist is enough to record.
        /// </summary>
        float minRotDelta = 0.03f;

        //constructors.
        public BodyReplay(Body b)
        {
            body = b;
        }

        /// <summary>
        /// Replaces the default delay of 1/30 s, which allows at most about 30 recorded frames per
        /// second.
        /// </summary>
        public BodyReplay(Body b, float minFrameDelay)
        {
            body = b;
            minKeyframeDelay = minFrameDelay;
        }

        //add a keyframe for the current state.
        public override void addKeyframe(float currentTime)
        {
            // Both gates must pass, and the first frame is always taken because each check returns
            // true on an empty list. Example: with the defaults, a body resting still records one
            // frame and then nothing more until it moves 0.05 units or turns 0.03 radians.
            if (frameDelayOK(currentTime) && frameDeltaOK())
            {
                frames.Add(new Keyframe(currentTime, body.Position, body.TotalRotation, body.LinearVelocity, body.AngularVelocity));
            }
        }

        //see if time since last keyframe has been enough.
        private bool frameDelayOK(float currentTime)
        {
            if (frames.Count == 0)
                return true;

            Keyframe lastFrame = frames[frames.Count - 1];

            return (currentTime - lastFrame.time >= minKeyframeDelay);
        }

        //see if deltas since last keyframe are ok.
        private bool frameDeltaOK()
        {
            if (frames.Count == 0)
                return true;

            Keyframe lastFrame = frames[frames.Count - 1];
            float posDelta = (lastFrame.pos - body.Position).Length();
            // Uses TotalRotation, the same value that addKeyframe records and setTime restores.
            float rotDelta = Math.Abs(lastFrame.rot - body.TotalRotation);

            return (posDelta >= minMoveDist || rotDelta >= minRotDelta);
        }

        //Clear keyframes.
        public override void clearKeyframes()
        {
            frames.Clear();
            // Resetting the cached index keeps setTime from starting at a position past the end of
            // the new list.
            lastFrame = 0;
        }

        //update all props from time values.
        public override void setTime(float previoustime, float currenttime)
        {
            // Needs at least one frame, since frames[fi] is read without a check. From the cached
            // index the search steps towards the requested time until prevTime <= currenttime <
            // nextTime. Example: frames at 0, 0.5 and 1.0, cached index 0, time 0.7: the pair 0 to
            // 0.5 fails, index 1 gives 0.5 to 1.0, which holds, and lp becomes (0.7 - 0.5) / 0.5 =
            // 0.4.
            int fi = lastFrame;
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
                        // Stepped off the front: a time at or before the first frame pins both
                        // indexes to it, so the first pose is held.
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
                        // Stepped off the back: a time at or past the last frame pins both indexes
                        // to it, so lp stays 0 and the final pose is held.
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
                // lp stays 0 when both indexes name the same frame, which avoids a division by
                // zero.
                lp = (currenttime - prevTime) / (nextTime - prevTime);
            }

            //update stuff.
            //MAKE SURE TO ADD OFFSET!
            body.Position = offset + Vector2.Lerp(frames[fi].pos, frames[ni].pos, lp);

            // Rotation gets the interpolated value after normalizeAngle, while TotalRotation keeps
            // the raw interpolated value, the same quantity addKeyframe records.
            float rot = MathHelper.Lerp(frames[fi].rot, frames[ni].rot, lp);
            body.Rotation = MathHelpers.normalizeAngle(rot);
            body.TotalRotation = rot;

            // For frames loaded from XML or binary these velocities are zero, so replaying loaded
            // data leaves the body with no velocity.
            body.LinearVelocity = Vector2.Lerp(frames[fi].vel, frames[ni].vel, lp);
            body.AngularVelocity = MathHelper.Lerp(frames[fi].omega, frames[ni].omega, lp);
        }

        //drawing offset.
        public Vector2 Offset
        {
            // Added to each replayed position but not removed when recording, so stored positions
            // are the raw body positions. Example: an offset of (2, 0) places the replay 2 units
            // along X from where it was recorded.
            get { return offset; }
            set { offset = value; }
        }

        //min movement to record a frame.
        public float MinMoveDelta
        {
            get { return minMoveDist; }
            set { minMoveDist = value; }
        }

        //rotation per frame...
        public float MinRotateDelta
        {
            get { return minRotDelta; }
            set { minRotDelta = value; }
        }

        //serialize to Xml.
        public override XmlElement serializeToXml(XmlDocument doc)
        {
            // Writes one Keyframe child per frame under an element named by getName; velocities
            // are not written.
            XmlElement myElem = doc.CreateElement(getName());

            XmlElement e;

            foreach (Keyframe k in frames)
            {
                e = doc.CreateElement("Keyframe");
                XmlValueParser.insert(e, k.time, "time");
                XmlValueParser.insert(e, k.pos, "pos");
                XmlValueParser.insert(e, k.rot, "rot");

                myElem.AppendChild(e);
            }

            return myElem;
        }

        //build from Xml.
        public override float buildFromXml(XmlElement elem)
        {
            // Frames are cleared before the name check, so an element with the wrong name leaves
            // the list empty and returns 0.
            clearKeyframes();
            float maxTime = 0.0f;

            //check name.
            if (elem.Name != getName())
                return 0.0f;

            //each child.
            XmlNodeList nl = elem.ChildNodes;
            Keyframe k;

            foreach (XmlElement e in nl)
            {
                k = new Keyframe();
                k.time = XmlValueParser.parseFloat(e, "time");
                k.pos = XmlValueParser.parseVector2(e, "pos");
                k.rot = XmlValueParser.parseFloat(e, "rot");

                frames.Add(k);

                if (k.time > maxTime)
                    maxTime = k.time;
            }

            // Largest time read, or 0 when the element has no children.
            return maxTime;
        }

        //get size of data when written to binary file.
        public override uint getBinaryLength()
        {
            // 16 bytes per frame are four 4-byte floats: time, pos.X, pos.Y and rot, in the order
            // serializeToBinary writes and buildFromBinary reads. Example: 10 frames give 160
            // bytes.
            uint ret = 16;//(4*4bytes) - float, post/pos, float.

            return (uint)(ret * frames.Count);
        }

        //write to binary file.
        public override void serializeToBinary(BinaryWriter writer)
        {
            foreach (Keyframe k in frames)
            {
                writer.Write(k.time);
                writer.Write(k.pos.X);
                writer.Write(k.pos.Y);
                writer.Write(k.rot);
            }
        }

        //read from binary file.
        public override float buildFromBinary(BinaryReader reader, uint length)
        {
            // length is the byte count from getBinaryLength; dividing by 16 gives the frame count,
            // and any remainder bytes are not read.
            float maxTime = 0.0f;

            //number of keyframes.
            int keys = (int)length / 16;

            //load each.
            clearKeyframes();

            for (int i = 0; i < keys; ++i)
            {
                float t = reader.ReadSingle();

                float posX = reader.ReadSingle();
                float posY = reader.ReadSingle();

                float rot = reader.ReadSingle();

                Keyframe k = new Keyframe(t, new Vector2(posX, posY), rot);
                frames.Add(k);

                if (k.time > maxTime)
                    maxTime = k.time;
            }

            return maxTime;
        }

        public override string getName()
        {
            return "BodyReplay";
        }
    }
}
