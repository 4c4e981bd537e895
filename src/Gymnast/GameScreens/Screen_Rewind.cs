/*
 * Plays the replay backwards at 30% speed for as long as the player holds B. Entering puts
 * ReplayManager into Playing and exiting puts it back into Recording. Each update steps playback
 * time back by a share of elapsed time, limited by the remaining budget, and pops the screen once
 * B is up.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Dorsalix;
#endregion

namespace Gymnast.GameScreens
{
    /// <summary>
    /// screen to do the actual rewind/playback stuff
    /// </summary>
    class Screen_Rewind : GameScreen
    {
        private float mTimeRemaining;
        private Screen_HighBar mHighBar;
        private float mEndTime;
        private DorsalixPadState mPad;

        public Screen_Rewind(Screen_HighBar hb, float timeLeft, float endTime)
        {
            mHighBar = hb;
            mTimeRemaining = timeLeft;
            mEndTime = endTime;
            // Reads pad 0's state up front. update reads it again every frame.
            mPad = InputManager.getPadState(0);
        }

        public override void enter(GraphicsDevice d, ContentManager c)
        {
            ReplayManager.RecordState = ReplayManager.RecordMode.Playing;
        }
        public override void loadResources(GraphicsDevice d, ContentManager c) { }
        public override void exit()
        {
            ReplayManager.RecordState = ReplayManager.RecordMode.Recording;
        }

        public override bool update(float elapsedSec, bool allowInput)
        {
            // we'll play at reduced speed...
            float t = elapsedSec * 0.3f;

            // don't blow through the end...
            if (t > mTimeRemaining)
            {
                // The total rewind never exceeds the time left. Once that reaches 0, t stays 0 and
                // playback holds still while B is down.
                t = mTimeRemaining;
            }

            mTimeRemaining -= t;
            // A negative delta moves playback backwards.
            ReplayManager.playbackAddTime(-t);

            mPad = InputManager.getPadState(0);

            // this ends when the player we're rewinding tells us to...
            if (mPad.Buttons.B == ButtonState.Released)
            {
                ScreenManager.popScreen();
            }

            return true;
        }

        public override void draw(GraphicsDevice device)
        {
            
        }
    }
}
