// Stand-in for Crystal Reports (CrystalDecisions.*), a report renderer that is not to be had here.
// It holds only the members that the project calls. No .rpt layout exists, so a report renders
// with no layout, as plain text: its name, then each row of its data, then each subreport the
// same way. Sections and report objects are made when they are first named.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CrystalDecisions.Shared;

namespace CrystalDecisions.Shared
{
    /// <summary>Only the value that the project casts to (EFormat.ePDF = 5).</summary>
    public enum ExportFormatType { PortableDocFormat = 5 }
    /// <summary>Numbered as System.Drawing.Printing.PaperKind, which the project casts to it.</summary>
    public enum PaperSize { DefaultPaperSize = 0 }
    public enum PaperSource { Auto, Cassette, Envelope, FormSource, LargeCapacity, LargeFormat, Lower, Manual, Middle, SmallFormat, Tractor, Upper }
    public enum PaperOrientation { DefaultPaperOrientation, Portrait, Landscape }
    public enum PrinterDuplex { Default, Simplex, Horizontal, Vertical }
    public class ExportOptions { }
    public class RequestContext { }
}

namespace CrystalDecisions.ReportSource
{
    public interface ICachedReport
    {
        bool IsCacheable { get; set; }
        bool ShareDBLogonInfo { get; set; }
        TimeSpan CacheTimeOut { get; set; }
        CrystalDecisions.CrystalReports.Engine.ReportDocument CreateReport();
        string GetCustomizedCacheKey(RequestContext request);
    }

    public static class CachedReportConstants
    {
        public static readonly TimeSpan DEFAULT_TIMEOUT = TimeSpan.FromHours(6);
    }
}

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument : Component
    {
        private string mName;
        private readonly List<DataTable> mTables = new List<DataTable>();
        private readonly List<ReportDocument> mSubreports = new List<ReportDocument>();

        public ReportDocument() { }
        private ReportDocument(string inName) { mName = inName; }

        public ReportDefinition ReportDefinition { get; } = new ReportDefinition();
        public PrintOptions PrintOptions { get; } = new PrintOptions();

        protected virtual string ReportName { get { return mName; } }

        public void Load(string inFileName)
        {
            if (!File.Exists(inFileName))
                throw new FileNotFoundException("Report file not found", inFileName);
            mName = Path.GetFileName(inFileName);
        }

        public void SetDataSource(DataTable inTable)
        {
            mTables.Clear();
            if (inTable != null)
                mTables.Add(inTable);
        }

        public void SetDataSource(DataSet inDataSet)
        {
            mTables.Clear();
            mTables.AddRange(inDataSet.Tables.Cast<DataTable>());
        }

        public ReportDocument OpenSubreport(string inName)
        {
            ReportDocument sub = mSubreports.FirstOrDefault(x => x.mName == inName);
            if (sub == null)
                mSubreports.Add(sub = new ReportDocument(inName));
            return sub;
        }

        /// <summary>
        /// The format argument is ignored: the stream always holds the UTF-8 plain-text rendering,
        /// whereas Crystal Reports writes the format asked for, such as PDF.
        /// </summary>
        public Stream ExportToStream(ExportFormatType inFormat)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(Render()));
        }

        /// <summary>
        /// Likewise the file always gets plain text, whatever format is named, unlike Crystal
        /// Reports.
        /// </summary>
        public void ExportToDisk(ExportFormatType inFormat, string inFileName)
        {
            File.WriteAllText(inFileName, Render());
        }

        /// <summary>
        /// Prints the rendering on PrintOptions.PrinterName; start and end pages of 0 print all.
        /// </summary>
        public void PrintToPrinter(int nCopies, bool collated, int startPageN, int endPageN)
        {
            // PaperSource and PaperSize in PrintOptions are never applied here, and only Vertical
            // duplex is passed on. Crystal Reports prints with the options that were set.
            string[] lines = Render().Split('\n');
            int line = 0, page = 0;
            using (var doc = new PrintDocument())
            using (var font = new Font(FontFamily.GenericMonospace, 10))
            {
                doc.DocumentName = ReportName;
                if (!string.IsNullOrEmpty(PrintOptions.PrinterName))
                    doc.PrinterSettings.PrinterName = PrintOptions.PrinterName;
                doc.PrinterSettings.Copies = (short)Math.Max(1, nCopies);
                doc.PrinterSettings.Collate = collated;
                if (PrintOptions.PrinterDuplex == PrinterDuplex.Vertical)
                    doc.PrinterSettings.Duplex = Duplex.Vertical;
                doc.DefaultPageSettings.Landscape = PrintOptions.PaperOrientation == PaperOrientation.Landscape;
                doc.PrintPage += (sender, e) =>
                {
                    int perPage = Math.Max(1, (int)(e.MarginBounds.Height / font.GetHeight(e.Graphics)));
                    // Pages before the start page are passed over without being drawn.
                    for (page++; page < startPageN; page++)
                        line += perPage;
                    for (int i = 0; i < perPage && line < lines.Length; i++, line++)
                        e.Graphics.DrawString(lines[line], font, Brushes.Black, e.MarginBounds.Left, e.MarginBounds.Top + i * font.GetHeight(e.Graphics));
                    e.HasMorePages = line < lines.Length && (endPageN <= 0 || page < endPageN);
                };
                doc.Print();
            }
        }

        public void Close()
        {
            mTables.Clear();
            mSubreports.Clear();
        }

        internal string Render()
        {
            var sb = new StringBuilder();
            Render(sb);
            return sb.ToString();
        }

        private void Render(StringBuilder ioText)
        {
            ioText.AppendLine(ReportName);
            foreach (DataTable table in mTables)
                foreach (DataRow row in table.Rows)
                    ioText.AppendLine(string.Join("\t", row.ItemArray.Select(x => Convert.ToString(x, CultureInfo.InvariantCulture))));
            foreach (ReportDocument sub in mSubreports)
                sub.Render(ioText);
        }
    }

    public class ReportClass : ReportDocument
    {
        public virtual string ResourceName { get; set; }
        public virtual bool NewGenerator { get; set; }
        public virtual string FullResourceName { get; set; }

        protected override string ReportName { get { return ResourceName; } }
    }

    public class PrintOptions
    {
        public string PrinterName { get; set; }
        public CrystalDecisions.Shared.PaperSource PaperSource { get; set; }
        public PaperOrientation PaperOrientation { get; set; }
        public CrystalDecisions.Shared.PaperSize PaperSize { get; set; }
        public PrinterDuplex PrinterDuplex { get; set; }
    }

    public class ReportDefinition
    {
        public Sections Sections { get; } = new Sections();
        public ReportObjects ReportObjects { get; } = new ReportObjects();
    }

    public class Sections : List<Section>
    {
        public Section this[string inName]
        {
            get
            {
                Section sec = this.FirstOrDefault(x => x.Name == inName);
                if (sec == null)
                    Add(sec = new Section(inName));
                return sec;
            }
        }
    }

    public class Section
    {
        internal Section(string inName) { Name = inName; }
        public string Name { get; }
        public ReportObjects ReportObjects { get; } = new ReportObjects();
        public SectionFormat SectionFormat { get; } = new SectionFormat();
    }

    public class SectionFormat
    {
        public bool EnableSuppress { get; set; }
        public bool EnableNewPageBefore { get; set; }
    }

    public class ReportObjects : List<ReportObject>
    {
        /// <summary>Made as a TextObject when first named, since no layout says otherwise.</summary>
        public ReportObject this[string inName]
        {
            get
            {
                ReportObject obj = this.FirstOrDefault(x => x.Name == inName);
                if (obj == null)
                    Add(obj = new TextObject(inName));
                return obj;
            }
        }
    }

    public class ReportObject
    {
        internal ReportObject(string inName) { Name = inName; }
        public string Name { get; }
        public ObjectFormat ObjectFormat { get; } = new ObjectFormat();
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class TextObject : ReportObject
    {
        internal TextObject(string inName) : base(inName) { }
        public string Text { get; set; }
    }

    public class ObjectFormat
    {
        public bool EnableSuppress { get; set; }
    }
}

namespace CrystalDecisions.Windows.Forms
{
    /// <summary>Shows the rendering of the report given as ReportSource.</summary>
    public class CrystalReportViewer : System.Windows.Forms.UserControl
    {
        private readonly System.Windows.Forms.TextBox mText = new System.Windows.Forms.TextBox
        {
            Multiline = true, ReadOnly = true, ScrollBars = System.Windows.Forms.ScrollBars.Both,
            Dock = System.Windows.Forms.DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 10)
        };
        private object mReportSource;

        public CrystalReportViewer() { Controls.Add(mText); }

        public int ActiveViewIndex { get; set; }

        public object ReportSource
        {
            get { return mReportSource; }
            set
            {
                mReportSource = value;
                // Only a ReportDocument is shown. Any other value, such as a report file path that
                // the real viewer would load, leaves the box empty.
                mText.Text = (value as CrystalDecisions.CrystalReports.Engine.ReportDocument)?.Render().Replace("\n", "\r\n").Replace("\r\r", "\r") ?? "";
            }
        }
    }
}
