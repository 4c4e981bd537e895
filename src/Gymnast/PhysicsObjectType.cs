/*
 * Lists the kinds of physics objects, gymnast body parts first and props after, and defines the
 * collision mask used for grabbing.
 */
using FarseerGames.FarseerPhysics.Enums;

namespace Gymnast
{
    internal enum PhysicsObjectType
    {
        // gymnast objects
        GymnastTorso,
        GymnastArm,
        GymnastHand,
        GymnastHead,
        GymnastPelvis,
        GymnastFemur,
        GymnastCalf,
        GymnastFoot,
        // props
        Bar,
        SliderBar,
        SpringBar,
        Trapeze,
        FerrisWheel,
        BambooBar,
        Wall,
        Mat,
        Ground
    }

    /// <summary>
    /// The categories a hand can grab.
    /// </summary>
    internal static class Defines
    {
        /// <summary>
        /// Every collision category except Cat5, so a body in Cat5 falls outside the grabbable set.
        /// </summary>
        public const CollisionCategories CAT_GRABBABLES = CollisionCategories.All & ~CollisionCategories.Cat5;
    }
}
