/*
 * Keeps one replay clock and a list of replayable objects, and drives them in two modes. In
 * recording mode, addKeyframes advances the clock and asks every object to store a keyframe. In
 * playing mode, the playback calls move the clock, clamp it to the recorded end and hand each
 * object the old and new time. Objects are saved to XML or a tagged binary file in list order and
 * loaded back by position, so they must be registered in the same order before a file is read.
 * Loading recomputes the end time from the latest keyframe each object reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

using Gymnast;

namespace Gymnast
{
    static class ReplayManager
    {
        static Microsoft.Xna.Framework.Graphics.GraphicsDevice graphicsDevice;
        static Microsoft.Xna.Framework.Content.ContentManager content;

        // vars

        public enum RecordMode { Recording, Playing };
        /// <summary>
        /// The order matters: it is both the save order and the order in which file entries are
        /// matched to objects on load.
        /// </summary>
        static List<ReplayableObject> mReplayObjects = new List<ReplayableObject>();
        static float mCurrentTime = 0.0f;
        /// <summary>
        /// Recording sets this to the clock, loading raises it to the latest keyframe time any
        /// object returns, and playback clamps the clock to it.
        /// </summary>
        static float mEndTime = 0.0f;
        static RecordMode mRecordMode = RecordMode.Recording;
        static float mPlaySpeed = 1.0f;

        // methods

        public static void init(Microsoft.Xna.Framework.Graphics.GraphicsDevice d, Microsoft.Xna.Framework.Content.ContentManager c)
        {
            graphicsDevice = d;
            content = c;
        }

        public static bool addReplayObject(ReplayableObject obj)
        {
            // Objects can join only while the clock is at zero. After the clock has moved, the
            // call returns false and the object is not added.
            if (mCurrentTime == 0.0f)
            {
                mReplayObjects.Add(obj);
                return true;
            }
            else
            {
                return false;
            }
        }
		
		public static void addKeyframes( float elapsed )
		{
            if (mRecordMode == RecordMode.Recording)
            {

                // Example: three calls with elapsed 0.016 leave the clock and end time at 0.048,
                // and each object is offered a keyframe at each step.
                mCurrentTime += elapsed;
                // The end time follows the clock, so recording resumed from an earlier playback
                // time cuts the end back to that time.
                mEndTime = mCurrentTime;

                for (int i = 0; i < mReplayObjects.Count; i++)
                {
                    mReplayObjects[i].addKeyframe(mCurrentTime);
                }
            }
        }

        public static void playbackSetTime( float time )
        {
            // Any seek switches to playing mode, which stops addKeyframes from recording until
            // RecordState is set back.
            if ( mRecordMode != RecordMode.Playing )
                mRecordMode = RecordMode.Playing;
            
            // setup some vars needed to build our past time->new time vector

            float oldtime = mCurrentTime;       // save for later...
            // Clamped to 0..end time, and objects get the clamped time, so they match the clock.
            mCurrentTime = Microsoft.Xna.Framework.MathHelper.Clamp(time, 0.0f, mEndTime);

            // distribute the message
            for (int i = 0; i < mReplayObjects.Count; i++)
            {
                mReplayObjects[i].setTime(oldtime, mCurrentTime);
            }
        }

        public static void playbackAddTime(float delta)
        {
            if (mRecordMode != RecordMode.Playing)
                mRecordMode = RecordMode.Playing;

            // setup some vars needed to build our past time->new time vector

            float oldtime = mCurrentTime;       // save for later...
            // The step is scaled by playback speed. Example: at 3.0 with delta 0.5 and speed 2,
            // the clock moves to 4.0. If the end time is 3.5 it stops at 3.5, and objects see the
            // move from 3.0 to 3.5.
            mCurrentTime = Microsoft.Xna.Framework.MathHelper.Clamp(mCurrentTime + (delta * mPlaySpeed), 0.0f, mEndTime);

            // distribute the message
            for (int i = 0; i < mReplayObjects.Count; i++)
            {
                mReplayObjects[i].setTime(oldtime, mCurrentTime);
            }
        }

        public static void reset()
        {
            // Drops every registered object as well as the clock, so objects must be added again
            // before the next recording.
            mCurrentTime = mEndTime = 0.0f;
            mReplayObjects.Clear();
        }

        public static void clearKeyframes()
        {
            // Unlike reset, this keeps the registered objects and only asks each one to clear its
            // own keyframes.
            mCurrentTime = mEndTime = 0.0f;
            for (int i = 0; i < mReplayObjects.Count; i++)
            {
                mReplayObjects[i].clearKeyframes();
            }
        }

        public static RecordMode RecordState { get { return mRecordMode; } set { mRecordMode = value; } }
        public static float TotalTime { get { return mEndTime; } }
        public static float CurrentTime { get { return mCurrentTime; } }
        /// <summary>
        /// SpeedAdjustReplay keyframes also set this during playback, and neither reset nor
        /// clearKeyframes restores it.
        /// </summary>
        public static float PlaybackSpeed { get { return mPlaySpeed; } set { mPlaySpeed = value; } }

        public static void saveToFileXML(string filename)
        {
            XmlDocument doc = new XmlDocument();

            // This is the element that becomes the root 
            // element of the XML file. 
            XmlElement replayFile = doc.CreateElement("ReplayFile");

            for (int i = 0; i < mReplayObjects.Count; i++)
            {
                replayFile.AppendChild( mReplayObjects[i].serializeToXml(doc) );
            }

            doc.AppendChild(replayFile);
            doc.Save(filename);
        }

        public static void overwriteWithFileDataXML(string filename)
        {
            FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read);
            XmlDocument doc = new XmlDocument();
            // A null resolver stops the document from fetching external DTDs or entities that the
            // file refers to.
            doc.XmlResolver = null;
            using (fs) doc.Load(fs);

            mEndTime = mCurrentTime = 0.0f;			// start from scratch

            // Only a first node named ReplayFile is read. Any other file leaves the objects
            // untouched, with the clock and end time already zeroed.
            XmlElement root = (XmlElement)doc.FirstChild;
            if ( root.Name == "ReplayFile" )
            {
                XmlElement obj = (XmlElement)root.FirstChild;
                int count = 0;
                while (obj != null)
                {
                    // Children are matched to registered objects by position, not by name: the
                    // first child goes to the first object, and so on.
                    if (count < mReplayObjects.Count)
                    {
                        float objEndTime = mReplayObjects[count].buildFromXml(obj);
                        count++;

                        if (objEndTime > mEndTime)
                            mEndTime = objEndTime;
                    }
                    else
                    {
                        // check if we're looking at a new type of object that's missing from the replay manager...
                        if (obj.Name == "Prompt")
                        {
                            // Children beyond the registered list become new objects only when
                            // named Prompt or SpeedAdjust. Any other extra child is skipped
                            // without advancing count.
                            PromptReplay newR = new PromptReplay(graphicsDevice, content);
                            float objEndTime = newR.buildFromXml(obj);
                            mReplayObjects.Add(newR);
                            count++;
                            if (objEndTime > mEndTime)
                                mEndTime = objEndTime;
                        }
                        else if (obj.Name == "SpeedAdjust")
                        {
                            SpeedAdjustReplay newR = new SpeedAdjustReplay();
                            float objEndTime = newR.buildFromXml(obj);
                            mReplayObjects.Add(newR);
                            count++;
                            if (objEndTime > mEndTime)
                                mEndTime = objEndTime;
                        }
                    }

                    obj = (XmlElement)obj.NextSibling;
                }
            }
        }

        // here's where we do the same thing with a binary file...

        public static void saveToFileBinary(string filename)
        {
            FileStream fs = File.Open(filename, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(fs);

            // The header is six characters. overwriteWithFileDataBinary reads six characters back
            // and stops if they differ.
            char[] head = "REPLAY".ToCharArray();
            writer.Write(head, 0, head.Length);

            foreach (ReplayableObject o in mReplayObjects)
            {
                // first, tags..
                string tag = o.getName();
                char[] tagChars = tag.ToCharArray();
                // The tag length is written as a single char, which ReadChar reads back on load.
                char tagLen = (char)tagChars.Length;
                writer.Write(tagLen);
                writer.Write(tagChars, 0, (int)tagLen);

                // now our length...
                uint dataLen = o.getBinaryLength();
                // Per-object layout: tag length, tag characters, a four-byte payload length from
                // getBinaryLength, then the payload. This lets a reader know how many bytes each
                // object owns.
                writer.Write(dataLen);

                // now for the payload...
                o.serializeToBinary(writer);
            }

            fs.Close();
        }

        public static void overwriteWithFileDataBinary(string filename)
        {
            Dorsalix.Logger.writeString("ReplayManager::overwriteWithFileDataBinary() - filename: " + filename);
            FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read);
            BinaryReader reader = new BinaryReader(fs);

            char[] head = reader.ReadChars(6);		// header
            string s = new string(head, 0, head.Length);
            if (s != "REPLAY")
            {
                fs.Close();
                return;					// if the header isn't there, something is wrong...
            }

            mEndTime = mCurrentTime = 0.0f;			// start from scratch

            int objCounter = 0;
            // Records are read until the stream position reaches its end.
            while (fs.Position < fs.Length)
            {

                char tagLen = reader.ReadChar();
                char[] tagRaw = reader.ReadChars((int)tagLen);
                string tag = new string(tagRaw);
                uint length = reader.ReadUInt32();
                Dorsalix.Logger.writeString("ReplayManager::overwriteWithFileDataBinary() - objID[" + objCounter.ToString() + "] type:" + tag + " length[" + length.ToString() + "]");

                // The tag and length are read before this check, and the tag is only logged.
                // Records go to objects by position, and unlike the XML loader, no new objects are
                // created for extra records.
                if (objCounter >= mReplayObjects.Count)
                    break;				// if we've overflowed our event objects, stop reading
                Dorsalix.Logger.writeString("ReplayManager::overwriteWithFileDataBinary() - overwriting data for object type: " + mReplayObjects[objCounter].GetType().Name);
                // Each object reads its own payload from the length it is given. The next record
                // starts wherever the object leaves the stream, so its reads must consume exactly
                // what it wrote.
                float objEndTime = mReplayObjects[objCounter].buildFromBinary(reader, length);
                // End time starts from zero above and is raised to the latest object's end.
                if (objEndTime > mEndTime)
                    mEndTime = objEndTime;

                objCounter++;
            }

            fs.Close();
        }
    }
}
