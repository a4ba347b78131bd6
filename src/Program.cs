/*
 * Turns on visual styles and runs the main window until it closes.
 */
using System;
using System.Windows.Forms;

namespace YAMJ_To_Mede8er {
    internal static class Program {
        [STAThread]
        private static void Main() {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
