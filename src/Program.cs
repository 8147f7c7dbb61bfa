/*
 * Runs MainForm's message loop on a single-threaded apartment thread until the form closes.
 */
namespace FirmwareDownloadCOM
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
