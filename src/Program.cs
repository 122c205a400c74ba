using System;
using System.Windows.Forms;

namespace Any_SysOp_Recoverer
{
    static class Program
    {
        /// <summary>
        /// Caption for the error message boxes shown by the startup list window.
        /// </summary>
        public const string SOFTWARENAME = "Any SysOp Recoverer";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Main());
        }
    }
}
