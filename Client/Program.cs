/*
 * Loads the settings from the file and the command-line arguments, then runs the main form, kept
 * in Form.
 */
using System;
using System.Windows.Forms;

namespace Client
{
    internal static class Program
    {
        public static CMain Form;

        [STAThread]
        private static void Main(string[] args)
        {
            Settings.Load(args);
            Application.EnableVisualStyles();
            Application.Run(Form = new CMain());
        }
    }
}
