/*
 * Drives the report server through its client connection and checks what each report destination
 * produces: a reply stream, a file, a printed PDF, a window on the UI thread or a mail attachment.
 * Report builds a two-row checkout table with a one-row "Totals" subreport, and AssertRendering
 * checks the text that the test report engine renders from it. SendThenPing writes a report
 * command by hand, lets each test edit the JSON "Report" object first, and uses a following ping
 * as the point after which results can be checked. Later tests check name rules, class lookup,
 * section and object settings after a JSON round trip, and the cached badge components.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using Newtonsoft.Json.Linq;
using VELRINIX;
using VELRINIX.DevSupport;
using VELRINIX.Reports;
using Xunit;

namespace Tests
{
    public class ReportTests
    {
        private static DataTable Checkouts()
        {
            var dt = new DataTable("checkouts");
            dt.Columns.Add("Employee");
            dt.Columns.Add("Item");
            dt.Rows.Add("Ada Lovelace", "Radio 7");
            dt.Rows.Add("Alan Turing", "Badge 12");
            return dt;
        }

        private static ReportCommand Report(ReportProxy.EDest inDestination, string inName = "Reports.EQ_Checkout")
        {
            // ReportTitle becomes the window title in the on-screen test and the attachment name
            // "Checkouts.pdf" in the mail test.
            var report = new ReportProxy(inName, Checkouts(), null) { Destination = inDestination, ReportTitle = "Checkouts" };
            var totals = new DataTable("totals");
            totals.Columns.Add("Count", typeof(int));
            totals.Rows.Add(2);
            // The subreport adds the "Totals" and "2" lines that AssertRendering expects after the
            // two data rows.
            report.OpenSubreport("Totals", totals);
            return new ReportCommand(report);
        }

        private static void AssertRendering(string inText, string inFirstLine = "EQ_Checkout.rpt")
        {
            // Carriage returns are removed first so the split works for either line ending. For
            // this data the first five lines are the report file name, the two rows joined by
            // tabs, the subreport name and its count.
            string[] lines = inText.Replace("\r", "").Split('\n');
            Assert.Equal(new[] { inFirstLine, "Ada Lovelace\tRadio 7", "Alan Turing\tBadge 12", "Totals", "2" }, lines.Take(5));
        }

        /// <summary>Sends a report, then a ping: the ping's reply shows that the report was done.</summary>
        private static void SendThenPing(Client inClient, ReportCommand inReport, Action<JObject> inEdit)
        {
            // Writing the type name and then the JSON straight to the writer sends the command
            // without waiting for a reply.
            inClient.Writer.Write(inReport.GetType().FullName);
            JObject json = JObject.FromObject(inReport, JsonConverters.CreateSerializer());
            // Only the nested "Report" object is handed to the edit, so tests set fields such as
            // FilePath, mPrinter or Message exactly as the server will read them.
            inEdit((JObject)json["Report"]);
            inClient.Writer.Write(json);
            Assert.IsType<PingCommand>(inClient.Send(new PingCommand()));
        }

        [Fact]
        public void ToStream_AnswersWithTheRenderedReport()
        {
            using (var client = new Client())
            {
                var reply = Assert.IsType<StreamCommand>(client.Send(Report(ReportProxy.EDest.stream)));
                AssertRendering(new StreamReader(reply.Stream).ReadToEnd());
            }
        }

        [Fact]
        public void ToFile_WritesTheRenderingToFilePath()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            using (var client = new Client())
                SendThenPing(client, Report(ReportProxy.EDest.file), json => json["FilePath"] = path);
            AssertRendering(File.ReadAllText(path));
            File.Delete(path);
        }

        [Fact]
        public void ToPrinter_PrintsOnTheCupsPdfQueue()
        {
            // The test expects the PDF printer queue to write its output into a "PDF" folder under
            // the user profile. The folder is created up front so the poll below can list it.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            Directory.CreateDirectory(folder);
            DateTime start = DateTime.Now;
            Printer printer = Printer.CreatePrinter(new PrinterSettings { PrinterName = "PDF" });
            using (var client = new Client())
                SendThenPing(client, Report(ReportProxy.EDest.printer), json =>
                {
                    json["mPrinter"] = JToken.FromObject(printer, JsonConverters.CreateSerializer());
                    json["PrintCopies"] = 1;
                });

            string pdf = null;
            // The file must have been written no earlier than one second before the test started,
            // which excludes PDFs left over from earlier runs. The poll gives up after 60.
            RunningServer.Until(() => (pdf = Directory.GetFiles(folder, "*.pdf").FirstOrDefault(x => File.GetLastWriteTime(x) >= start.AddSeconds(-1))) != null,
                "the printer queue wrote no PDF", 60);
            // The file may appear before the queue has finished writing it, so the test waits a
            // second before reading it.
            System.Threading.Thread.Sleep(1000);
            // pdftotext with "-" as the output writes the extracted text to standard output, which
            // is read here.
            var text = Process.Start(new ProcessStartInfo("pdftotext", $"\"{pdf}\" -") { RedirectStandardOutput = true, UseShellExecute = false }).StandardOutput.ReadToEnd();
            Assert.Contains("Ada Lovelace", text);
            Assert.Contains("Badge 12", text);
            File.Delete(pdf);
        }

        [Fact]
        public void OnScreen_OpensAReporterWindowOnTheUIThread()
        {
            using (var client = new Client())
                SendThenPing(client, Report(ReportProxy.EDest.onscreen), json => { });
            // The newest open Reporter form is taken. Form properties are read through OnUI
            // because they belong to the UI thread, and lambdas without a result return 0 because
            // OnUI takes a function.
            Reporter reporter = RunningServer.OnUI(() => Application.OpenForms.OfType<Reporter>().Last());
            Assert.Equal("Checkouts", RunningServer.OnUI(() => reporter.Text));
            // The viewer's first child control holds the rendered text.
            AssertRendering(RunningServer.OnUI(() => reporter.Viewer.Controls[0].Text));
            RunningServer.OnUI(() => { reporter.Close(); return 0; });

            // A report loaded from a file shows too.
            string file = Path.Combine(Path.GetTempPath(), "Saved.rpt");
            File.WriteAllText(file, "");
            // With false as the fourth argument the path is used as given, and an empty .rpt file
            // is enough for the report to be loaded.
            var loaded = new ReportProxy(file, Checkouts(), null, false);
            RunningServer.OnUI(() => { loaded.DisplayReport("Saved"); return 0; });
            Assert.NotNull(loaded.Reporter);
            RunningServer.OnUI(() => { loaded.Reporter.Close(); return 0; });
        }

        [Fact]
        public void ByEmail_SendsTheMessageWithTheReportAttached()
        {
            var message = new MailMessage("reports@company.example", "boss@company.example", "Checkouts today", "Attached.");
            using (var mail = new MailHost())
            using (var client = new Client())
            {
                SendThenPing(client, Report(ReportProxy.EDest.email), json => json["Message"] = JToken.FromObject(message, JsonConverters.CreateSerializer()));
                string sent = mail.WaitForMessage();
                Assert.Contains("Subject: Checkouts today", sent);
                Assert.Contains("boss@company.example", sent);
                Assert.Contains("Checkouts.pdf", sent);
                // The raw message is split into blocks at blank lines. Each block is cut at its
                // first '-', which drops the MIME boundary, and its line breaks are removed. The
                // last block longer than 40 characters is taken as the base64 attachment.
                string attachment = sent.Split(new[] { "\n\n", "\r\n\r\n" }, StringSplitOptions.None)
                    .Select(x => x.Trim().Split('-')[0].Replace("\r", "").Replace("\n", ""))
                    .Where(x => x.Length > 40).Last();
                AssertRendering(Encoding.UTF8.GetString(Convert.FromBase64String(attachment)));
            }
        }

        [Fact]
        public void UnknownReportClass_LogsAnErrorAndSendsNoReply()
        {
            using (var client = new Client())
                SendThenPing(client, Report(ReportProxy.EDest.stream, "Reports.NoSuchReport"), json => { });
            // No reply comes for the unknown class, yet the ping still returns, so the server
            // keeps serving after logging the failure.
            Assert.Contains(RunningServer.LogLines(), x => x.StartsWith("ProcessReport: Destination=stream"));
        }

        [Fact]
        public void ReportName_Rules()
        {
            // The prefixes "HQ.", "AEMonitor.", "HQReports." and no prefix all give the same
            // HQReports name. With false as the third argument the name is kept unchanged.
            Assert.Equal("HQReports.Reports.EQ_Checkout", new ReportProxy("HQ.Reports.EQ_Checkout", null).mReportName);
            Assert.Equal("HQReports.Reports.EQ_Checkout", new ReportProxy("AEMonitor.Reports.EQ_Checkout", null).mReportName);
            Assert.Equal("HQReports.Reports.EQ_Checkout", new ReportProxy("HQReports.Reports.EQ_Checkout", null).mReportName);
            Assert.Equal("HQReports.Reports.EQ_Checkout", new ReportProxy("Reports.EQ_Checkout", null).mReportName);
            Assert.Equal("VELRINIX.Badging.DFWTRIPBadgeAck", new ReportProxy("VELRINIX.Badging.DFWTRIPBadgeAck", null, false).mReportName);
        }

        [Fact]
        public void CreateReport_FindsEachClassByName_FallsBackFromTheDivisionVariant_AndLoadsAFile()
        {
            foreach (string name in new[] { "Reports.EQ_Checkout", "Reports.CurrentCheckouts", "Reports.EmployeeDetail", "Reports.EthnicDiversity" })
                Assert.Equal("HQReports." + name, new ProxyProbe(name, Checkouts()).Document.GetType().FullName);
            foreach (string name in new[] { "VELRINIX.Badging.DFWTRIPBadgeAck", "VELRINIX.Badging.DFWTRIPBadgeAckSP" })
                Assert.Equal(name, new ProxyProbe(name, Checkouts(), null, false).Document.GetType().FullName);

            // Even with a key of 7, the plain EQ_Checkout class is expected.
            Assert.IsType<HQReports.Reports.EQ_Checkout>(new ProxyProbe("Reports.EQ_Checkout", Checkouts(), new PrimaryKey(7, PrimaryKey.EOwner.eUnknown)).Document);

            string file = Path.Combine(Path.GetTempPath(), "Saved.rpt");
            File.WriteAllText(file, "");
            var loaded = new ProxyProbe(file, Checkouts(), null, false);
            // No subreport is opened here, so the export ends after the two rows with no "Totals"
            // lines.
            Assert.Equal("Saved.rpt\nAda Lovelace\tRadio 7\nAlan Turing\tBadge 12\n", new StreamReader(loaded.ExportToStream(ReportProxy.EFormat.ePDF)).ReadToEnd());
        }

        [Fact]
        public void SectionsObjectsAndSubreports_ReachTheReport()
        {
            var proxy = new ProxyProbe("Reports.EQ_Checkout", Checkouts());
            proxy.Sections["Section3"].ReportObjects["LogoObject"].Width = 2880;
            proxy.Sections["Section3"].ReportObjects["LogoObject"].EnableSuppress = true;
            proxy.ReportObjects["Title"].Text = "Checked out today";
            proxy.SuppressSection("Section5");
            proxy.Sections["Section4"].EnableNewPageBefore = true;
            proxy.OpenSubreport("Totals", Checkouts());

            // The settings travel as the command's JSON, as they reach the server.
            var sent = (ReportProxy)JObject.FromObject(proxy, JsonConverters.CreateSerializer()).ToObject(typeof(ProxyProbe), JsonConverters.CreateSerializer());
            ReportDocument doc = ((ProxyProbe)sent).Document;

            ReportObject logo = doc.ReportDefinition.Sections["Section3"].ReportObjects["LogoObject"];
            Assert.Equal(2880, logo.Width);
            Assert.True(logo.ObjectFormat.EnableSuppress);
            Assert.Equal("Checked out today", ((TextObject)doc.ReportDefinition.ReportObjects["Title"]).Text);
            Assert.True(doc.ReportDefinition.Sections["Section5"].SectionFormat.EnableSuppress);
            Assert.True(doc.ReportDefinition.Sections["Section4"].SectionFormat.EnableNewPageBefore);
            // Suppressing the logo object must not suppress the section that contains it.
            Assert.False(doc.ReportDefinition.Sections["Section3"].SectionFormat.EnableSuppress);
            Assert.Contains("Totals\nAda Lovelace\tRadio 7", new StreamReader(doc.ExportToStream(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat)).ReadToEnd());
        }

        [Fact]
        public void CachedBadgeComponents_CreateTheirReports()
        {
            Assert.IsType<VELRINIX.Badging.DFWTRIPBadgeAck>(new VELRINIX.Badging.CachedDFWTRIPBadgeAck().CreateReport());
            Assert.IsType<VELRINIX.Badging.DFWTRIPBadgeAckSP>(new VELRINIX.Badging.CachedDFWTRIPBadgeAckSP().CreateReport());
        }
    }
}
