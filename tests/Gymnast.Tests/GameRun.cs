using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Gymnast.Tests
{
    /// <summary>
    /// Starts the built game, as the README's start command does, in a fresh copy of its folder
    /// with an input text on standard input, and keeps what it printed and where it wrote.
    /// </summary>
    class GameRun
    {
        public string Folder;
        public string Output;

        public GameRun(string xpads = "4", string dipads = "0")
        {
            string built = AppDomain.CurrentDomain.BaseDirectory;
            Folder = Path.Combine(Path.GetTempPath(), "gymnast-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            foreach (string file in Directory.GetFiles(built))
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            copyTree(Path.Combine(built, "Content"), Path.Combine(Folder, "Content"));
            mXPads = xpads;
            mDIPads = dipads;
        }

        string mXPads, mDIPads;

        static void copyTree(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                copyTree(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        /// <summary>
        /// Runs the game to the end of the input and returns what it printed.
        /// </summary>
        public string play(string input)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "Gymnast.exe");
            info.WorkingDirectory = Folder;
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.EnvironmentVariables["GYMNAST_XPADS"] = mXPads;
            info.EnvironmentVariables["GYMNAST_DIPADS"] = mDIPads;
            using (Process p = Process.Start(info))
            {
                p.StandardInput.Write(input);
                p.StandardInput.Close();
                p.ErrorDataReceived += (s, e) => { };
                p.BeginErrorReadLine();
                Output = p.StandardOutput.ReadToEnd();
                p.WaitForExit(120000);
            }
            return Output;
        }

        /// <summary>
        /// n presses of one button, each followed by a frame with nothing held.
        /// </summary>
        public static string press(string button, int n = 1)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < n; i++)
                sb.Append(button + "\n\n");
            return sb.ToString();
        }

        public string Log { get { return File.ReadAllText(Path.Combine(Folder, "debugLog.txt")); } }

        public string UserFile(string local) { return Path.Combine(Folder, "UserFiles", local); }
    }
}
