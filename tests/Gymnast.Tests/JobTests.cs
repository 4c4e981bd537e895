using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;
using static Gymnast.Tests.GameRun;

namespace Gymnast.Tests
{
    /// <summary>
    /// One short run of the game a job, from the start command with an input text.
    /// </summary>
    public class JobTests
    {
        // The title menu after it appears; Options opened from it; Gymnastics with its gymnast chosen
        // and the level running; Circus on the last (custom) level of the list.
        const string Title = "90\n";
        static readonly string OptionsAgain = press("Down", 6) + press("A");
        static readonly string Options = Title + OptionsAgain;
        static readonly string Gym = Title + press("Down", 2) + "A\n150\nA\n300\n";
        const string CircusLast = Title + "A\n150\nA\n150\nUp\n\nA\n270\n";

        // A circus level won by letting go: the goal bar lies under the gymnast.
        const string Drop = "<Level><Goals time=\"00:00:30\" score=\"50\" releases=\"1\"/><Gymnast pos_x=\"0\" pos_y=\"2.5\"/>"
            + "<PhysicsProp type=\"HighBar\" pos_x=\"0\" pos_y=\"3.5\" radius=\"0.05\"/>"
            + "<PhysicsProp type=\"Bar\" pos_x=\"0\" pos_y=\"0.5\" radius=\"0.1\"><Goal id=\"0\"/></PhysicsProp></Level>";

        static GameRun withLevel(string name, string level, string records = null)
        {
            GameRun run = new GameRun();
            Directory.CreateDirectory(run.UserFile("Levels"));
            File.WriteAllText(run.UserFile("Levels/" + name + ".lvl"), level);
            if (records != null)
                File.WriteAllText(run.UserFile("high.scores"), "<LevelRecords>" + records + "</LevelRecords>");
            return run;
        }

        /// <summary>
        /// Sets keys of the run's own controller.cfg, given as key, value, key, value ...
        /// </summary>
        static void configure(GameRun run, params string[] pairs)
        {
            string cfg = Path.Combine(run.Folder, "Content/controller.cfg");
            string text = File.ReadAllText(cfg);
            for (int i = 0; i < pairs.Length; i += 2)
                text = Regex.Replace(text, "(?m)^" + pairs[i] + " = [^\r\n]*", pairs[i] + " = " + pairs[i + 1]);
            File.WriteAllText(cfg, text);
        }

        static string script(GameRun run, string language, string key)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(run.Folder, "Content/Scripts/" + language + ".script"));
            return doc.DocumentElement[key].InnerText;
        }

        /// <summary>
        /// The HUD timer readings, in seconds, in the order shown.
        /// </summary>
        static double[] times(string shown)
        {
            return Regex.Matches(shown, @": (\d+):(\d\d[.,]\d\d)\r?$", RegexOptions.Multiline).Cast<Match>()
                .Select(m => int.Parse(m.Groups[1].Value) * 60 + double.Parse(m.Groups[2].Value.Replace(',', '.'), CultureInfo.InvariantCulture)).ToArray();
        }

        static string[] list(GameRun run, string file)
        {
            return File.ReadAllLines(Path.Combine(run.Folder, "Content/Levels/" + file)).Where(l => l.Length > 0).ToArray();
        }

        [Fact]
        public void StartShowsTheMainMenu()
        {
            GameRun run = new GameRun();
            string shown = run.play("90\nshow\n");
            Assert.Contains(": Circus", shown);
            Assert.Contains(": Gymnastics", shown);
            Assert.True(Directory.Exists(Path.Combine(run.Folder, "UserFiles")));
        }

        [Fact]
        public void GymnasticsRestOnTheBarHoldsAndSucceeds()
        {
            GameRun run = new GameRun();

            // Swing over the bar, let go with the arm across it, rest, catch again and hang.
            string shown = run.play(Title + press("Down", 2) + "A\n150\nA\n109\n"
                + "94 L=0,1 R=-0.2,0.346\n18 L=0.5,-0.866 R=0.966,0.259\n107 L=0.174,-0.985 R=0.966,0.259\n"
                + "125 L=-0.342,0.94 R=-0.181,0.676\n24 L=0,1 R=0.676,0.181\n72 L=-0.707,0.707 R=-0.181,-0.676\n"
                + "51 L=0.174,-0.985 R=0.181,-0.676\n45 R=-0.259,0.966\n4 L=0.174,-0.985 R=-0.212,-0.212 RT\n"
                + "96 L=1,0 R=0,-1\n14 L=0,1 R=0.3,0 show\n100 L=0,1 R=0.3,0\n20 L=0,1 R=0.3,0 show\n"
                + "160 L=0,1 R=0.3,0\n30 show\n");

            int hold = shown.IndexOf(": Hold it!");
            int bonus = shown.IndexOf(": No slow-mo bonus!");
            Assert.True(hold > 0 && bonus > hold);
            Assert.Contains(": Your Score", shown.Substring(bonus));
            Assert.Contains("name=\"gym\"", File.ReadAllText(run.UserFile("high.scores")));
        }

        [Fact]
        public void GymnasticsGroundHitEndsInFailure()
        {
            GameRun run = new GameRun();

            // Let go of the bar: the gymnast lands on the ground.
            string shown = run.play(Gym + "show\n10 LT\n500\nshow\n");

            int end = shown.IndexOf(": Results");
            Assert.True(end > 0);
            Assert.Matches(@": 0:0\d[.,]\d\d", shown.Substring(0, end));
            Assert.DoesNotContain("Hold it", shown);
            Assert.DoesNotContain(": Your Score", shown);
            Assert.False(File.Exists(run.UserFile("high.scores")));
        }

        [Fact]
        public void CircusGoalEndsInSuccess()
        {
            GameRun run = withLevel("drop", Drop);

            string shown = run.play(CircusLast + "10 LT\n150\nshow\n450\nshow\n");

            Assert.Contains(": GOAL!", shown);
            Assert.True(shown.IndexOf(": Your Time") > shown.IndexOf(": GOAL!"));
            Assert.Contains(": ???", shown);
            Assert.Contains(": Your Releases", shown);
            Assert.Contains("name=\"drop\"", File.ReadAllText(run.UserFile("high.scores")));
        }

        [Fact]
        public void TwinCircusGivesEachPadAGymnast()
        {
            // One pad: Twin Circus stays on the title.
            string single = new GameRun("1").play(Title + press("Down") + "A\n120\nshow\n");
            Assert.Contains(": Main Menu", single);
            Assert.DoesNotContain("choose your gymnast", single);

            // Two pads: each chooses in turn (pad 1's A in pad 2's turn does nothing); pad 2 lets go.
            GameRun run = new GameRun("2");
            string shown = run.play(Title + press("Down") + "A\n120\nA\n120\nshow\n" + press("A")
                + press("2:Down") + "2:A\n120\nshow\nA\n300\nshow\n5 2:LT\nshow\n");

            Assert.Contains(": Player 2, choose your gymnast!", shown);
            Assert.DoesNotContain("Player 3", shown);
            int levels = shown.IndexOf(": Choose a Level");
            Assert.True(levels > shown.IndexOf(": Player 2"));
            foreach (string name in list(run, "Multiplayer/multi.list"))
                Assert.Contains(": " + name + ".lvl", shown.Substring(levels));
            Assert.Contains(": 1x RELEASE!", shown.Substring(levels));
        }

        [Fact]
        public void CharacterSelectStoresTheChoice()
        {
            GameRun run = new GameRun();

            // B backs out to the title; then Forest, a fall, Watch Replay, and the replay saved as F.
            string shown = run.play(Title + press("Down", 2) + "A\n150\nshow\n" + press("Down") + "B\n150\nshow\n"
                + press("Down", 2) + "A\n150\n" + press("Down", 2) + "A\n300\n10 LT\n500\n" + press("Down") + "A\n60\n"
                + press("X") + press("key:F") + press("Down") + "A\n30\n");

            Assert.Contains(": Player 1, choose your gymnast!", shown);
            Assert.Contains(": Forest", shown);
            Assert.True(shown.IndexOf(": Main Menu") > shown.IndexOf(": Choose a Gymnast"));
            Assert.Contains("set=\"Forest\"", File.ReadAllText(run.UserFile("Replays/F.replay")));
        }

        [Fact]
        public void LevelSelectShowsDetailsAndGoals()
        {
            GameRun run = withLevel("mine", Drop.Replace("00:00:30\" score=\"50\" releases=\"1", "00:01:15\" score=\"777\" releases=\"3"));
            string[] builtIn = list(run, "level.list");
            File.WriteAllText(run.UserFile("high.scores"), "<LevelRecords><Record name=\"" + builtIn[1]
                + "\" time=\"00:00:20\" score=\"80\" releases=\"2\"/></LevelRecords>");

            // The first level, the second (with its record), the custom one, then B.
            string shown = run.play(Title + "A\n150\nA\n150\nshow\nDown\n60\nshow\n" + press("Up") + "Up\n60\nshow\nB\n100\nshow\n");

            foreach (string name in builtIn)
                Assert.Contains(": " + name + ".lvl", shown);
            Assert.Contains(": Not completed yet. Reach the goal bar to set a record.", shown);
            int record = shown.IndexOf(": Best time: 0:20.00   Best score: 80   Fewest releases: 2");
            int custom = shown.IndexOf(": 1:15.00");
            Assert.True(record > 0 && custom > record);
            Assert.Contains(": Completed!", shown.Substring(0, record));
            Assert.Contains(": 777", shown.Substring(custom));
            Assert.Contains(": Delete level", shown.Substring(custom));
            Assert.True(shown.IndexOf(": Player 1, choose your gymnast!") > custom);
        }

        [Fact]
        public void DeleteCustomLevelAsksFirst()
        {
            GameRun run = withLevel("mine", Drop);

            // LB on the custom level: No keeps it; LB again, Yes deletes it.
            string shown = run.play(Title + "A\n150\nA\n150\nUp\n60\nLB\n20\nshow\nA\n30\nshow\nLB\n20\n" + press("Left") + "A\n60\nshow\n");

            Assert.Contains(": Delete this level?", shown);
            Assert.Single(Regex.Matches(shown, ": mine.lvl").Cast<Match>());
            Assert.True(shown.LastIndexOf(": Choose a Level") > shown.IndexOf(": mine.lvl"));
            Assert.False(File.Exists(run.UserFile("Levels/mine.lvl")));
        }

        [Fact]
        public void DeleteRightAfterAMoveDeletesTheLevelAskedAbout()
        {
            GameRun run = withLevel("aaa", Drop);
            File.WriteAllText(run.UserFile("Levels/bbb.lvl"), Drop);

            // The last custom level, then the one before it and LB at once, before its preview loads; Yes.
            string shown = run.play(Title + "A\n150\nA\n150\nshow\nUp\n60\nUp\n\nLB\n20\n" + press("Left") + "A\n60\n");

            string asked = shown.IndexOf(": aaa.lvl") < shown.IndexOf(": bbb.lvl") ? "aaa" : "bbb";
            string other = asked == "aaa" ? "bbb" : "aaa";
            Assert.False(File.Exists(run.UserFile("Levels/" + asked + ".lvl")));
            Assert.True(File.Exists(run.UserFile("Levels/" + other + ".lvl")));
        }

        [Fact]
        public void PlayControlsSlowMotionAndRelease()
        {
            GameRun run = new GameRun();

            // LS+RS, then a second after slow motion ended, then LT.
            string shown = run.play(Gym + "show\nLS RS\n60\nshow\n300\nshow\n60\nshow\n5 LT\nshow\n");

            double[] t = times(shown);
            Assert.Equal(5, t.Length);
            Assert.InRange(t[1] - t[0], 0.05, 0.15);
            Assert.InRange(t[3] - t[2], 0.3, 0.5);
            Assert.Contains(": 1x RELEASE!", shown);
            Assert.Contains(": 01", shown);
        }

        [Fact]
        public void PauseContinuesResetsAndLeaves()
        {
            GameRun run = new GameRun();

            // Start pauses, Start continues, Restart Level, then Leave Level.
            string shown = run.play(Gym + "show\nStart\n\n30\nshow\nStart\n\n60\nshow\nStart\n\n20\n" + press("Down") + "A\n\nshow\n100\nshow\n"
                + "Start\n\n20\n" + press("Down", 2) + "A\n150\nshow\n");

            Assert.Contains(": Paused", shown);
            Assert.Contains(": Restart Level", shown);
            double[] t = times(shown);
            Assert.Equal(4, t.Length);
            Assert.InRange(t[1] - t[0], 0.3, 0.5);
            Assert.Equal(0.0, t[2]);
            Assert.True(t[3] > 0);
            Assert.True(shown.IndexOf(": Player 1, choose your gymnast!") > shown.IndexOf(": Paused"));
        }

        [Fact]
        public void LevelEndSavesAnImprovedRecord()
        {
            GameRun run = withLevel("drop", Drop, "<Record name=\"drop\" time=\"00:00:29\" score=\"9999\" releases=\"5\"/>");

            // Win with fewer releases and a better time but a lower score, then Back.
            string shown = run.play(CircusLast + "10 LT\n600\nshow\n" + press("Down", 2) + "A\n100\nshow\n");

            Assert.Contains(": 9999", shown);
            Assert.Matches(@": 0:29[.,]00", shown);
            Assert.Contains(": 05", shown);
            string saved = File.ReadAllText(run.UserFile("high.scores"));
            Assert.Contains("score=\"9999\"", saved);
            Assert.Contains("releases=\"1\"", saved);
            Assert.DoesNotContain("00:00:29\"", saved);
            Assert.Contains(": Completed!", shown.Substring(shown.IndexOf(": Results")));
        }

        [Fact]
        public void EditorSavesALevelAfterItsErrors()
        {
            GameRun run = new GameRun();
            string save = "Start\n20\n" + press("Down", 2) + "A\n20\nshow\nA\n20\n";

            // Save with nothing; a high bar in the middle, a mat left, a gymnast right; save again;
            // the high bar set as goal; named JOB and saved.
            string shown = run.play(Title + press("Down", 5) + "A\n150\n" + save
                + "A\n20\n" + press("Down") + "A\n20\n"
                + "30 L=-1,0\n15 L=0,-1\n\nA\n20\n" + press("Down", 2) + "A\n20\n"
                + "60 L=1,0\n\nA\n20\n" + press("Down", 4) + "A\n20\n" + save
                + "30 L=-1,0\n15 L=0,1\n\nA\n20\n" + press("Down", 2) + "A\n20\n"
                + "Start\n20\n" + press("Down") + press("key:J") + press("key:O") + press("key:B") + press("Down") + "A\n20\nshow\nA\n20\n");

            Assert.Contains(": Error! No Gymnast in the scene!", shown);
            Assert.Contains(": Error! No goal bar set!", shown);
            Assert.Contains(": Saved!", shown);
            string level = File.ReadAllText(run.UserFile("Levels/JOB.lvl"));
            Assert.Contains("<Gymnast", level);
            Assert.Contains("type=\"Mat\"", level);
            Assert.Matches("type=\"HighBar\"[^>]*>\\s*<Goal id=\"0\"", level);
        }

        [Fact]
        public void FindControllersListsTheXboxPads()
        {
            GameRun run = new GameRun("1", "1");
            configure(run, "UseDirectInput", "true");

            // Controller Check, Find Controllers, Controller Check again: the rebuild with no
            // argument lists the Xbox pads only, as its comment says.
            string shown = run.play(Options + press("Down", 2) + "A\n100\nshow\nkey:Escape\n60\n" + OptionsAgain
                + press("Down", 3) + press("A") + press("Up") + "A\n100\nshow\n");

            Assert.Equal(new[] { "[1/2] GamePad", "[1/1] GamePad" },
                Regex.Matches(shown, @": (\[\d/\d\] .*)").Cast<Match>().Select(m => m.Groups[1].Value.TrimEnd('\r')));
        }

        [Fact]
        public void LanguageGivesAFreshTitle()
        {
            GameRun run = new GameRun();

            // Japanese, then French.
            string shown = run.play(Options + press("Down") + press("A") + press("Down") + "A\n150\nshow\n"
                + OptionsAgain + press("Down") + press("A") + press("Down", 7) + "A\n150\nshow\n");

            int japanese = shown.IndexOf(": " + script(run, "japanese", "Menus-MainMenu"));
            int french = shown.IndexOf(": " + script(run, "french", "Menus-MainMenu"));
            Assert.True(japanese >= 0 && french > japanese);
            Assert.Contains(": " + script(run, "french", "Menus-Circus"), shown.Substring(french));
            Assert.DoesNotContain(": Main Menu", shown);
        }

        [Fact]
        public void EffectsVolumeFollowsLeftAndRight()
        {
            GameRun run = new GameRun();

            // Right at the top, three Left, one Right.
            string shown = run.play(Options + "Right\n\nshow\n" + press("Left", 3) + "show\n" + press("Right") + "show\n");

            Assert.Equal(new[] { "100", "70", "80" },
                Regex.Matches(shown, @": Effects Volume: (\d+)").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void QuitAsksThenExits()
        {
            GameRun run = new GameRun();

            // Quit Game, No; Quit Game, Yes; what follows is never shown.
            string shown = run.play(Title + press("Up") + "A\n30\nshow\n" + press("Right") + "A\n60\nshow\n"
                + press("Up") + "A\n30\nshow\n" + press("Left") + "A\n5\nshow\n600\nshow\n");

            Assert.Equal(2, Regex.Matches(shown, ": Do you really want to quit\\?").Count);
            Assert.Single(Regex.Matches(shown, ": Main Menu").Cast<Match>());
            Assert.True(shown.LastIndexOf(": Do you really want to quit?") > shown.IndexOf(": Main Menu"));
        }

        [Fact]
        public void DirectInputPadFollowsItsMapping()
        {
            GameRun run = new GameRun("0", "1");
            configure(run, "UseDirectInput", "true", "A", "4", "Y", "1", "InvertLeftY", "true");

            // Inverted stick up and D-pad down reach Gymnastics; the Xbox A and raw button 0 (Y) do
            // nothing; raw 3 (A) opens it and raw 1 (B) comes back.
            string shown = run.play(Title + "di1:L=0,1\n\ndi1:Down\n\nA\n\ndi1:b0\n\n20\nshow\ndi1:b3\n150\nshow\ndi1:b1\n120\nshow\n");

            int chosen = shown.IndexOf(": Player 1, choose your gymnast!");
            int tooltip = shown.IndexOf(": " + script(run, "english", "Tooltip-Gymnastics"));
            Assert.True(tooltip >= 0 && chosen > tooltip);
            Assert.True(shown.IndexOf(": Main Menu") < chosen && shown.LastIndexOf(": Main Menu") > chosen);
        }
    }
}
