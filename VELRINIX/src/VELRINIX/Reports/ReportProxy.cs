/*
 * Describes a Crystal Reports job as serializable settings (report name, data table, section and
 * object overrides, subreports, destination) and renders it on demand. The constructor resolves
 * the report name through translation and a prefix rule. The Crystal document is built lazily by
 * CreateReport, from a file at that path or a type in the HQReports assembly. SetupReport then
 * pushes the data, print options, recorded overrides and subreports into it. ProcessReport sends
 * the result to mail, disk, screen, printer or a TCP stream, and closes the document except when
 * it is shown on screen. The nested collections create entries on first lookup, so overrides can
 * be recorded before any document exists.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Reflection;
using System.Windows.Forms;
using VELRINIX.App;
using Newtonsoft.Json;

using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging.Abstractions;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace VELRINIX.Reports
{
    /// <summary>
    /// Only members marked JsonProperty travel through serialization. The connection, language and
    /// live Crystal objects do not, so a deserialized proxy has a null mConnMgr and no document
    /// until CreateReport runs.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ReportProxy : IDisposable
    {
        #region Constructors

        protected ConnMgr mConnMgr;
        protected CLang mLang;
        [JsonProperty]
        protected DataTable mDT;
        [JsonProperty]
        protected Printer mPrinter;
        [JsonProperty]
        private SubReportDictionary mSubReports;
        [JsonProperty]
        private ReportSectionColl mSections;
        [JsonProperty]
        public ReportObjectColl mObjects;
        [JsonProperty]
        private CReportHeaderInfo ReportHeaderInfo;

        /// <summary>
        /// Set only when the report comes from an assembly type, and then mReportDoc points at the
        /// same object. CreateReport does nothing while either field is non-null.
        /// </summary>
        protected ReportClass mReportClass;
        protected ReportDocument mReportDoc;
        [JsonProperty]
        public string mReportName { get; private set; }
        [JsonProperty]
        public long? mReportDiv { get; private set; }

        public ReportProxy(string inReportName, ConnMgr inConnMgr, bool inCanRename = true, CLang inLang = null, PrimaryKey inDivision = null)
        {
            mConnMgr = inConnMgr;
            mLang = inLang;
            mReportDiv = inDivision?.Index;
            SetupReportName(inReportName, inCanRename);
        }
        /// <summary>
        /// Same as the first constructor, but also stores the table that SetupReport binds.
        /// </summary>
        public ReportProxy(string inReportName, DataTable inDT, ConnMgr inConnMgr, bool inCanRename = true, CLang inLang = null, PrimaryKey inDivision = null)
        {
            mConnMgr = inConnMgr;
            mLang = inLang;
            mDT = inDT;
            mReportDiv = inDivision?.Index;
            SetupReportName(inReportName, inCanRename);
        }

        /// <summary>
        /// Translation comes before prefixing, so a translated name is prefixed too. Examples:
        /// "HQ.Sales" becomes "HQReports.Sales", "AEMonitor.Stock" becomes "HQReports.Stock",
        /// "Sales" becomes "HQReports.Sales", and "HQReports.Sales" stays as it is. Subreports pass
        /// false so their names still match the names embedded in the parent.
        /// </summary>
        protected void SetupReportName(string inReportName, bool inCanRename)
        {
            if (mLang == null)
                mLang = CLang.Default;
            // Lookup only runs with a connection and a language other than CLang.DefaultDB. When
            // no translation is found, the name stays unchanged.
            if (mLang != CLang.DefaultDB && mConnMgr != null)
            {
                CTranslation translation = CTranslator.Translate(mConnMgr, PrimaryKey.EOwner.eReport, inReportName, mLang, null);
                if (translation != null)
                    inReportName = translation.Translation;
            }
            if (inCanRename)
            {
                if (inReportName.StartsWith("HQ."))
                    inReportName = "HQReports." + inReportName.Substring(3);
                else if (inReportName.StartsWith("AEMonitor."))
                    inReportName = "HQReports." + inReportName.Substring(10);
                else if (!inReportName.StartsWith("HQReports."))
                    inReportName = "HQReports." + inReportName;
            }
            mReportName = inReportName;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// When true, CreateReport adds the ReportHeader.rpt subreport filled from the reportheader
        /// table.
        /// </summary>
        [JsonProperty]
        public bool UseHeader { get; set; } = false;
        /// <summary>
        /// Only true has an effect: SetupReport forces landscape, and false leaves whatever
        /// orientation the document or printer already has. Duplex works the same way for vertical
        /// duplex.
        /// </summary>
        [JsonProperty]
        public bool LandScape { get; set; } = false;
        [JsonProperty]
        public bool Duplex { get; set; } = false;
        /// <summary>
        /// Used as the window title and the mail attachment name. DisplayReport fills it when it is
        /// still null.
        /// </summary>
        [JsonProperty]
        public string ReportTitle { get; set; } = null;
        /// <summary>
        /// Only stored; the table reaches the document the next time SetupReport runs, for example
        /// through PrintToPrinter on an existing document.
        /// </summary>
        public void SetDataSource(DataTable inDT)
        {
            mDT = inDT;
        }

        /// <summary>
        /// Created lazily with this proxy's connection and language, which it passes on to
        /// subreport proxies made through its indexer.
        /// </summary>
        public SubReportDictionary Subreports
        {
            get
            {
                if (mSubReports == null)
                    mSubReports = new SubReportDictionary(mConnMgr, mLang);
                return mSubReports;
            }
        }

        /// <summary>
        /// Returns the proxy itself so code written in Crystal's style, such as
        /// rpt.ReportDefinition.Sections["x"], works on the recorded overrides.
        /// </summary>
        public ReportProxy ReportDefinition { get { return this; } }

        public ReportSectionColl Sections
        {
            get
            {
                if (mSections == null)
                    mSections = new ReportSectionColl();
                return mSections;
            }
        }

        public ReportObjectColl ReportObjects
        {
            get
            {
                if (mObjects == null)
                    mObjects = new ReportObjectColl();
                return mObjects;
            }
        }

        /// <summary>
        /// The subreport keeps its name unrenamed and is applied when the parent's SetupSubReports
        /// runs. Dictionary.Add throws if this name was already opened.
        /// </summary>
        public ReportProxy OpenSubreport(string inSubReportName, DataTable inDT)
        {
            SubReportDictionary subReports = Subreports;
            ReportProxy subReport = new ReportProxy(inSubReportName, inDT, mConnMgr, false, null, null);
            subReports.Add(inSubReportName, subReport);
            return subReport;
        }

        /// <summary>
        /// The section indexer adds a missing section entry, so this can be called before the
        /// document exists. SetupSections applies it later.
        /// </summary>
        public void SuppressSection(string inSection, bool inSuppress = true)
        {
            Sections[inSection].Suppress = inSuppress;
        }

        /// <summary>
        /// Returns the cached header when present. With no connection, or no matching rows, it
        /// returns an empty header without caching it.
        /// </summary>
        public CReportHeaderInfo GetReportHeaderInfo()
        {
            if (ReportHeaderInfo != null)
                return ReportHeaderInfo;
            CReportHeaderInfo info = new CReportHeaderInfo();
            if (mConnMgr == null)
                return info;
            try
            {
                // Fetches the current user's row, the division's row, and default rows where both
                // keys are null.
                string select = "SELECT * FROM reportheader WHERE FK_Users=@FK_Users OR FK_Divisions=@FK_Divisions " +
                    "  OR (FK_Users IS NULL AND FK_Divisions IS NULL) ORDER BY FK_Users ASC, FK_Divisions ASC";
                Query query = new Query(mConnMgr, select, "reportheader");
                query.AddInputParameter("@FK_Users", mConnMgr.UserKey);
                // An explicit report division takes precedence over the connection's current
                // division.
                query.AddInputParameter("@FK_Divisions", mReportDiv ?? mConnMgr.GetDivision()?.Index);
                DataTable dt;
                try
                {
                    dt = query.Run();
                }
                finally
                {
                    query.Close();
                }
                if (dt.Rows.Count == 0)
                    return info;
                DataRow dr = dt.Rows[0];
                DataRow drDiv = null, drUser = null;
                // Keeps the first row that has a user key and the first row that has a division
                // key.
                foreach (DataRow dr1 in dt.Rows)
                {
                    if (!dr1.IsNull("FK_Users"))
                        if (drUser == null || drUser.IsNull("FK_Users"))
                            drUser = dr1;
                    if (!dr1.IsNull("FK_Divisions"))
                        if (drDiv == null || drDiv.IsNull("FK_Divisions"))
                            drDiv = dr1;
                }
                // A user row replaces the first row. A division row wins when it matches
                // mReportDiv, or, with no explicit division, when there is no user row. Example:
                // with a user row and a division-7 row, mReportDiv null gives the user row, and
                // mReportDiv 7 gives the division row.
                if (drDiv != null || drUser != null)
                {
                    if (drUser != null)
                        dr = drUser;
                    if (drDiv != null && (mReportDiv == null ? drUser == null : (long)drDiv["FK_Divisions"] == mReportDiv))
                        dr = drDiv;
                }
                info.Address = dr["Address"] as string;
                info.CompanyName = dr["CompanyName"] as string;
                info.Logo = dr["Logo"] as byte[];
                // Unboxing to float only succeeds when the column holds a System.Single. Any
                // exception goes to the empty catch, which keeps the fields set so far, and that
                // partial header is cached.
                info.Width = (float)dr["LogoWidth"];
                info.Height = (float)dr["LogoHeight"];
            } catch {
            }
            ReportHeaderInfo = info;
            return info;
        }

        /// <summary>
        /// CreateReport calls this before SetupReport, so the header subreport is registered in
        /// time for SetupSubReports to open and size it.
        /// </summary>
        public void SetupReportHeader()
        {
            try
            {
                CReportHeaderInfo info = GetReportHeaderInfo();
                if (info == null)
                    return;

                // A one-row table shaped for the ReportHeader.rpt subreport.
                DataTable dt = new DataTable("header");
                dt.Columns.Add("CompanyName", typeof(string));
                dt.Columns.Add("Logo", typeof(byte[]));
                dt.Columns.Add("Address", typeof(string));
                DataRow dr = dt.NewRow();
                // Null values are stored as DBNull, the DataRow marker for a missing value.
                dr["Logo"] = (object)info.Logo ?? DBNull.Value;
                dr["Address"] = (object)info.Address ?? DBNull.Value;
                dr["CompanyName"] = (object)info.CompanyName ?? DBNull.Value;
                dt.Rows.Add(dr);
                ReportProxy subRpt = OpenSubreport("ReportHeader.rpt", dt);
                if (subRpt == null)
                    return;
                // Converts the stored logo size at 1440 units per inch (twips, Crystal's layout
                // unit). Example: 1.5 becomes 2160.
                int width = (int)(info.Width * 1440.0F);
                int height = (int)(info.Height * 1440.0F);
                // The indexers create the Section3 and LogoObject entries when absent.
                // SetupSectionObjects later writes the size into the subreport's logo object.
                ReportSection sec = subRpt.ReportDefinition.Sections["Section3"];
                if (sec == null)
                    return;
                ReportObject obj = sec.ReportObjects["LogoObject"];
                if (obj == null)
                    return;
                obj.Width = width;
                obj.Height = height;
            } catch {
            }
        }

        /// <summary>
        /// Used by Json.NET. It skips SetupReportName, so the name and division come straight from
        /// the serialized values.
        /// </summary>
        [JsonConstructor]
        public ReportProxy()
        {
        }
        #endregion

        #region Destination

        private enum ESource { embedded, file };
        [JsonProperty]
        private ESource Source { get; set; } = ESource.embedded;

        /// <summary>
        /// Selects the branch taken in ProcessReport.
        /// </summary>
        public enum EDest { onscreen, printer, file, stream, email };
        [JsonProperty]
        public ReportProxy.EDest Destination { get; set; }

        /// <summary>
        /// The four print settings are passed unchanged to PrintToPrinter when Destination is
        /// printer.
        /// </summary>
        [JsonProperty]
        private int PrintCopies { get; set; }

        [JsonProperty]
        private bool PrintCollated { get; set; } = false;

        [JsonProperty]
        private int PrintStartPage { get; set; }

        [JsonProperty]
        private int PrintEndPage { get; set; }

        [JsonProperty]
        private string FilePath { get; set; } = null;

        /// <summary>
        /// Values are cast straight to Crystal's ExportFormatType, so each member must equal the
        /// matching value there.
        /// </summary>
        public enum EFormat { ePDF=5};
        [JsonProperty]
        private ReportProxy.EFormat ExportFormat { get; set; }


        /// <summary>
        /// The message that EmailReport attaches the export to and sends when Destination is email.
        /// </summary>
        [JsonProperty]
        private MailMessage Message { get; set; } = null;
        #endregion

        /// <summary>
        /// Entry point that runs the configured destination. It always returns true, and any
        /// exception is logged rather than thrown. Except for onscreen, the document is closed and
        /// released afterwards, even after a failure. For onscreen, the window's close handler
        /// releases it instead.
        /// </summary>
        internal bool ProcessReport(TCPWriter inWriter)
        {
            bool dispose = true;
            try
            {
                switch (Destination)
                {
                    case EDest.email:
                        EmailReport(Message);
                        break;
                    case EDest.file:
                        ExportToDisk(ExportFormat, FilePath);
                        break;
                    case EDest.onscreen:
                        dispose = false;
                        DisplayReport(ReportTitle);
                        break;
                    case EDest.printer:
                        SetupPrinter(mPrinter);
                        PrintToPrinter(PrintCopies, PrintCollated, PrintStartPage, PrintEndPage);
                        break;
                    case EDest.stream:
                        Logger.gLogger.Debug(string.Format("ProcessReport: Sending report to stream as {0}", ExportFormat));
                        // If the document cannot be built, ExportToStream returns null, and the
                        // resulting exception is logged by the catch below. The using disposes the
                        // export once its bytes are copied into the command.
                        using (Stream stream = ExportToStream(ExportFormat))
                        {
                            StreamCommand sc = new StreamCommand(stream);
                            sc.Send(inWriter);
                        }
                        break;
                    default:
                        break;
                }
            } catch (Exception e)
            {
                Logger.gLogger.Error(e, string.Format("ProcessReport: Destination={0}", Destination));
            }
            if (dispose && mReportDoc != null)
            {
                mReportDoc.Close();
                mReportDoc.Dispose();
                mReportDoc = null;
            }
            return true;
        }
        protected void LoadReportFromFile()
        {
        }

        /// <summary>
        /// Close keeps the reference. Dispose also clears both references, so a later CreateReport
        /// builds a new document.
        /// </summary>
        public void Close()
        {
            mReportDoc?.Close();
        }
        public void Dispose()
        {
            mReportDoc?.Dispose();
            mReportDoc = null;
            mReportClass = null;
        }

        #region Printing
        /// <summary>
        /// Builds the document first and returns false when it is still unavailable or any option
        /// throws. mPrinter is replaced only once a document exists.
        /// </summary>
        public bool SetupPrinter(Printer inPrinter)
        {
            CreateReport();
            if (mReportDoc == null) return false;
            mPrinter = inPrinter;
            try
            {



                mReportDoc.PrintOptions.PrinterName = inPrinter.Name;

                // Maps System.Drawing paper sources onto Crystal's; Manual and ManualFeed both map
                // to Manual. Kinds not listed leave the report's paper source unchanged.
                switch (mPrinter.PaperSourceKind)
                {
                    case System.Drawing.Printing.PaperSourceKind.AutomaticFeed:
                        mReportDoc.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.Auto;
                        break;
                    case System.Drawing.Printing.PaperSourceKind.Cassette:
                        mReportDoc.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.Cassette;
                        break;
                    case System.Drawing.Printing.PaperSourceKind.Envelope:
                        mReportDoc.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.Envelope;
                        break;
                    case System.Drawing.Printing.PaperSourceKind.FormSource:
                        mReportDoc.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.FormSource;
                        break;
                    case System.Drawing.Printing.PaperSourceKind.LargeCapacity:
                        mReportDoc.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.LargeCapacity;
                        break;
                    case System.Drawing.Printing.PaperSourceKind.LargeFormat:
                        mReportDoc.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.LargeFormat;
                        break;
                    case System.Drawing.Printing.PaperSourceKind.Lower:
                        mReportDoc.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.Lower;
                        break;
                    case System.Drawing.Printing.PaperSourceKind.Manual:
                        mReportDoc.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.Manual;
                        break;
                    case System.Drawing.Printing.PaperSourceKind.ManualFeed:
                        mReportDoc.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.Manual;
                        break;
                    case System.Drawing.Printing.PaperSourceKind.Middle:
                        mReportDoc.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.Middle;
                        break;
                    case System.Drawing.Printing.PaperSourceKind.SmallFormat:
                        mReportDoc.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.SmallFormat;
                        break;
                    case System.Drawing.Printing.PaperSourceKind.TractorFeed:
                        mReportDoc.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.Tractor;
                        break;
                    case System.Drawing.Printing.PaperSourceKind.Upper:
                        mReportDoc.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.Upper;
                        break;
                    default:
                        break;
                }
                mReportDoc.PrintOptions.PaperOrientation = mPrinter.Landscape ? PaperOrientation.Landscape : PaperOrientation.Portrait;
                // Relies on the two paper-size enums sharing numeric values. Custom has no direct
                // counterpart, so the report's size is kept.
                if (mPrinter.PaperSizeKind != System.Drawing.Printing.PaperKind.Custom)
                    mReportDoc.PrintOptions.PaperSize = (CrystalDecisions.Shared.PaperSize)mPrinter.PaperSizeKind;
                return true;
            } catch (Exception ex)
            {
                Logger.gLogger.Error(ex, "Could not setup report for printing");
                return false;
            }
        }
        /// <summary>
        /// A new document gets its full setup from CreateReport. An existing one reruns SetupReport
        /// so data and overrides set since then are applied. In the printer path, this reapplies
        /// LandScape after SetupPrinter, so LandScape true overrides a portrait printer.
        /// </summary>
        public void PrintToPrinter(int copies, bool collated, int startPage, int endPage)
        {
            if (mReportDoc == null)
            {
                CreateReport();
            } else
            {
                SetupReport();
            }
            if (mReportDoc == null)
                return;
            mReportDoc.PrintToPrinter(copies, collated, startPage, endPage);
        }
        #endregion
        #region Email
        /// <summary>
        /// Attachment name example: no title and name "HQReports.Sales" give "HQReports.Sales.pdf".
        /// When no export is produced, nothing is sent and the message is not disposed. Disposing
        /// the message also disposes its attachments and the export stream.
        /// </summary>
        public void EmailReport(MailMessage inMsg)
        {
            Stream stream = ExportToStream(ExportFormat);
            if (stream == null)
                return;
            inMsg.Attachments.Add(new Attachment(stream, (ReportTitle ?? mReportName) + ".pdf", "application/pdf"));
            using (SmtpClient smtp = new SmtpClient("mail.company.example"))
                smtp.Send(inMsg);
            inMsg.Dispose();
        }
        #endregion
        #region Embedded Reports
        /// <summary>
        /// Releases the document once the window closes; this is the counterpart of ProcessReport
        /// leaving it open for onscreen.
        /// </summary>
        private void Reporter_FormClosed(object sender, FormClosedEventArgs e)
        {
            Reporter = null;
            mReportDoc.Close();
            Dispose();
        }

        
        public Reporter Reporter { get; private set; } = null;
        /// <summary>
        /// An explicit title wins for the window caption, and ReportTitle is only filled when still
        /// null. Show is non-modal, so this returns while the window stays open.
        /// </summary>
        public void DisplayReport(string inWindowTitle)
        {
            if (ReportTitle == null)
                ReportTitle = inWindowTitle;
            Logger.gLogger.Debug("Display Report: " + mReportName);
            CreateReport();
            if (mReportDoc == null)
                return;
            Logger.gLogger.Debug("Display Report: report created");
            Reporter = new Reporter(mReportDoc, inWindowTitle ?? ReportTitle);

            // Brings the process main window to the front first (Windows only), so the report
            // window opens in front of it.
            if (Extensions.OSSupport.IsWindows())
                ReportProxy.SetForegroundWindow(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
            Logger.gLogger.Debug("Display Report: ready to show");
            Reporter.FormClosed += Reporter_FormClosed;
            Reporter.Show();
            Reporter.BringToFront();
            Logger.gLogger.Debug("Display Report: complete");
        }
        // The function is used to show a window at the most front.
        [System.Runtime.InteropServices.DllImport("USER32.DLL")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        #endregion

        #region Export
        /// <summary>
        /// Returns null when the document cannot be built. The caller owns and disposes the
        /// returned stream.
        /// </summary>
        public Stream ExportToStream(ReportProxy.EFormat inFormat)
        {
            CreateReport();
            if (mReportDoc == null)
                return null;
            return mReportDoc.ExportToStream((ExportFormatType)inFormat);
        }
        public void ExportToDisk(ReportProxy.EFormat inFormat, string inPath)
        {
            CreateReport();
            if (mReportDoc == null)
                return;
            mReportDoc.ExportToDisk((ExportFormatType)inFormat, inPath);
        }
        #endregion

        #region Private Stuff
        /// <summary>
        /// Runs only once per document. mReportName is first tried as a file path; otherwise it is
        /// a type in the HQReports assembly. Errors are logged, and callers check whether
        /// mReportDoc ended up null.
        /// </summary>
        protected void CreateReport()
        {
            if (mReportClass != null || mReportDoc != null)
                return;
            Logger.gLogger.Debug("Create Report: " + mReportName);
            try
            {
                FileInfo file = new FileInfo(mReportName);
                if (file.Exists)
                {
                    Logger.gLogger.Debug("Create Report: loading report");
                    mReportClass = null;
                    mReportDoc = new ReportDocument();
                    mReportDoc.Load(mReportName);
                    Logger.gLogger.Debug("Create Report: load complete");
                }
                else
                {
                    if (sAssembly == null)
                    {
                        Logger.gLogger.Debug("Create Report: loading assembly");
                        // Loaded once and kept in a static field shared by all proxies.
                        sAssembly = Assembly.Load("HQReports");
                        Logger.gLogger.Debug("Create Report: assembly loaded");
                    }
                    Logger.gLogger.Debug("Create Report: loading assembly details");
                    Type type = null;
                    // Tries a division-specific type first. Example: "HQReports.Sales" with
                    // division 7 looks for "HQReports.Sales_DIV7" and falls back to
                    // "HQReports.Sales".
                    if (mReportDiv!=null)
                        type = sAssembly.GetType(string.Format("{0}_DIV{1}", mReportName, mReportDiv));
                    if (type == null)
                        type = sAssembly.GetType(mReportName);
                    // No matching type leaves mReportDoc null, which every caller checks.
                    if (type == null)
                        return;
                    // Needs a public parameterless constructor; without one, constructor is null
                    // and the exception is logged by the catch.
                    ConstructorInfo constructor = type.GetConstructor(Type.EmptyTypes);
                    mReportDoc = mReportClass = (ReportClass)constructor.Invoke(null);
                    Logger.gLogger.Debug("Create Report: assembly details load complete");
                }
                // Runs before SetupReport so the header subreport it registers is included by
                // SetupSubReports.
                if (UseHeader)
                {
                    Logger.gLogger.Debug("Create Report: loading header");
                    SetupReportHeader();
                    Logger.gLogger.Debug("Create Report: header complete");
                }
                SetupReport();
            }
            catch (Exception ex)
            {
                Logger.gLogger.Error(ex, "Could not create report: " + mReportName);
            }
        }
        static Assembly sAssembly = null;
        /// <summary>
        /// Requires mReportDoc to be set. It can run more than once, and each run reapplies the
        /// data source and every recorded override. The order is data, print options, sections,
        /// report objects, then subreports.
        /// </summary>
        protected void SetupReport()
        {
            Logger.gLogger.Debug("Setup Report: " + mReportName);
            mReportDoc.SetDataSource(mDT);
            Logger.gLogger.Debug("Setup Report: data source set");
            if (LandScape)
                mReportDoc.PrintOptions.PaperOrientation = PaperOrientation.Landscape;
            if (Duplex)
                mReportDoc.PrintOptions.PrinterDuplex = PrinterDuplex.Vertical;
            Logger.gLogger.Debug("Setup Report: setting up sections");
            SetupSections();
            Logger.gLogger.Debug("Setup Report: setting up report objects");
            SetupReportObjects();
            Logger.gLogger.Debug("Setup Report: setting up subreports");
            SetupSubReports();
            Logger.gLogger.Debug("Setup Report: load complete");
        }
        /// <summary>
        /// Applies only recorded sections. Names missing from the document are skipped, and null
        /// flags leave the designed setting alone.
        /// </summary>
        protected void SetupSections()
        {
            if (mSections == null)
                return;
            foreach (ReportSection rsec in mSections)
            {
                Section sec = mReportDoc.ReportDefinition.Sections[rsec.Name];
                if (sec == null)
                    continue;
                if (rsec.Suppress != null)
                    sec.SectionFormat.EnableSuppress = rsec.Suppress.Value;
                if (rsec.EnableNewPageBefore != null)
                    sec.SectionFormat.EnableNewPageBefore = rsec.EnableNewPageBefore.Value;
                SetupSectionObjects(rsec, sec);
            }
        }
        /// <summary>
        /// Only here are width and height applied; report-wide objects support suppression and text
        /// only. A failed name lookup skips that object.
        /// </summary>
        protected void SetupSectionObjects(ReportSection rsec, Section sec)
        {
            if (sec.ReportObjects == null)
                return;
            foreach (ReportObject robj in rsec.ReportObjects)
            {
                CrystalDecisions.CrystalReports.Engine.ReportObject obj = null;
                try
                {
                    obj = sec.ReportObjects[robj.Name];
                }
                catch
                {
                    continue;
                }
                if (obj != null)
                {
                    if (robj.EnableSuppress != null)
                        obj.ObjectFormat.EnableSuppress = robj.EnableSuppress.Value;
                    // Text is written only when the Crystal object is a TextObject; other object
                    // kinds ignore it.
                    if (robj.Text != null)
                        if (obj is TextObject to)
                            to.Text = robj.Text;
                    if (robj.Width != null)
                        obj.Width = robj.Width.Value;
                    if (robj.Height != null)
                        obj.Height = robj.Height.Value;
                }
            }
        }
        /// <summary>
        /// Same as SetupSectionObjects but searches the whole report definition, and applies no
        /// sizes.
        /// </summary>
        protected void SetupReportObjects()
        {
            if (mObjects == null)
                return;
            foreach (ReportObject robj in mObjects)
            {
                CrystalDecisions.CrystalReports.Engine.ReportObject obj = null;
                try
                {
                    obj = mReportDoc.ReportDefinition.ReportObjects[robj.Name];
                }
                catch
                {
                    continue;
                }
                if (obj != null)
                {
                    if (robj.EnableSuppress != null)
                        obj.ObjectFormat.EnableSuppress = robj.EnableSuppress.Value;
                    if (robj.Text != null)
                        if (obj is TextObject to)
                            to.Text = robj.Text;
                }
            }
        }
        /// <summary>
        /// Each subreport proxy opens its part of this document and runs its own SetupReport, so
        /// nested subreports are handled recursively.
        /// </summary>
        protected void SetupSubReports()
        {

            if (mSubReports == null)
                return;
            foreach (KeyValuePair<string, ReportProxy> kvp in mSubReports)
            {
                kvp.Value.SetupAsSubReport(mReportDoc);
            }
        }
        /// <summary>
        /// Replaces this proxy's document with the subreport opened from the parent; mReportClass
        /// stays null. A subreport name missing from the parent ends the setup early.
        /// </summary>
        protected void SetupAsSubReport(ReportDocument baseRpt)
        {
            
            mReportDoc = baseRpt.OpenSubreport(mReportName);
            if (mReportDoc == null)
                return;
            SetupReport();
        }
        #endregion
        /// <summary>
        /// Reading a missing key creates, stores and returns an unrenamed proxy with no data. The
        /// new indexer only applies when the variable is typed as SubReportDictionary.
        /// </summary>
        public class SubReportDictionary : Dictionary<string, ReportProxy>
        {
            #region Constructors
            private ConnMgr mConnMgr;
            private CLang mLang;
            public SubReportDictionary()
            {

            }
            public SubReportDictionary(ConnMgr inConnMgr, CLang inLang)
            {
                mConnMgr = inConnMgr;
                mLang = inLang;
            }
            #endregion

            #region Methods

            public new ReportProxy this[string inKey]
            {
                get
                {
                    if (ContainsKey(inKey))
                        return base[inKey];
                    // With the parameterless constructor the connection and language are null, so
                    // the new proxy falls back to the default language and skips translation.
                    ReportProxy value = new ReportProxy(inKey, mConnMgr, false, mLang, null);
                    Add(inKey, value);
                    return value;
                }
                set
                {
                    base[inKey] = value;
                }
            }
            #endregion
        }

        /// <summary>
        /// Recorded override for one Crystal object; a null property leaves the designed value
        /// unchanged. ObjectFormat returns itself to allow Crystal-style syntax.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class ReportObject
        {
            #region Constructors
            public ReportObject(string inName)
            {
                Name = inName;
            }
            #endregion

            #region Attributes
            [JsonProperty]
            public string Name { get; set; }
            [JsonProperty]
            public string Text { get; set; }
            public ReportObject ObjectFormat { get { return this; } }
            [JsonProperty]
            public bool? EnableSuppress { get; set; }
            [JsonProperty]
            public int? Width { get; set; }
            [JsonProperty]
            public int? Height { get; set; }
            #endregion
        }
        /// <summary>
        /// Reading a name returns the first entry with that name or appends a new one. Assigning by
        /// name appends the value rather than replacing an existing entry.
        /// </summary>
        public class ReportObjectColl : List<ReportObject>
        {
            public new ReportObject this[string inKey]
            {
                get
                {
                    ReportObject result = this.FirstOrDefault(x => x.Name == inKey);
                    if (result != null)
                        return result;
                    result = new ReportObject(inKey);
                    Add(result);
                    return result;
                }
                set
                {
                    Add(value);
                }
            }
            /// <summary>
            /// Out-of-range indexes throw from List. A null slot is replaced by appending a new
            /// unnamed entry at the end, not at that index.
            /// </summary>
            public new ReportObject this[int inKey]
            {
                get
                {
                    ReportObject result = base[inKey];
                    if (result != null)
                        return result;
                    result = new ReportObject("");
                    Add(result);
                    return result;
                }
                set
                {
                    base[inKey] = value;
                }
            }
        }
        /// <summary>
        /// Recorded override for one section, with its own object overrides. SectionFormat returns
        /// itself so Crystal-style code compiles against it.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class ReportSection
        {
            public ReportSection(string inName)
            {
                Name = inName;
                ReportObjects = new ReportObjectColl();
            }
            [JsonProperty]
            public string Name { get; set; }
            [JsonProperty]
            public bool? Suppress { get; set; }
            [JsonProperty]
            public ReportObjectColl ReportObjects { get; set; }
            public ReportSection SectionFormat { get { return this; } }
            [JsonProperty]
            public bool? EnableNewPageBefore { get; set; }
        }
        /// <summary>
        /// Same lookup rules as ReportObjectColl: reading a name adds a missing section, and
        /// assigning by name appends.
        /// </summary>
        public class ReportSectionColl : List<ReportSection>
        {
            public new ReportSection this[string inKey]
            {
                get
                {
                    ReportSection result = this.FirstOrDefault(x => x.Name == inKey);
                    if (result != null)
                        return result;
                    result = new ReportSection(inKey);
                    Add(result);
                    return result;
                }
                set
                {
                    Add(value);
                }
            }
            public new ReportSection this[int inKey]
            {
                get
                {
                    ReportSection result = base[inKey];
                    if (result != null)
                        return result;
                    result = new ReportSection("");
                    Add(result);
                    return result;
                }
                set
                {
                    base[inKey] = value;
                }
            }
        }

        /// <summary>
        /// Header fields read from the reportheader table. Width and Height are multiplied by 1440
        /// before they are applied to the logo.
        /// </summary>
        public class CReportHeaderInfo
        {
            #region Attributes
            public string Address { get; set; }
            public string CompanyName { get; set; }
            public byte[] Logo { get; set; }
            public float Width { get; set; }
            public float Height { get; set; }
            #endregion
        }
    }
}
