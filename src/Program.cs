using System;
using System.Windows.Forms;

namespace YAMJ_To_Mede8er {
    internal static class Program {
        [STAThread]
        private static void Main() {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());

            // Options saves in its finalizer, and Mono cannot run that once the runtime is
            // shutting down, so the closed window's Options is finalized here.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
