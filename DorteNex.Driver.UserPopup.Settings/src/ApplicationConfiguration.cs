using System.Windows.Forms;

namespace DorteNex.Driver.UserPopup
{
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
#if NETCOREAPP
            // SystemAware scales once for the system DPI, not again for each monitor.
            Application.SetHighDpiMode(HighDpiMode.SystemAware); 
#endif
        }
    }
}
