/*
 * Builds a Menu tree from an XML file whose root element is MenuSet. loadFromXML loads the
 * document, creates the root Menu and hands each direct Menu child to parseMenu. parseMenu reads
 * the type attribute to pick a Menu subclass and fills its settings from attributes or child
 * elements. It then attaches the shared event handler for each navigation, adds the menu to its
 * parent and recurses into that element's own Menu children. Names, tooltips and descriptions pass
 * through TextManager.getString, and the raw text is kept when the result contains _ERR.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;

namespace Dorsalix.MenuSystem
{
    public static class XMLMenuLoader
    {
        /// <summary>
        /// Returns null when the root element is not MenuSet, and XmlDocument.Load throws on a
        /// missing file or malformed XML. The me and navs arguments are passed unchanged to every
        /// parsed menu.
        /// </summary>
        public static Menu loadFromXML( string filename, Menu.MenuEvent me, Menu.Navigation[] navs )
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(filename);
            XmlElement root = doc.DocumentElement;

            if ( root.Name != "MenuSet" )
                return null;

            string menuName = root.GetAttribute( "name" );

            string menuNameDec = TextManager.getString(menuName);
            // A lookup result containing _ERR counts as a miss, so the attribute text itself
            // becomes the name.
            if( !menuNameDec.Contains( "_ERR" ) )
                menuName = menuNameDec;

            Menu rootMenu = new Menu( menuName );

            // Comment and text nodes among the children are skipped, as are elements other than
            // Menu.
            XmlNode current = root.FirstChild;
            while ( current != null )
            {
                if( current.Name == "Menu" )
                    parseMenu( (XmlElement)current, rootMenu, me, navs );

                current = current.NextSibling;
            }

            return rootMenu;
        }

        /// <summary>
        /// Builds the tree without an event handler, so no events are attached to any menu.
        /// </summary>
        public static Menu loadFromXML( string filename )
        {
            return loadFromXML( filename, null, null );
        }

        /// <summary>
        /// Builds one Menu from current and adds it under parent, then recurses depth-first so that
        /// children keep their document order.
        /// </summary>
        private static void parseMenu( XmlElement current, Menu parent, Menu.MenuEvent me, Menu.Navigation[] navs )
        {
            string type = current.GetAttribute( "type" );
            string name = current.GetAttribute( "name" );
            string menuNameDec = TextManager.getString(name);
            if( !menuNameDec.Contains( "_ERR" ) )
                name = menuNameDec;
            // A missing id gives -1, and an id that is present but not numeric makes int.Parse
            // throw.
            int ID = (current.HasAttribute("id")) ? int.Parse(current.GetAttribute("id")) : -1;
            string tooltip = (current.HasAttribute("tooltip")) ? current.GetAttribute("tooltip") : "";
            string tooltipDec = TextManager.getString(tooltip);
            if( !tooltipDec.Contains("_ERR"))
                tooltip = tooltipDec;

            Menu m = null;
            // An unknown or absent type falls to the default case and yields a plain Menu, which
            // holds any nested Menu elements.
            switch ( type )
            {
                case "Value":          
                    m = new Menu_Value( name );
                    ( (Menu_Value)m ).Value = XmlValueParser.parseFloat( current, "val" );
                    ( (Menu_Value)m ).Min = XmlValueParser.parseFloat( current, "min" );
                    ( (Menu_Value)m ).Max = XmlValueParser.parseFloat( current, "max" );
                    ( (Menu_Value)m ).Step = XmlValueParser.parseFloat( current, "step" );
                    break;

                case "TimeSpan":
                    // Min, Max and Step default to zero, five minutes and one second when their
                    // attributes are absent, but Value has no default given here.
                    m = new Menu_TimeSpan( name );
                    ((Menu_TimeSpan)m).Value = XmlValueParser.parseTimeSpan(current, "val");
                    ((Menu_TimeSpan)m).Min = XmlValueParser.parseTimeSpan(current, "min", new TimeSpan(0, 0, 0));
                    ((Menu_TimeSpan)m).Max = XmlValueParser.parseTimeSpan(current, "max", new TimeSpan(0, 5, 0));
                    ((Menu_TimeSpan)m).Step = XmlValueParser.parseTimeSpan(current, "step", new TimeSpan(0, 0, 1));
                    break;

                case "Bool":
                    m = new Menu_Bool( name );

                    ( (Menu_Bool)m ).Setting = XmlValueParser.parseBool( current, "default", false );
                    break;

                case "Color":
                    m = new Menu_Color( name );

                    ( (Menu_Color)m ).Color = XmlValueParser.parseColor( current );
                    break;

                case "String":
                    m = new Menu_TextInput( name );

                    if( current.HasAttribute( "default" ) ) ((Menu_TextInput)m).Text = current.GetAttribute( "default" );

                    if ( current.HasAttribute( "description" ) )
                    {
                        string descript = current.GetAttribute( "description" );

                        string descriptDec = TextManager.getString(descript);
                        if( !descriptDec.Contains("_ERR"))
                            descript = descriptDec;

                        ((Menu_TextInput)m).Description = descript;
                    }
                    break;

                case "Vector3":
                    m = new Menu_Vector3( name );

                    // Only the child elements are read, so comments inside a Vector3 menu are
                    // skipped.
                    XmlNodeList nodeList = current.SelectNodes( "*" );

                    // SelectNodes("*") returns only elements, so the cast below holds. Elements
                    // with names other than Value, Min, Max or Step are parsed but ignored.
                    foreach( XmlNode node in nodeList )
                    {
                        XmlElement el = (XmlElement)node;

                        Vector3 v = XmlValueParser.parseVector3( el );

                        switch( el.Name )
                        {
                            case "Value":
                                ((Menu_Vector3)m).Vector = v;
                                break;
                            // Min, Max and Step spread X, Y and Z over the menu's first three
                            // children, which must be Menu_Value entries for the casts to succeed.
                            case "Min":
                                ((Menu_Value)(m.getChildAt(0))).Min = v.X;
                                ((Menu_Value)(m.getChildAt(1))).Min = v.Y;
                                ((Menu_Value)(m.getChildAt(2))).Min = v.Z;
                                break;
                            case "Max":
                                ((Menu_Value)(m.getChildAt(0))).Max = v.X;
                                ((Menu_Value)(m.getChildAt(1))).Max = v.Y;
                                ((Menu_Value)(m.getChildAt(2))).Max = v.Z;
                                break;
                            case "Step":
                                ((Menu_Value)(m.getChildAt(0))).Step = v.X;
                                ((Menu_Value)(m.getChildAt(1))).Step = v.Y;
                                ((Menu_Value)(m.getChildAt(2))).Step = v.Z;
                                break;
                        }
                    }
                    break;

                case "DropList":
                    // GetElementsByTagName matches DropItem elements at any depth below this
                    // element, not only direct children. Each one needs a numeric id, or int.Parse
                    // throws.
                    XmlNodeList itemList = current.GetElementsByTagName( "DropItem" );
                    Menu_DropList.DropItem[] dropItems = new Menu_DropList.DropItem[itemList.Count];

                    for( int i = 0; i < dropItems.Length; i++ )
                    {
                        dropItems[i].name = ((XmlElement)itemList[i]).GetAttribute( "name" );
                        dropItems[i].id = int.Parse( ((XmlElement)itemList[i]).GetAttribute( "id" ) );
                    }

                    m = new Menu_DropList( name, dropItems );
                    break;

                default:
                    m = new Menu( name );
                    break;
            }

            m.MenuID = ID;
            m.Tooltip = tooltip;

            // Every menu gets the same handler once for each entry in navs.
            if ( me != null )
            {
                foreach( Menu.Navigation e in navs )
                    m.addEvent( me, e );
            }

            // The menu joins its parent before its own children are parsed.
            parent.addChild( m );

            XmlNode child = current.FirstChild;
            while ( child != null )
            {
                if ( child.Name == "Menu" ) parseMenu( (XmlElement)child, m, me, navs );

                child = child.NextSibling;
            }
        }
    }
}
