/*
 * Shows timed message dialogs during replay playback. Keyframes are never recorded live; they come
 * only from XML or binary data. setTime pushes a dialog screen for each keyframe whose time the
 * playback clock has just passed. The XML loader replaces each message attribute with its
 * looked-up text unless the lookup result contains "_ERR". The binary format stores time, size and
 * a message with a one-byte length for each keyframe.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gymnast
{
    class PromptReplay : ReplayableObject
    {
        List<Keyframe> mKeyframes = new List<Keyframe>();
        /// <summary>
        /// Kept only to hand to the screen manager when a dialog is pushed.
        /// </summary>
        private Microsoft.Xna.Framework.Graphics.GraphicsDevice graphicsDevice;
        private Microsoft.Xna.Framework.Content.ContentManager content;

        public PromptReplay(Microsoft.Xna.Framework.Graphics.GraphicsDevice d, Microsoft.Xna.Framework.Content.ContentManager c)
        {
            graphicsDevice = d;
            content = c;
        }

        /// <summary>
        /// Both are empty, so live recording adds no prompts and ReplayManager.clearKeyframes
        /// leaves loaded prompts in place.
        /// </summary>
        public override void addKeyframe(float currentTime) {}
        public override void clearKeyframes() {}

        private class Keyframe
        {
            public float time;
            public string message;
            /// <summary>
            /// Scale for the dialog text. The XML loader falls back to 1.0 when the attribute is
            /// missing.
            /// </summary>
            public float size = 1.0f;
        }

        public override float buildFromXml(System.Xml.XmlElement elem)
        {
            mKeyframes.Clear();

            System.Xml.XmlElement frame = (System.Xml.XmlElement)elem.FirstChild;
            float highest = 0.0f;            // make sure we know where we start
            while (frame != null)
            {
                Keyframe k = new Keyframe();
                k.time = Dorsalix.XmlValueParser.parseFloat(frame, "time");
                k.size = Dorsalix.XmlValueParser.parseFloat(frame, "size", 1.0f);
                string messageString = frame.GetAttribute("message");
                string localizedString = Dorsalix.TextManager.getString(messageString);
                // When the lookup result contains "_ERR", the attribute text is kept as it is.
                // Otherwise the looked-up text replaces it, and serializeToXml later writes that
                // replaced text, not the original attribute.
                if ( !localizedString.Contains("_ERR") )
                    messageString = localizedString;
                k.message = messageString;
                mKeyframes.Add(k);
                // This keeps the latest keyframe time, which the manager uses to extend the replay end
                // time.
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
                kfElem.SetAttribute("message", mKeyframes[i].message);
                Dorsalix.XmlValueParser.insert(kfElem, mKeyframes[i].size, "size");

                thiselem.AppendChild(kfElem);
            }
            
            return thiselem;
        }

        public override void setTime(float previoustime, float currenttime)
        {
            for (int i = 0; i < mKeyframes.Count; i++)
            {
                // The window is open at previoustime and closed at currenttime. Crossing a
                // keyframe shows it once, landing exactly on it counts, and moving backwards shows
                // nothing. Example: for a keyframe at 4.0, a step from 3.9 to 4.0 fires it, and
                // the next step from 4.0 to 4.1 does not.
                if ( previoustime < mKeyframes[i].time && mKeyframes[i].time <= currenttime )
                {
                    // actually do the thing this object is supposed to do...
                    GameScreens.Screen_DialogBox.Question = mKeyframes[i].message;
                    // These settings are written on the Screen_DialogBox type itself. When two
                    // keyframes fall in one step, the later one's text, type and scale overwrite
                    // the earlier one's.
                    GameScreens.Screen_DialogBox.DiagType = GameScreens.Screen_DialogBox.DialogType.JustOK;
                    GameScreens.Screen_DialogBox.Result = GameScreens.Screen_DialogBox.DialogResult.Yes;
                    Dorsalix.ScreenManager.pushScreen(GameScreens.Screen_DialogBox.Instance, graphicsDevice, content);
                    GameScreens.Screen_DialogBox.QuestionScale = mKeyframes[i].size;
                }
            }
        }

        public override string getName()
        {
            return "Prompt";
        }

        public override uint getBinaryLength()
        {
            // Must equal the byte count serializeToBinary writes, since ReplayManager stores it as
            // the payload length and buildFromBinary stops reading at it. Example: the message
            // "Hi" gives 4 + 4 + 1 + 2 = 11 bytes.
            uint len = 0;
            foreach (Keyframe k in mKeyframes)
            {
                len += sizeof(float);               // time
                len += sizeof(float);               // size
                len++;                              // message length
                // Counts characters as bytes, which holds only while every character writes as one
                // byte in the writer's encoding. At most 255 are written, as the prefix is one byte.
                len += (uint)Math.Min(k.message.Length, 255);      // message
            }

            return len;
        }

        public override float buildFromBinary(System.IO.BinaryReader reader, uint length)
        {
            uint count = 0;
            float ret = 0.0f;
            mKeyframes.Clear();
            // Each record adds 9 bytes plus its message length to count, and reading stops once
            // count reaches the payload length from the file.
            while ( count < length )
            {
                Keyframe k = new Keyframe();
                k.time = reader.ReadSingle();
                k.size = reader.ReadSingle();
                byte msglen = reader.ReadByte();
                // ReadChars decodes msglen characters with the reader's encoding. count then
                // advances by msglen, which matches the one-byte-per-character sizing in
                // getBinaryLength.
                char[] chars = reader.ReadChars((int)msglen);
                k.message = new string(chars);

                count += sizeof(float);
                count += sizeof(float);
                count ++;
                count += msglen;

                mKeyframes.Add(k);
                ret = Math.Max(ret, k.time);
            }
            return ret;
        }

        public override void serializeToBinary(System.IO.BinaryWriter writer)
        {
            foreach (Keyframe k in mKeyframes)
            {
                // The field order (time, size, length byte, message) must match buildFromBinary.
                writer.Write(k.time);
                writer.Write(k.size);

                char[] chars = k.message.ToCharArray();
                // The length prefix is one byte, so a message over 255 characters is cut to 255
                // and the data after it still reads back.
                writer.Write((byte)Math.Min(chars.Length, 255));
                writer.Write(chars, 0, Math.Min(chars.Length, 255));
            }
        }
    }
}
