/*
 * Holds loaded keyframes that change the replay playback speed at set times. Nothing is recorded
 * live; frames come from XML or eight-byte binary records. ReplayManager creates this object
 * itself when an XML file has an extra SpeedAdjust element. During playback, setTime sets
 * ReplayManager.PlaybackSpeed from a keyframe the clock has just passed, and playbackAddTime
 * multiplies later steps by that speed.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Gymnast
{
    class SpeedAdjustReplay : ReplayableObject
    {
        List<Keyframe> frames = new List<Keyframe>();

        public SpeedAdjustReplay() {}

        public override void addKeyframe(float currentTime) {}

        public override void clearKeyframes()
        {
            frames.Clear();
        }

        public override string getName()
        {
            return "SpeedAdjust";
        }

        public override void setTime(float previoustime, float currenttime)
        {
            for (int i = 0; i < frames.Count; i++)
            {
                // Example: with a keyframe at 2.0 and speed 0.5, a step from 1.9 to 2.1 sets speed
                // 0.5, so the next delta of 0.1 advances the clock only 0.05. Moving the clock
                // backwards sets nothing.
                if (previoustime < frames[i].time && frames[i].time <= currenttime)
                {
                    // The speed stays set after this; only another keyframe or a direct set of
                    // PlaybackSpeed changes it.
                    ReplayManager.PlaybackSpeed = frames[i].speed;
                    break;              // if we find the one we need, don't bother checking the rest..
                }
            }
        }

        public override System.Xml.XmlElement serializeToXml(System.Xml.XmlDocument doc)
        {
            System.Xml.XmlElement root = doc.CreateElement(getName());

            foreach (Keyframe k in frames)
            {
                System.Xml.XmlElement fElem = doc.CreateElement("Keyframe");
                Dorsalix.XmlValueParser.insert(fElem, k.time, "time");
                Dorsalix.XmlValueParser.insert(fElem, k.speed, "speed");
                root.AppendChild(fElem);
            }

            return root;
        }

        public override float buildFromXml(System.Xml.XmlElement elem)
        {
            frames.Clear();
            System.Xml.XmlNodeList nl = elem.ChildNodes;
            float highest = 0.0f;
            foreach (System.Xml.XmlElement e in nl)
            {
                Keyframe newK = new Keyframe();
                newK.time = Dorsalix.XmlValueParser.parseFloat(e, "time");
                newK.speed = Dorsalix.XmlValueParser.parseFloat(e, "speed");
                frames.Add(newK);
                highest = Math.Max(highest, newK.time);
            }

            return highest;
        }

        public override uint getBinaryLength()
        {
            uint frameLen = sizeof(float) * 2;
            return (uint)frames.Count * frameLen;
        }

        public override float buildFromBinary(System.IO.BinaryReader reader, uint length)
        {
            uint frameLen = sizeof(float) * 2;
            // Example: a length of 24 gives three frames, and any remainder bytes are not read.
            uint numFrames = length / frameLen;
            float highest = 0.0f;
            frames.Clear();

            for (int i = 0; i < numFrames; i++)
            {
                Keyframe k = new Keyframe();
                k.time = reader.ReadSingle();
                k.speed = reader.ReadSingle();

                frames.Add(k);
                highest = Math.Max(highest, k.time);
            }

            return highest;
        }

        public override void serializeToBinary(System.IO.BinaryWriter writer)
        {
            foreach (Keyframe k in frames)
            {
                writer.Write(k.time);
                writer.Write(k.speed);
            }
        }

        private class Keyframe
        {
            public float time;
            public float speed;
        }
    }
}
