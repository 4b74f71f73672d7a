/*
 * Wraps a System.Drawing.Printing.PageSettings for one named operation and lets the user pick,
 * confirm and remember a printer for it. GetPrinter first tries the JSON copy stored under the
 * operation's subkey of HKEY_CURRENT_USER and, failing that, runs the print and page-setup dialogs
 * through CreatePrinter, which saves the choice back. PrepareToPrint then loops on a Yes/No/Cancel
 * prompt until the user accepts a printer or cancels, reopening the dialogs seeded with the
 * current settings on No. A parallel path stores and loads the serialized settings in a printers
 * database table keyed by PrimaryKey.
 */
using System.Data;
using System.Windows.Forms;
using System.Drawing.Printing;
using VELRINIX.DevSupport;

namespace VELRINIX
{
    public class Printer
    {
        /// <summary>
        /// Holds all printer state; every property below reads or writes through it, so Name and
        /// Duplex reach into its PrinterSettings.
        /// </summary>
        private PageSettings    mPageSettings;

        /// <summary>
        /// Returns true unconditionally, so every branch guarded by it is taken and the
        /// null-returning fallbacks after those branches are not reached.
        /// </summary>
        private static bool IsWindows()
        {
            return true;
        }


        /// <summary>
        /// Asks the user to confirm the current printer, looping until Yes or Cancel. Yes returns
        /// the printer last accepted, Cancel returns null, and No opens the dialogs seeded with
        /// that printer; if those dialogs are cancelled, the previous printer is kept and the
        /// question is asked again.
        /// </summary>
        public Printer PrepareToPrint(string inOperation, string inDocumentName, string inDialogTitle)
        {
            Printer printer = this;
            while (true)
            {
                // The prompt names the document twice and the current printer once, joining the
                // localized sentences with spaces and line breaks.
                DialogResult response = System.Windows.Forms.MessageBox.Show(inDocumentName + " " +
                    VELRINIX.Reports.ReportsLocalization.s_ReadyToPrint + " "  +
                    printer.Name + ".\n" +
                    VELRINIX.Reports.ReportsLocalization.s_CheckPrinterReady + "\n" + VELRINIX.Reports.ReportsLocalization.s_ChangePrinters + 
                    "\n\n" + VELRINIX.Reports.ReportsLocalization.s_AskReadyToPrint + " " +
                    inDocumentName + "?",
                    inDialogTitle,
                    System.Windows.Forms.MessageBoxButtons.YesNoCancel,
                    System.Windows.Forms.MessageBoxIcon.Question);

                if (response == System.Windows.Forms.DialogResult.Cancel)
                    return null;

                if (response == System.Windows.Forms.DialogResult.Yes)
                    return printer;

                // CreatePrinter saves a new choice to the registry before returning, so a changed
                // printer is remembered for this operation even if the user then answers Cancel.
                Printer newPrinter = Printer.CreatePrinter(inOperation, printer);
                if (newPrinter != null)
                    printer = newPrinter;
            }
        }

        /// <summary>
        /// Returns the remembered printer for inOperation, or tells the user none is set and runs
        /// the dialogs; the result is null if the user cancels either dialog.
        /// </summary>
        public static Printer GetPrinter(string inOperation, string inNoPrinterMsg)
        {
            if (IsWindows())
            {
                Printer printer = LoadPrinter(inOperation);
                if (printer == null)
                {
                    MessageBox.Show(inNoPrinterMsg + "  " + VELRINIX.Reports.ReportsLocalization.s_NoPrinterMsg, 
                                    VELRINIX.Reports.ReportsLocalization.s_NoPrinterTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    return Printer.CreatePrinter(inOperation);
                }

                return printer;
            }

            return null;
        }

        /// <summary>
        /// Same dialog sequence as CreatePrinter(string) but saves to the printers table through
        /// inConnMgr; that save sets the printer's Key, so a later save of the same object updates
        /// rather than inserts.
        /// </summary>
        public static Printer CreatePrinter(ConnMgr inConnMgr, string inOperation)
        {
            // Print-to-file, selection and page ranges are switched off so the dialog offers only
            // the printer and its properties; a fresh PrinterSettings starts from the system
            // default printer.
            PrintDialog printDialog = new PrintDialog();
            printDialog.AllowPrintToFile = false;
            printDialog.AllowSelection = false;
            printDialog.AllowSomePages = false;
            printDialog.UseEXDialog = true;
            printDialog.PrinterSettings = new PrinterSettings();

            if (printDialog.ShowDialog() == DialogResult.Cancel)
                return null;

            PageSetupDialog pageSetupDialog = new PageSetupDialog();
            // Page setup starts from the chosen printer's settings so paper sizes and sources come
            // from that device.
            pageSetupDialog.PageSettings = new PageSettings(printDialog.PrinterSettings);

            if (pageSetupDialog.ShowDialog() == DialogResult.Cancel)
                return null;

            Printer printer = new Printer(pageSetupDialog.PageSettings);

            if (IsWindows())
                printer.SavePrinter(inConnMgr, inOperation);

            return printer;
        }

        /// <summary>
        /// Runs the print dialog then page setup; cancelling either returns null and saves nothing.
        /// On success the chosen PageSettings are written to the operation's registry subkey.
        /// </summary>
        public static Printer CreatePrinter(string inOperation)
        {
            PrintDialog printDialog = new PrintDialog();
            printDialog.AllowPrintToFile = false;
            printDialog.AllowSelection = false;
            printDialog.AllowSomePages = false;
            printDialog.UseEXDialog = true;
            printDialog.PrinterSettings = new PrinterSettings();

            if (printDialog.ShowDialog() == DialogResult.Cancel)
                return null;

            PageSetupDialog pageSetupDialog = new PageSetupDialog();
            pageSetupDialog.PageSettings = new PageSettings(printDialog.PrinterSettings);

            if (pageSetupDialog.ShowDialog() == DialogResult.Cancel)
                return null;

            Printer printer = new Printer(pageSetupDialog.PageSettings);

            if (IsWindows())
                printer.SavePrinter(inOperation);

            return printer;
        }

        /// <summary>
        /// Lets the user change an existing printer: with no default it falls back to the plain
        /// dialogs, otherwise both dialogs open on a clone of the default's PageSettings.
        /// </summary>
        public static Printer CreatePrinter(string inOperation, Printer inDefaultPrinter)
        {
            if (inDefaultPrinter == null)
                return Printer.CreatePrinter(inOperation);

            PrintDialog printDialog = new PrintDialog();
            printDialog.AllowPrintToFile = false;
            printDialog.AllowSelection = false;
            printDialog.AllowSomePages = false;
            printDialog.UseEXDialog = true;

            // The print dialog edits the clone's PrinterSettings and page setup edits the clone
            // itself, so the device picked in the first dialog carries into the second.
            PageSettings pageSettings = (PageSettings)inDefaultPrinter.mPageSettings.Clone();
            printDialog.PrinterSettings = pageSettings.PrinterSettings;
            if (printDialog.ShowDialog() == DialogResult.Cancel)
                return null;

            PageSetupDialog pageSetupDialog = new PageSetupDialog();
            pageSetupDialog.PageSettings = pageSettings;

            if (pageSetupDialog.ShowDialog() == DialogResult.Cancel)
                return null;

            Printer printer = new Printer(pageSetupDialog.PageSettings);

            if (IsWindows())
                printer.SavePrinter(inOperation);

            return printer;
        }

        /// <summary>
        /// Wraps existing settings with no dialog and no save.
        /// </summary>
        public static Printer CreatePrinter(PrinterSettings ps)
        {
            return new Printer(new PageSettings(ps));
        }

        /// <summary>
        /// Reads one row by key; zero or several matching rows return null, as does a stored value
        /// that fails to deserialize.
        /// </summary>
        public static Printer LoadPrinter(ConnMgr inConnMgr, PrimaryKey inKey)
        {
            string sql = "SELECT PrinterName, SerializedPrinter FROM printers WHERE " + PrimaryKey.WhereClause;
            VELRINIX.Query query = new Query(inConnMgr, sql, "printers", false);
            inKey.AddWhereParms (query);
            System.Data.DataTable table = query.Run();
            query.Close();
            if (table.Rows.Count != 1)
                return null;
            return Printer.Deserialize(table.Rows[0]["SerializedPrinter"] as string);
        }

        /// <summary>
        /// Loads the JSON stored in the PageSettings value of the operation's subkey; a missing
        /// key, missing value or any exception yields null, which GetPrinter treats as no printer
        /// set.
        /// </summary>
        public static Printer LoadPrinter(string inOperation)
        {
            if (IsWindows())
            {
                try
                {
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Ixvarel Protective Services\HQ\Printers\" + inOperation);
                    if (key == null)
                        return null;

                    string  serializedPrinter = key.GetValue("PageSettings") as string;
                    key.Close();

                    return Printer.Deserialize(serializedPrinter);
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        #region Serialization

        /// <summary>
        /// Serializes the whole object to JSON with the shared converters; any failure returns
        /// null, which both SavePrinter methods treat as a failed save.
        /// </summary>
        protected string Serialize()
        {
            try
            {
                Newtonsoft.Json.JsonSerializer serializer = JsonConverters.CreateSerializer();
                return Newtonsoft.Json.Linq.JObject.FromObject(this, serializer).ToString();
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Reverses Serialize; null, empty or unparsable text returns null rather than throwing.
        /// </summary>
        protected static Printer Deserialize(string s)
        {
            if (string.IsNullOrEmpty(s))
                return null;

            try
            {
                Newtonsoft.Json.JsonSerializer serializer = JsonConverters.CreateSerializer();
                return Newtonsoft.Json.Linq.JObject.Parse(s).ToObject<Printer>(serializer);
            }
            catch
            {
            }

            return null;
        }


        #endregion


        /// <summary>
        /// Null until the first database save; SavePrinter uses it to choose between INSERT and
        /// UPDATE and stores the key that Run returns.
        /// </summary>
        public PrimaryKey Key { get; private set; }

        protected Printer(PageSettings inPageSettings)
        {
            mPageSettings = inPageSettings;
        }

        protected bool SavePrinter(ConnMgr inConnMgr, string inOperation)
        {
            string serialized = Serialize();
            if (serialized == null)
                return false;

            // With no key the statement inserts a row, e.g. "INSERT printers SET
            // PrinterName=@PrinterName, SerializedPrinter=@SerializedPrinter"; with a key it
            // becomes an UPDATE limited by the key's where clause.
            string sql = (Key == null) ? "INSERT" : "UPDATE";
            sql += " printers SET PrinterName=@PrinterName, SerializedPrinter=@SerializedPrinter";

            if (Key != null)
                sql += " WHERE " + PrimaryKey.WhereClause;

            VELRINIX.NonQuery nonQuery = new NonQuery(inConnMgr, sql);
            nonQuery.AddInputParameter("@PrinterName", Name);
            nonQuery.AddInputParameter("@SerializedPrinter", serialized);
            Key = nonQuery.Run(Key);
            nonQuery.Close();

            return true;
        }

        /// <summary>
        /// Opens the operation's subkey for writing, creating it when it cannot be opened, then
        /// writes the printer name and the serialized settings; returns false when serialization or
        /// a registry step fails.
        /// </summary>
        protected bool SavePrinter(string inOperation)
        {
            if (IsWindows())
            {
                Microsoft.Win32.RegistryKey key = null;
                try
                {
                    key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Ixvarel Protective Services\HQ\Printers\" + inOperation, true);
                }
                catch
                {
                }
                if (key == null)
                {
                    try
                    {
                        key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Ixvarel Protective Services\HQ\Printers\" + inOperation);
                        if (key == null)
                            return false;
                    }
                    catch
                    {
                    }
                }
                try
                {
                    // Serialization runs after the key is open, so a failure here still reaches
                    // the finally that closes the key.
                    string serialized = Serialize();
                    if (serialized == null)
                        return false;

                    key.SetValue("PrinterName", Name);
                    key.SetValue("PageSettings", serialized);
                    return true;
                }
                catch
                {
                }
                finally
                {
                    key?.Close();
                }
            }
            return false;
        }

        public PageSettings PageSettings
        {
            get { return mPageSettings; }
            set { mPageSettings = value; }
        }

        public string Name
        {
            // The name lives in the PrinterSettings inside mPageSettings; setting it changes which
            // device that PageSettings targets.
            get { return mPageSettings.PrinterSettings.PrinterName; }
            set { mPageSettings.PrinterSettings.PrinterName = value; }
        }

        public PaperSource PaperSource
        {
            get { return mPageSettings.PaperSource; }
            set { mPageSettings.PaperSource = value; }
        }

        public PaperSourceKind PaperSourceKind
        {
            get { return mPageSettings.PaperSource.Kind; }
        }

        public PaperSize PaperSize
        {
            get { return mPageSettings.PaperSize; }
            set { mPageSettings.PaperSize = value; }
        }

        public PaperKind PaperSizeKind
        {
            get { return mPageSettings.PaperSize.Kind; }
        }

        public bool CanDuplex
        {
            get { return mPageSettings.PrinterSettings.CanDuplex; }
        }

        public Duplex Duplex
        {
            get { return mPageSettings.PrinterSettings.Duplex; }
            set { mPageSettings.PrinterSettings.Duplex = value; }
        }

        public bool Landscape
        {
            get { return mPageSettings.Landscape; }
            set { mPageSettings.Landscape = value; }
        }

        /// <summary>
        /// Portrait is only the inverse of Landscape; setting Portrait to true stores Landscape as
        /// false.
        /// </summary>
        public bool Portrait
        {
            get { return !mPageSettings.Landscape; }
            set { mPageSettings.Landscape = !value; }
        }

        /// <summary>
        /// Hands this printer to the report and returns whatever the report's own setup returns.
        /// </summary>
        public bool SetupReport(VELRINIX.Reports.ReportProxy inReport)
        {
            return inReport.SetupPrinter(this);
        }
    }
}
