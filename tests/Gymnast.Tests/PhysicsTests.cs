/*
 * Builds levels in this process through reflection on the game's internal screen, gymnast and prop
 * classes. The bodies are stepped with Farseer's PhysicsSimulator at a fixed 1/120 s, and the
 * resulting positions are checked against ranges. PhysicsLevel loads resources, creates the world
 * and reads a level fragment in the screen's order, then exposes the world, gymnasts and props.
 * Its run method steps the world, then each gymnast, then each prop, and calls an optional sampler
 * after every step. The tests drive the gymnasts through the same members the play screen uses
 * (letGo, ShoulderGoalAngle, handHit). They sample hand, torso and prop bodies to check grabbing,
 * swinging, falling, damage, moving props and mats. The tests share the game's static settings, so
 * they belong to a collection that never runs in parallel.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Xml;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Gymnast.Tests
{
    /// <summary>
    /// A level built in this process as Screen_Base builds one (loadResources, initWorld,
    /// loadLevel) and stepped as Screen_HighBar steps it. The game's classes are internal, so they
    /// are reached by reflection; the bodies they hand out are Farseer's public ones.
    /// </summary>
    class PhysicsLevel
    {
        /// <summary>
        /// One step is 1/120 s, so run(1f) takes 120 steps and run(0.4f) takes 48.
        /// </summary>
        public const float Step = 1f / 120f;
        /// <summary>
        /// Combined with InvokeMethod, GetProperty or SetProperty below, so that non-public and
        /// static members are found as well as public ones.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// Reached through the public Game1 type, and used to look up the game's internal types by
        /// their full names.
        /// </summary>
        static readonly Assembly Game = typeof(Game1).Assembly;

        public PhysicsSimulator World;
        public IList Gymnasts, Props;

        /// <summary>
        /// Runs once, before the first level is built. It loads the gymnast texture sets and picks
        /// "Stripes" for the first player, which every level with a gymnast relies on.
        /// </summary>
        static PhysicsLevel()
        {
            call(Game.GetType("Gymnast.GymnastTextureSetManager"), "addFromFile", "Content/Gymnasts/TextureSets.xml");
            call(Game.GetType("Gymnast.GameSettings"), "setSetting", "SelectedCharacter0", "Stripes");
        }

        public PhysicsLevel(string props)
        {
            // The true argument lets Activator use a non-public parameterless constructor.
            object screen = Activator.CreateInstance(Game.GetType("Gymnast.GameScreens.Screen_Base"), true);
            // The ContentManager has no service provider, and its asset paths are resolved under
            // the Content folder of the working directory.
            ContentManager content = new ContentManager(null);
            content.RootDirectory = "Content";
            // The GraphicsDevice constructor is looked up among both public and non-public
            // constructors, and is given a size of 960 by 540.
            call(screen, "loadResources", Activator.CreateInstance(typeof(GraphicsDevice), Any, null, new object[] { 960, 540 }, null), content);
            call(screen, "initWorld");
            XmlDocument doc = new XmlDocument();
            // The fragment is wrapped in a Level element, so tests pass only the Gymnast and
            // PhysicsProp elements.
            doc.LoadXml("<Level>" + props + "</Level>");
            call(screen, "loadLevel", doc.DocumentElement);
            // World, Gymnasts and Props are read through the screen's properties after loadLevel
            // has filled them.
            World = (PhysicsSimulator)get(screen, "World");
            Gymnasts = (IList)get(screen, "Gymnasts");
            Props = (IList)get(screen, "Props");
            foreach (object g in Gymnasts)
            {
                FieldInfo onDie = g.GetType().GetField("OnDie");
                // Each gymnast's OnDie field gets a delegate to the empty died method bound to
                // this object, so a hard hit that calls it finds a target.
                onDie.SetValue(g, Delegate.CreateDelegate(onDie.FieldType, this, GetType().GetMethod("died", Any)));
            }
        }

        /// <summary>
        /// Stands for the screen's death message: bodyHit calls OnDie unchecked.
        /// </summary>
        void died()
        {
        }

        public static object call(object target, string name, params object[] args)
        {
            // A Type target means a static member and is invoked with no instance. Anything else
            // is invoked on the object, using its runtime type.
            Type t = target as Type ?? target.GetType();
            // The result is the member's return value, or null for a void method.
            return t.InvokeMember(name, BindingFlags.InvokeMethod | Any, null, target is Type ? null : target, args);
        }

        public static object get(object target, string name)
        {
            // Only properties are looked up here; a field such as handG needs GetField, as the
            // partner test does.
            return target.GetType().InvokeMember(name, BindingFlags.GetProperty | Any, null, target, null);
        }

        public static void set(object target, string name, object value)
        {
            target.GetType().InvokeMember(name, BindingFlags.SetProperty | Any, null, target, new object[] { value });
        }

        /// <summary>
        /// Steps world, gymnasts and props by 1/120 s for the given time, calling each after every step.
        /// </summary>
        public void run(float seconds, Action each = null)
        {
            // The step count is round(seconds / Step). For example, 0.2 s gives 24 steps and 2.5 s
            // gives 300.
            for (int i = 0; i < (int)Math.Round(seconds / Step); i++)
            {
                // Order within a step: the world moves first, then the gymnasts update, then the
                // props.
                World.Update(Step);
                foreach (object g in Gymnasts)
                {
                    call(g, "update", Step);
                }
                foreach (object p in Props)
                {
                    call(p, "update", Step);
                }
                // The sampler runs after each full step, so a maximum or minimum it keeps covers
                // every 1/120 s.
                if (each != null)
                {
                    each();
                }
            }
        }

        /// <summary>
        /// The first gymnast in the list. Each property below reads the live body again on every
        /// access.
        /// </summary>
        public object Gymnast { get { return Gymnasts[0]; } }
        public Body Torso { get { return (Body)get(Gymnast, "TorsoBody"); } }
        public Body Hand { get { return (Body)get(Gymnast, "HandBody"); } }
        public bool Grabbed { get { return (bool)get(Gymnast, "Grabbed"); } }
        /// <summary>
        /// prop is an index into Props, and idx picks which of that prop's grabbable geoms to
        /// return.
        /// </summary>
        public Geom PropGeom(int prop, int idx) { return (Geom)call(Props[prop], "getGrabbableGeom", idx); }
    }

    /// <summary>
    /// The game's statics (replay list, settings, log) are shared, so these run alone.
    /// </summary>
    [CollectionDefinition("Game statics", DisableParallelization = true)]
    public class GameStatics
    {
    }

    /// <summary>
    /// The physics seen through the game's own gymnast and props, in levels as the level files
    /// describe them (ground top at y = -1, gravity 15 down).
    /// </summary>
    [Collection("Game statics")]
    public class PhysicsTests
    {
        /// <summary>
        /// The gymnast starts 1 below a high bar centred at (0, 3.5).
        /// </summary>
        const string HighBar = "<Gymnast pos_x='0' pos_y='2.5'/><PhysicsProp type='HighBar' pos_x='0' pos_y='3.5' rot='0' radius='0.05'/>";
        /// <summary>
        /// The high bar's centre. The trapeze pivot and the Ferris wheel centre below are placed at
        /// the same point.
        /// </summary>
        static readonly Vector2 BarAt = new Vector2(0f, 3.5f);

        /// <summary>
        /// Angle of the torso off the plumb line under the hand (0: hanging straight down).
        /// </summary>
        static float swing(PhysicsLevel l)
        {
            // The torso is taken relative to the hand, which holds the bar.
            Vector2 d = l.Torso.Position - l.Hand.Position;
            // Atan2(d.X, -d.Y) is 0 when the torso is straight below the hand and positive when it
            // is to the right. For example, d = (0.5, -0.5) gives π/4.
            return (float)Math.Atan2(d.X, -d.Y);
        }

        [Fact]
        public void GymnastLaunchedAtAHighBarGrabsItAndHangs()
        {
            PhysicsLevel l = new PhysicsLevel(HighBar);
            float slip = 0f;
            // The first 0.2 s are not sampled, so the launch before the grab is not counted as
            // slip.
            l.run(0.2f);
            l.run(1.8f, () => slip = Math.Max(slip, Vector2.Distance(l.Hand.Position, BarAt)));
            Assert.True(l.Grabbed);
            Assert.InRange(slip, 0f, 0.05f);
            // While hanging, the torso sits 0.5 to 0.7 below the bar and almost straight under it.
            Assert.InRange(BarAt.Y - l.Torso.Position.Y, 0.5f, 0.7f);
            Assert.InRange(l.Torso.Position.X, -0.05f, 0.05f);
        }

        [Fact]
        public void StickInputSwingsTheHangingGymnast()
        {
            PhysicsLevel l = new PhysicsLevel(HighBar);
            float still = 0f, swung = 0f, slip = 0f;
            // One second to settle after the grab, before stillness is measured.
            l.run(1f);
            l.run(1f, () => still = Math.Max(still, Math.Abs(swing(l))));
            // Left stick pushed right (shoulder goal -90 degrees, as Screen_HighBar maps it) and
            // released, by turns every 0.8 s.
            float t = 0f;
            l.run(8f, () =>
            {
                t += PhysicsLevel.Step;
                // (int)(t / 0.8) % 2 alternates every 0.8 s: t from 0 to 0.8 gives -π/2, from 0.8
                // to 1.6 gives 0, and so on, ten half-periods in 8 s.
                PhysicsLevel.set(l.Gymnast, "ShoulderGoalAngle", ((int)(t / 0.8f)) % 2 == 0 ? -MathHelper.PiOver2 : 0f);
                swung = Math.Max(swung, Math.Abs(swing(l)));
                slip = Math.Max(slip, Vector2.Distance(l.Hand.Position, BarAt));
            });
            Assert.InRange(still, 0f, 0.05f);
            // At least 0.4 rad off the plumb line, and below 3 rad.
            Assert.InRange(swung, 0.4f, 3f);
            Assert.True(l.Grabbed);
            Assert.InRange(slip, 0f, 0.05f);
        }

        [Fact]
        public void TriggerLetsGoAndTheGymnastFallsUnderGravity()
        {
            PhysicsLevel l = new PhysicsLevel(HighBar);
            l.run(1f);
            float y0 = l.Torso.Position.Y;
            // What Screen_HighBar does for a trigger pressed past 0.8.
            PhysicsLevel.call(l.Gymnast, "letGo");
            // 48 steps with the hand free of the bar.
            l.run(0.4f);
            Assert.False(l.Grabbed);
            // Free fall from rest: 15 / 2 * 0.4^2 = 1.2.
            Assert.InRange(y0 - l.Torso.Position.Y, 1.05f, 1.35f);
            // The hand drops as far as the torso, so nothing holds it to the bar any more.
            Assert.InRange(BarAt.Y - l.Hand.Position.Y, 1.05f, 1.35f);
        }

        [Fact]
        public void FallingGymnastGrabsTheBarItFliesInto()
        {
            // Released from the high bar with the left stick pushed right, the arm swings out and
            // the hand, 0.35 right of the body, leads the fall onto the lower bar.
            Vector2 lower = new Vector2(0.37f, 2f);
            // The lower bar lies 1.5 below the high bar and 0.37 to the right.
            PhysicsLevel l = new PhysicsLevel(HighBar + "<PhysicsProp type='Bar' pos_x='0.37' pos_y='2' rot='0' radius='0.05'/>");
            l.run(1f);
            PhysicsLevel.call(l.Gymnast, "letGo");
            PhysicsLevel.set(l.Gymnast, "ShoulderGoalAngle", -MathHelper.PiOver2);
            // Two seconds of falling, grabbing and settling.
            l.run(2f);
            Assert.True(l.Grabbed);
            Assert.InRange(Vector2.Distance(l.Hand.Position, lower), 0f, 0.05f);
            // After the grab the torso hangs at least 0.3 below the lower bar and stays above the
            // ground top at -1.
            Assert.InRange(l.Torso.Position.Y, -1f, lower.Y - 0.3f);
        }

        [Fact]
        public void FallOntoTheGroundCountsHitsAndDealsDamage()
        {
            PhysicsLevel l = new PhysicsLevel("<Gymnast pos_x='0' pos_y='2.5'/>");
            float damage = 0f;
            // In 0.5 s of free fall the gymnast drops about 15 / 2 * 0.25 ≈ 1.9 from y = 2.5,
            // which keeps it above the ground at -1, so no hit is counted yet.
            l.run(0.5f);
            int airborneHits = (int)PhysicsLevel.get(l.Gymnast, "GroundWallHitCount");
            // The peak damage is kept across the whole run, not just the value at the end.
            l.run(2.5f, () => damage = Math.Max(damage, (float)PhysicsLevel.get(l.Gymnast, "DamagePercent")));
            Assert.Equal(0, airborneHits);
            Assert.True((int)PhysicsLevel.get(l.Gymnast, "GroundWallHitCount") > 0);
            Assert.True(damage > 0.05f, "damage " + damage);
            // Lying on the ground, whose top is at y = -1, not sunk into it.
            Assert.InRange(l.Torso.Position.Y, -1f, -0.7f);
        }

        [Fact]
        public void SliderBarRunsAlongItsTrack()
        {
            // The track is 2 long and centred on (0, 3), so x should span -1 to 1. With a period
            // of 1, 2.5 s reaches both ends.
            PhysicsLevel l = new PhysicsLevel("<PhysicsProp type='SliderBar' pos_x='0' pos_y='3' rot='0' rad='0.05' length='2' period='1' start='0'/>");
            Body bar = l.PropGeom(0, 0).Body;
            float min = 0f, max = 0f, off = 0f;
            l.run(2.5f, () =>
            {
                min = Math.Min(min, bar.Position.X);
                max = Math.Max(max, bar.Position.X);
                off = Math.Max(off, Math.Abs(bar.Position.Y - 3f));
            });
            Assert.InRange(min, -1.05f, -0.9f);
            Assert.InRange(max, 0.9f, 1.05f);
            Assert.InRange(off, 0f, 0.05f);
        }

        [Fact]
        public void SliderBarMovedAndTurnedRunsOnItsNewTrack()
        {
            // As the editor moves and turns it: to (2, 1), then upright.
            PhysicsLevel l = new PhysicsLevel("<PhysicsProp type='SliderBar' pos_x='0' pos_y='3' rot='0' rad='0.05' length='2' period='1' start='0'/>");
            // Body is read before the move; the bar's body is then sampled while it runs.
            Body bar = l.PropGeom(0, 0).Body;
            PhysicsLevel.call(l.Props[0], "setPosition", new Vector2(2f, 1f));
            // Turned by π/2, the track stands upright through (2, 1), so y spans 0 to 2 while x
            // stays at 2.
            PhysicsLevel.call(l.Props[0], "setAngle", MathHelper.PiOver2);
            float min = 1f, max = 1f, off = 0f;
            l.run(2.5f, () =>
            {
                min = Math.Min(min, bar.Position.Y);
                max = Math.Max(max, bar.Position.Y);
                off = Math.Max(off, Math.Abs(bar.Position.X - 2f));
            });
            Assert.InRange(min, -0.05f, 0.1f);
            Assert.InRange(max, 1.9f, 2.05f);
            Assert.InRange(off, 0f, 0.05f);
        }

        [Fact]
        public void HandToHandPartnersLetGoTogether()
        {
            // The second gymnast needs its own chosen character, just as the static constructor
            // sets one for the first.
            PhysicsLevel.call(typeof(Game1).Assembly.GetType("Gymnast.GameSettings"), "setSetting", "SelectedCharacter1", "Stripes");
            PhysicsLevel l = new PhysicsLevel("<Gymnast pos_x='-2' pos_y='2.5'/><Gymnast pos_x='2' pos_y='2.5'/>");
            object first = l.Gymnasts[0], second = l.Gymnasts[1];
            // handG is a private field, so it is read with GetField rather than the property-only
            // get.
            Func<object, object> hand = g => g.GetType().GetField("handG", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g);

            // The first one's hand touches the second one's, as the world reports the contact.
            PhysicsLevel.call(first, "handHit", hand(first), hand(second), null);
            // One hand touching the other marks both gymnasts as holding.
            Assert.True((bool)PhysicsLevel.get(first, "Grabbed") && (bool)PhysicsLevel.get(second, "Grabbed"));
            // Only the second gymnast lets go, and the asserts check that both end up released.
            PhysicsLevel.call(second, "letGo");

            Assert.False((bool)PhysicsLevel.get(first, "Grabbed"));
            Assert.False((bool)PhysicsLevel.get(second, "Grabbed"));
        }

        [Fact]
        public void TrapezeSwingsOnItsRope()
        {
            // Started 0.6 rad out to the right of a rope 2 long.
            PhysicsLevel l = new PhysicsLevel("<PhysicsProp type='Trapeze' pos_x='0' pos_y='3.5' rot='0.6' radius='0.05' length='2'/>");
            // Geom 0 of the trapeze is on the pivot body and geom 1 is on the swinging bar.
            Body pivot = l.PropGeom(0, 0).Body, swinger = l.PropGeom(0, 1).Body;
            float start = swinger.Position.X, min = start, stretch = 0f;
            l.run(2f, () =>
            {
                min = Math.Min(min, swinger.Position.X);
                stretch = Math.Max(stretch, Math.Abs(Vector2.Distance(pivot.Position, swinger.Position) - 2f));
            });
            // Starting 0.6 rad out on a rope 2 long puts the bar at x = 2 sin 0.6 ≈ 1.13.
            Assert.InRange(start, 1.0f, 1.2f);
            // Within 2 s it swings through to the other side, reaching -1.2 to -0.8.
            Assert.InRange(min, -1.2f, -0.8f);
            // The pivot-to-bar distance stays within 0.05 of 2.
            Assert.InRange(stretch, 0f, 0.05f);
            // The pivot does not move at all: the comparison is exact.
            Assert.Equal(BarAt, pivot.Position);
        }

        [Fact]
        public void FerrisWheelTurnsUnderAGymnastOnOneBar()
        {
            // The gymnast is launched at the wheel's right bar, (0.95, 3.5), the fourth one built.
            PhysicsLevel l = new PhysicsLevel("<Gymnast pos_x='0.95' pos_y='2.5'/><PhysicsProp type='FerrisWheel' pos_x='0' pos_y='3.5' rot='0' radius='1'/>");
            // Index 3 is the fourth grabbable geom, the right-hand bar.
            Geom right = l.PropGeom(0, 3);
            float turned = 0f, slip = 0f;
            l.run(0.2f);
            l.run(1.8f, () =>
            {
                // The minimum is kept, because the wheel is expected to turn the negative way, by
                // 1 to 3.5 rad within 1.8 s.
                turned = Math.Min(turned, right.Body.TotalRotation);
                slip = Math.Max(slip, Vector2.Distance(l.Hand.Position, right.Position));
            });
            Assert.True(l.Grabbed);
            Assert.InRange(turned, -3.5f, -1f);
            Assert.InRange(slip, 0f, 0.05f);
            // The bar's body is the wheel's own body, and its position stays on the wheel's centre
            // at (0, 3.5).
            Assert.InRange(Vector2.Distance(right.Body.Position, BarAt), 0f, 0.02f);
        }

        [Fact]
        public void MatDroppedTiltedLiesFlatOnTheGroundInOnePiece()
        {
            // Dropped tilted, it lands end first; held at its hinges it lies down flat 3 long.
            PhysicsLevel l = new PhysicsLevel("<PhysicsProp type='Mat' pos_x='0' pos_y='0.5' rot='0.5' size_x='1' size_y='0.2' count='3' softness='0.5' bias='0.5'/>");
            l.run(2f);
            // Bounds are taken at 2 s and again at 3 s.
            AABB before = bounds(l.Props[0]);
            l.run(1f);
            AABB after = bounds(l.Props[0]);
            // At rest the bottom lies on the ground at -1, the top lies 0.2 higher, and the width
            // is the three pieces end to end, 3.
            Assert.InRange(after.Min.Y, -1.03f, -0.97f);
            Assert.InRange(after.Max.Y, -0.83f, -0.77f);
            Assert.InRange(after.Width, 2.95f, 3.05f);
            // Over the last second the corners move less than 0.01 in total, so the mat has come
            // to rest.
            Assert.InRange(Vector2.Distance(before.Min, after.Min) + Vector2.Distance(before.Max, after.Max), 0f, 0.01f);
        }

        static AABB bounds(object prop)
        {
            // The bounds start inverted so that the first box sets them. With no hit zones the box
            // would stay inverted.
            float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
            // The union of every hit zone of the prop; for the mat that means all of its pieces.
            foreach (AABB box in (IEnumerable)PhysicsLevel.call(prop, "getHitZones"))
            {
                x0 = Math.Min(x0, box.Min.X);
                y0 = Math.Min(y0, box.Min.Y);
                x1 = Math.Max(x1, box.Max.X);
                y1 = Math.Max(y1, box.Max.Y);
            }
            return new AABB(new Vector2(x0, y0), new Vector2(x1, y1));
        }
    }
}
