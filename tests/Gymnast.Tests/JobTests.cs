using System.IO;
using Xunit;

namespace Gymnast.Tests
{
    /// <summary>
    /// One short run of the game a job, from the start command with an input text.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void StartShowsTheMainMenu()
        {
            GameRun run = new GameRun();
            string shown = run.play("90\nshow\n");
            Assert.Contains(": Circus", shown);
            Assert.Contains(": Gymnastics", shown);
            Assert.True(Directory.Exists(Path.Combine(run.Folder, "UserFiles")));
        }
    }
}
