// A stand-in for the GamerServices namespace of XNA Framework 3.1: the game imports it and calls
// nothing in it, so it holds one empty placeholder.
namespace Microsoft.Xna.Framework.GamerServices
{
    internal static class Placeholder
    {
    }
}
