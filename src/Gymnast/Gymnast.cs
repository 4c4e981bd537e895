/*
 * Builds and runs a jointed gymnast ragdoll in a Farseer physics world: eight rectangular bodies
 * chained by revolute joints for position and angle joints for posture. The constructor lays the
 * parts out in a standing pose, registers each with the replay system and hooks collision
 * handlers. Per frame, update advances grip, sleep and damage timers. The collision handlers play
 * impact sounds, add damage (killing and going limp past a limit) and create pin-joint grips when
 * the hand touches a valid target. draw renders each part as a shadowed textured quad, and
 * properties expose target joint angles for control.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Enums;
using FarseerGames.GraphicsLibrary;
using Dorsalix;

namespace Gymnast
{
    /// <summary>
    /// One ragdoll. Grip state, damage and sleep detection are per instance, while the static
    /// GymnastCount gives each new instance its own collision group.
    /// </summary>
    class Gymnast
    {
        /// <summary>
        /// Raised from grab with the newly gripped body and geom, and from letGo with the last
        /// gripped pair. forceGrab does not raise OnGrab.
        /// </summary>
        public delegate void GrabDelegate( Body b, Geom g );
        public GrabDelegate OnGrab;
        public GrabDelegate OnRelease;
        public delegate void DieDelegate();
        public DieDelegate OnDie;

        /// <summary>
        /// Each offset is the fraction of a part's half-length at which a joint sits. The neck, for
        /// example, is 0.95 × 0.2 = 0.19 above the torso centre.
        /// </summary>
        Vector2 torsoSize = new Vector2( 0.2f, 0.4f );
        float torsoNeckOffset = 0.95f;
        float torsoShoulderOffset = 0.8f;
        float torsoStomachOffset = 0.85f;

        /// <summary>
        /// Sleep detection state. update keeps an anchor pose and counts how long the torso stays
        /// within torsoSleepDist and torsoSleepRotDelta radians of it; torsoSleepDuration seconds
        /// of stillness sets sleeping.
        /// </summary>
        Vector2 torsoSleepPos = Vector2.Zero;
        float torsoSleepRotation = 0f;
        float torsoSleepDist = 0.1f;
        float torsoSleepRotDelta = 0.05f;
        float torsoSleepTime = 0f;
        float torsoSleepDuration = 0.3f;
        bool sleeping = false;

        Vector2 armSize = new Vector2( 0.1f, 0.45f );
        float armShoulderOffset = 0.8f;
        float armWristOffset = 0.95f;

        Vector2 pelvisSize = new Vector2( 0.2f, 0.28f );
        float pelvisStomachOffset = 0.85f;
        float pelvisHipOffset = 0.6f;

        Vector2 femurSize = new Vector2( 0.15f, 0.3f );
        float femurHipOffset = 0.9f;
        float femurKneeOffset = 0.9f;

        Vector2 calfSize = new Vector2( 0.1f, 0.35f );
        float calfKneeOffset = 0.9f;
        float calfAnkleOffset = 0.9f;

        Vector2 handSize = new Vector2( 0.13f, 0.15f );
        float handWristOffset = 0.75f;

        Vector2 headSize = new Vector2( 0.2f, 0.2f );
        float headNeckOffset = 0.95f;

        Vector2 footSize = new Vector2( 0.17f, 0.1f );
        float footAnkleOffset = 0.9f;

        /// <summary>
        /// After a release, gripB and gripG are kept for grabTimeout seconds so grab refuses the
        /// same geom straight away. noHitTimeout is the gap after which accumulated hitDamage is
        /// cleared.
        /// </summary>
        float grabTimeout = 0.2f;
        float noHitTimeout = 0.2f;
        /// <summary>
        /// Death happens once hitDamage goes strictly above this value. DamagePercent divides by
        /// it.
        /// </summary>
        int dieThreshold = 320;

        PhysicsSimulator world;
        ContentManager content;

        Body torso = null;
        GymnastTexture torsoTex = null;
        BodyReplay torsoReplay;

        Body arm = null;
        GymnastTexture armTex = null;
        BodyReplay armReplay;

        Body pelvis = null;
        GymnastTexture pelvisTex = null;
        BodyReplay pelvisReplay;

        Body femur = null;
        GymnastTexture femurTex = null;
        BodyReplay femurReplay;

        Body calf = null;
        GymnastTexture calfTex = null;
        BodyReplay calfReplay;

        Body hand = null;
        Geom handG = null;
        GymnastTexture handTex = null;
        BodyReplay handReplay;

        Body head = null;
        GymnastTexture headTex = null;
        BodyReplay headReplay;

        Body foot = null;
        Geom footG = null;
        GymnastTexture footTex = null;
        BodyReplay footReplay;



        /// <summary>
        /// gripR is the live pin joint, and Grabbed is true exactly while it is non-null. gripB and
        /// gripG outlive the joint until grabTimeout expires. gripOther links two gymnasts that
        /// share one joint by holding hands.
        /// </summary>
        PinJoint gripR = null;
        Body gripB = null;
        Geom gripG = null;
        Gymnast gripOther = null;
        float elapsedWithoutGrab = 0f;

        /// <summary>
        /// Revolute joints pin neighbouring parts at a point. The matching AngleJoint fields below
        /// drive the relative angle toward TargetAngle, using the softness and bias given to the
        /// constructor.
        /// </summary>
        RevoluteJoint neckR = null;
        RevoluteJoint shoulderR = null;
        RevoluteJoint wristR = null;
        RevoluteJoint stomachR = null;
        RevoluteJoint hipR = null;
        RevoluteJoint kneeR = null;
        RevoluteJoint ankleR = null;

        AngleJoint neck = null;
        AngleJoint shoulder = null;
        AngleJoint wrist = null;
        AngleJoint stomach = null;
        AngleJoint hip = null;
        AngleJoint knee = null;
        AngleJoint ankle = null;

        /// <summary>
        /// The unit quad shared by every body part; _drawQuad scales, rotates and translates it per
        /// part.
        /// </summary>
        VertexPositionTexture[] verts = null;
        VertexDeclaration vertDecl = null;
        Texture2D shadowTex = null;

        float jointS, jointB;

        /// <summary>
        /// Seconds since the last hit that added damage. update clears hitDamage once this passes
        /// noHitTimeout, so only hits in quick succession add up.
        /// </summary>
        float noHitElapsed = 0f;
        int hitDamage = 0;
        int groundWallHitCount = 0;
        bool dead = false;

        /// <summary>
        /// Incremented at the end of every construction and never decremented here. Collision
        /// groups are therefore 1, 2, 3… in creation order.
        /// </summary>
        static int GymnastCount;

        DamageTracker damageTrack = null;

        SoundReplay soundReplay = null;

        /// <summary>
        /// Parts are placed relative to already-positioned parts, so the torso must be created and
        /// positioned before its neighbours. Joints are made after every body is in place, because
        /// their anchors are computed from current positions.
        /// </summary>
        public Gymnast(PhysicsSimulator w, Vector2 pos, GymnastTextureSet set, float jointSoftness, float jointBias, GraphicsDevice d, ContentManager c)
        {
            world = w;
            content = c;

            jointS = jointSoftness;
            jointB = jointBias;

            // body parts.
            torso = BodyFactory.Instance.CreateRectangleBody(world, torsoSize.X, torsoSize.Y, 10);
            Geom torsoG = GeomFactory.Instance.CreateRectangleGeom(world, torso, torsoSize.X, torsoSize.Y, Vector2.Zero, 0f);
            // Farseer skips contacts between geoms sharing a non-zero collision group, so a
            // gymnast's own parts do not collide with each other. GymnastCount + 1 is used because
            // GymnastCount starts at 0.
            torsoG.CollisionGroup = GymnastCount + 1;
            torsoG.Collision += new Geom.CollisionEventHandler( this.bodyHit );
            torsoTex = new GymnastTexture(set.torso, d, content);
            torso.Position = pos;
            torso.Tag = new PhysicsTag((int)PhysicsObjectType.GymnastTorso, this);
            this.torsoReplay = new BodyReplay(this.torso);
            ReplayManager.addReplayObject( this.torsoReplay );

            head = BodyFactory.Instance.CreateRectangleBody(world, headSize.X, headSize.Y, 7);
            Geom headG = GeomFactory.Instance.CreateRectangleGeom(world, head, headSize.X, headSize.Y, Vector2.Zero, 0f);
            headG.CollisionGroup = GymnastCount + 1;
            headG.Collision += new Geom.CollisionEventHandler( this.bodyHit );
            headTex = new GymnastTexture(set.head, d, content);
            // Y grows upward here: the head centre sits 0.19 + 0.095 = 0.285 above the torso
            // centre, just overlapping the torso.
            head.Position = torso.Position + new Vector2(0, torsoSize.Y * 0.5f * torsoNeckOffset + headSize.Y * 0.5f * headNeckOffset);
            head.Tag = new PhysicsTag((int)PhysicsObjectType.GymnastHead, this);
            this.headReplay = new BodyReplay(this.head);
            ReplayManager.addReplayObject(this.headReplay);

            arm = BodyFactory.Instance.CreateRectangleBody(world, armSize.X, armSize.Y, 5);
            Geom armG = GeomFactory.Instance.CreateRectangleGeom(world, arm, armSize.X, armSize.Y, Vector2.Zero, 0f);
            armG.CollisionGroup = GymnastCount + 1;
            armTex = new GymnastTexture(set.arm, d, content);
            // The arm starts pointing up from the shoulder: its centre is 0.16 + 0.18 = 0.34 above
            // the torso centre.
            arm.Position = torso.Position + new Vector2(0, torsoSize.Y * 0.5f * torsoShoulderOffset + armSize.Y * 0.5f * armShoulderOffset);
            arm.Tag = new PhysicsTag((int)PhysicsObjectType.GymnastArm, this);
            this.armReplay = new BodyReplay(this.arm);
            ReplayManager.addReplayObject(this.armReplay);

            hand = BodyFactory.Instance.CreateRectangleBody(world, handSize.X, handSize.Y, 2.5f);
            handG = GeomFactory.Instance.CreateRectangleGeom(world, hand, handSize.X, handSize.Y, Vector2.Zero, 0f);
            handG.CollisionGroup = GymnastCount + 1;
            // The hand gets handHit instead of bodyHit, and its category is reset to All here
            // because grab and letGo switch it between Cat5 and All.
            handG.CollisionCategories = CollisionCategories.All;
            handG.Collision += new Geom.CollisionEventHandler( this.handHit );
            handTex = new GymnastTexture(set.hand, d, content);
            hand.Position = arm.Position + new Vector2(0, armSize.Y * 0.5f * armWristOffset + handSize.Y * 0.5f * handWristOffset);
            hand.Tag = new PhysicsTag((int)PhysicsObjectType.GymnastHand, this);
            this.handReplay = new BodyReplay(this.hand);
            ReplayManager.addReplayObject(this.handReplay);

            pelvis = BodyFactory.Instance.CreateRectangleBody(world, pelvisSize.X, pelvisSize.Y, 6);
            Geom pelvisG = GeomFactory.Instance.CreateRectangleGeom(world, pelvis, pelvisSize.X, pelvisSize.Y, Vector2.Zero, 0f);
            pelvisG.CollisionGroup = GymnastCount + 1;
            pelvisG.Collision += new Geom.CollisionEventHandler( this.bodyHit );
            pelvisTex = new GymnastTexture(set.pelvis, d, content);
            // The pelvis hangs below: 0.17 + 0.119 = 0.289 under the torso centre. femur, calf and
            // foot continue the chain downward in the same way.
            pelvis.Position = torso.Position - new Vector2(0, torsoSize.Y * 0.5f * torsoStomachOffset + pelvisSize.Y * 0.5f * pelvisStomachOffset);
            pelvis.Tag = new PhysicsTag((int)PhysicsObjectType.GymnastPelvis, this);
            this.pelvisReplay = new BodyReplay(this.pelvis);
            ReplayManager.addReplayObject(this.pelvisReplay);

            femur = BodyFactory.Instance.CreateRectangleBody(world, femurSize.X, femurSize.Y, 5);
            Geom femurG = GeomFactory.Instance.CreateRectangleGeom(world, femur, femurSize.X, femurSize.Y, Vector2.Zero, 0f);
            femurG.CollisionGroup = GymnastCount + 1;
            femurG.Collision += new Geom.CollisionEventHandler( this.bodyHit );
            femurTex = new GymnastTexture(set.femur, d, content);
            femur.Position = pelvis.Position - new Vector2(0, pelvisSize.Y * 0.5f * pelvisHipOffset + femurSize.Y * 0.5f * femurHipOffset);
            femur.Tag = new PhysicsTag((int)PhysicsObjectType.GymnastFemur, this);
            this.femurReplay = new BodyReplay(this.femur);
            ReplayManager.addReplayObject(this.femurReplay);

            calf = BodyFactory.Instance.CreateRectangleBody(world, calfSize.X, calfSize.Y, 3);
            Geom calfG = GeomFactory.Instance.CreateRectangleGeom(world, calf, calfSize.X, calfSize.Y, Vector2.Zero, 0f);
            calfG.CollisionGroup = GymnastCount + 1;
            calfG.Collision += new Geom.CollisionEventHandler( this.bodyHit );
            calfTex = new GymnastTexture(set.calf, d, content);
            calf.Position = femur.Position - new Vector2(0, femurSize.Y * 0.5f * femurKneeOffset + calfSize.Y * 0.5f * calfKneeOffset);
            calf.Tag = new PhysicsTag((int)PhysicsObjectType.GymnastCalf, this);
            this.calfReplay = new BodyReplay(this.calf);
            ReplayManager.addReplayObject(this.calfReplay);

            foot = BodyFactory.Instance.CreateRectangleBody(world, footSize.X, footSize.Y, 2f);
            // The foot geom has no collision handler attached here; foot contacts reach bodyHit
            // only through handlers on the other geom.
            footG = GeomFactory.Instance.CreateRectangleGeom(world, foot, footSize.X, footSize.Y, Vector2.Zero, 0f);
            footG.CollisionGroup = GymnastCount + 1;
            footTex = new GymnastTexture(set.foot, d, content);
            // Subtracting a negative X moves the foot 0.3 × 0.17 = 0.051 forward of the calf.
            foot.Position = calf.Position - new Vector2(footSize.X * -0.3f, calfSize.Y * 0.5f * calfAnkleOffset + footSize.Y * 0.5f * footAnkleOffset);
            foot.Tag = new PhysicsTag((int)PhysicsObjectType.GymnastFoot, this);
            this.footReplay = new BodyReplay(this.foot);
            ReplayManager.addReplayObject(this.footReplay);


            // joints..

            neckR = JointFactory.Instance.CreateRevoluteJoint(world, torso, head,
                head.Position - new Vector2(0, headSize.Y * 0.5f * headNeckOffset));
            // Each joint is a pair: the revolute joint holds the parts together at the anchor, and
            // the angle joint acts as a muscle that keeps their relative angle near TargetAngle,
            // which starts at zero.
            neck = JointFactory.Instance.CreateAngleJoint(world, torso, head, jointSoftness, jointBias);

            shoulderR = JointFactory.Instance.CreateRevoluteJoint(world, torso, arm,
                arm.Position - new Vector2(0, armSize.Y * 0.5f * armShoulderOffset));
            shoulder = JointFactory.Instance.CreateAngleJoint(world, torso, arm, jointSoftness, jointBias);

            wristR = JointFactory.Instance.CreateRevoluteJoint(world, arm, hand,
                arm.Position + new Vector2(0, armSize.Y * 0.5f * armWristOffset));
            wrist = JointFactory.Instance.CreateAngleJoint(world, arm, hand, jointSoftness, jointBias);

            stomachR = JointFactory.Instance.CreateRevoluteJoint(world, torso, pelvis,
                torso.Position - new Vector2(0, torsoSize.Y * 0.5f * torsoStomachOffset));
            stomach = JointFactory.Instance.CreateAngleJoint(world, torso, pelvis, jointSoftness, jointBias);

            hipR = JointFactory.Instance.CreateRevoluteJoint(world, pelvis, femur,
                pelvis.Position - new Vector2(0, pelvisSize.Y * 0.5f * pelvisHipOffset));
            hip = JointFactory.Instance.CreateAngleJoint(world, pelvis, femur, jointSoftness, jointBias);

            kneeR = JointFactory.Instance.CreateRevoluteJoint(world, femur, calf,
                femur.Position - new Vector2(0, femurSize.Y * 0.5f * femurKneeOffset));
            knee = JointFactory.Instance.CreateAngleJoint(world, femur, calf, jointSoftness, jointBias);

            ankleR = JointFactory.Instance.CreateRevoluteJoint(world, calf, foot,
                calf.Position - new Vector2(0, calfSize.Y * 0.5f * calfAnkleOffset));
            ankle = JointFactory.Instance.CreateAngleJoint(world, calf, foot, jointSoftness, jointBias);
            // The only joint given a non-zero starting target, so the foot rests angled 45° from
            // the calf.
            ankle.TargetAngle = MathHelper.ToRadians(-45f);

            // Only the torso is launched, at 20 units upward; the joints drag the other parts
            // along.
            torso.LinearVelocity = new Vector2(0, 20);

            // we're going to use the same rectangle for every body part (vertexes)
            _buildVerts();

            // One shadow texture is used behind every part in _drawQuad.
            this.shadowTex = content.Load<Texture2D>("Textures/shadow");

            this.damageTrack = new DamageTracker( this );
            ReplayManager.addReplayObject( this.damageTrack );

            // Incremented last, so every geom above got GymnastCount + 1 from before the
            // increment.
            ++GymnastCount;
        }

        public void update( float elapsedSec )
        {
            // Counts down only after a release (stale gripB with no joint). Once grabTimeout
            // passes, the same geom may be grabbed again.
            if ((gripB != null) && (gripR == null))
            {
                this.elapsedWithoutGrab += elapsedSec;
                if (elapsedWithoutGrab > grabTimeout)
                {
                    gripB = null;
                    gripG = null;
                }
            }

            // Once sleeping is set, nothing in update clears it; reset does.
            if (!sleeping)
            {
                float distCheck = (torsoSleepPos - torso.Position).Length();
                float rotCheck = Math.Abs( torsoSleepRotation - torso.TotalRotation );

                // With sleepDist 0.1 and rotation delta 0.05, a torso that drifts 0.05 per frame
                // stays anchored, while one that moves 0.2 re-anchors and restarts the 0.3 s
                // count.
                if ( (distCheck <= torsoSleepDist) &&
                     (rotCheck <= torsoSleepRotDelta) )
                {
                    torsoSleepTime += elapsedSec;
                    if (torsoSleepTime >= torsoSleepDuration)
                    {
                        sleeping = true;
                    }
                }
                else
                {
                    // On any larger move, the current pose becomes the new anchor and the timer
                    // restarts from zero.
                    torsoSleepPos = torso.Position;
                    torsoSleepRotation = torso.TotalRotation;
                    torsoSleepTime = 0f;
                }

                // A gripping gymnast never counts as asleep. This also undoes a sleep flag set
                // earlier in the same call.
                if (Grabbed)
                {
                    sleeping = false;
                    torsoSleepTime = 0f;
                }
            }


            // noHitElapsed is reset only in bodyHit, and only by hits that add damage.
            noHitElapsed += elapsedSec;
            if ( noHitElapsed > noHitTimeout )
            {
                hitDamage = 0;
            }
        }

        public void kill()
        {
        }

        /// <summary>
        /// Corners of a unit square centred on the origin. Texture v is 0 on the +Y edge, so images
        /// appear upright when Y points up. The array is drawn as a two-triangle fan.
        /// </summary>
        private void _buildVerts()
        {
            verts = new VertexPositionTexture[5];
            verts[0] = new VertexPositionTexture(new Vector3(-0.5f, 0.5f, 0f), new Vector2(0f, 0f));
            verts[1] = new VertexPositionTexture(new Vector3(0.5f, 0.5f, 0f), new Vector2(1f, 0f));
            verts[2] = new VertexPositionTexture(new Vector3(0.5f, -0.5f, 0f), new Vector2(1f, 1f));
            verts[3] = new VertexPositionTexture(new Vector3(-0.5f, -0.5f, 0f), new Vector2(0f, 1f));
            verts[4] = new VertexPositionTexture(new Vector3(-0.5f, 0.5f, 0f), new Vector2(0f, 0f));
        }

        /// <summary>
        /// Restores the standing pose with the same offsets as the constructor, clears velocities
        /// and relaunches the torso upward. Damage, grip and joint targets are not touched here.
        /// </summary>
        public void reset(Vector2 pos)
        {
            dead = false;

            torso.Position = pos;
            torso.Rotation = 0f;
            torso.LinearVelocity = new Vector2(0, 20);

            head.Position = torso.Position + new Vector2(0, torsoSize.Y * 0.5f * torsoNeckOffset + headSize.Y * 0.5f * headNeckOffset);
            head.Rotation = 0f;
            head.LinearVelocity = Vector2.Zero;

            arm.Position = torso.Position + new Vector2(0, torsoSize.Y * 0.5f * torsoShoulderOffset + armSize.Y * 0.5f * armShoulderOffset);
            arm.Rotation = 0f;
            arm.LinearVelocity = Vector2.Zero;

            hand.Position = arm.Position + new Vector2(0, armSize.Y * 0.5f * armWristOffset + handSize.Y * 0.5f * handWristOffset);
            hand.Rotation = 0f;
            hand.LinearVelocity = Vector2.Zero;

            pelvis.Position = torso.Position - new Vector2(0, torsoSize.Y * 0.5f * torsoStomachOffset + pelvisSize.Y * 0.5f * pelvisStomachOffset);
            pelvis.Rotation = 0f;
            pelvis.LinearVelocity = Vector2.Zero;

            femur.Position = pelvis.Position - new Vector2(0, pelvisSize.Y * 0.5f * pelvisHipOffset + femurSize.Y * 0.5f * femurHipOffset);
            femur.Rotation = 0f;
            femur.LinearVelocity = Vector2.Zero;

            calf.Position = femur.Position - new Vector2(0, femurSize.Y * 0.5f * femurKneeOffset + calfSize.Y * 0.5f * calfKneeOffset);
            calf.Rotation = 0f;
            calf.LinearVelocity = Vector2.Zero;

            foot.Position = calf.Position - new Vector2(footSize.X * -0.3f, calfSize.Y * 0.5f * calfAnkleOffset + footSize.Y * 0.5f * footAnkleOffset);
            foot.Rotation = 0f;
            foot.LinearVelocity = Vector2.Zero;


            // The sleep anchor is set to the new pose so the gymnast must hold still for a full
            // torsoSleepDuration before sleeping again.
            this.torsoSleepTime = 0f;
            this.torsoSleepPos = torso.Position;
            this.torsoSleepRotation = torso.Rotation;
            sleeping = false;
        }

        /// <summary>
        /// Collision handler for the torso, head, pelvis, femur and calf. It plays an impact sound,
        /// then adds damage scaled by the body part and the surface. Every path returns true except
        /// a hand hit while gripping, which returns false; Farseer skips the contact response when
        /// a handler returns false.
        /// </summary>
        bool bodyHit(Geom geom1, Geom geom2, ContactList cl)
        {
            PhysicsTag tag1 = (PhysicsTag)geom1.Body.Tag;
            PhysicsTag tag2 = (PhysicsTag)geom2.Body.Tag;

            // Largest closing speed over all contact points: the relative velocity at each point
            // projected on the contact normal, taken as an absolute value.
            float hardestImpact = 0f;

            // first we calculate our hardest impact.
            for (int i = 0; i < cl.Count; ++i)
            {
                Contact c = cl[i];

                Vector2 g1Velocity;
                geom1.Body.GetVelocityAtWorldPoint(ref c.Position, out g1Velocity);
                Vector2 g2Velocity;
                geom2.Body.GetVelocityAtWorldPoint(ref c.Position, out g2Velocity);

                Vector2 velocityDifference;
                Vector2.Subtract(ref g2Velocity, ref g1Velocity, out velocityDifference);
                float velocityDot;
                Vector2.Dot(ref velocityDifference, ref c.Normal, out velocityDot);

                hardestImpact = Math.Max(hardestImpact, Math.Abs(velocityDot));
            }


            PhysicsObjectType objType = PhysicsObjectType.GymnastHand;
            string cueName = null;

            // Tag IDs from GymnastTorso through GymnastFoot are treated as gymnast parts, and the
            // other geom's type decides the sound. If neither tag is in that range, objType stays
            // GymnastHand and no sound plays.
            if (tag1.ID >= (int)PhysicsObjectType.GymnastTorso && tag1.ID <= (int)PhysicsObjectType.GymnastFoot )
            {
                // g2 = environment surface
                objType = (PhysicsObjectType)tag2.ID;
            }
            else if (tag2.ID >= (int)PhysicsObjectType.GymnastTorso && tag2.ID <= (int)PhysicsObjectType.GymnastFoot )
            {
                // g1 = environment surface
                objType = (PhysicsObjectType)tag1.ID;
            }

            // Mat and Ground/Wall have their own cues. Any other non-hand type, including another
            // gymnast's part, plays BAR_HIT.
            if( objType == PhysicsObjectType.Mat )
            {
                cueName = "MAT_HIT";
            } else if (( objType == PhysicsObjectType.Ground)||( objType == PhysicsObjectType.Wall))
            {
                cueName = "GROUND_HIT";
            } else if ( objType != PhysicsObjectType.GymnastHand )
            {
                cueName = "BAR_HIT";
            }

            // play sound effects.
            if( cueName != null )
            {
                float gymVol;

                // Volume rises 20 per unit of impact from a base of 15, limited to 0–100. An
                // impact of 3 gives 75.
                gymVol = MathHelpers.clipToLimits( 15.0f + hardestImpact * 20f, 0, 100 );

                // Above 18 means an impact over 0.15. Keyframes for the sound replay are kept only
                // above 25, an impact over 0.5.
                if ( gymVol > 18 )
                {
                    Cue cue = null;

                    cue = SoundManager.getSound(cueName);
                    if ( cue != null )
                    {
                        cue.SetVariable( "Vol", gymVol );
                        cue.Play();

                        if ( (this.soundReplay != null) && ( gymVol > 25 ) )
                        {
                            this.soundReplay.addKeyframe( cue.Name, gymVol );
                        }
                    }
                }
            }

            // Dead gymnasts still make impact sounds but take no further damage.
            if (dead)
            {
                return true;
            }

            float dmgMultiplier = 1f;

            // Part multipliers: head ×4, foot ×0.4, others ×1. The branches are checked in order,
            // so a contact involving the head uses ×4 even if the other geom is some other part.
            if ((tag1.ID == (int)PhysicsObjectType.GymnastHead) || (tag2.ID == (int)PhysicsObjectType.GymnastHead))
            {
                dmgMultiplier = 4f;
            }
            else if ((tag1.ID == (int)PhysicsObjectType.GymnastPelvis) || (tag2.ID == (int)PhysicsObjectType.GymnastPelvis) ||
                (tag1.ID == (int)PhysicsObjectType.GymnastTorso) || (tag2.ID == (int)PhysicsObjectType.GymnastTorso) ||
                (tag1.ID == (int)PhysicsObjectType.GymnastFemur) || (tag2.ID == (int)PhysicsObjectType.GymnastFemur) )
            {
                // While gripping, a torso, pelvis or femur touching the gripped geom itself takes
                // no damage.
                if (Grabbed)
                {
                    if ((gripG.Equals(geom1)) || (gripG.Equals(geom2)))
                    {
                        // it's okay to get bumped near the grip point.
                        return true;
                    }
                }
            }
            else if ((tag1.ID == (int)PhysicsObjectType.GymnastFoot) || (tag2.ID == (int)PhysicsObjectType.GymnastFoot))
            {
                dmgMultiplier = 0.4f;
            }
            else if ((tag1.ID == (int)PhysicsObjectType.GymnastHand) || (tag2.ID == (int)PhysicsObjectType.GymnastHand))
            {
                // Hand contacts never cause damage while gripping and are dropped from the
                // simulation. When free, they cause damage only against Ground or Mat.
                if (Grabbed)
                {
                    // we don't get damaged when we slam into the bar.
                    return false;
                }
                else
                {
                    if ((tag1.ID != (int)PhysicsObjectType.Ground) && (tag2.ID != (int)PhysicsObjectType.Ground) &&
                        (tag1.ID != (int)PhysicsObjectType.Mat) && (tag2.ID != (int)PhysicsObjectType.Mat))
                    {
                        return true;
                    }
                }
            }

            // Walls cut damage to 30%. Ground and mat contacts are counted instead, even if they
            // turn out too weak to add damage, since the count comes before the threshold check.
            if ((tag1.ID == (int)PhysicsObjectType.Wall) || (tag2.ID == (int)PhysicsObjectType.Wall))
            {
                dmgMultiplier *= 0.3f;
            } else if ((tag1.ID == (int)PhysicsObjectType.Ground ) || (tag2.ID == (int)PhysicsObjectType.Ground ) ||
                (tag1.ID == (int)PhysicsObjectType.Mat ) || (tag2.ID == (int)PhysicsObjectType.Mat ))
            {
                this.groundWallHitCount++;
            }


            // Example: a head hitting a wall at impact 2 gives 2 × 8 × 4 × 0.3 = 19.2, truncated
            // to 19.
            int addDamage = (int)(hardestImpact * 8f * dmgMultiplier);

            // Anything up to 5 is ignored. A foot needs an impact of at least 1.875 to pass (1.875
            // × 8 × 0.4 = 6).
            if (addDamage <= 5)
            {
                return true;
            }

            // Restarting the timer lets this hit accumulate with the next one if it follows within
            // noHitTimeout.
            noHitElapsed = 0f;

            hitDamage += addDamage;

            // With a limit of 320, five head hits of 64 total exactly 320 and do not kill; a sixth
            // within the timeout does.
            if (!dead && (hitDamage > dieThreshold))
            {
                dead = true;
                OnDie.Invoke();
                // Going limp: the shoulder becomes fully soft with no bias, the other joints get
                // high softness, the trunk and hip targets return to straight, and any grip is
                // released.
                shoulder.Softness = 1f;
                shoulder.BiasFactor = 0f;

                neck.Softness = 0.7f;
                hip.Softness = 0.8f;
                knee.Softness = 0.8f;
                ankle.Softness = 0.8f;

                stomach.Softness = 0.8f;
                stomach.TargetAngle = 0f;
                hip.TargetAngle = 0f;

                this.letGo();
            }

            return true;
        }

        /// <summary>
        /// Outline view for debugging. It draws seven parts; the foot is not drawn.
        /// </summary>
        public void debugDraw(BasicEffect effect, GraphicsDevice device)
        {
            PrimitiveViewer.drawRect(effect, device,
                torso.Position, torso.Rotation, torsoSize, Color.DarkGreen);
            PrimitiveViewer.drawRect(effect, device,
                head.Position, head.Rotation, headSize, Color.LightPink);

            PrimitiveViewer.drawRect(effect, device,
                arm.Position, arm.Rotation, armSize, Color.Green);
            PrimitiveViewer.drawRect(effect, device,
                hand.Position, hand.Rotation, handSize, Color.LightPink);

            PrimitiveViewer.drawRect(effect, device,
                pelvis.Position, pelvis.Rotation, pelvisSize, Color.DarkBlue);
            PrimitiveViewer.drawRect(effect, device,
                femur.Position, femur.Rotation, femurSize, Color.Blue);
            PrimitiveViewer.drawRect(effect, device,
                calf.Position, calf.Rotation, calfSize, Color.LightPink);
        }

        /// <summary>
        /// Draws all eight parts with alpha blending, which is switched off again at the end. Each
        /// part gets its own depth layer, and parts are drawn in a fixed order from foot to arm.
        /// </summary>
        public void draw( Effect effect, GraphicsDevice device)
        {
            if (vertDecl == null)
            {
                // Created once on the first draw and reused afterward.
                vertDecl = new VertexDeclaration( device, VertexPositionTexture.VertexElements );
            }

            device.VertexDeclaration = vertDecl;

            device.RenderState.AlphaBlendEnable = true;

            _drawQuad(footTex, footSize, foot.Position, foot.Rotation, 0.4f, effect, device);
            _drawQuad(torsoTex, torsoSize, torso.Position, torso.Rotation, 0.3f, effect, device);
            _drawQuad(calfTex, calfSize, calf.Position, calf.Rotation, 0.3f, effect, device);
            _drawQuad(headTex, headSize, head.Position, head.Rotation, 0.2f, effect, device);
            _drawQuad(femurTex, femurSize, femur.Position, femur.Rotation, 0.2f, effect, device);
            _drawQuad(pelvisTex, pelvisSize, pelvis.Position, pelvis.Rotation, 0.1f, effect, device);
            _drawQuad(handTex, handSize, hand.Position, hand.Rotation, 0.1f, effect, device);
            _drawQuad(armTex, armSize, arm.Position, arm.Rotation, 0f, effect, device);

            device.RenderState.AlphaBlendEnable = false;
        }

        /// <summary>
        /// Draws the part twice with the same quad: first the shadow texture at 1.2× size and 0.05
        /// further along negative Z, then the part texture at its own size and depth. The effect
        /// must expose base_Tex and matWorld parameters and at least one pass.
        /// </summary>
        private void _drawQuad( GymnastTexture tex, Vector2 size, Vector2 pos, float rotation, float layer, Effect effect, GraphicsDevice device)
        {
            // shadow
            effect.Parameters["base_Tex"].SetValue( this.shadowTex );
            // Scale, then rotate about Z, then translate, so the unit quad becomes the part's
            // rectangle centred on its body position.
            effect.Parameters["matWorld"].SetValue(Matrix.CreateScale(size.X * 1.2f, size.Y * 1.2f, 1f) *
                Matrix.CreateRotationZ(rotation) *
                Matrix.CreateTranslation(new Vector3(pos, -(layer + 0.05f))));

            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();
            device.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleFan, verts, 0, 2);
            effect.CurrentTechnique.Passes[0].End();
            effect.End();

            //texture
            effect.Parameters["base_Tex"].SetValue(tex.Texture);
            effect.Parameters["matWorld"].SetValue(Matrix.CreateScale(size.X, size.Y, 1f) *
                Matrix.CreateRotationZ(rotation) *
                Matrix.CreateTranslation(new Vector3(pos, -layer)));

            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();
            device.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleFan, verts, 0, 2);
            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }

        /// <summary>
        /// Applies one value to all seven angle joints, overriding the constructor values and any
        /// death-time softening.
        /// </summary>
        public void setJointSoftnessAll(float softness)
        {
            shoulder.Softness = softness;
            neck.Softness = softness;
            wrist.Softness = softness;
            stomach.Softness = softness;
            hip.Softness = softness;
            knee.Softness = softness;
            ankle.Softness = softness;
        }

        public void setJointBiasAll(float bias)
        {
            shoulder.BiasFactor = bias;
            neck.BiasFactor = bias;
            wrist.BiasFactor = bias;
            stomach.BiasFactor = bias;
            hip.BiasFactor = bias;
            knee.BiasFactor = bias;
            ankle.BiasFactor = bias;
        }

        /// <summary>
        /// Sets Farseer's linear and rotational drag on all eight bodies alike.
        /// </summary>
        public void setLinearDampingAll(float damping)
        {
            torso.LinearDragCoefficient = damping;
            head.LinearDragCoefficient = damping;
            hand.LinearDragCoefficient = damping;
            pelvis.LinearDragCoefficient = damping;
            arm.LinearDragCoefficient = damping;
            femur.LinearDragCoefficient = damping;
            calf.LinearDragCoefficient = damping;
            foot.LinearDragCoefficient = damping;
        }

        public void setAngularDampingAll(float damping)
        {
            torso.RotationalDragCoefficient = damping;
            head.RotationalDragCoefficient = damping;
            hand.RotationalDragCoefficient = damping;
            pelvis.RotationalDragCoefficient = damping;
            arm.RotationalDragCoefficient = damping;
            femur.RotationalDragCoefficient = damping;
            calf.RotationalDragCoefficient = damping;
            foot.RotationalDragCoefficient = damping;
        }

        /// <summary>
        /// Pins the hand centre to the body's own origin.
        /// </summary>
        public void grab( Body b, Geom g )
        {
            this.grab( b, g, Vector2.Zero );
        }

        public void grab( Body b, Geom g, Vector2 offset )
        {
            // Refused while already gripping, while dead, or for the geom released less than
            // grabTimeout ago. g must not be null, since Equals is called on it.
            if ((gripR == null) && (!g.Equals(gripG)) && !dead)
            {
                // A stiff zero-length pin between the hand centre and the given offset on b, so
                // the hand hangs from that point.
                gripR = JointFactory.Instance.CreatePinJoint(world, hand, Vector2.Zero, b, offset);
                gripR.Softness = 0.1f;
                gripR.BiasFactor = 0.9f;
                gripR.TargetDistance = 0f;
                gripB = b;
                gripG = g;
                elapsedWithoutGrab = 0f;
                // While gripping, the hand's category is narrowed to Cat5, so only geoms that
                // collide with Cat5 still touch it. letGo restores All.
                handG.CollisionCategories = CollisionCategories.Cat5;

                if (this.OnGrab != null)
                {
                    this.OnGrab.Invoke( b, g );
                }
            }
        }

        /// <summary>
        /// Adopts a joint another gymnast created instead of making one. It is used for
        /// hand-to-hand grips so both gymnasts refer to the same PinJoint. OnGrab is not raised.
        /// </summary>
        public void forceGrab(Body b, Geom g, PinJoint j)
        {
            if ((gripR == null) && !dead)
            {
                gripR = j;
                gripB = b;
                gripG = g;
                elapsedWithoutGrab = 0f;
                handG.CollisionCategories = CollisionCategories.Cat5;
            }
        }

        /// <summary>
        /// Removes and disposes the joint and restores the hand's collision category. gripB and
        /// gripG are kept so the grab timeout can block an instant re-grab. Does nothing when not
        /// gripping.
        /// </summary>
        public void letGo()
        {
            if (gripR != null)
            {
                world.Remove(gripR);
                gripR.Dispose();
                gripR = null;
                elapsedWithoutGrab = 0f;
                handG.CollisionCategories = CollisionCategories.All;

                if (this.OnRelease != null)
                {
                    this.OnRelease.Invoke( this.gripB, this.gripG );
                }

                // For shared hand-to-hand joints, the partner is released too. Its own letGo calls
                // back here, but gripR is already null by then, so the recursion stops.
                if(gripOther != null )
                {
                    gripOther.letGo();
                    gripOther = null;
                }
            }
        }

        /// <summary>
        /// Handles contacts on this gymnast's hand. Whichever geom is tagged GymnastHand is treated
        /// as ours. The other geom becomes a grab target only if it is tagged GymnastHand (another
        /// gymnast) or GymnastFoot.
        /// </summary>
        bool handHit(Geom geomA, Geom geomB, ContactList cl)
        {
            PhysicsTag tagA = (PhysicsTag)geomA.Body.Tag;
            PhysicsTag tagB = (PhysicsTag)geomB.Body.Tag;

            Gymnast other = null;
            Gymnast mine = null;
            Geom hitG = null;
            Geom hitGOther = null;

            if (tagA.ID == (int)PhysicsObjectType.GymnastHand)
            {
                mine = (Gymnast)tagA.Obj;
                hitG = geomA;

                int otherID = tagB.ID;

                // Only hand-to-hand contact records the other gymnast; that drives the
                // shared-joint path below.
                if (otherID == (int)PhysicsObjectType.GymnastHand)
                {
                    other = (Gymnast)tagB.Obj;
                    hitGOther = geomB;
                }
                else if (otherID == (int)PhysicsObjectType.GymnastFoot)
                {
                    hitGOther = geomB;
                }
            }
            else if (tagB.ID == (int)PhysicsObjectType.GymnastHand)
            {
                mine = (Gymnast)tagB.Obj;
                hitG = geomB;

                int otherID = tagA.ID;

                if (otherID == (int)PhysicsObjectType.GymnastHand)
                {
                    other = (Gymnast)tagA.Obj;
                    hitGOther = geomA;
                }
                else if (otherID == (int)PhysicsObjectType.GymnastFoot)
                {
                    hitGOther = geomA;
                }
            }

            // While gripping, every hand contact returns false and is skipped by the simulation,
            // which lets the hand sit on the gripped object without contact forces.
            if (!Grabbed)
            {
                if ((mine != null) && (hitGOther != null))
                {
                    // grab can refuse (timeout, dead), and the contact is still dropped by the
                    // return below in that case.
                    mine.grab(hitGOther.Body, hitGOther);

                    if (other != null)
                    {
                        // Passes our new joint to the other gymnast. The check below confirms both
                        // actually ended up on the same joint before linking them.
                        other.forceGrab(hitG.Body, hitG, gripR);

                        // Each keeps the other when they share the joint, so either letting go
                        // frees both.
                        if (Grabbed && other.gripR == gripR)
                        {
                            gripOther = other;
                            other.gripOther = this;
                        }
                    }

                    // Returning false after a grab attempt keeps the contact from pushing the hand
                    // off the target.
                    return false;
                }
            }
            else
            {
                // no special treatment of other objects...
                return false;
            }

            return true;
        }

        /// <summary>
        /// An axis-aligned box around the torso that is big enough for the whole standing figure.
        /// It is built from the joint offsets and does not follow the current rotation.
        /// </summary>
        public AABB getHitZone()
        {
            float minX = -torsoSize.X * 0.5f;
            float maxX = torsoSize.X * 0.5f;

            // Distance from the torso centre to the bottom of the foot: 0.17 + 0.203 + 0.27 +
            // 0.315 + 0.095 = 1.053. The top of the hand is 0.16 + 0.394 + 0.131 = 0.685 above.
            float minY = -(torsoSize.Y * 0.5f * torsoStomachOffset +
                                pelvisSize.Y * 0.5f * (pelvisStomachOffset + pelvisHipOffset) +
                                femurSize.Y * 0.5f * (femurHipOffset + femurKneeOffset) +
                                calfSize.Y * 0.5f * (calfKneeOffset + calfAnkleOffset) +
                                footSize.Y * 0.5f * (footAnkleOffset + 1f));

            float maxY = torsoSize.Y * 0.5f * torsoShoulderOffset +
                                armSize.Y * 0.5f * (armShoulderOffset + armWristOffset) +
                                handSize.Y * 0.5f * (handWristOffset + 1f);

            // Both corners are scaled 1.2× about the torso centre, giving about −0.12…0.12 in X
            // and −1.264…0.822 in Y relative to it.
            return new AABB( this.torso.Position + new Vector2(minX, minY)*1.2f, this.torso.Position + new Vector2(maxX, maxY)*1.2f );
        }

        // PROPERTIES

        public bool Grabbed { get { return (gripR != null); } }
        /// <summary>
        /// Dead has a public setter that changes only the flag; it does not loosen joints or
        /// release the grip as death in bodyHit does.
        /// </summary>
        public bool Sleeping { get { return this.sleeping; } }
        public bool Dead { get { return this.dead; } set { this.dead = value; } }

        /// <summary>
        /// The goal-angle setters are ignored once dead, so control input cannot stiffen a limp
        /// body.
        /// </summary>
        public float ShoulderGoalAngle
        {
            get { return shoulder.TargetAngle; }
            set
            {
                if (!dead)
                {
                    shoulder.TargetAngle = value;
                }
            }
        }

        public float HipGoalAngle
        {
            get { return hip.TargetAngle; }
            set
            {
                if (!dead)
                {
                    hip.TargetAngle = value;
                }
            }
        }

        public float StomachGoalAngle
        {
            get { return stomach.TargetAngle; }
            set
            {
                if (!dead)
                {
                    stomach.TargetAngle = value;
                }
            }
        }

        public float KneeGoalAngle
        {
            get { return knee.TargetAngle; }
            set
            {
                if (!dead)
                {
                    knee.TargetAngle = value;
                }
            }
        }

        public Body TorsoBody { get { return this.torso; } }
        public Body HandBody { get { return this.hand; } }

        /// <summary>
        /// Write-only: the same offset is given to all eight body replays.
        /// </summary>
        public Vector2 PlaybackOffset
        {
            set {
                this.torsoReplay.Offset = value;
                this.headReplay.Offset = value;
                this.armReplay.Offset = value;
                this.handReplay.Offset = value;
                this.pelvisReplay.Offset = value;
                this.femurReplay.Offset = value;
                this.calfReplay.Offset = value;
                this.footReplay.Offset = value;
            }
        }

        /// <summary>
        /// Fraction of the death limit, for example 160 / 320 = 0.5. The setter converts back,
        /// truncating: 0.5 gives 160.
        /// </summary>
        public float DamagePercent { get { return (float)(hitDamage)/ (float)(dieThreshold);} set { hitDamage = (int)(dieThreshold*value); } }
        /// <summary>
        /// Counts only ground and mat contacts that reached the surface check in bodyHit; wall
        /// contacts are not included.
        /// </summary>
        public int GroundWallHitCount { get{ return this.groundWallHitCount; } }

        public SoundReplay SoundReplay { set { this.soundReplay = value; } }
    }
}
