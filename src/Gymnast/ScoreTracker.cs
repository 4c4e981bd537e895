/*
 * Records the score shown on a base screen as keyframes and replays it through that screen. A
 * keyframe is stored only when the score differs from the last one. setTime passes the screen the
 * score in force plus the seconds elapsed since that keyframe. Keyframes round-trip through XML
 * and eight-byte binary records.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gymnast.GameScreens;
using Dorsalix;

namespace Gymnast
{
    class ScoreTracker : ReplayableObject
    {
        // vars

        Screen_Base mBase;              // a reference to the base screen...

        List<Keyframe> frames = new List<Keyframe>();

        // methods

        public ScoreTracker(Screen_Base b)
        {
            mBase = b;
        }

        public override void addKeyframe(float currentTime)
        {
            // make sure we need to add a value
            if (frames.Count == 0)
            {
                // The first call always stores the current score, so playback has a starting
                // value.
                frames.Add(new Keyframe(currentTime, mBase.Score));             // pretty straightforward if we have no frames...
            }
            else
            {
                // check if the score has changed..
                if (frames[frames.Count - 1].score != mBase.Score)
                {
                    frames.Add(new Keyframe(currentTime, mBase.Score));         // simple, we definitely need to add a frame
                }
            }
        }

        public override void clearKeyframes()
        {
            frames.Clear();
        }

        public override void setTime(float previoustime, float currenttime)
        {
            // go through the keyframes
            for (int i = 0; i < frames.Count; i++)
            {
                if (i < frames.Count - 1)
                {
                    // Frame i holds from its own time up to the next frame's time. Example: with
                    // frames at 1.0 (score 100) and 3.0 (score 250), time 2.0 picks frame 0.
                    if (frames[i].time <= currenttime && frames[i + 1].time > currenttime)
                    {
                        // Example: with frame 0 at 1.0 and time 2.0, this gives 1.0 second since
                        // the keyframe.
                        float cTime = currenttime - frames[i].time;
                        // Unlike DamageTracker, this call is made on every setTime, even when the
                        // score has not changed.
                        mBase.forceReplayScore(frames[i].score, cTime);
                        break;
                    }
                }
                else
                {
                    // last frame...
                    float cTime = currenttime - frames[i].time;
                    // Past the last frame, its score holds. Example: with the last frame at 3.0,
                    // time 3.25 passes score 250 and 0.25.
                    mBase.forceReplayScore(frames[i].score, cTime);
                    break;
                }
            }
        }

        public override string getName()
        {
            return "ScoreTracker";
        }

        public override System.Xml.XmlElement serializeToXml(System.Xml.XmlDocument doc)
        {
            System.Xml.XmlElement root = doc.CreateElement(getName());

            foreach (Keyframe k in frames)
            {
                System.Xml.XmlElement fElem = doc.CreateElement("Keyframe");
                Dorsalix.XmlValueParser.insert(fElem, k.time, "time");
                Dorsalix.XmlValueParser.insert(fElem, k.score, "score");
                root.AppendChild(fElem);
            }

            return root;
        }

        public override float buildFromXml(System.Xml.XmlElement elem)
        {
            clearKeyframes();
            float highestT = 0.0f;

            System.Xml.XmlNodeList nl = elem.ChildNodes;
            foreach (System.Xml.XmlElement e in nl)
            {
                frames.Add(new Keyframe(Dorsalix.XmlValueParser.parseFloat(e, "time"), Dorsalix.XmlValueParser.parseInt(e, "score") ) );
                highestT = Math.Max(highestT, frames[frames.Count - 1].time);
            }

            return highestT;
        }

        public override uint getBinaryLength()
        {
            uint frameLenBytes = sizeof(float) + sizeof(int);
            // Each record is a four-byte time and a four-byte int score. Example: ten frames give
            // 80 bytes.
            return (uint)frames.Count * frameLenBytes;
        }

        public override void serializeToBinary(System.IO.BinaryWriter writer)
        {
            foreach (Keyframe k in frames)
            {
                writer.Write(k.time);
                writer.Write(k.score);
            }
        }

        public override float buildFromBinary(System.IO.BinaryReader reader, uint length)
        {
            // Integer division by 8 bytes per record. Example: a length of 24 gives three frames.
            int numFrames = (int)length / (sizeof(float) + sizeof(int));
            float highest = 0.0f;
            clearKeyframes();

            for (int i = 0; i < numFrames; i++)
            {
                frames.Add(new Keyframe(reader.ReadSingle(), reader.ReadInt32()));
                // The list was cleared first, so frames[i] is the frame just added.
                highest = Math.Max(highest, frames[i].time);
            }

            return highest;
        }

        private class Keyframe
        {
            public float time;
            public int score;

            public Keyframe(float t, int s)
            {
                time = t;
                score = s;
            }
        }

    }
}
