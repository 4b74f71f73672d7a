/*
 * Shows a Crystal Reports document in a maximized window whose only control is a viewer anchored
 * to all four edges. Each constructor stores the report, sets the caption to the given title or
 * "Report" when it is null, binds a DataTable or DataSet if one is passed, and then gives the
 * report to the viewer. Subreports can be bound afterwards through SetupSubReport, and the viewer
 * is disposed when the form closes.
 */
using System.Data;
using System.Drawing;

using System.Data.OleDb;
using System.Windows.Forms;
using System.Data.Sql;

using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using Devart.Data.MySql;

namespace VELRINIX
{
    using CrystalDecisions.Windows.Forms;

    public class Reporter : System.Windows.Forms.Form
    {
        CrystalReportViewer cr_Viewer;

        private System.ComponentModel.Container components = null;


        #region Properties

        public ReportDocument Report     { get; private set; }
        /// <summary>
        /// Reads the window caption, so it returns the constructor's title, or "Report" when that
        /// was null.
        /// </summary>
        public string       ReportName { get { return this.Text; } }

        #endregion
        #region Constructor...

        public Reporter(ReportDocument inReport, string inTitle)
        {
            InitializeComponent();

            Report = inReport;

            this.Text = inTitle ?? "Report";

            this.cr_Viewer.ReportSource = inReport;
        }

        public Reporter(ReportClass inReport, DataTable inDT, string inTitle)
        {
            InitializeComponent();

            Report = inReport;

            this.Text = inTitle ?? "Report";

            // The data is bound before the report is given to the viewer, so the viewer never
            // holds an unbound report.
            inReport.SetDataSource(inDT);

            this.cr_Viewer.ReportSource = inReport;
        }

        public Reporter(ReportClass inReport, DataSet inDS, string inTitle)
        {
            InitializeComponent();

            Report = inReport;

            this.Text = inTitle ?? "Report";

            inReport.SetDataSource(inDS);

            this.cr_Viewer.ReportSource = inReport;
        }

        public bool SetupSubReport(string inName, DataTable inDT)
        {
            return SetupSubReport(Report, inName, inDT);
        }

        /// <summary>
        /// Opens the named subreport of any report and binds the table to it. Returns false without
        /// binding when OpenSubreport returns null, and true otherwise.
        /// </summary>
        public static bool SetupSubReport(ReportDocument inReport, string inName, DataTable inDT)
        {
            ReportDocument tmpFormat = inReport.OpenSubreport(inName);

            if (tmpFormat == null)          return false;
            tmpFormat.SetDataSource(inDT);  return true;
        }

        public CrystalReportViewer Viewer
        {
            get
            {
                return this.cr_Viewer;
            }
        }

        #endregion


        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.cr_Viewer = new CrystalReportViewer();
            this.SuspendLayout();

            // cr_Viewer

            this.cr_Viewer.ActiveViewIndex      = -1;
            this.cr_Viewer.Anchor               = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.cr_Viewer.BorderStyle          = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cr_Viewer.Location             = new System.Drawing.Point(0, 0);
            this.cr_Viewer.Name                 = "cr_Viewer";
            this.cr_Viewer.Size                 = new System.Drawing.Size(624, 440);
            this.cr_Viewer.TabIndex             = 0;

            // Reporter
            this.AutoScaleBaseSize              = new System.Drawing.Size(5, 13);
            this.ClientSize                     = new System.Drawing.Size(624, 438);
            this.Controls.Add(this.cr_Viewer);
            this.Name                           = "Reporter";
            this.StartPosition                  = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text                           = "Reporter";
            this.WindowState                    = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosed                     += new System.Windows.Forms.FormClosedEventHandler(this.Reporter_FormClosed);
            this.ResumeLayout(false);
        }

        #endregion


        /// <summary>
        /// Only the viewer is disposed here; the report stays reachable through Report.
        /// </summary>
        private void Reporter_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            cr_Viewer.Dispose();
        }
    }
}
