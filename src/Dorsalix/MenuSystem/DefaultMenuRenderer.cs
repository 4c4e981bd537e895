using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Dorsalix.MenuSystem
{
    /// <summary>
    /// Shows one level of a menu tree and drives it from the pads and the keyboard. It joins the
    /// game's components when built and leaves them in Dispose, so a screen only creates it, sets
    /// it up and disposes it.
    /// </summary>
    public class DefaultMenuRenderer : DrawableGameComponent
    {
        // keyboard keys for up, down, left, right, OK and cancel.
        private static readonly Keys[] sKeys = { Keys.Up, Keys.Down, Keys.Left, Keys.Right, Keys.Enter, Keys.Escape };

        private SpriteBatch mSpriteBatch;
        private Texture2D mBlank;
        private Menu mRoot;
        /// <summary>
        /// The menu whose children are shown; mIndex is the selected child.
        /// </summary>
        private Menu mLevel;
        private int mIndex;
        private bool mDisposed = false;
        private bool[] mPlayers = { true, false, false, false };
        private DorsalixPadState[] mOldPads = new DorsalixPadState[4];
        private KeyboardState mOldKeys;

        private SpriteFont mFont;
        private Vector2 mUpperLeft;
        private bool mTooltipEnabled = true;
        private Color mTitleBG = Color.Black;
        private Color mTitleText = Color.White;
        private Color mUnselectedBG = Color.White;
        private Color mUnselectedText = Color.Black;
        private Color mSelectedBG = Color.Black;
        private Color mSelectedText = Color.White;

        /// <summary>
        /// Buttons already held now are not read as presses later.
        /// </summary>
        public DefaultMenuRenderer( Game game, GraphicsDevice device ) : base( game )
        {
            mSpriteBatch = new SpriteBatch( device );
            mBlank = new Texture2D( device, 1, 1, 1, TextureUsage.None, SurfaceFormat.Color );
            mBlank.SetData<Color>( new Color[] { Color.White } );

            for ( int i = 0; i < 4; i++ )
                mOldPads[i] = InputManager.getPadState( InputManager._intToPlayerIndex( i ) );
            mOldKeys = Keyboard.GetState();

            game.Components.Add( this );
        }

        /// <summary>
        /// Safe to call more than once, also from a menu handler while this renderer runs it.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( !mDisposed )
            {
                mDisposed = true;
                Game.Components.Remove( this );
                mSpriteBatch.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Selects m in its parent's list and shows that list. Null keeps the current selection.
        /// </summary>
        public void setSelectedMenu( Menu m )
        {
            if ( m == null )
                return;

            mLevel = ( m.ParentMenu != null ) ? m.ParentMenu : m;
            mIndex = 0;
            for ( int i = 0; i < mLevel.ChildCount; i++ )
            {
                if ( mLevel.getChildAt( i ) == m )
                    mIndex = i;
            }
        }

        /// <summary>
        /// Only player One drives the menu until this is called.
        /// </summary>
        public void setPlayerControl( PlayerIndex p, bool enabled )
        {
            mPlayers[InputManager._playerIndexToInt( p )] = enabled;
        }

        /// <summary>
        /// Reads one of up, down, left, right (D-pad or left stick), A or B.
        /// </summary>
        private static bool held( DorsalixPadState p, int nav )
        {
            Vector2 s = p.ThumbSticks.Left;
            switch ( nav )
            {
                case (int)Menu.Navigation.Up: return p.DPad.Up == ButtonState.Pressed || s.Y > 0.5f;
                case (int)Menu.Navigation.Down: return p.DPad.Down == ButtonState.Pressed || s.Y < -0.5f;
                case (int)Menu.Navigation.Left: return p.DPad.Left == ButtonState.Pressed || s.X < -0.5f;
                case (int)Menu.Navigation.Right: return p.DPad.Right == ButtonState.Pressed || s.X > 0.5f;
                case (int)Menu.Navigation.OK: return p.Buttons.A == ButtonState.Pressed;
                default: return p.Buttons.B == ButtonState.Pressed;
            }
        }

        public override void Update( GameTime gameTime )
        {
            if ( mDisposed )
                return;

            KeyboardState keys = Keyboard.GetState();
            bool[] press = new bool[sKeys.Length];
            for ( int n = 0; n < sKeys.Length; n++ )
                press[n] = keys.IsKeyDown( sKeys[n] ) && mOldKeys.IsKeyUp( sKeys[n] );

            for ( int i = 0; i < 4; i++ )
            {
                DorsalixPadState pad = InputManager.getPadState( InputManager._intToPlayerIndex( i ) );
                for ( int n = 0; n < sKeys.Length; n++ )
                    press[n] |= mPlayers[i] && held( pad, n ) && !held( mOldPads[i], n );
                mOldPads[i] = pad;
            }

            Menu sel = CurrentSelection;
            if ( sel is Menu_TextInput )
            {
                foreach ( Keys k in Enum.GetValues( typeof( Keys ) ) )
                {
                    if ( keys.IsKeyDown( k ) && mOldKeys.IsKeyUp( k ) )
                        sel.injectKey( k );
                }
            }
            mOldKeys = keys;

            if ( sel == null )
                return;

            // Handlers may dispose this renderer or move its selection, so nothing more is done
            // after them when either happened.
            if ( press[(int)Menu.Navigation.Up] || press[(int)Menu.Navigation.Down] )
            {
                mIndex = ( mIndex + ( press[(int)Menu.Navigation.Up] ? mLevel.ChildCount - 1 : 1 ) ) % mLevel.ChildCount;
                if ( press[(int)Menu.Navigation.Up] )
                    CurrentSelection.triggerUp();
                else
                    CurrentSelection.triggerDown();
            }
            else if ( press[(int)Menu.Navigation.Left] )
            {
                sel.triggerLeft();
            }
            else if ( press[(int)Menu.Navigation.Right] )
            {
                sel.triggerRight();
            }
            else if ( press[(int)Menu.Navigation.OK] )
            {
                // OK opens a submenu, unless the entry handled the press itself.
                if ( !sel.triggerOK() && !mDisposed && sel == CurrentSelection && sel.ChildCount > 0 )
                {
                    mLevel = sel;
                    mIndex = 0;
                }
            }
            else if ( press[(int)Menu.Navigation.Cancel] )
            {
                // Cancel goes back one level, never above MyMenu.
                if ( !sel.triggerCancel() && !mDisposed && sel == CurrentSelection && mLevel != mRoot && mLevel.ParentMenu != null )
                    setSelectedMenu( mLevel );
            }
        }

        /// <summary>
        /// Draws one line of text over a bar of the given width and moves pos down a line.
        /// </summary>
        private void drawLine( string text, ref Vector2 pos, float width, Color bg, Color fg )
        {
            Vector2 scale = ScreenCoord.ResConvertFactor;
            int height = (int)( mFont.LineSpacing * scale.Y );
            mSpriteBatch.Draw( mBlank, new Rectangle( (int)pos.X - 4, (int)pos.Y, (int)width + 8, height ), bg );
            mSpriteBatch.DrawString( mFont, text, pos, fg, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f );
            pos.Y += height;
        }

        public override void Draw( GameTime gameTime )
        {
            if ( mDisposed || mLevel == null || mFont == null )
                return;

            Vector2 scale = ScreenCoord.ResConvertFactor;
            int count = mLevel.ChildCount;

            // Long lists show only the rows that fit on screen, around the selection.
            int rows = (int)( ( ScreenCoord.ScreenResolution.Y - mUpperLeft.Y ) / ( mFont.LineSpacing * scale.Y ) ) - 3;
            if ( rows < 1 )
                rows = count;
            int first = Math.Max( 0, Math.Min( mIndex - rows / 2, count - rows ) );
            int last = Math.Min( count, first + rows );

            float width = mFont.MeasureString( mLevel.Name ).X;
            for ( int i = first; i < last; i++ )
                width = Math.Max( width, mFont.MeasureString( mLevel.getChildAt( i ).getDisplayText() ).X );
            width *= scale.X;

            mSpriteBatch.Begin();
            Vector2 pos = mUpperLeft;
            drawLine( mLevel.Name, ref pos, width, mTitleBG, mTitleText );
            for ( int i = first; i < last; i++ )
            {
                Menu m = mLevel.getChildAt( i );
                if ( i == mIndex )
                    drawLine( m.getDisplayText(), ref pos, width, mSelectedBG, mSelectedText );
                else
                    drawLine( m.getDisplayText(), ref pos, width, mUnselectedBG, m.HasCustomColor ? m.CustomColor : mUnselectedText );
            }

            Menu sel = CurrentSelection;
            if ( mTooltipEnabled && sel != null && !string.IsNullOrEmpty( sel.Tooltip ) )
            {
                pos.Y += mFont.LineSpacing * scale.Y * 0.5f;
                Vector2 size = TextHelper.measureMultiLine( mFont, sel.Tooltip ) * scale;
                mSpriteBatch.Draw( mBlank, new Rectangle( (int)pos.X - 4, (int)pos.Y, (int)size.X + 8, (int)size.Y ), mTitleBG );
                TextHelper.multiLineText( mSpriteBatch, mFont, sel.Tooltip, pos, mTitleText, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f );
            }
            mSpriteBatch.End();
        }

        /// <summary>
        /// Shows the top level of m, with its first entry selected.
        /// </summary>
        public Menu MyMenu
        {
            set
            {
                mRoot = mLevel = value;
                mIndex = 0;
            }
        }

        /// <summary>
        /// The selected entry of the level shown; null when that level is empty.
        /// </summary>
        public Menu CurrentSelection
        {
            get
            {
                if ( mLevel == null )
                    return null;
                if ( mIndex >= mLevel.ChildCount )
                    mIndex = Math.Max( 0, mLevel.ChildCount - 1 );
                return mLevel.getChildAt( mIndex );
            }
        }

        public SpriteFont Font
        {
            set { mFont = value; }
        }

        public Vector2 UpperLeft
        {
            set { mUpperLeft = value; }
        }

        /// <summary>
        /// On by default.
        /// </summary>
        public bool TooltipEnabled
        {
            set { mTooltipEnabled = value; }
        }

        public Color ColorTitleBG
        {
            set { mTitleBG = value; }
        }

        public Color ColorTitleText
        {
            set { mTitleText = value; }
        }

        public Color ColorUnselectedBG
        {
            set { mUnselectedBG = value; }
        }

        public Color ColorUnselectedText
        {
            set { mUnselectedText = value; }
        }

        public Color ColorSelectedBG
        {
            set { mSelectedBG = value; }
        }

        public Color ColorSelectedText
        {
            set { mSelectedText = value; }
        }
    }
}
