/*
 * Starts the Windows Forms application with visual styles on and runs Form1 on an STA thread until
 * it closes.
 */
using System;
using System.Windows.Forms;

namespace KKT
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
