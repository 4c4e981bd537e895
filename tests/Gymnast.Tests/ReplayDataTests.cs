/*
 * Saves the game's replay objects in their XML and binary forms, loads them back and checks what a
 * later playback restores. Types are built by name from the game assembly. Their members are set,
 * read and invoked by name through PhysicsLevel's helpers, so none of them has to be public. One
 * test records a death and expects each saved form to bring it back. The other reloads shorter
 * data into objects already played far along and expects playback to begin at the new first
 * keyframe.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Microsoft.Xna.Framework;
using Xunit;

namespace Gymnast.Tests
{
    /// <summary>
    /// The game's replay objects written and read back, and read again after a playback, as
    /// ReplayManager does when a replay is saved, loaded or watched.
    /// </summary>
    [Collection("Game statics")]
    public class ReplayDataTests
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        static object create(string type, params object[] args)
        {
            // Any lets a constructor be found even when it is not public, and args choose the
            // constructor by their runtime types.
            return Activator.CreateInstance(typeof(Game1).Assembly.GetType("Gymnast." + type), Any, null, args, null);
        }

        static XmlElement xml(string text)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(text);
            return doc.DocumentElement;
        }

        [Fact]
        public void DeathIsKeptInSavedReplayData()
        {
            object g = new PhysicsLevel("<Gymnast pos_x='0' pos_y='2.5'/>").Gymnast;
            object recorded = create("DamageTracker", g);
            PhysicsLevel.set(g, "DamagePercent", 1.2f);
            PhysicsLevel.set(g, "Dead", true);
            PhysicsLevel.call(recorded, "addKeyframe", 0f);

            XmlElement saved = (XmlElement)PhysicsLevel.call(recorded, "serializeToXml", new XmlDocument());
            MemoryStream data = new MemoryStream();
            PhysicsLevel.call(recorded, "serializeToBinary", new BinaryWriter(data));
            // The bytes written must match the length the tracker reports in advance, since that
            // same length is what buildFromBinary is given below.
            Assert.Equal((uint)data.Length, (uint)PhysicsLevel.call(recorded, "getBinaryLength"));

            foreach (bool binary in new[] { false, true })
            {
                // Dead is cleared before each load, so the assertion passes only if setTime puts
                // the saved death back.
                PhysicsLevel.set(g, "Dead", false);
                object loaded = create("DamageTracker", g);
                // Writing left the stream at its end, so it is rewound for the binary read.
                data.Position = 0;
                if (binary)
                    PhysicsLevel.call(loaded, "buildFromBinary", new BinaryReader(data), (uint)data.Length);
                else
                    PhysicsLevel.call(loaded, "buildFromXml", saved);
                PhysicsLevel.call(loaded, "setTime", 0f, 0f);
                Assert.True((bool)PhysicsLevel.get(g, "Dead"), binary ? "binary" : "xml");
            }
        }

        [Fact]
        public void ReplayDataLoadedAgainIsReadFromItsStart()
        {
            PhysicsLevel l = new PhysicsLevel("<Gymnast pos_x='0' pos_y='2.5'/>");
            object body = create("BodyReplay", l.Torso);
            object sticks = create("ThumbstickReplay");
            string bodyFrames = "", stickFrames = "";
            for (int i = 0; i < 10; i++)
            {
                bodyFrames += "<Keyframe time='" + i + "' pos_x='" + i + "' pos_y='0' rot='0'/>";
                stickFrames += "<Keyframe time='" + i + "' left_x='0' left_y='" + (i % 2) + "' right_x='0' right_y='0'/>";
            }

            // Ten frames played to the ninth, then two frames loaded and played from the start.
            PhysicsLevel.call(body, "buildFromXml", xml("<BodyReplay>" + bodyFrames + "</BodyReplay>"));
            PhysicsLevel.call(sticks, "buildFromXml", xml("<ThumbstickReplay>" + stickFrames + "</ThumbstickReplay>"));
            // Playing to 8.5 leaves both objects between their ninth and tenth keyframes.
            PhysicsLevel.call(body, "setTime", 0f, 8.5f);
            PhysicsLevel.call(sticks, "setTime", 0f, 8.5f);
            PhysicsLevel.call(body, "buildFromXml", xml("<BodyReplay><Keyframe time='0' pos_x='0' pos_y='0' rot='0'/>"
                + "<Keyframe time='1' pos_x='2' pos_y='0' rot='0'/></BodyReplay>"));
            PhysicsLevel.call(sticks, "buildFromXml", xml("<ThumbstickReplay><Keyframe time='0' left_x='0' left_y='0' right_x='0' right_y='0'/>"
                + "<Keyframe time='1' left_x='1' left_y='0' right_x='0' right_y='0'/></ThumbstickReplay>"));
            PhysicsLevel.call(body, "setTime", 0f, 0.5f);
            PhysicsLevel.call(sticks, "setTime", 0f, 0.5f);

            // Halfway between x 0 and x 2 gives 1, and halfway between stick left x 0 and 1 gives
            // 0.5. Both values expect the reload to be read from its first keyframe, not from the
            // ninth where playback stopped.
            Assert.Equal(new Vector2(1f, 0f), l.Torso.Position);
            Assert.InRange(((Vector2)PhysicsLevel.get(sticks, "Left")).X, 0.49f, 0.51f);
            // Stick data with no keyframes ends at 0, as in the binary form.
            Assert.Equal(0f, (float)PhysicsLevel.call(sticks, "buildFromXml", xml("<ThumbstickReplay/>")));
        }
    }
}
