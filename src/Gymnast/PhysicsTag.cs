/*
 * Pairs an integer ID with an arbitrary object reference in one small holder.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Mathematics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Interfaces;
using FarseerGames.FarseerPhysics.Factories;

namespace Gymnast
{
    class PhysicsTag
    {
        public int ID;
        /// <summary>
        /// Typed as Object, so readers must cast it back to whatever type was stored.
        /// </summary>
        public Object Obj;

        public PhysicsTag(int id, Object obj)
        {
            ID = id;
            Obj = obj;
        }
    }
}
