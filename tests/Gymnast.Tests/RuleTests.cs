/*
 * Drives the game from the title menu with scripted input through GameRun, then checks the drawn
 * text, the log and the user folder. Each test starts a fresh run, sometimes seeding the user
 * folder or the run folder's content first. It then reads one rule off the output: clearing data,
 * Circus after a backed-out Twin Circus, the controller check's pad list, and the editor's first
 * test play.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Gymnast.Tests.GameRun;

namespace Gymnast.Tests
{
    /// <summary>
    /// The game's own rules behind the jobs, seen through the program from the title menu.
    /// </summary>
    public class RuleTests
    {
        // The title menu after it appears, then Options opened.
        const string Title = "90\n";
        /// <summary>
        /// press builds its text at run time, so Options cannot be const.
        /// </summary>
        static readonly string Options = Title + press("Down", 6) + press("A");

        [Fact]
        public void ClearDataRemovesSavedFilesAndRecords()
        {
            GameRun run = new GameRun();
            Directory.CreateDirectory(run.UserFile("Replays"));
            Directory.CreateDirectory(run.UserFile("Levels"));
            // One record scoring 4321 gives the title a high score to show before the clear, and
            // the empty files must go with it.
            File.WriteAllText(run.UserFile("high.scores"), "<LevelRecords><Record name=\"gym\" time=\"00:01:00\" score=\"4321\" releases=\"2\"/></LevelRecords>");
            File.WriteAllText(run.UserFile("Replays/mine.replay"), "");
            File.WriteAllText(run.UserFile("Levels/mine.lvl"), "");

            // Clear data, then Language > English for a fresh title that reads the records held.
            string shown = run.play(Title + press("Down", 2) + "show\n" + press("Down", 4) + press("A")
                + press("Down", 4) + press("A") + press("Up", 3) + press("A") + press("A")
                + "150\n" + press("Down", 2) + "show\n");

            // The last Main Menu drawn is the title rebuilt after the language change, so text
            // after it shows the records left once the clear has run.
            int fresh = shown.LastIndexOf(": Main Menu");
            Assert.Contains("High score: 4321", shown.Substring(0, fresh));
            Assert.Contains(": Score with tricks", shown.Substring(fresh));
            Assert.DoesNotContain("High score", shown.Substring(fresh));
            Assert.True(Directory.Exists(run.UserFile("")));
            // The user folder itself stays, but every file and subfolder in it, Replays and Levels
            // included, is gone.
            Assert.Empty(Directory.GetFileSystemEntries(run.UserFile("")));
        }

        [Fact]
        public void CircusAfterTwinCircusAsksForOneCharacter()
        {
            GameRun run = new GameRun();
            Directory.CreateDirectory(run.UserFile("Levels"));
            File.WriteAllText(run.UserFile("Levels/mine.lvl"), "<Level><Goals time=\"00:02:00\" score=\"1000\" releases=\"5\"/><Gymnast pos_x=\"0\" pos_y=\"2.5\"/><PhysicsProp type=\"HighBar\" pos_x=\"0\" pos_y=\"3.5\" radius=\"0.05\"><Goal id=\"0\"/></PhysicsProp></Level>");

            // Twin Circus, back out of player 1's choice, then Circus and choose.
            string shown = run.play(Title + press("Down") + "A\n120\nB\n150\nA\n120\nshow\nA\n120\nshow\n");

            int chosen = shown.IndexOf(": Choose a Level");
            Assert.Contains(": Player 1, choose your gymnast!", shown);
            Assert.True(chosen > 0);
            Assert.DoesNotContain("Player 2", shown);
            Assert.Contains(": mine.lvl", shown.Substring(chosen));
        }

        [Fact]
        public void ControllerCheckNamesEachDirectInputPad()
        {
            GameRun run = new GameRun("1", "2");
            string cfg = Path.Combine(run.Folder, "Content/controller.cfg");
            // Turning DirectInput on in the run folder's controller.cfg gives the check pads
            // beyond the GamePad to list.
            File.WriteAllText(cfg, File.ReadAllText(cfg).Replace("UseDirectInput = false", "UseDirectInput = true"));

            string shown = run.play(Options + press("Down", 2) + "A\n100\nshow\n"
                + "key:F1\nshow\n\nkey:F1\nshow\n\nkey:F1\nshow\nkey:Escape\n20\nshow\n");

            // Each F1 steps to the next of three devices and wraps from the last back to the
            // GamePad. TrimEnd drops the carriage return that .* keeps before a newline.
            Assert.Equal(new[] { "[1/3] GamePad", "[2/3] DirectInput Pad 1", "[3/3] DirectInput Pad 2", "[1/3] GamePad" },
                Regex.Matches(shown, @": (\[\d/\d\] .*)").Cast<Match>().Select(m => m.Groups[1].Value.TrimEnd('\r')));
            Assert.Contains(": Main Menu", shown.Substring(shown.LastIndexOf("GamePad")));
        }

        [Fact]
        public void FirstEditorTestStartsPlay()
        {
            GameRun run = new GameRun();

            // Level Editor; A on empty space opens Add: Gymnast; Start opens File: Test Level.
            string shown = run.play(Title + press("Down", 5) + "A\n150\nA\n20\n" + press("Down", 4) + press("A")
                + "20\nStart\n20\n" + press("Down", 3) + "A\n120\nshow\n");

            Assert.DoesNotContain("EXCEPTION", run.Log);
            Assert.True(File.Exists(run.UserFile("Levels/_temp.tmp")));
            // A time such as 0:12.34 is drawn once play starts, and [.,] accepts either decimal
            // separator.
            Assert.Matches(@": \d:\d\d[.,]\d\d", shown);
        }
    }
}
