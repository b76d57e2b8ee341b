/*
 * Starts the Windows Forms message loop with FRM as the main window.
 */
using System;
using System.Windows.Forms;

namespace SDPat
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new FRM());
        }
    }
}
