/*
 * Records sound cues with the replay clock time at which they were requested, and plays them again
 * when playback passes that time. Keyframes are added by explicit calls that name a sound and
 * volume, not by the per-step addKeyframe. setTime plays every cue whose time falls in the step
 * just taken. Keyframes round-trip through XML and a binary record of time, volume and a name with
 * a one-byte length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Dorsalix;

using Microsoft.Xna.Framework.Audio;

namespace Gymnast
{
    /// <summary>
    /// a replayable object type which manages sounds
    /// </summary>
    class SoundReplay : ReplayableObject
    {
        List<Keyframe> mKeyframes = new List<Keyframe>();

        public SoundReplay()
        {
        }

        private class Keyframe
        {
            public float time;
            public string soundName;
            /// <summary>
            /// The default volume when none is given; the XML loader also falls back to 100.
            /// </summary>
            public float vol = 100.0f;
        }

        /// <summary>
        /// Does nothing; sounds are stored only through the named overload below.
        /// </summary>
        public override void addKeyframe(float currentTime)
        {
        }

        public void addKeyframe(string soundName, float vol)
        {
            Keyframe k = new Keyframe();
            // Stamped with the manager's current time, so this must be called while the clock
            // reflects the moment the sound plays.
            k.time = ReplayManager.CurrentTime;
            k.soundName = soundName;
            k.vol = vol;

            mKeyframes.Add(k);
        }

        /// <summary>
        /// Empty, so ReplayManager.clearKeyframes leaves stored sounds in place. The two loaders
        /// clear the list themselves.
        /// </summary>
        public override void clearKeyframes() {}

        public override float buildFromXml(System.Xml.XmlElement elem)
        {
            mKeyframes.Clear();
            
            System.Xml.XmlElement frame = (System.Xml.XmlElement)elem.FirstChild;
            float highest = 0.0f;            // make sure we know where we start
            while (frame != null)
            {
                Keyframe k = new Keyframe();
                k.time = Dorsalix.XmlValueParser.parseFloat(frame, "time");
                k.vol = Dorsalix.XmlValueParser.parseFloat(frame, "vol", 100.0f);
                k.soundName = frame.GetAttribute("name");
                mKeyframes.Add(k);
                highest = Math.Max(highest, k.time);      // store the highest time we've ever seen...

                frame = (System.Xml.XmlElement)frame.NextSibling;
            }

            return highest;
        }

        public override System.Xml.XmlElement serializeToXml(System.Xml.XmlDocument doc)
        {
            System.Xml.XmlElement thiselem = doc.CreateElement(getName());

            for (int i = 0; i < mKeyframes.Count; i++)
            {
                System.Xml.XmlElement kfElem = doc.CreateElement("Keyframe");
                Dorsalix.XmlValueParser.insert(kfElem, mKeyframes[i].time, "time");
                kfElem.SetAttribute("name", mKeyframes[i].soundName);
                Dorsalix.XmlValueParser.insert(kfElem, mKeyframes[i].vol, "vol");

                thiselem.AppendChild(kfElem);
            }
            
            return thiselem;
        }

        public override void setTime(float previoustime, float currenttime)
        {
            for (int i = 0; i < mKeyframes.Count; i++)
            {
                // The window is open at previoustime and closed at currenttime, so a cue plays
                // once as the clock crosses it and none play when the clock moves back. Example: a
                // cue at 2.0 plays on a step from 1.98 to 2.01.
                if ( previoustime < mKeyframes[i].time && mKeyframes[i].time <= currenttime )
                {
                    // actually do the thing this object is supposed to do...
                    Microsoft.Xna.Framework.Audio.Cue c = SoundManager.getSound(mKeyframes[i].soundName);
                    // A null cue is skipped without playing.
                    if ( c != null )
                    {
                        // The keyframe volume goes to the cue's "Vol" variable before the cue
                        // plays.
                        c.SetVariable("Vol", mKeyframes[i].vol);
                        c.Play();
                    }
                }
            }
        }

        public override string getName()
        {
            return "SoundReplay";
        }

        public override uint getBinaryLength()
        {
            uint len = 0;
            foreach (Keyframe k in mKeyframes)
            {
                len += sizeof(float);               // time
                len += sizeof(float);               // vol
                len++;                              // name length
                // Counts name characters as bytes, matching buildFromBinary, which advances count
                // by the length byte it reads.
                len += (uint)k.soundName.Length;    // name
            }

            return len;
        }

        public override float buildFromBinary(System.IO.BinaryReader reader, uint length)
        {
            uint count = 0;
            float ret = 0.0f;
            mKeyframes.Clear();
            // Each record adds 9 bytes plus the name length, and reading stops when count reaches
            // the payload length.
            while (count < length)
            {
                Keyframe k = new Keyframe();
                k.time = reader.ReadSingle();
                k.vol = reader.ReadSingle();
                byte nameLen = reader.ReadByte();
                char[] chars = reader.ReadChars((int)nameLen);
                k.soundName = new string(chars);

                count += sizeof(float);
                count += sizeof(float);
                count++;
                count += nameLen;

                mKeyframes.Add(k);
                ret = Math.Max(ret, k.time);
            }
            return ret;
        }

        public override void serializeToBinary(System.IO.BinaryWriter writer)
        {
            foreach (Keyframe k in mKeyframes)
            {
                writer.Write(k.time);
                writer.Write(k.vol);
                char[] nameChars = k.soundName.ToCharArray();
                // One length byte followed by the characters, in the order buildFromBinary reads
                // them.
                writer.Write((byte)nameChars.Length);
                writer.Write(nameChars);
            }
        }
    }
}
