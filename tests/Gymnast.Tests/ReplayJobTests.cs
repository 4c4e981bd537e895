using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using static Gymnast.Tests.GameRun;

namespace Gymnast.Tests
{
    /// <summary>
    /// The replay jobs (watch the last run, save it, the replay list, tutorials, credits), each
    /// played through the program from the title menu.
    /// </summary>
    public class ReplayJobTests
    {
        /// <summary>
        /// Asserts that the texts were drawn in this order and returns where each was found.
        /// </summary>
        static int[] inOrder(string shown, params string[] texts)
        {
            int[] at = new int[texts.Length];
            int from = 0;
            for (int i = 0; i < texts.Length; i++)
            {
                at[i] = shown.IndexOf(texts[i], from);
                Assert.True(at[i] >= 0, "not drawn after the previous ones: " + texts[i]);
                from = at[i] + texts[i].Length;
            }
            return at;
        }

        static int count(string shown, string text)
        {
            return shown.Split(new[] { text }, System.StringSplitOptions.None).Length - 1;
        }

        const string Title = "90\n";

        [Fact]
        public void WatchTheLastRunAndSaveItAsAReplay()
        {
            GameRun run = new GameRun();
            // Circus > Stripes > slider.lvl, let go at the right moment into the goal: LevelEnd.
            string circus = "85\nA\n150\nA\n120\nA\n275\n5 RT\n500\nshow\n";
            // Watch Replay, A pause, A play, B back; Watch Replay again, X opens the save menu:
            // Save with the empty name, then Name: TEST and Save; A closes the confirmation.
            string shown = run.play(circus + press("Down") + "A\n90\nshow\nA\n30\nshow\nA\n30\nB\n90\nshow\n"
                + press("Down") + "A\n60\nX\n10\nshow\n" + press("Down") + "A\n10\nshow\n" + press("Up")
                + press("key:T") + press("key:E") + press("key:S") + press("key:T") + "show\n"
                + press("Down") + "A\n10\nshow\nA\n30\nshow\n").Replace("\r", "");

            int[] at = inOrder(shown, ": Watch Replay", ": Pause", ": Play", ": Results",
                ": Name: \n", ": Name: \n", ": Name: TEST\n", ": Saved!", ": Pause");
            Assert.DoesNotContain("Saved!", shown.Substring(0, at[6]));
            Assert.Equal(new[] { "TEST.bin", "TEST.replay" },
                Directory.GetFiles(run.UserFile("Replays")).Select(Path.GetFileName).OrderBy(f => f));
            Assert.Contains("<ReplayLink file=\"TEST.bin\"", File.ReadAllText(run.UserFile("Replays/TEST.replay")));
            Assert.Equal("REPLAY", Encoding.ASCII.GetString(File.ReadAllBytes(run.UserFile("Replays/TEST.bin")), 0, 6));
            Assert.DoesNotContain("EXCEPTION", run.Log);
        }

        [Fact]
        public void ReplayListWatchesAndDeletesASavedReplay()
        {
            GameRun run = new GameRun();
            string bundled = Path.Combine(run.Folder, "Content/Replays/WHEEL");
            Directory.CreateDirectory(run.UserFile("Replays"));
            File.Copy(bundled + ".replay", run.UserFile("Replays/MINE.replay"));
            File.Copy(bundled + ".bin", run.UserFile("Replays/MINE.bin"));

            // Replays; Down to MINE, A watches it, B back to the list; LB, Left (Yes), A deletes it.
            string shown = run.play(Title + press("Down", 4) + "A\n150\nshow\n" + press("Down") + "show\n"
                + "A\n120\nshow\nB\n60\nshow\nLB\n20\nshow\n" + press("Left") + "A\n20\nshow\n").Replace("\r", "");

            string list = ": Replay Select\n144,178: WHEEL\n144,194: MINE\n";
            int[] at = inOrder(shown, list, ": Delete replay\n", list, ": Pause", list,
                ": Delete this replay?", ": Replay Select\n144,178: WHEEL\n144,202: ");
            Assert.DoesNotContain("Delete replay", shown.Substring(0, at[1]));
            Assert.DoesNotContain("MINE", shown.Substring(at[6]));
            // The bundled replay selected after the delete cannot be deleted.
            Assert.DoesNotContain("Delete replay", shown.Substring(at[5]));
            Assert.Empty(Directory.GetFiles(run.UserFile("Replays")));
            Assert.DoesNotContain("EXCEPTION", run.Log);
        }

        [Fact]
        public void TutorialShowsPromptsAndItsMenuMovesToTheNext()
        {
            GameRun run = new GameRun();
            // Tutorials > Tutorial 1; A closes the first prompt, Start opens the menu, A: Next.
            string shown = run.play(Title + press("Down", 3) + "A\n20\nA\n150\nshow\nA\n10\nStart\n10\nshow\nA\n150\nshow\n");

            inOrder(shown, ": Welcome! This tutorial shows you how to swing.", ": OK", ": Tutorials", ": Next Tutorial",
                ": Watch Again", ": This tutorial shows you how to let go and catch.", ": OK");
            Assert.DoesNotContain("EXCEPTION", run.Log);
        }

        [Fact]
        public void CreditsReturnToTheTitleByThemselvesOrOnB()
        {
            GameRun run = new GameRun();
            string credits = Title + press("Down", 7) + "A\n";

            // Nothing of the title is drawn 300 and 400 frames in; they end by themselves by 800.
            string shown = run.play(credits + "300\nshow\n100\nshow\n400\nshow\n");
            Assert.Contains("pushScreen: Screen_Credits", run.Log);
            Assert.Equal(1, count(shown, ": Main Menu"));
            Assert.Contains(": Quit Game", shown.Substring(shown.IndexOf(": Main Menu")));

            // B 300 frames in: the title is back 60 frames later.
            shown = run.play(credits + "300\nshow\nB\n60\nshow\n");
            Assert.Equal(1, count(shown, ": Main Menu"));
            Assert.DoesNotContain("EXCEPTION", run.Log);
        }
    }
}
