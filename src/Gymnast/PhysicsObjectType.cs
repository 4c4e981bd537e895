using FarseerGames.FarseerPhysics.Enums;

namespace Gymnast
{
    /// <summary>
    /// Kinds of physics bodies; the gymnast's body parts come first, then the apparatus and the
    /// scenery.
    /// </summary>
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
    /// Names the props use for PhysicsObjectType values, and the categories a hand can grab.
    /// </summary>
    internal static class Defines
    {
        public const int PROP_SLIDERBAR = (int)PhysicsObjectType.SliderBar, PROP_TRAPEZE = (int)PhysicsObjectType.Trapeze, HANDLE_GYMNAST = (int)PhysicsObjectType.GymnastHand;
        public const CollisionCategories CAT_GRABBABLES = CollisionCategories.All & ~CollisionCategories.Cat5;
    }

    internal static class PropIDs
    {
        public const PhysicsObjectType BAR = PhysicsObjectType.Bar, SPRING = PhysicsObjectType.SpringBar;
    }

    internal static class GymnastParts
    {
        public const PhysicsObjectType BODY = PhysicsObjectType.GymnastHand;
    }
}
