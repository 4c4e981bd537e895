/*
 * Draws a thumbstick indicator made of a base texture, an extra texture when the stick is clicked,
 * and a knob moved away from the base by the stick value. The caller sets Stick and Clicked and
 * then calls draw inside a SpriteBatch that it has already begun.
 */
namespace Gymnast
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Content;
    using Dorsalix;

    /// <summary>
    /// sprite class for an analog point controlled by the left thumbstick.
    /// </summary>
    class AnalogSprite
    {
        private Texture2D back;
        private Texture2D top;
        private Texture2D click;

        private bool clicked;

        private Vector2 pos = Vector2.Zero;
        private Vector2 scale = Vector2.One;
        private Vector2 stick = Vector2.Zero;
        /// <summary>
        /// Pixel offset of the knob at full stick deflection, before resolution scaling.
        /// </summary>
        private float moveScale = 24.0f;

        public AnalogSprite(Vector2 basePos, Vector2 baseScale, ContentManager c)
        {
            back = c.Load<Texture2D>("Textures/analogBack");
            top = c.Load<Texture2D>("Textures/analogTop");
            click = c.Load<Texture2D>("Textures/analogClick");

            pos = basePos;
            scale = baseScale;
            clicked = false;

            // Scales the knob travel to the current resolution. For example, a factor of 1.5 gives
            // 36 pixels at full deflection.
            moveScale *= ScreenCoord.ResConvertFactor.X;
        }

        public void draw(SpriteBatch sb)
        {
            // The click texture and the base share layer depth 0, and the knob uses 0.2. How these
            // depths order them depends on the sort mode the caller passed to Begin.
            if (clicked)
            {
                sb.Draw(click, pos, new Rectangle(0, 0, click.Width, click.Height), Color.White, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
            }

            sb.Draw(back, pos, new Rectangle(0, 0, back.Width, back.Height), Color.White, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
            // The knob moves by stick × moveScale. A stick of (0.5, −1), already flipped, shifts
            // the knob 12 right and 24 up at the default scale.
            sb.Draw(top, (pos + (stick * moveScale)), new Rectangle(0, 0, top.Width, top.Height), Color.White, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.2f);
        }

        public Vector2 Stick
        {
            get
            {
                return stick;
            }
            set
            {
                stick = value;
                // Gamepad Y is positive upward and screen Y grows downward, so Y is negated on
                // store. The getter returns the flipped value.
                stick.Y = -stick.Y;
            }
        }

        public bool Clicked
        {
            get
            {
                return clicked;
            }
            set
            {
                clicked = value;
            }
        }
    }
}
