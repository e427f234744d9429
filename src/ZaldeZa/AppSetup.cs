/*
 * Runs a SingleInstanceApp with the command-line arguments on a single-threaded apartment thread,
 * as WPF requires, and shows any exception that escapes it in a message box.
 */
using System;
using System.Windows;

namespace ZaldeZa
{
    public class AppSetup
    {
        [STAThread]
        public static void Main(string[] args)
        {
            SingleInstanceApp app = new SingleInstanceApp();
            try
            {
                app.Run(args);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(),"AppSetup");
            }
           
        }
    }

}
