/*
 * Starts the message loop with Form1 and returns when that form closes.
 */
using System;
using System.Windows.Forms;

namespace Zonal_OCR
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
