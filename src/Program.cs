using System;
using System.Windows.Forms;

namespace VelocimetrADV
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // A failed action (a wrong password, a silent bus) is shown and the window stays, as on .NET.
            Application.ThreadException += delegate(object sender, System.Threading.ThreadExceptionEventArgs e) { MessageBox.Show(e.Exception.Message); };
            Application.Run(new MainForm());
        }
    }
}
