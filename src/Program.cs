using System;
using System.Windows.Forms;

namespace NeoflyNavdataMerger
{
    internal static class Program
    {
        /// <summary>
        /// Creates the one merger, which loads the saved settings, and runs the main window on it.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(new NavdataMerger()));
        }
    }
}
