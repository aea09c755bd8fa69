/*
 * Starts the program by enabling visual styles and GDI text rendering, then runs MainForm's
 * message loop until it closes.
 */
using System;
using System.Windows.Forms;

namespace Office_2010_Starter_Offline_Setup_Tool
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
