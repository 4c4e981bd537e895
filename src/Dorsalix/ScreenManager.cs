using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Dorsalix
{
    /// <summary>
    /// Stack of screens: the top screen updates first and draws last. screenArray is a copy indexed
    /// from the top down.
    /// </summary>
    public static class ScreenManager
    {
        private static Game game = null;
        private static Stack<GameScreen> screenStack = new Stack<GameScreen>();
        private static GameScreen[] screenArray = new GameScreen[0];

        public static void pushScreen(GameScreen s, GraphicsDevice d, ContentManager c)
        {
            Logger.writeString("ScreenManager::pushScreen: " + s.GetType().Name);
            
            // if the current screen is there, let it know it's being stacked...
            if (screenStack.Count > 0)
                screenStack.Peek().beingStacked();

            // push the screen on the stack...
            screenStack.Push(s);

            // initialize the new screen...
            screenStack.Peek().loadResources(d, c);
            // loadResources is called before enter on every push, not only the first one.
            screenStack.Peek().enter(d, c);

            // update the array copy...
            screenArray = new GameScreen[screenStack.Count];
            // The copy lets update and draw iterate safely while screens push or pop themselves.
            screenStack.CopyTo(screenArray, 0);
        }

        public static void popScreen()
        {
            Logger.writeString("ScreenManager::popScreen");

            // make sure there is something there..
            if (screenStack.Count > 0)
            {
                // exit that screen...
                screenStack.Peek().exit();
                // remove it from the stack...
                screenStack.Pop();
            }

            // if there is still another screen in queue, alert it of the fact that it's the new top...
            if (screenStack.Count > 0)
                screenStack.Peek().regainedTop();

            // update the array copy...
            screenArray = new GameScreen[screenStack.Count];
            // Popping an empty stack does nothing, and regainedTop is not called in that case.
            screenStack.CopyTo(screenArray, 0);
        }

        public static void swapScreen(GameScreen s, GraphicsDevice d, ContentManager c)
        {
            Logger.writeString("ScreenManager::swapScreen - new screen: " + s.GetType().Name);

            // make sure there is something there..
            if (screenStack.Count > 0)
            {
                // exit that screen...
                screenStack.Peek().exit();
                // remove it from the stack...
                screenStack.Pop();
            }

            // pushScreen already rebuilds screenArray, so the copy that follows writes into an
            // array that is already current.
            pushScreen(s, d, c);

            // update the array copy...
            screenStack.CopyTo(screenArray, 0);
        }

        /// <summary>
        /// The step is capped at 0.1 s, so a long stall reaches the screens as at most 0.1 s.
        /// </summary>
        public static void update(float elapsedSec)
        {
            // cap elapsedSec...
            elapsedSec = Math.Min(elapsedSec, 0.1f);

            // update effect...
            FullScreenEffect.update(elapsedSec);

            // update ALL screens...
            bool allowInput = true;
            // Only the first screen that returns true gets allowInput; the screens below still
            // update with input disabled.
            for (int i = 0; i < screenArray.Length; i++)
            {
                bool inputHandled = screenArray[i].update(elapsedSec, allowInput);
                if (inputHandled)
                {
                    // we still need to update all screens even if they don't allow input, so
                    // don't use a "break", just turn off allowInput...
                    if (allowInput)
                        allowInput = false;
                }

            }
        }

        /// <summary>
        /// Drawing runs from the bottom of the stack to the top. drawOnTop runs after the
        /// full-screen effect finishes, so the effect does not apply to it.
        /// </summary>
        public static void draw(GraphicsDevice device)
        {
            // clear to black...
            device.Clear(Color.Black);

            // start screen effect...
            FullScreenEffect.begin();

            // draw ALL screens...  (backwards so top is last)
            for (int i = screenArray.Length - 1; i >= 0; i--)
            {
                screenArray[i].draw(device);
            }

            // finish screen effect...
            FullScreenEffect.finish();

            // draw on top now...
            for (int i = screenArray.Length-1; i >= 0; i--)
            {
                screenArray[i].drawOnTop(device);
            }
        }

        // properties...
        public static int ScreenCount { get { return screenStack.Count; } }

        public static Game Game { get { return game; } set { game = value; } }
    }
}
