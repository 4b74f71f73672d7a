/*
 * Starts the report server alongside the main form and stops it when the message loop ends. Stop
 * is requested both from the ApplicationExit handler and after Application.Run returns, and since
 * it only sets a flag, calling it twice does no harm.
 */
using System;
using System.Windows.Forms;

namespace ReportServer
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            var main = new Form1();
            var server = global::ReportServer.ReportServer.Create(main);

            Application.ApplicationExit += Application_ApplicationExit;
            Application.Run(main);

            server.Stop();
        }

        private static void Application_ApplicationExit(object sender, EventArgs e)
        {
            VELRINIX.App.Logger.gLogger.Log("Application Exit");

            // Null once the server thread has finished and cleared the static reference.
            ReportServer.sServer?.Stop();
        }
    }
}
