/*
 * Keeps a list of on-screen text entries that callers create through the add methods and then
 * adjust directly through the returned DisplayString objects. Update moves, scales and rotates
 * each entry by its velocities and, for entries with a limited life, fades them in and out and
 * drops them when that life ends. draw renders every enabled entry with its own font, colour,
 * origin and scale into a sprite batch the caller has begun.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Dorsalix;

namespace Gymnast
{
    public class TextDisplay
    {
        public class DisplayString
        {
            public string text = "";
            public Vector2 pos = Vector2.Zero;
            public Vector2 vel = Vector2.Zero;
            public Vector2 scale = Vector2.One;
            public Vector2 scaleVel = Vector2.Zero;
            public Vector2 origin = Vector2.Zero;
            public Color color = Color.White;
            public bool enabled = true;
            /// <summary>
            /// Life runs lifePos from 0 to 1 at lifeSpeed per second; fadeInTo and fadeOutFrom are
            /// fractions of that span.
            /// </summary>
            public bool lifeLimited = false;
            public float lifePos = 0;
            public float lifeSpeed = 1.0f;
            public float fadeInTo = 0.1f;
            public float fadeOutFrom = 0.9f;
            public float angle = 0;
            public float omega = 0;
            public SpriteFont font;
        }

        private List<DisplayString> mDispStrings = new List<DisplayString>();
        private List<DisplayString> mToRemove = new List<DisplayString>();

        public void Update(float elapsedSec)
        {
            // update positions/lifetimes...
            mToRemove.Clear();
            // Entries that expire are collected in mToRemove and removed after the loop, because
            // the list cannot change while it is being enumerated.
            foreach (DisplayString ds in mDispStrings)
            {
                // update lifetime...
                if (ds.lifeLimited)
                {
                    float alpha = 1.0f;
                    ds.lifePos += elapsedSec * ds.lifeSpeed;
                    if (ds.lifePos >= 1.0f)
                    {
                        mToRemove.Add(ds);
                        continue;
                    }
                    // With fadeInTo 0.1 and fadeOutFrom 0.9, lifePos 0.05 gives alpha 0.5 and
                    // lifePos 0.95 gives 1 - 0.05 / 0.1 = 0.5; between them alpha is 1.
                    if (ds.lifePos < ds.fadeInTo)
                        alpha = ds.lifePos / ds.fadeInTo;
                    else if (ds.lifePos > ds.fadeOutFrom)
                        alpha = 1.0f - (ds.lifePos - ds.fadeOutFrom) / (1.0f - ds.fadeOutFrom);
                    // Only the alpha is replaced; the colour's RGB is kept.
                    ds.color = new Color(new Vector4(ds.color.ToVector3(), alpha));
                }


                // update position...
                ds.pos += ds.vel * elapsedSec;
                ds.scale += ds.scaleVel * elapsedSec;

                ds.angle = MathHelpers.normalizeAngle(ds.angle + ds.omega * elapsedSec);
            }

            // Expired entries skip the movement step for their final frame, since the loop
            // continues past it.
            foreach (DisplayString ds in mToRemove)
                mDispStrings.Remove(ds);
        }

        public void draw(SpriteBatch sb)
        {
            foreach (DisplayString ds in mDispStrings)
            {
                if (ds.enabled)
                {
                    TextHelper.multiLineText(sb, ds.font, ds.text, ds.pos, ds.color, ds.angle, ds.origin, ds.scale, SpriteEffects.None, 0);
                }
            }
        }

        public DisplayString addStaticText(string text, Vector2 pos, Vector2 scale, Color col, string font)
        {
            DisplayString ds = new DisplayString();
            ds.text = text;
            ds.pos = pos;
            ds.scale = scale;
            ds.font = SpriteFontManager.getFont(font);
            ds.color = col;
            mDispStrings.Add(ds);
            return ds;
        }

        public DisplayString addStaticTextCentered(string text, Vector2 pos, Vector2 scale, Color col, string font)
        {
            DisplayString ds = new DisplayString();
            ds.text = text;
            ds.font = SpriteFontManager.getFont(font);
            // Origin at half the measured size makes pos the text's centre, and scaling and
            // rotation happen about that centre.
            Vector2 size = TextHelper.measureMultiLine(ds.font, ds.text);
            ds.pos = pos;
            ds.origin = size / 2;
            ds.scale = scale;
            ds.color = col;
            mDispStrings.Add(ds);
            return ds;
        }

        public DisplayString addLimitedTextCentered(string text, float lifeTime, Vector2 pos, Vector2 scale, Color col, string font)
        {
            DisplayString ds = new DisplayString();
            ds.text = text;
            ds.lifeLimited = true;
            // Turns a lifetime in seconds into a per-second rate, e.g. 2 seconds gives 0.5, so
            // lifePos reaches 1 after 2 seconds.
            ds.lifeSpeed = 1.0f / lifeTime;
            ds.font = SpriteFontManager.getFont(font);
            Vector2 size = TextHelper.measureMultiLine(ds.font, ds.text);
            ds.pos = pos;
            ds.origin = size / 2;
            ds.scale = scale;
            ds.color = col;
            mDispStrings.Add(ds);
            return ds;
        }

        public void remove(DisplayString ds)
        {
            // An entry that is not in the list, such as one already expired or removed, is
            // ignored.
            if (mDispStrings.Contains(ds))
                mDispStrings.Remove(ds);
        }
    }
}
