/*
 * Starts the application by running the message loop on the machine form.
 */
using System;
using System.Windows.Forms;

namespace Torvoza.Wms
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new PDAMachineForm());
        }
    }
}
