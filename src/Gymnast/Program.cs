/*
 * Runs the game and, if it throws, logs a marker line and the full exception text, then shows that
 * text in a message box. The using block disposes the game before the catch runs.
 */
using System;

namespace Gymnast
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                using (Game1 game = new Game1())
                {
                    game.Run();
                }
            }
            catch (Exception e)
            {
                Dorsalix.Logger.writeString("----EXCEPTION!-----");
                Dorsalix.Logger.writeString(e.ToString());

                System.Windows.Forms.MessageBox.Show(e.ToString());
            }
        }
    }
}
