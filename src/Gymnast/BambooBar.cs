/*
 * Models a bendable bamboo pole as a chain of rectangular physics pieces rising from a base point,
 * with a small circular grip body joined to the free tip. Both constructors create the bodies and
 * then call _updatePositionsAndAngles. On that first call it lays the pieces end to end and links
 * each pair of neighbours with a revolute joint and an angle joint whose bias is the stiffness, so
 * the chain springs back toward straight. Later moves and rotations call the same method without
 * building joints. Only the grip geom collides, and its handler makes a touching gymnast hand grab
 * it, while drawBG renders the bent segments from live body positions.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Enums;
using System.Xml;
using Dorsalix;

namespace Gymnast
{
    class BambooBar : PhysicsProp
    {
        PhysicsSimulator world;
        Geom barGeom;
        Body barBody;

        /// <summary>
        /// Default piece length, overwritten by both constructors; pieces are laid along their
        /// local Y axis, so this is each rectangle's height.
        /// </summary>
        float pieceLength = 0.2f;
        float pieceWidth = 0.1f;
        int pieceCount;
        Vector2 position;
        float angle;

        List<Body> pieceBodies = new List<Body>();
        List<Geom> pieceGeoms = new List<Geom>();
        List<RevoluteJoint> pieceRevJoints = new List<RevoluteJoint>();
        List<AngleJoint> pieceAngleJoints = new List<AngleJoint>();
        List<AngleSpring> pieceSprings = new List<AngleSpring>();
        /// <summary>
        /// One BodyReplay for the grip body followed by one per piece, all registered with
        /// ReplayManager during construction.
        /// </summary>
        List<BodyReplay> replays = new List<BodyReplay>();
        /// <summary>
        /// Bias handed to every angle joint; a higher value pulls neighbouring pieces back into
        /// line harder.
        /// </summary>
        float bias = 0.5f;

        /// <summary>
        /// Builds an unrotated bar at pos; count must be at least one, because the grip joint
        /// indexes the last piece.
        /// </summary>
        public BambooBar(PhysicsSimulator w, Vector2 pos, float length, int count, float stiff)
        {
            world = w;
            position = pos;
            angle = 0;
            bias = stiff;

            pieceLength = length;
            pieceCount = count;

            // create the physics body.
            barBody = BodyFactory.Instance.CreateCircleBody(world, 0.05f, 10);
            // The tag lets barHit recognise this body as a bamboo bar and reach its owner.
            barBody.Tag = new PhysicsTag((int)PhysicsObjectType.BambooBar, this);
            barGeom = GeomFactory.Instance.CreateCircleGeom(world, barBody, 0.05f, 12);
            // The grip and all pieces share collision group 100, so the grip never collides with
            // its own pole.
            barGeom.CollisionGroup = 100;
            // Cat5 is taken out of the grip's categories, so geoms that filter collisions to Cat5
            // alone pass through it.
            barGeom.CollisionCategories = CollisionCategories.All & ~CollisionCategories.Cat5;
            barGeom.Collision += new Geom.CollisionEventHandler(barHit);

            // build up the bar from individual sections.
            replays.Add(new BodyReplay(barBody));

            for (int i = 0; i < count; i++)
            {
                // Pieces built here have mass 10; the XML constructor uses 40.
                Body b = BodyFactory.Instance.CreateRectangleBody(world, pieceWidth, pieceLength, 10);
                Geom g = GeomFactory.Instance.CreateRectangleGeom(world, b, pieceWidth, pieceLength);
                g.CollisionGroup = 100;
                // Pieces carry only mass and joints; collision detection is switched off for them.
                g.CollisionEnabled = false;

                pieceBodies.Add(b);
                pieceGeoms.Add(g);

                replays.Add(new BodyReplay(b));
                // The first piece is static and anchors the whole chain at position.
                if (i == 0)
                    b.IsStatic = true;
            }

            // add replays to manager.
            foreach (BodyReplay br in replays)
                ReplayManager.addReplayObject(br);

            // Passing true places every piece and creates the joints; a second call with true
            // would add a duplicate set, so later calls pass false.
            _updatePositionsAndAngles(true);
        }

        /// <summary>
        /// Reads pos, rot, length, count and stiffness, then builds the bar as the other
        /// constructor does, but with the rotation applied and heavier pieces.
        /// </summary>
        public BambooBar(PhysicsSimulator w, XmlElement elem)
        {
            world = w;
            position = XmlValueParser.parseVector2(elem, "pos");
            angle = XmlValueParser.parseFloat(elem, "rot");
            pieceLength = XmlValueParser.parseFloat(elem, "length");
            pieceCount = XmlValueParser.parseInt(elem, "count");
            bias = XmlValueParser.parseFloat(elem, "stiffness");

            // create the physics body.
            barBody = BodyFactory.Instance.CreateCircleBody(world, 0.05f, 10);
            barBody.Tag = new PhysicsTag((int)PhysicsObjectType.BambooBar, this);
            barGeom = GeomFactory.Instance.CreateCircleGeom(world, barBody, 0.05f, 12);
            barGeom.CollisionGroup = 100;
            barGeom.CollisionCategories = CollisionCategories.All & ~CollisionCategories.Cat5;
            barGeom.Collision += new Geom.CollisionEventHandler(barHit);

            // build up the bar from individual sections.
            replays.Add(new BodyReplay(barBody));

            for (int i = 0; i < pieceCount; i++)
            {
                Body b = BodyFactory.Instance.CreateRectangleBody(world, pieceWidth, pieceLength, 40);
                Geom g = GeomFactory.Instance.CreateRectangleGeom(world, b, pieceWidth, pieceLength);
                g.CollisionGroup = 100;
                g.CollisionEnabled = false;

                pieceBodies.Add(b);
                pieceGeoms.Add(g);

                replays.Add(new BodyReplay(b));
                if (i == 0)
                    b.IsStatic = true;
            }

            // add replays to manager.
            foreach (BodyReplay br in replays)
                ReplayManager.addReplayObject(br);

            _updatePositionsAndAngles(true);
        }

        /// <summary>
        /// Walks from position toward the tip, spreading angle evenly so piece i has rotation i *
        /// angle / pieceCount. For example, angle 0.6 with three pieces gives 0, 0.2 and 0.4, a
        /// gradual bend rather than a rigid tilt.
        /// </summary>
        void _updatePositionsAndAngles(bool buildJoints)
        {
            Vector2 pos = position;
            float ang = 0;

            float angAdd = angle / pieceCount;

            for (int i = 0; i < pieceCount; i++)
            {
                // pos is the joint point with the previous piece, and each centre lies half a
                // length beyond it in the current direction.
                pieceBodies[i].Position = pos + MathHelpers.rotateVector(new Vector2(0, pieceLength / 2), ang);
                pieceBodies[i].Rotation = ang;

                if (buildJoints && i > 0)
                {
                    // The hinge is anchored at pos, the end this piece shares with the one below
                    // it.
                    RevoluteJoint rj = JointFactory.Instance.CreateRevoluteJoint(world, pieceBodies[i], pieceBodies[i - 1], pos);
                    pieceRevJoints.Add(rj);

                    // With target angle 0 the joint drives the relative angle between neighbours
                    // toward zero, so the pole's rest shape is straight whatever bend it starts
                    // with.
                    AngleJoint aj = JointFactory.Instance.CreateAngleJoint(world, pieceBodies[i], pieceBodies[i - 1], 0.05f, bias);
                    aj.TargetAngle = 0;
                    pieceAngleJoints.Add(aj);
                }

                // Advances to the far end of this piece before the angle grows, so the next piece
                // starts exactly where this one ends.
                pos += MathHelpers.rotateVector(new Vector2(0, pieceLength), ang);
                ang += angAdd;
            }

            // After the loop pos is the tip, where the grip body is placed.
            barBody.Position = pos;

            if (buildJoints)
            {
                // Pins the grip to the top end of the last piece so it follows the pole.
                RevoluteJoint rj2 = JointFactory.Instance.CreateRevoluteJoint(world, pieceBodies[pieceBodies.Count - 1], barBody, pos);
                pieceRevJoints.Add(rj2);
            }
        }

        #region PhysicsProp implementation

        public override void update(float elapsedSec)
        {
            base.update(elapsedSec);
        }

        /// <summary>
        /// Lays every body out again from the new base with the stored angle; no joints are
        /// created.
        /// </summary>
        public override void setPosition(Vector2 pos)
        {
            position = pos;
            _updatePositionsAndAngles(false);
        }

        public override Vector2 getPosition()
        {
            return position;
        }

        public override void setAngle(float a)
        {
            // offset by 180 degrees.
            a -= MathHelper.Pi;

            // Because of the offset, setAngle(pi) stores 0, a straight pole, and getAngle returns
            // the argument minus pi.
            angle = a;
            _updatePositionsAndAngles(false);
        }

        public override float getAngle()
        {
            return angle;
        }

        public override void kill()
        {

        }

        #endregion

        #region draw        
        
        /// <summary>
        /// Marks the grip with a red circle of the same 0.05 radius as its geom.
        /// </summary>
        public override void draw(BasicEffect e, GraphicsDevice d)
        {
            PrimitiveViewer.drawCircle(e, d, barBody.Position, barGeom.Rotation, 0.05f, Color.Red);
        }

        /// <summary>
        /// Draws each segment from startPos to the next joint point, read from the live bodies so
        /// the drawing follows the bend; the last segment ends at the grip body.
        /// </summary>
        public override void drawBG(BasicEffect e, GraphicsDevice d)
        {
            Vector2 startPos = this.position;
            for (int i = 1; i < pieceBodies.Count + 1; i++)
            {
                Vector2 otherPos;
                // For i below the count, the lower end of piece i is its centre minus half a
                // length along its rotation, which is the joint with piece i - 1.
                if (i < pieceBodies.Count)
                    otherPos = pieceBodies[i].Position - MathHelpers.rotateVector(new Vector2(0, pieceLength / 2), pieceBodies[i].Rotation);
                else
                    otherPos = barBody.Position;

                // dist is half the segment, so startPos + dist is its midpoint and the rectangle
                // length is twice dist's length.
                Vector2 dist = (otherPos - startPos);
                dist *= 0.5f;
                
                float ang = (float)Math.Atan2(dist.Y, dist.X);

                PrimitiveViewer.drawRect(e, d, startPos + dist, ang, new Vector2(dist.Length() * 2.0f, pieceWidth), new Color(196, 166, 74), -1);
                // A light outer and a dark inner circle draw a knuckle at each segment start; the
                // tip gets only an outer circle.
                PrimitiveViewer.drawCircle(e, d, startPos, 0, 0.07f, new Color(168, 137, 43), -1);
                PrimitiveViewer.drawCircle(e, d, startPos, 0, 0.04f, new Color(81, 66, 20), -1);

                if (i == pieceBodies.Count)
                    PrimitiveViewer.drawCircle(e, d, otherPos, 0, 0.07f, new Color(168, 137, 43), -1);

                startPos = otherPos;
            }
        }

        #endregion

        #region PhysicsProp

        public override string getName()
        {
            return "BambooBar";
        }

        public override int getGrabbableGeomCount()
        {
            return 1;
        }

        /// <summary>
        /// Every index returns the grip geom, matching the count of one.
        /// </summary>
        public override Geom getGrabbableGeom(int idx)
        {
            return barGeom;
        }

        public override int getGrabbableGeomIDAt(Vector2 pos)
        {
            return 0;
        }

        public override List<AABB> getHitZones()
        {
            // A half extent of 0.1, twice the grip radius, gives a 0.2 by 0.2 box around the grip.
            Vector2 e = new Vector2(0.05f, 0.05f) * 2.0f;
            List<AABB> aabbs = new List<AABB>();
            aabbs.Add(new AABB(barBody.Position - e, barBody.Position + e));
            return aabbs;
        }

        /// <summary>
        /// Writes only count, length and stiffness; the XML constructor also reads pos and rot,
        /// which are not written here.
        /// </summary>
        public override void serializeToXml(XmlElement me, XmlDocument doc)
        {
            // serialize other constructor parameters.
            XmlValueParser.insert(me, pieceCount, "count");
            XmlValueParser.insert(me, pieceLength, "length");
            XmlValueParser.insert(me, bias, "stiffness");
        }

        #endregion

        #region collisions

        /// <summary>
        /// Collision handler for the grip geom, which expects both bodies to carry a PhysicsTag.
        /// When the other body is a gymnast hand, it calls grab with the grip and returns false so
        /// Farseer skips the contact response; any other contact returns true and collides
        /// normally.
        /// </summary>
        public bool barHit(Geom geom1, Geom geom2, ContactList cl)
        {
            Gymnast g = null;

            PhysicsTag tag1 = (PhysicsTag)geom1.Body.Tag;
            PhysicsTag tag2 = (PhysicsTag)geom2.Body.Tag;

            if (tag1.ID == (int)PhysicsObjectType.BambooBar)
            {
                BambooBar b = (BambooBar)tag1.Obj;

                if (tag2.ID == (int)PhysicsObjectType.GymnastHand)
                    g = (Gymnast)tag2.Obj;
            }
            else if (tag2.ID == (int)PhysicsObjectType.BambooBar)
            {
                BambooBar b = (BambooBar)tag2.Obj;
                if (tag1.ID == (int)PhysicsObjectType.GymnastHand)
                    g = (Gymnast)tag1.Obj;
            }

            if (g != null)
            {
                g.grab(this.barBody, this.barGeom);
                return false;
            }
            else
            {
                return true;
            }
        }

        #endregion
        
        /// <summary>
        /// Setting this changes only the stored value: existing angle joints keep the bias they
        /// were created with, while serializeToXml writes the new one.
        /// </summary>
        public float Stiffness { set { bias = value; } get { return bias; } }
    }
}
