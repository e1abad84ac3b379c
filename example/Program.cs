using System;
using System.Windows.Forms;

namespace DomainRegister
{
    /// <summary>
    /// Example host: opens the licence dialog as the host program would, then prints the licence state.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            using (var form = new frmLicense())
            {
                form.ShowDialog();
            }
            Console.WriteLine(LicenseManager.Instance.StatusText);
        }
    }
}
