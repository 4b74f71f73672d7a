/*
 * Shows log entries in a list view and mails the log when errors occur. The constructor makes the
 * instance the global logger, so log calls land in DoLog. DoLog moves onto the list view's UI
 * thread, inserts the newest entry at the top and trims the list to 500 rows. Each of the first
 * ten error entries triggers SendLog, which mails every row currently shown, newest first, over
 * SMTP.
 */
using VELRINIX;
using VELRINIX.App;
using System;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;

namespace ReportServer.App
{
    public class ReportServerLogger : VELRINIX.App.Logger
    {
        System.Windows.Forms.ListView mListView;

        public ReportServerLogger(System.Windows.Forms.ListView lv) 
        {
            mListView = lv; 
            // Replaces any earlier global logger, so the most recently constructed instance
            // receives all log output.
            VELRINIX.App.Logger.gLogger = this; 
        }

        /// <summary>
        /// Counts errors that have triggered a mailed log, capping automatic mails at ten per
        /// logger instance.
        /// </summary>
        int ErrorCount;

        protected override void DoLog(DateTime inTimestamp, string inThread, ELogLevel inLevel, string inMessage, object inContext)
        {
            // Calls from other threads are re-run on the list view's UI thread, and any failure
            // there, such as a closed form, is dropped.
            if (mListView.InvokeRequired)
            {
                try { mListView.Invoke(new DoLogDelegate(DoLog), inTimestamp, inThread, inLevel, inMessage, inContext); }
                catch { }
                return;
            }

                PKListItem item = new PKListItem(new string[] {
                inTimestamp.ToShortDateString(),
                inTimestamp.ToString("HH:mm:ss.ff"),
                inLevel.ToString(),
                inThread == null ? "" : inThread,
                inMessage
                });
            mListView.Items.Insert(0, item);

            // The entry is already in the list, so the mailed log includes this error.
            if (inLevel == VELRINIX.App.Logger.ELogLevel.eError && ErrorCount < 10)
            {
                ErrorCount++;
                try { SendLog("Automatic Report Server Log"); }
                catch { }
            }

            // Rows are inserted at index 0, so removing from the end discards the oldest entries
            // first.
            while (mListView.Items.Count > 500)
                mListView.Items.RemoveAt(mListView.Items.Count - 1);
        }

        public void SendLog(string inTitle)
        {
            System.Text.StringBuilder sb = new StringBuilder();
            sb.AppendLine("User: " + WindowsIdentity.GetCurrent().Name);
            sb.AppendLine(string.Format("Date: {0}", DateTime.Now));
            sb.AppendLine();
            foreach (System.Windows.Forms.ListViewItem item in mListView.Items)
            {
                // Reads five columns per row, matching the five strings DoLog builds.
                sb.AppendLine(item.SubItems[0].Text + " " + item.SubItems[1].Text + " " + item.SubItems[2].Text + " " + item.SubItems[3].Text + " " + item.SubItems[4].Text);
            }

            var email = new System.Net.Mail.MailMessage("reports@company.example", "it@company.example");
            email.Subject = inTitle;
            email.Body = sb.ToString();
            System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient("mail.company.example");
            smtp.Credentials = new System.Net.NetworkCredential("reports@company.example", "SMTP_PASSWORD_PLACEHOLDER");
            smtp.Send(email);
        }

        /// <summary>
        /// Matches DoLog's signature so Invoke can call it back on the UI thread.
        /// </summary>
        private delegate void DoLogDelegate(DateTime inTimestamp, string inThread, ELogLevel inLevel, string inMessage, object inContext);
    }
}
