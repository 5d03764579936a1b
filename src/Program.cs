using System;
using System.Windows.Forms;

namespace Basic_Control_Demo
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
