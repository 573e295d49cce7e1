/*
 * Runs the launcher window, using the program's own folder as the base for ini files and
 * downloads.
 */
using System;
using System.Windows.Forms;

namespace LanderApplication
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1(AppDomain.CurrentDomain.BaseDirectory));
        }
    }
}
