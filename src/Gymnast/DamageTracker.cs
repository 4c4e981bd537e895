/*
 * Records a gymnast's damage percentage and dead flag as keyframes during recording, and writes
 * them back onto the gymnast during playback. addKeyframe stores a keyframe only when either value
 * differs from the last one stored, so the list holds change points in time order. setTime finds
 * the keyframe in force at the requested time and assigns it. Keyframes round-trip through XML and
 * a fixed binary record, and both loaders clear the list first and return the latest time seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gymnast
{
    class DamageTracker : ReplayableObject
    {
        // vars

        Gymnast mGymnast;

        List<Keyframe> frames = new List<Keyframe>();

        // methods

        public DamageTracker(Gymnast g)
        {
            mGymnast = g;
        }

        public override void addKeyframe(float currentTime)
        {
            // make sure we need to add a value
            if (frames.Count == 0)
            {
                // The first call always stores a frame, so playback has a starting state even if
                // damage never changes.
                frames.Add(new Keyframe(currentTime, mGymnast.DamagePercent, mGymnast.Dead));             // pretty straightforward if we have no frames...
            }
            else
            {
                // check if the damage has changed..
                float lastDmg = frames[frames.Count - 1].damage;
                bool lastDead = frames[frames.Count - 1].dead;
                // Example: the last frame holds 20 and alive. With damage still 20 and alive,
                // nothing is added; turning dead at 20 adds a frame.
                if (lastDmg != mGymnast.DamagePercent || lastDead != mGymnast.Dead)
                {
                    frames.Add(new Keyframe(currentTime, mGymnast.DamagePercent, mGymnast.Dead));         // simple, we definitely need to add a frame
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
                    // Frame i is in force from its own time up to, but not including, the next
                    // frame's time. Example: with frames at 0.5 and 2.0, time 1.2 picks frame 0
                    // and time 2.0 picks frame 1.
                    if (frames[i].time <= currenttime && frames[i + 1].time > currenttime)
                    {
                        if (frames[i].damage != mGymnast.DamagePercent || frames[i].dead != mGymnast.Dead)      // only set once when the values change
                        {
                            mGymnast.DamagePercent = frames[i].damage;
                            mGymnast.Dead = frames[i].dead;
                        }
                        // Only one frame is applied per call.
                        break;
                    }
                }
                else
                {
                    // last frame...
                        if (frames[i].damage != mGymnast.DamagePercent || frames[i].dead != mGymnast.Dead)      // only set once when the values change
                        {
                            // The last keyframe holds from its time onward, so seeking past it
                            // leaves the final recorded state.
                            mGymnast.DamagePercent = frames[i].damage;
                            mGymnast.Dead = frames[i].dead;
                        }
                        break;
                }
            }
        }

        public override string getName()
        {
            // Used as the XML element name and as the binary tag that ReplayManager writes for
            // this object.
            return "DamageTracker";
        }

        public override System.Xml.XmlElement serializeToXml(System.Xml.XmlDocument doc)
        {
            System.Xml.XmlElement root = doc.CreateElement(getName());

            foreach (Keyframe k in frames)
            {
                System.Xml.XmlElement fElem = doc.CreateElement("Keyframe");
                Dorsalix.XmlValueParser.insert(fElem, k.time, "time");
                Dorsalix.XmlValueParser.insert(fElem, k.damage, "damage");
                Dorsalix.XmlValueParser.insert(fElem, k.dead, "dead");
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
                // A frame without the dead attribute loads as alive.
                frames.Add(new Keyframe(Dorsalix.XmlValueParser.parseFloat(e, "time"), Dorsalix.XmlValueParser.parseFloat(e, "damage"), Dorsalix.XmlValueParser.parseBool(e, "dead", false)));
                // The returned maximum becomes this object's end time in ReplayManager.
                highestT = Math.Max(highestT, frames[frames.Count - 1].time);
            }

            return highestT;
        }

        public override void serializeToBinary(System.IO.BinaryWriter writer)
        {
            foreach (Keyframe k in frames)
            {
                // Written in the order buildFromBinary reads them back (time, damage, dead), with
                // no per-record header.
                writer.Write(k.time);
                writer.Write(k.damage);
                writer.Write(k.dead);
            }
        }

        public override float buildFromBinary(System.IO.BinaryReader reader, uint length)
        {
            clearKeyframes();
            // Records are two floats and the dead flag, 9 bytes, matching getBinaryLength.
            int numFrames = (int)length / (sizeof(float) + sizeof(float) + sizeof(bool));
            float highest = 0.0f;

            for (int i = 0; i < numFrames; i++)
            {
                frames.Add(new Keyframe(reader.ReadSingle(), reader.ReadSingle(), reader.ReadBoolean()));
                highest = Math.Max(highest, frames[frames.Count - 1].time);
            }

            return highest;
        }

        public override uint getBinaryLength()
        {
            // Example: five frames give 5 × 9 = 45 bytes. ReplayManager writes this as the payload
            // length ahead of serializeToBinary's output.
            return (uint)(sizeof(float) + sizeof(float) + sizeof(bool)) * (uint)frames.Count;
        }

        private class Keyframe
        {
            public float time;
            public float damage;
            public bool dead;

            public Keyframe(float t, float d, bool isDead)
            {
                time = t;
                damage = d;
                dead = isDead;
            }
        }
    }
}
