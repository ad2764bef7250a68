/*
 * Opens the updater's main window and runs its message loop until it closes.
 */
using System;
using System.Windows.Forms;

namespace ArduinoUpdater
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }
    }
}
