/*
 * Loads a real menu file with XMLMenuLoader and drives it through DefaultMenuRenderer inside a
 * running Game, with the game's standard input replaced by a text of frames. Each navigation
 * callback is kept as "<navigation> <menu name>", and each new selection text is kept once, so a
 * test can compare both sequences against a scripted walk. The first test walks the editor menu
 * with pad buttons and keys, including name entry, value menus and cancelling back out. The second
 * test loads a small menu file directly, with no Game, to check that XML comments are not read as
 * menu items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dorsalix;
using Dorsalix.MenuSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Gymnast.Tests
{
    /// <summary>
    /// A real menu file driven by DefaultMenuRenderer inside a Game, as the screens use it, with
    /// the frames read from an input text.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// InputManager is initialised from controller.cfg before the menu is loaded and attached
        /// to the renderer, so the menu and its input are ready before the first Update.
        /// </summary>
        class MenuGame : Game
        {
            public List<string> Events = new List<string>();
            public List<string> Selections = new List<string>();
            public DefaultMenuRenderer Renderer;
            public Menu Root;

            public MenuGame()
            {
                new GraphicsDeviceManager(this);
                Content.RootDirectory = "Content";
            }

            protected override void Initialize()
            {
                InputManager.init("Content/controller.cfg");
                Menu.Navigation[] navs = (Menu.Navigation[])Enum.GetValues(typeof(Menu.Navigation));
                // Every Navigation value is handed to the loader, and each callback records
                // strings such as "Down Menus-Add" that the first test compares in order.
                Root = XMLMenuLoader.loadFromXML(FileFinder.getFullPathTo("Content/Menus/Editor.menu"), (m, nav) => Events.Add(nav + " " + m.Name), navs);
                Renderer = new DefaultMenuRenderer(this, GraphicsDevice);
                Renderer.MyMenu = Root;
                Renderer.Font = Content.Load<SpriteFont>("Fonts/MainFont");
                base.Initialize();
            }

            /// <summary>
            /// The selection is read after base.Update has run this frame. It is added only when it
            /// differs from the last entry, so idle frames add nothing and repeated texts appear
            /// again only after a change, as "Menus-Name: BO" does after "BOB".
            /// </summary>
            protected override void Update(GameTime gameTime)
            {
                base.Update(gameTime);
                string text = Renderer.CurrentSelection.getDisplayText();
                if (Selections.Count == 0 || Selections[Selections.Count - 1] != text)
                    Selections.Add(text);
            }
        }

        /// <summary>
        /// Console.SetIn comes before Run, so the game reads this text as its frames. Run blocks
        /// until the game ends, and the recorded lists are read afterwards.
        /// </summary>
        static MenuGame run(string input)
        {
            MenuGame game = new MenuGame();
            Console.SetIn(new StringReader(input));
            game.Run();
            return game;
        }

        [Fact]
        public void PadAndKeysWalkTheEditorMenu()
        {
            // Each string is one frame and "" is a frame with nothing held. In name entry,
            // key:Back removes the last letter, so BOB becomes BO and then BOX.
            MenuGame g = run(string.Join("\n",
                "2:Down",                       // player Two does not drive the menu
                "2 Down", "", "key:Up", "",      // a held button is one press
                "A", "", "Down", "",
                "key:B", "key:O", "", "key:B", "key:Back", "key:X", "",
                "Down", "", "Down", "", "Down", "", "Down", "", "key:Enter", "",
                "Left", "", "Down", "", "Right", "", "Down", "",
                "Left", "", "Left", "", "Left", "", "Left", "", "Left", "", "Left", "",
                "B", "", "key:Escape", "", "B", ""));

            Assert.Equal(new[] {
                "Menus-File", "Menus-Add", "Menus-File", "Menus-Load", "Menus-Name: ",
                "Menus-Name: B", "Menus-Name: BO", "Menus-Name: BOB", "Menus-Name: BO", "Menus-Name: BOX",
                "Menus-Save", "Menus-TestLevel", "Menus-NewLevel", "Menus-Goals",
                "Menus-LevelSelectGoalTime: 2:00.00", "Menus-LevelSelectGoalTime: 1:55.00",
                "Menus-LevelSelectGoalScore: 1000", "Menus-LevelSelectGoalScore: 1100",
                "Menus-LevelSelectGoalReleases: 5", "Menus-LevelSelectGoalReleases: 4",
                "Menus-LevelSelectGoalReleases: 3", "Menus-LevelSelectGoalReleases: 2",
                "Menus-LevelSelectGoalReleases: 1", "Menus-LevelSelectGoalReleases: 0",
                "Menus-Goals", "Menus-File" }, g.Selections);
            // The first 13 events go up to the first Down onto the releases value. Events 13 to 18
            // are the six Left presses, and 19 to 21 are the three cancels.
            Assert.Equal(new[] {
                "Down Menus-Add", "Up Menus-File", "OK Menus-File", "Down Menus-Name",
                "Down Menus-Save", "Down Menus-TestLevel", "Down Menus-NewLevel", "Down Menus-Goals",
                "OK Menus-Goals", "Left Menus-LevelSelectGoalTime", "Down Menus-LevelSelectGoalScore",
                "Right Menus-LevelSelectGoalScore", "Down Menus-LevelSelectGoalReleases" },
                g.Events.GetRange(0, 13));
            // Six Left presses are counted although the releases value shows only five changes, 5
            // down to 0. The sixth press leaves it at 0 and adds no selection.
            Assert.Equal(6, g.Events.FindAll(e => e == "Left Menus-LevelSelectGoalReleases").Count);
            // The three cancels back out one level each, from the releases value through Goals to
            // File, innermost first.
            Assert.Equal(new[] { "Cancel Menus-LevelSelectGoalReleases", "Cancel Menus-Goals", "Cancel Menus-File" },
                g.Events.GetRange(19, 3));
        }

        [Fact]
        public void CommentsInAMenuFileAreSkipped()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<MenuSet name='Test'><!-- file --><Menu name='File' id='1'><!-- save -->"
                + "<Menu name='Save' id='2'/></Menu><Menu name='Tint' id='3' type='Vector3'><!-- red -->"
                + "<Value x='1' y='0.5' z='0'/></Menu></MenuSet>");

            // This overload takes only the path, with no callback or navigation list.
            Menu root = XMLMenuLoader.loadFromXML(file);

            // The root holds File and Tint only; the comments add no children.
            Assert.Equal(2, root.ChildCount);
            Assert.Equal("Save", root.findMenu(1).getChildAt(0).Name);
            Menu tint = root.findMenu(3);
            // The Vector3 menu reads its Value element into three Menu_Value children holding x, y
            // and z, here 1, 0.5 and 0. The comment placed before that element is skipped.
            Assert.Equal(new[] { 1f, 0.5f, 0f }, new[] { 0, 1, 2 }.Select(i => ((Menu_Value)tint.getChildAt(i)).Value));
        }
    }
}
