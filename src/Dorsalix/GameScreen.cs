using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Dorsalix
{
    /// <summary>
    /// Base for screens run by the screen manager; update runs before draw each frame.
    /// </summary>
    public abstract class GameScreen
    {
        public abstract void loadResources(GraphicsDevice d, ContentManager c);
        public abstract void enter(GraphicsDevice d, ContentManager c);         //called when first entering.

        public abstract void exit();                                            //called when exiting.

        public virtual void beingStacked() { }                                  //called when being stack-loaded.
        public virtual void regainedTop() { }                                   //called when the screen was married, and a PopScreen removed the new screen.

        /// <summary>
        /// allowInput is false when input should be ignored, and the return value reports whether
        /// this screen used the frame.
        /// </summary>
        public abstract bool update(float elapsedSec, bool allowInput);         //called every frame.  The logic.

        public abstract void draw(GraphicsDevice device);                       //called every frame after the update.

        public virtual void drawOnTop(GraphicsDevice device) { }                //called every frame after the bottom screens draw.  used to draw menus that need to be on top.
    }
}
