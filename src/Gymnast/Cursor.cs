/*
 * Moves an on-screen pointer with the left thumbstick or the mouse, keeps it inside the viewport
 * and draws it with its own SpriteBatch. The viewport size is read once, in the constructor.
 * update must run each frame to move the pointer; it reports whether the A button or the left
 * mouse button is down.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Dorsalix;
#endregion

namespace Gymnast
{
    class Cursor
    {
        private Vector2 mPos;
        private Vector2 mScreenSize;
        private Texture2D mTex;
        private SpriteBatch mSpriteBatch;

        private MouseState mOldMouse;

        /// <summary>
        /// Pixels per second at full stick deflection.
        /// </summary>
        private float mMoveSpeed = 500.0f;

        public Cursor(string texture, ContentManager content)
        {
            mScreenSize = new Vector2(ScreenManager.Game.GraphicsDevice.Viewport.Width, ScreenManager.Game.GraphicsDevice.Viewport.Height);
            mPos = mScreenSize / 2.0f;
            mTex = content.Load<Texture2D>(texture);
        }

        public bool update(float elapsedSec)
        {
            MouseState curMouse = Mouse.GetState();
            DorsalixPadState pad = InputManager.getPadState(PlayerIndex.One);
            
            // For example, full right at 0.016 s moves the pointer 8 pixels. Y is negated because
            // stick up is positive while screen Y grows downward.
            Vector2 move = pad.ThumbSticks.Left * (mMoveSpeed * elapsedSec);
            move.Y = -move.Y;

            // The mouse is considered only when the stick moves the pointer less than 0.1 pixel.
            // If the mouse then moved more than 1 pixel since the last update, the pointer jumps
            // straight to it.
            if (move.LengthSquared() < 0.01f)
            {
                float mag = (new Vector2(curMouse.X, curMouse.Y) - new Vector2(mOldMouse.X, mOldMouse.Y)).Length();

                if (mag > 1.0f)
                {
                    move = new Vector2(curMouse.X, curMouse.Y) - mPos;
                }
            }
            
            mPos += move;

            Vector2 min = Vector2.Zero;
            // The ref overload needs variables, hence the local min. mScreenSize is the upper
            // bound.
            MathHelpers.clipToLimits(ref mPos, ref min, ref mScreenSize);

            // The mouse state is saved for the next frame's movement check. Before the first
            // update it is the default (0, 0), so a mouse anywhere else counts as moved and the
            // pointer snaps to it.
            mOldMouse = curMouse;

            // This is the held state, not a new press, so it stays true on every frame the button
            // is down.
            return (pad.Buttons.A == ButtonState.Pressed || curMouse.LeftButton == ButtonState.Pressed);
        }
        
        public void draw(ref Matrix viewProj, GraphicsDevice device)
        {
            // Created on first draw because the device is only supplied here.
            if (mSpriteBatch == null) mSpriteBatch = new SpriteBatch(device);
            
            mSpriteBatch.Begin();
            mSpriteBatch.Draw(mTex, mPos, Color.White);
            mSpriteBatch.End();
        }

        public Vector2 Position
        {
            get
            {
                return mPos;
            }
            set
            {
                mPos = value;
            }
        }
    }
}
