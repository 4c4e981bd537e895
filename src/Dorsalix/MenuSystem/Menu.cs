/*
 * Builds a tree of menu entries. Each node holds a name, an optional numeric id, ordered children
 * and one handler chain per navigation direction. A caller drives a node through its trigger
 * methods and injectKey. Subclasses first change their own state (toggle, step, append text,
 * record a choice) and then call the base trigger, which runs the handlers registered by addEvent
 * for that direction. addChild sets each child's parent link, and findMenu searches the tree depth
 * first by name or by id. getDisplayText turns each kind of entry into its label.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Dorsalix.MenuSystem
{
    public class Menu
    {
        public enum Navigation
        {
            Up,
            Down,
            Left,
            Right,
            OK,
            Cancel
        };

        /// <summary>
        /// Handlers receive both the node and the direction, so one handler can be registered on
        /// several nodes or directions and still tell which one fired.
        /// </summary>
        public delegate void MenuEvent( Menu m, Navigation nav );

        protected Menu mParent;
        protected bool mHasCustomColor = false;
        /// <summary>
        /// -1 is the id of every entry built without one, so findMenu(-1) returns the first such
        /// descendant.
        /// </summary>
        protected int mID = -1;
        protected string mName = "";
        protected string mTooltip = "";
        protected Color mCustomColor = Color.Black;
        protected List<Menu> mChildren = new List<Menu>();
        /// <summary>
        /// Holds one multicast delegate per direction; repeated addEvent calls for a direction
        /// combine into that single entry.
        /// </summary>
        protected Dictionary<Navigation, MenuEvent> mMenuEvents = new Dictionary<Navigation, MenuEvent>();

        public Menu( string name ) { mName = name; }
        public Menu( string name, int id ) { mName = name; mID = id; }
        /// <summary>
        /// Attaches itself through parent.addChild, which sets mParent again; a null parent throws
        /// NullReferenceException here.
        /// </summary>
        public Menu( string name, Menu parent ) { mName = name; mParent = parent; mParent.addChild( this ); }
        public Menu( string name, Menu parent, int id ) { mName = name; mParent = parent; mID = id; mParent.addChild( this ); }

        // Add a menu event.
        public void addEvent( MenuEvent e, Navigation nav )
        {
            // The first handler for a direction is stored as is, and later ones are appended with
            // +=. They run in the order added, and a handler added twice runs twice.
            if ( mMenuEvents.ContainsKey( nav ) )
            {
                mMenuEvents[nav] += e;
            }
            else
            {
                mMenuEvents[nav] = e;
            }
        }

        /// <summary>
        /// Invokes every OK handler with this node and Navigation.OK, or nothing if none is
        /// registered. The base always returns false, while the Menu_Bool, Menu_Value and
        /// Menu_TimeSpan overrides return true after changing their own state.
        /// </summary>
        public virtual bool triggerOK()
        {
            if ( mMenuEvents.ContainsKey( Navigation.OK ) )
                mMenuEvents[Navigation.OK]( this, Navigation.OK );

            return false;
        }

        /// <summary>
        /// Same pattern as triggerOK, each method using its own direction as both the dictionary
        /// key and the argument passed to the handlers.
        /// </summary>
        public virtual bool triggerCancel()
        {
            if ( mMenuEvents.ContainsKey( Navigation.Cancel ) )
                mMenuEvents[Navigation.Cancel]( this, Navigation.Cancel );

            return false;
        }

        public virtual bool triggerRight()
        {
            if ( mMenuEvents.ContainsKey( Navigation.Right ) )
                mMenuEvents[Navigation.Right]( this, Navigation.Right );

            return false;
        }

        public virtual bool triggerLeft()
        {
            if ( mMenuEvents.ContainsKey( Navigation.Left ) )
                mMenuEvents[Navigation.Left]( this, Navigation.Left );

            return false;
        }

        public virtual bool triggerUp()
        {
            if ( mMenuEvents.ContainsKey( Navigation.Up ) )
                mMenuEvents[Navigation.Up]( this, Navigation.Up );

            return false;
        }

        public virtual bool triggerDown()
        {
            if ( mMenuEvents.ContainsKey( Navigation.Down ) )
                mMenuEvents[Navigation.Down]( this, Navigation.Down );

            return false;
        }

        // allow our menu class to process keyboard input.
        public virtual void injectKey( Keys k )
        {

        }

        /// <summary>
        /// There is no duplicate check, so adding the same menu twice lists it twice. It is also
        /// not removed from a previous parent's children.
        /// </summary>
        public virtual void addChild( Menu m )
        {
            mChildren.Add( m );
            m.ParentMenu = this;
        }

        /// <summary>
        /// Removing a menu that is not a child does nothing; the removed child's ParentMenu is left
        /// as it was.
        /// </summary>
        public virtual void removeChild( Menu m )
        {
            if ( mChildren.Contains( m ) )
            {
                mChildren.Remove( m );
            }
        }

        public virtual void clearChildren()
        {
            // Only the list is emptied; the former children keep their ParentMenu links.
            mChildren.Clear();
        }

        public Menu getChildAt( int index )
        {
            // An out-of-range index returns null instead of throwing; for example, index 3 with
            // three children gives null.
            if ( index < 0 || index >= mChildren.Count )
            {
                return null;
            }
            else
            {
                return mChildren[index];
            }
        }

        // this method is overriden in other classes.
        public virtual string getDisplayText()
        {
            // The base label is the bare name; subclasses append their current value.
            return mName;
        }

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        public string Tooltip
        {
            get { return mTooltip; }
            set { mTooltip = value; }
        }

        public int MenuID
        {
            get { return mID; }
            set { mID = value; }
        }

        public int ChildCount
        {
            // Counts direct children only, not the whole subtree.
            get { return mChildren.Count; }
        }

        public Menu ParentMenu
        {
            get { return mParent; }
            set { mParent = value; }
        }

        /// <summary>
        /// Pre-order depth-first search that never tests this node itself. For a root with children
        /// A (which has child "x") and B named "x", A is tested, then A's subtree, so A's child is
        /// returned before B is reached.
        /// </summary>
        public virtual Menu findMenu( string name )
        {
            Menu ret = null;
            for ( int i = 0; i < mChildren.Count; ++i )
            {
                if ( mChildren[i].Name == name )
                    return mChildren[i];

                ret = mChildren[i].findMenu( name );
                if ( ret != null )
                    return ret;
            }

            return null;
        }

        /// <summary>
        /// Same search order as the name version, comparing MenuID; the first match in pre-order
        /// wins when ids repeat.
        /// </summary>
        public virtual Menu findMenu( int id )
        {
            Menu ret = null;
            for ( int i = 0; i < mChildren.Count; ++i )
            {
                if ( mChildren[i].MenuID == id )
                    return mChildren[i];

                ret = mChildren[i].findMenu( id );
                if ( ret != null )
                    return ret;
            }

            return null;
        }

        public bool HasCustomColor
        {
            // Only stored and exposed here; nothing in this class reads the flag or CustomColor.
            get { return mHasCustomColor; }
            set { mHasCustomColor = value; }
        }

        public Color CustomColor
        {
            get { return mCustomColor; }
            set { mCustomColor = value; }
        }
    }

    #region derived menu classes
    /// <summary>
    /// Checkbox entry whose OK toggles mBool.
    /// </summary>
    public class Menu_Bool : Menu
    {
        protected bool mBool;

        public Menu_Bool( string name ) : base( name ) { }
        public Menu_Bool( string name, bool onoff ) : base( name ) { mBool = onoff; }
        public Menu_Bool( string name, bool onoff, int id ) : base( name, id ) { mBool = onoff; }
        public Menu_Bool( string name, bool onoff, Menu parent, int id ) : base ( name, parent, id ) { mBool = onoff; }

        public override bool triggerOK()
        {
            // The flip happens before the handlers run, so OK handlers read the new Setting.
            mBool = !mBool;
            base.triggerOK();

            return true;
        }

        public override string getDisplayText()
        {
            // For example, "Sound" with mBool true shows "Sound [X]".
            return mName + ( mBool ? " [X]" : " [ ]" );
        }

        public bool Setting
        {
            get { return mBool; }
            set { mBool = value; }
        }
    }

    public class Menu_TextInput : Menu
    {
        /// <summary>
        /// Stays null when built with the name-only constructor until a key or Text sets it.
        /// </summary>
        protected string mText;
        protected string mDescription;

        public Menu_TextInput( string name ) : base( name ) { }
        public Menu_TextInput( string name, string text ) : base( name ) { mText = text; }
        public Menu_TextInput( string name, string text, int id ) : base( name, id ) { mText = text; }
        public Menu_TextInput( string name, string text, Menu parent ) : base( name, parent ) { mText = text; }
        public Menu_TextInput( string name, string text, Menu parent, int id ) : base( name, parent, id ) { mText = text; }

        public string Text
        {
            get { return mText; }
            set { mText = value; }
        }

        /// <summary>
        /// Keys not listed in the switch are ignored, including numpad digits and any shift state.
        /// </summary>
        public override void injectKey( Keys k )
        {
            // text input, some limited text input.
            switch ( k )
            {
                case Keys.Back:
                    // Drops the last character; a null or empty text is left unchanged.
                    mText = ( !string.IsNullOrEmpty( mText ) ) ? mText.Substring( 0, mText.Length - 1 ) : mText;
                    break;

                case Keys.A:
                    // Letters are always appended uppercase. Appending to a null mText yields "A",
                    // because string concatenation treats null as empty.
                    mText += "A";
                    break;

                case Keys.B:
                    mText += "B";
                    break;

                case Keys.C:
                    mText += "C";
                    break;

                case Keys.D:
                    mText += "D";
                    break;

                case Keys.E:
                    mText += "E";
                    break;

                case Keys.F:
                    mText += "F";
                    break;

                case Keys.G:
                    mText += "G";
                    break;

                case Keys.H:
                    mText += "H";
                    break;

                case Keys.I:
                    mText += "I";
                    break;

                case Keys.J:
                    mText += "J";
                    break;

                case Keys.K:
                    mText += "K";
                    break;

                case Keys.L:
                    mText += "L";
                    break;

                case Keys.M:
                    mText += "M";
                    break;

                case Keys.N:
                    mText += "N";
                    break;

                case Keys.O:
                    mText += "O";
                    break;

                case Keys.P:
                    mText += "P";
                    break;

                case Keys.Q:
                    mText += "Q";
                    break;

                case Keys.R:
                    mText += "R";
                    break;

                case Keys.S:
                    mText += "S";
                    break;

                case Keys.T:
                    mText += "T";
                    break;

                case Keys.U:
                    mText += "U";
                    break;

                case Keys.V:
                    mText += "V";
                    break;

                case Keys.W:
                    mText += "W";
                    break;

                case Keys.X:
                    mText += "X";
                    break;

                case Keys.Y:
                    mText += "Y";
                    break;

                case Keys.Z:
                    mText += "Z";
                    break;

                case Keys.Space:
                    // Space, period and minus are the only non-alphanumeric characters accepted.
                    mText += " ";
                    break;

                case Keys.OemPeriod:
                    mText += ".";
                    break;

                case Keys.OemMinus:
                    mText += "-";
                    break;

                case Keys.D0:
                    // Only the top-row digit keys D0 to D9 add digits.
                    mText += "0";
                    break;

                case Keys.D1:
                    mText += "1";
                    break;

                case Keys.D2:
                    mText += "2";
                    break;

                case Keys.D3:
                    mText += "3";
                    break;

                case Keys.D4:
                    mText += "4";
                    break;

                case Keys.D5:
                    mText += "5";
                    break;

                case Keys.D6:
                    mText += "6";
                    break;

                case Keys.D7:
                    mText += "7";
                    break;

                case Keys.D8:
                    mText += "8";
                    break;

                case Keys.D9:
                    mText += "9";
                    break;
            }
        }

        public override bool triggerOK()
        {
            // Adds no behaviour of its own; it returns the base result, false.
            return base.triggerOK();
        }

        public override string getDisplayText()
        {
            // With a null mText this shows "Name: " followed by nothing.
            return mName + ": " + mText;
        }

        public string Description
        {
            get { return mDescription; }
            set { mDescription = value; }
        }
    }

    /// <summary>
    /// Numeric entry stepped with Left and Right.
    /// </summary>
    public class Menu_Value : Menu
    {
        protected float mValue;
        /// <summary>
        /// Min, Max and Step all start at 0, so until they are set, every step clamps the value to
        /// 0.
        /// </summary>
        protected float mMin;
        protected float mMax;
        protected float mStep;

        public Menu_Value( string name ) : base( name ) { }

        /// <summary>
        /// Left and Right step the value by Step, kept within Min..Max, before the handlers run.
        /// Setting Value directly does not clamp it.
        /// </summary>
        public override bool triggerLeft()
        {
            // With value 0.5, Step 0.25, Min 0 and Max 1, Right gives 0.75, then 1.0, then stays
            // at 1.0; Left from 0.25 gives 0, then stays at 0.
            mValue = MathHelper.Clamp( mValue - mStep, mMin, mMax );
            base.triggerLeft();
            return true;
        }

        public override bool triggerRight()
        {
            mValue = MathHelper.Clamp( mValue + mStep, mMin, mMax );
            base.triggerRight();
            return true;
        }

        public override string getDisplayText()
        {
            // The format keeps at most two decimals and drops trailing zeros: 1 shows "1", 0.75
            // shows "0.75", 0.333 shows "0.33".
            return mName + ": " + mValue.ToString( "0.##" );
        }

        public float Value
        {
            get { return mValue; }
            set { mValue = value; }
        }

        /// <summary>
        /// Min, Max and Step are write-only; only Value can be read back.
        /// </summary>
        public float Min
        {
            set { mMin = value; }
        }

        public float Max
        {
            set { mMax = value; }
        }

        public float Step
        {
            set { mStep = value; }
        }
    }

    /// <summary>
    /// TimeSpan entry stepped like Menu_Value but with explicit comparisons instead of
    /// MathHelper.Clamp.
    /// </summary>
    public class Menu_TimeSpan : Menu
    {
        protected TimeSpan mValue;
        protected TimeSpan mMin;
        protected TimeSpan mMax;
        protected TimeSpan mStep;

        public Menu_TimeSpan( string name ) : base( name ) { }

        /// <summary>
        /// Steps like Menu_Value, by Step within Min..Max.
        /// </summary>
        public override bool triggerLeft()
        {
            // Left only compares against Min. With value 5s, Step 2s and Min 0, steps give 3s, 1s,
            // then 0s. A value set above Max stays above Max after a Left step.
            mValue = ( mValue - mStep < mMin ) ? mMin : mValue - mStep;
            base.triggerLeft();
            return true;
        }

        public override bool triggerRight()
        {
            // Right only compares against Max, so a value below Min is not raised to Min here.
            mValue = ( mValue + mStep > mMax ) ? mMax : mValue + mStep;
            base.triggerRight();
            return true;
        }

        public override string getDisplayText()
        {
            // Text after the colon comes from MathHelpers.timeSpanToString.
            return mName + ": " + MathHelpers.timeSpanToString( mValue );
        }

        public TimeSpan Value
        {
            get { return mValue; }
            set { mValue = value; }
        }

        public TimeSpan Min
        {
            set { mMin = value; }
        }

        public TimeSpan Max
        {
            set { mMax = value; }
        }

        public TimeSpan Step
        {
            set { mStep = value; }
        }
    }

    /// <summary>
    /// Holds a colour through a write-only property; getDisplayText is not overridden, so the label
    /// is the bare name.
    /// </summary>
    public class Menu_Color : Menu
    {
        protected Color mColor;

        public Menu_Color( string name ) : base( name ) { }

        public Color Color
        {
            set { mColor = value; }
        }
    }

    /// <summary>
    /// Vector entry whose components are ordinary Menu_Value children, reachable through getChildAt
    /// or findMenu("X").
    /// </summary>
    public class Menu_Vector3 : Menu
    {
        /// <summary>
        /// The three components are Menu_Value children X, Y and Z, in that order.
        /// </summary>
        public Menu_Vector3( string name ) : base( name )
        {
            // These children keep the Menu_Value defaults of Min, Max and Step 0, so stepping them
            // clamps to 0 unless their ranges are set.
            addChild( new Menu_Value( "X" ) );
            addChild( new Menu_Value( "Y" ) );
            addChild( new Menu_Value( "Z" ) );
        }

        public Vector3 Vector
        {
            // Relies on children 0 to 2 being the Menu_Value entries added by the constructor.
            // After clearChildren this indexing throws ArgumentOutOfRangeException, and a
            // non-Menu_Value child there throws InvalidCastException.
            set
            {
                ( (Menu_Value)mChildren[0] ).Value = value.X;
                ( (Menu_Value)mChildren[1] ).Value = value.Y;
                ( (Menu_Value)mChildren[2] ).Value = value.Z;
            }
        }
    }

    /// <summary>
    /// Choice list whose entries are plain Menu children. The last entry given OK becomes the
    /// selection shown in the label.
    /// </summary>
    public class Menu_DropList : Menu
    {
        /// <summary>
        /// Name and id used to build one entry.
        /// </summary>
        public struct DropItem
        {
            public string name;
            public int id;
        }

        /// <summary>
        /// The entry last given OK; null while nothing is chosen.
        /// </summary>
        protected Menu mSelectedItem;

        /// <summary>
        /// Entries are added in array order with no extra handler, so each only records the
        /// selection on OK; a null array throws NullReferenceException.
        /// </summary>
        public Menu_DropList( string name, DropItem[] items ) : base( name )
        {
            foreach ( DropItem di in items )
                addDropItem( di, null, Navigation.OK );
        }

        public void clearDropItems()
        {
            clearChildren();
            // Resets the selection because the selected entry is no longer among the children.
            mSelectedItem = null;
        }

        /// <summary>
        /// Appends an entry Menu( name, id ). OK on it makes it SelectedItem before e runs.
        /// </summary>
        public void addDropItem( DropItem di, MenuEvent e, Navigation nav )
        {
            // The entry's MenuID is di.id, so findMenu(id) on the list locates it.
            Menu m = new Menu( di.name, di.id );
            // Registered before e, so when nav is OK the multicast chain updates mSelectedItem
            // before e runs.
            m.addEvent( itemChosen, Navigation.OK );
            if ( e != null )
                m.addEvent( e, nav );
            addChild( m );
        }

        private void itemChosen( Menu m, Navigation nav )
        {
            // Only OK is wired to this handler, so other directions never change the selection.
            mSelectedItem = m;
        }

        public override string getDisplayText()
        {
            // Shows "Name: Entry" once something is chosen, otherwise the bare name.
            return ( mSelectedItem == null ) ? mName : mName + ": " + mSelectedItem.Name;
        }

        public Menu SelectedItem
        {
            get { return mSelectedItem; }
        }
    }
    #endregion
}
