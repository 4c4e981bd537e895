/*
 * Produces a recoloured copy of a content texture, replacing exact Color.Red pixels with Color1
 * and exact Color.Blue pixels with Color2. The constructor and each colour setter call
 * rebuildTexture, which reloads the base asset and builds a new Texture2D. Setting both colours
 * therefore rebuilds twice.
 */
using Dorsalix;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Gymnast
{
    internal class GymnastTexture
    {
        public GymnastTexture(GymnastTextureDesc d, GraphicsDevice device, ContentManager content)
        {
            mBaseTexName = d.tex;
            mDevice = device;
            mContent = content;
            mColor1 = d.color1;
            mColor2 = d.color2;

            rebuildTexture();
        }

        public void rebuildTexture()
        {
            // create texture; the one made by an earlier rebuild is released first.
            if (mTex != null)
                mTex.Dispose();
            // The loaded asset stays with the ContentManager; only the copy in mTex is disposed
            // here. A Texture read before a rebuild refers to the disposed copy, so read it again
            // after changing a colour.
            Texture2D tempTex = mContent.Load<Texture2D>(mBaseTexName);
            mTex = new Texture2D(mDevice, tempTex.Width, tempTex.Height, 1, TextureUsage.None,
                SurfaceFormat.Color);

            // get tempTex data.
            Color[] data = new Color[mTex.Width * mTex.Height];
            tempTex.GetData(data);

            // edit data.
            for (int y = 0; y < mTex.Height; y++)
            {
                for (int x = 0; x < mTex.Width; x++)
                {
                    // Row-major index: on a texture 64 pixels wide, x 3 and y 2 give 131.
                    int i = y * mTex.Width + x;

                    // The match is exact on all four channels, so a red pixel with alpha below
                    // 255, or an anti-aliased edge pixel, keeps its colour.
                    if (data[i] == Color.Red)
                    {
                        data[i] = mColor1;
                    }
                    else if (data[i] == Color.Blue)
                    {
                        data[i] = mColor2;
                    }
                }
            }

            // set texture data.
            mTex.SetData(data);
        }

        public Texture2D Texture
        {
            get { return mTex; }
        }

        public Color Color1
        {
            get { return mColor1; }
            set
            {
                mColor1 = value;
                rebuildTexture();
            }
        }

        public Color Color2
        {
            get { return mColor2; }
            set
            {
                mColor2 = value;
                rebuildTexture();
            }
        }

        ContentManager mContent = null;
        GraphicsDevice mDevice = null;

        string mBaseTexName = null;
        Texture2D mTex = null;
        Color mColor1;
        Color mColor2;
    }
}
