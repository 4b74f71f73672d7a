using System;
using System.Windows.Forms;
using ReportServer.App;
using VELRINIX.Reports;

namespace ReportServer
{
    /// <summary>
    /// The Report Server's main window: the log list, newest line first, and a status line naming
    /// the last command received.
    /// </summary>
    public class Form1 : System.Windows.Forms.Form
    {
        private ListView lv_Log;
        private StatusStrip ss_Status;
        private ToolStripStatusLabel tssl_LastCommand;

        public Form1()
        {
            InitializeComponent();

            // Made before the server starts, so that its first lines show. The list's handle is made
            // here too: until it exists InvokeRequired answers false, and the server thread's first
            // lines would touch the list while this thread builds it.
            IntPtr handle = lv_Log.Handle;
            new ReportServerLogger(lv_Log);
        }

        /// <summary>
        /// Raised by the server's client threads after each command.
        /// </summary>
        public void CommandReceived(Command inCommand)
        {
            if (InvokeRequired)
            {
                try { BeginInvoke(new ReportServer.CommandReceivedDelegate(CommandReceived), inCommand); }
                catch { }
                return;
            }
            tssl_LastCommand.Text = "Last command: " + inCommand.GetType().Name;
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.lv_Log = new ListView();
            this.ss_Status = new StatusStrip();
            this.tssl_LastCommand = new ToolStripStatusLabel();
            this.SuspendLayout();

            // lv_Log
            this.lv_Log.Columns.Add("Date", 80);
            this.lv_Log.Columns.Add("Time", 80);
            this.lv_Log.Columns.Add("Level", 70);
            this.lv_Log.Columns.Add("Thread", 140);
            this.lv_Log.Columns.Add("Message", 600);
            this.lv_Log.Dock = DockStyle.Fill;
            this.lv_Log.FullRowSelect = true;
            this.lv_Log.Name = "lv_Log";
            this.lv_Log.View = View.Details;

            // ss_Status
            this.ss_Status.Items.Add(this.tssl_LastCommand);
            this.ss_Status.Name = "ss_Status";
            this.tssl_LastCommand.Text = "Last command: none";

            // Form1
            this.ClientSize = new System.Drawing.Size(980, 480);
            this.Controls.Add(this.lv_Log);
            this.Controls.Add(this.ss_Status);
            this.Name = "Form1";
            this.Text = "Report Server";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
