/*
 * Tests for the shared library's pieces: text box filters, printers and their prompts, loggers,
 * form localizing, worker threads, keyed list items, JSON conversion and reading values from data
 * rows. Tests that make controls first start the Report Server through RunningServer.Start and do
 * their UI work on its UI thread through RunningServer.OnUI. Filters are driven by calling
 * Control's protected OnKeyPress and OnValidating by reflection, so each handler a filter attached
 * runs as it would for a typed key or for focus leaving the box. Printer prompts are answered by a
 * timer that closes each modal dialog it finds.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using VELRINIX;
using VELRINIX.App;
using VELRINIX.DevSupport;
using VELRINIX.Localization;
using VELRINIX.Reports;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test builds a fresh form and text box, attaches one filter to the box, then checks
    /// which keys pass and what leaving the box gives.
    /// </summary>
    public class FilterTests
    {
        /// <summary>
        /// Invoking OnKeyPress raises the box's KeyPress event, so a filter's handler sees the key;
        /// a handler refuses it by setting Handled.
        /// </summary>
        private static readonly MethodInfo sKeyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
        /// <summary>
        /// Invoking OnValidating raises Validating; a handler that sets Cancel keeps focus in the
        /// box, which here means the text was refused.
        /// </summary>
        private static readonly MethodInfo sValidating = typeof(Control).GetMethod("OnValidating", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>Types the keys into the box and gives those that the filter let through.</summary>
        private static string Typed(TextBox inBox, string inKeys)
        {
            // Collects only the keys no handler marked as handled, so the result is exactly what
            // the filter let through.
            string passed = "";
            foreach (char key in inKeys)
            {
                // Each key gets fresh event arguments, so one key's Handled flag can't carry over
                // to the next.
                var e = new KeyPressEventArgs(key);
                sKeyPress.Invoke(inBox, new object[] { e });
                if (!e.Handled)
                    passed += key;
            }
            return passed;
        }

        /// <summary>Leaves the box: gives whether it may be left, and its text after.</summary>
        private static Tuple<bool, string> Left(TextBox inBox, string inText)
        {
            // Text is set whole rather than typed, so validation sees the full value even where
            // the key filter would have refused some of its characters.
            inBox.Text = inText;
            var e = new CancelEventArgs();
            sValidating.Invoke(inBox, new object[] { e });
            // Text is read after validation because a filter may rewrite it, e.g. adding dashes or
            // changing case.
            return Tuple.Create(!e.Cancel, inBox.Text);
        }

        /// <summary>
        /// Runs on the server's UI thread; the form is disposed as soon as inTest returns, so every
        /// value a test needs must be read inside inTest.
        /// </summary>
        private static T OnForm<T>(Func<TextBox, T> inTest)
        {
            return RunningServer.OnUI(() =>
            {
                using (var form = new Form())
                {
                    var box = new TextBox();
                    form.Controls.Add(box);
                    // Showing the form creates the handles, and the box is focused as it would be
                    // while the user types.
                    form.Show();
                    box.Focus();
                    return inTest(box);
                }
            });
        }

        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test; Start returns
        /// at once while the server is still running.
        /// </summary>
        public FilterTests() { RunningServer.Start(); }

        [Fact]
        public void Filters_RefuseOrLetThroughKeys()
        {
            // With 3 passed and "12" in the box, "1" passes and "a" is refused; once the box holds
            // "123", "4" is refused but backspace passes, giving "1\b".
            Assert.Equal("1\b", OnForm(box => { new DigitFilter(box, 3); box.Text = "12"; string t = Typed(box, "1a"); box.Text = "123"; return t + Typed(box, "4\b"); }));
            // With "12", "5" and "." pass and "x" is refused; once "12.5" holds a point, a second
            // "." is refused.
            Assert.Equal("5.", OnForm(box => { new DollarFilter(box); box.Text = "12"; string t = Typed(box, "5.x"); box.Text = "12.5"; return t + Typed(box, "."); }));
            Assert.Equal("ab1", OnForm(box => { new EmpNumFilter(box); string t = Typed(box, "ab1"); box.Text = "abc"; return t + Typed(box, "1x"); }));
            // On an empty box "a" passes; with "abcd" in the box "b" is refused while "1" passes,
            // giving "a1".
            Assert.Equal("a1", OnForm(box => { new ClientNumFilter(box); string t = Typed(box, "a"); box.Text = "abcd"; return t + Typed(box, "b1"); }));
            // Parentheses, digits and hyphens pass; the space, the letter and the period are
            // refused.
            Assert.Equal("(5)-", OnForm(box => { new PhoneNumFilter(box); return Typed(box, "(5)- a."); }));
            Assert.Equal("1*", OnForm(box => { new PrivateIDFilter(box); return Typed(box, "1*a"); }));
            Assert.Equal("12", OnForm(box => { new PINFilter(box); return Typed(box, "1a2"); }));
            Assert.Equal("a1", OnForm(box => { new PasswordFilter(box); return Typed(box, "a!1"); }));
            // The apostrophe and hyphen pass and the digit is refused; with false and true passed
            // as well, the digit passes but "#" does not.
            Assert.Equal("O'N-", OnForm(box => { new NameFilter(box); return Typed(box, "O'N-1"); }));
            Assert.Equal("A1", OnForm(box => { new NameFilter(box, false, true); return Typed(box, "A1#"); }));
            // "+" is refused, and of the two "@" keys only one gets through across both calls.
            Assert.Equal("a@.", OnForm(box => { new EmailFilter(box); string t = Typed(box, "a@+"); box.Text = "a@"; return t + Typed(box, "@."); }));
            // Letters, digits and the space pass; the hyphen is refused.
            Assert.Equal("A1 ", OnForm(box => { new VehicleLicenseFilter(box); return Typed(box, "A1 -"); }));
        }

        [Fact]
        public void Filters_ValidateAndFormatWhatIsLeft()
        {
            // Nine bare digits are accepted and rewritten with dashes after the third and fifth
            // digit.
            Assert.Equal(Tuple.Create(true, "123-45-6789"), OnForm(box => { new SSNFilter(box); return Left(box, "123456789"); }));
            // Letters are upper-cased and a space is put between the letters and the digits; "ab"
            // alone is refused.
            Assert.Equal(Tuple.Create(true, "ABC 1234"), OnForm(box => { new VehicleLicenseFilter(box); return Left(box, "abc1234"); }));
            Assert.False(OnForm(box => { new VehicleLicenseFilter(box); return Left(box, "ab"); }).Item1);
            Assert.Equal(Tuple.Create(true, "ABC123456"), OnForm(box => { new EmpNumFilter(box); return Left(box, "abc123456"); }));
            Assert.False(OnForm(box => { new ClientNumFilter(box); return Left(box, "abcd1234"); }).Item1);
            // Three digits are refused here, while four are accepted in the colour test below.
            Assert.False(OnForm(box => { new PINFilter(box); return Left(box, "123"); }).Item1);
            Assert.False(OnForm(box => { new PasswordFilter(box); return Left(box, "abcdefghi"); }).Item1);
            // Each part of the name is capitalized, including after "Mc" and after the hyphen.
            Assert.Equal(Tuple.Create(true, "McDonald-Smith"), OnForm(box => { new NameFilter(box); return Left(box, "mcdonald-smith"); }));
            // Addresses are lower-cased on leaving, and one whose domain has no dot is refused.
            Assert.Equal(Tuple.Create(true, "john@example.com"), OnForm(box => { new EmailFilter(box); return Left(box, "John@Example.com"); }));
            Assert.False(OnForm(box => { new EmailFilter(box); return Left(box, "john@example"); }).Item1);
            // With 2 and 5 passed, a one-character text is refused.
            Assert.False(OnForm(box => { new LimitingFilter(box, 2, 5); return Left(box, "a"); }).Item1);
            // Dots are taken out and the number laid out with the area code in parentheses.
            Assert.Equal(Tuple.Create(true, "(555) 123-4567"), OnForm(box => { new PhoneNumFilter(box); return Left(box, "555.123.4567"); }));
            // Format is static: given the country code "52" and true, it puts "+52 " in front of
            // the digits and drops the dashes.
            Assert.Equal("+52 5512345678", PhoneNumFilter.Format("55-1234-5678", new VELRINIX.Data_Access.CountryCode(new PrimaryKey(2, PrimaryKey.EOwner.eUnknown)) { Code = "52" }, true));
        }

        [Fact]
        public void FailedValidation_SetsTheWarningColour_UntilItPasses_AndRemoveFiltersDetaches()
        {
            var colours = OnForm(box =>
            {
                Color original = box.BackColor;
                // ShouldValidate is given a delegate that returns true on every call.
                var filter = new PINFilter(box) { ShouldValidate = f => true };
                // A refused "12" turns the background to the warning colour; a passing "1234"
                // gives back the original colour.
                bool stayed = !Left(box, "12").Item1;
                Color warning = box.BackColor;
                bool passed = Left(box, "1234").Item1;
                Color restored = box.BackColor;
                // After RemoveFilters the box acts as plain: "x" passes and "12" may be left.
                filter.RemoveFilters();
                return new object[] { stayed, warning, passed, restored == original, Typed(box, "x"), Left(box, "12").Item1 };
            });
            Assert.Equal(new object[] { true, Color.Salmon, true, true, "x", true }, colours);
        }
    }

    public class PrinterTests
    {
        [Fact]
        public void Printer_IsSavedAndLoadedByOperation_TravelsAsJson_AndSetsUpAReport()
        {
            // The settings' printer name, copy count and page range are all checked after the JSON
            // round trip below.
            Printer printer = Printer.CreatePrinter(new PrinterSettings { PrinterName = "PDF", Copies = 3, FromPage = 2, ToPage = 4 });
            // SavePrinter isn't public; the overload taking one string, the operation name, is
            // picked by its parameter types.
            typeof(Printer).GetMethod("SavePrinter", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(string) }, null).Invoke(printer, new object[] { "badges" });
            Assert.Equal("PDF", Printer.LoadPrinter("badges").Name);
            Assert.Equal("PDF", Printer.GetPrinter("badges", "No badge printer.").Name);
            // An operation never saved loads as null rather than throwing.
            Assert.Null(Printer.LoadPrinter("never saved"));

            JToken json = JToken.FromObject(printer, JsonConverters.CreateSerializer());
            // The serializer from JsonConverters is used both ways; Copies comes back as a short
            // because PrinterSettings.Copies is a short.
            PrinterSettings back = json.ToObject<Printer>(JsonConverters.CreateSerializer()).PageSettings.PrinterSettings;
            Assert.Equal(new object[] { "PDF", (short)3, 2, 4 }, new object[] { back.PrinterName, back.Copies, back.FromPage, back.ToPage });

            // ProxyProbe's Document calls CreateReport, so the report's print options can be read
            // back after SetupReport.
            var report = new ProxyProbe("Reports.EQ_Checkout", null);
            // Landscape is set before SetupReport and must reach the document's paper orientation.
            printer.Landscape = true;
            Assert.True(printer.SetupReport(report));
            Assert.Equal("PDF", report.Document.PrintOptions.PrinterName);
            Assert.Equal(CrystalDecisions.Shared.PaperOrientation.Landscape, report.Document.PrintOptions.PaperOrientation);
        }
    }

    public class PrintPromptTests
    {
        public PrintPromptTests() { RunningServer.Start(); }

        /// <summary>
        /// Runs a call on the UI thread, answering its message box with inAnswer and any dialog
        /// after it with Cancel; gives the message box's text.
        /// </summary>
        private static string Answered(DialogResult inAnswer, Func<Printer> inCall, out Printer outResult)
        {
            // Both locals are written on the UI thread and read here only after OnUI has returned.
            string text = null;
            Printer result = null;
            RunningServer.OnUI(() =>
            {
                // A Windows Forms timer ticks on the UI thread's message loop, and the modal loop
                // inside inCall keeps pumping it, so ticks can answer dialogs while inCall blocks.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (sender, e) =>
                {
                    // Any modal open form counts; ticks that find none do nothing.
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                    if (dialog == null)
                        return;
                    // A form with the private field msgbox_text is taken as the message box; only
                    // the first one found gets inAnswer and has its text saved, and every other
                    // dialog is cancelled.
                    FieldInfo message = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (message != null && text == null)
                    {
                        text = (string)message.GetValue(dialog);
                        dialog.DialogResult = inAnswer;
                    }
                    else
                        dialog.DialogResult = DialogResult.Cancel;
                };
                timer.Start();
                // inCall returns only once all its dialogs are closed; the timer is then disposed
                // so no more ticks run.
                result = inCall();
                timer.Dispose();
                return 0;
            });
            outResult = result;
            return text;
        }

        [Fact]
        public void PrepareToPrint_AndGetPrinter_AskWithTheirLocalizedPrompts()
        {
            Printer printer = Printer.CreatePrinter(new PrinterSettings { PrinterName = "PDF" });
            string asked = Answered(DialogResult.Yes, () => printer.PrepareToPrint("badges", "Badge", "Print badges"), out Printer chosen);
            Assert.Same(printer, chosen);
            // The expected text is the exact string the prompt is built into: the caption, the
            // localized prompts with their placeholder, the printer name and the question.
            Assert.Equal("Badge Please verify that the printer  is _DEVICE_NAME and that it is ready. PDF.\n" +
                "Printer not ready: Select Yes to retry, No to skip, or Abort to stop.\nChange Printers\n\nIs the printer ready? Badge?", asked);
            // Cancelling the message box makes PrepareToPrint give null instead of the printer.
            Answered(DialogResult.Cancel, () => printer.PrepareToPrint("badges", "Badge", "Print badges"), out chosen);
            Assert.Null(chosen);

            // No printer was saved for this operation, so GetPrinter shows its message with the
            // localized advice appended and gives null.
            asked = Answered(DialogResult.OK, () => Printer.GetPrinter("no such operation", "No badge printer."), out chosen);
            Assert.Equal("No badge printer.  No default printer exists. Use the \"Change Printers\" button to select a different default printer.", asked);
            Assert.Null(chosen);
        }
    }

    public class LoggerTests
    {
        [Fact]
        public void Logger_FiltersLevels_IndentsSections_AndCountsErrors()
        {
            // At warning level the debug line is dropped while warnings, errors and fatal lines
            // are kept.
            var log = new ListLogger { LogLevel = Logger.ELogLevel.eWarning };
            log.Debug("hidden");
            log.Warning("shown");
            // Two open sections indent the next lines by eight spaces; an error with an exception
            // gets the exception's message and blank lines after.
            log.StartSection();
            log.StartSection();
            log.Error(new Exception("boom"), "failed");
            log.Log(Logger.ELogLevel.eFatal, "fatal");
            log.ResetSection();
            // Once Active is false nothing is recorded; Errors is 1 after these calls.
            log.Active = false;
            log.Error("inactive");
            Assert.Equal(new[] { "shown", "        failed\r\nboom\r\n\r\n", "        fatal" }, log.Lines);
            Assert.Equal(1, log.Errors);
        }

        [Fact]
        public void FileLoggers_WriteTheirLines()
        {
            // A new folder for each run, so the folder holds only this test's file.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // With false as the third argument all lines go to one file, which Single below
            // requires.
            var file = new FileLogger("Srv", "ReportServerTests", false) { LogsPath = folder };
            file.Log("to the file");
            // LogToFile writes the given thread name, level and message straight to the file.
            file.LogToFile(null, DateTime.Now, "T1", Logger.ELogLevel.eError, "second");
            string written = File.ReadAllText(Directory.GetFiles(folder).Single());
            // Level and message are separated by a tab in each line.
            Assert.Contains("Info\tto the file", written);
            Assert.Contains("T1\t", written);
            Assert.Contains("Error\tsecond", written);
            // The file name starts with the given prefix and today's date.
            Assert.StartsWith("Srv " + DateTime.Today.ToString("yyyy-MM-dd"), Path.GetFileName(Directory.GetFiles(folder).Single()));

            // Named by thread: each thread's lines go to its own file.
            var byThread = new FileLogger("Srv", "ReportServerTests") { LogsPath = Path.Combine(folder, "threads") };
            foreach (string name in new[] { "one", "two" })
            {
                // Each thread is joined before the next starts, so each writes its line alone
                // under its own name.
                var thread = new Thread(() => byThread.Log("from " + name)) { Name = name };
                thread.Start();
                thread.Join();
            }
            // The files are read only after Close.
            byThread.Close();
            foreach (string name in new[] { "one", "two" })
                Assert.EndsWith("Info\tfrom " + name + Environment.NewLine, File.ReadAllText(Path.Combine(folder, "threads", "Srv " + DateTime.Today.ToString("yyyy-MM-dd") + " " + name + ".log")));
        }

        [Fact]
        public void MultiRedirectTraceAndEmailLoggers_HandTheLinesOn()
        {
            var first = new ListLogger();
            var second = new ListLogger { LogLevel = Logger.ELogLevel.eError };
            var multi = new MultiLogger();
            multi.AddOutputLogger(first);
            multi.AddOutputLogger(second);
            // RedirectLogger hands its line to the MultiLogger, which passes it on to every output
            // logger; each still filters by its own level, so the error-level logger gets only
            // "error".
            new RedirectLogger(multi).Log("general");
            multi.Error("error");
            Assert.Equal(new[] { "general", "error" }, first.Lines);
            Assert.Equal(new[] { "error" }, second.Lines);

            var listener = new StringWriter();
            // A listener writing to a string captures what TraceLogger sends to Trace.
            Trace.Listeners.Add(new TextWriterTraceListener(listener));
            new TraceLogger().Warning("traced");
            Trace.Flush();
            Assert.Contains("Warning: traced", listener.ToString());

            // MailHost takes SMTP on port 25 of the loopback and keeps each message body it is
            // sent.
            using (var mail = new MailHost())
            {
                // Only the error is mailed; the informational line must not appear in the message.
                var email = new EmailLogger("Report Server trouble") { Username = "tester" };
                email.Log("not mailed");
                email.Error("mailed");
                string sent = mail.WaitForMessage();
                Assert.Contains("Subject: Report Server trouble", sent);
                Assert.Contains("User: tester", sent);
                Assert.Contains("Error  mailed", sent);
                Assert.DoesNotContain("not mailed", sent);

                // Options set on a MultiLogger reach an e-mail logger added after.
                var routed = new MultiLogger();
                // The options are set before the logger is added, and must still reach it.
                routed.SetEmailOptions("mail.company.example", "reports@company.example", "boss@company.example");
                routed.AddOutputLogger(new EmailLogger("Routed"));
                routed.Error("routed");
                // The second message, at index 1, is the routed one.
                RunningServer.Until(() => { lock (mail.Messages) return mail.Messages.Count > 1; }, "no second mail arrived");
                Assert.Contains("boss@company.example", mail.Messages[1]);
            }
        }
    }

    public class LibraryTests
    {
        public LibraryTests() { RunningServer.Start(); }

        [Fact]
        public void Localizer_ReturnsTheFormsResourceString_OrTheKey()
        {
            // Localizer gives the form's resource string for a key it has, and gives back the key
            // itself for one it lacks.
            var form = new LocalizedForm();
            Assert.Equal("Good morning", form.Localizer("s_Greeting"));
            Assert.Equal("s_Missing", form.Localizer("s_Missing"));
            // SetupFormLocalizer stores what it returns in the form's Tag.
            Assert.Same(form.SetupFormLocalizer(), form.Tag);
            Assert.Equal("Good morning", form.Localizer("s_Greeting"));
            Assert.Equal("Good morning", new Form().SetupLocalizerForForm<LocalizedForm>()["s_Greeting"]);
        }

        [Fact]
        public void Thread_StartsWithOrWithoutAnObject_CancelsWaitsEndsOnErrorAndStopsWhenItsFormCloses()
        {
            object seen = null;
            // An object passed to Start reaches the delegate; Join waits until it has run.
            var withObject = new VALMEMEXThread(o => seen = o, "with object", null);
            withObject.Start("data");
            withObject.Thread.Join();
            Assert.Equal("data", seen);

            VALMEMEXThread worker = null;
            // The worker loops until Cancel is set; Wait with 10 ms returns false while the thread
            // has not been cancelled.
            worker = new VALMEMEXThread(() => { while (!worker.Cancel) worker.Wait(5000); }, "worker", null);
            worker.Start();
            RunningServer.Until(() => worker.IsRunning, "the worker did not start");
            Assert.False(worker.Wait(10));
            // After WaitForTermination the worker is no longer running.
            worker.WaitForTermination();
            Assert.False(worker.IsRunning);
            // Cancel is set before any start, so Wait returns true at once instead of waiting the
            // full 5000 ms.
            var cancelledFirst = new VALMEMEXThread(() => { }, "cancelled first", null) { Cancel = true };
            Assert.True(cancelledFirst.Wait(5000));

            // With ExitOnError false, the thrown exception ends only this thread, which then
            // reports it is not running.
            var failing = new VALMEMEXThread(() => throw new InvalidOperationException("worker failed"), "failing", null) { ExitOnError = false };
            failing.Start();
            failing.Thread.Join();
            Assert.False(failing.IsRunning);

            VALMEMEXThread owned = null;
            Form owner = RunningServer.OnUI(() => { var f = new Form(); f.Show(); return f; });
            // Passing a form ties the thread to it: closing the form sets Cancel and the thread
            // has stopped by the time Close returns, as checked with no wait.
            owned = new VALMEMEXThread(() => { while (!owned.Cancel) Thread.Sleep(10); }, "owned", null, owner);
            owned.Start();
            RunningServer.OnUI(() => { owner.Close(); return 0; });
            Assert.True(owned.Cancel);
            Assert.False(owned.IsRunning);
        }

        [Fact]
        public void KeyedItems_KeepTheirKeysTextsAndOrder()
        {
            // Keyed items read the key from PK_Index, the timestamp from PK_Modified and the user
            // from PK_User.
            var table = new DataTable();
            table.Columns.Add("PK_Index", typeof(long));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("PK_Modified", typeof(DateTime));
            table.Columns.Add("PK_User", typeof(long));
            table.Rows.Add(5L, "Radio", new DateTime(2026, 1, 2), 42L);
            DataRow row = table.Rows[0];

            // An item made from a row is not new.
            var item = new PKListItem<string>(row, new[] { "Radio", "7" }) { Data = "extra" };
            Assert.False(item.New);
            // SetItems replaces the texts, adding a subitem when given more texts than before.
            item.SetItems(new[] { "Badge", "12", "blue" });
            Assert.Equal(new[] { "Badge", "12", "blue" }, item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text));
            // Copying an item keeps its Data.
            Assert.Equal("extra", new PKListItem<string>(item).Data);
            // The key comes from the row's PK_Index, 5, not from the key 9 passed in.
            Assert.Equal(5L, new PKListItem2(row, new PrimaryKey(9, PrimaryKey.EOwner.eUnknown)).Key.Index);

            Assert.Equal(new[] { "a", "A", "b" }, RunningServer.OnUI(() =>
            {
                using (var form = new Form())
                {
                    var view = new ListView();
                    form.Controls.Add(view);
                    form.Show();
                    // Added as "b", "A", "a"; making a PKItemComparer with the view sorts it by
                    // column 0 to "a", "A", "b".
                    view.Items.AddRange(new ListViewItem[] { new PKListItem(new[] { "b", "2" }), new PKListItem(new[] { "A", "9" }), new PKListItem(new[] { "a", "1" }) });
                    new PKItemComparer(0, view);
                    return view.Items.Cast<ListViewItem>().Select(x => x.Text).ToArray();
                }
            }));
            // Items with equal texts compare as 0.
            Assert.Equal(0, new PKItemComparer(0).Compare(new PKListItem(new[] { "same" }), new PKListItem(new[] { "same" })));

            Assert.True(new PKTreeNode<int>("new").New);
            Assert.Equal(5L, new PKTreeNode(new PKTreeNode(row, "Radio")).Key.Index);
            // An item with no key counts as new until a key is set.
            var keyless = new PKItem<int>();
            Assert.True(keyless.New);
            keyless.Key = new PrimaryKey(row, PrimaryKey.EOwner.eUnknown);
            Assert.False(keyless.New);
            Assert.Equal("Radio", new PKValue<string>(row, "Name").ToString());
            // PrimaryKeyMod takes its timestamp from PK_Modified.
            Assert.Equal(new DateTime(2026, 1, 2), new PrimaryKeyMod(row).TimeStamp);
            // Keys with the same index are equal whatever their owners, and comparing a key with
            // null gives false instead of throwing.
            Assert.True(new PrimaryKey(5L, PrimaryKey.EOwner.eReport) == new PrimaryKey(row, PrimaryKey.EOwner.eUnknown));
            Assert.False(new PrimaryKey(5L, PrimaryKey.EOwner.eUnknown) == null);
            Assert.Equal(9L, new PKMenuItem(new PrimaryKey(9, PrimaryKey.EOwner.eUnknown), "Open", null).Key.Index);
        }

        [Fact]
        public void DataTable_MakesTheJsonRoundTrip()
        {
            var table = new DataTable("people");
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Age", typeof(int));
            table.Rows.Add("Ada", 36);
            // The second row holds DBNull, which must come back as null rather than as 0.
            table.Rows.Add("Alan", DBNull.Value);

            // The round trip keeps the table's name, each column's type and the null cell.
            DataTable back = JToken.FromObject(table, JsonConverters.CreateSerializer()).ToObject<DataTable>(JsonConverters.CreateSerializer());
            Assert.Equal("people", back.TableName);
            Assert.Equal(typeof(int), back.Columns["Age"].DataType);
            Assert.Equal(36, back.Rows[0]["Age"]);
            Assert.True(back.Rows[1].IsNull("Age"));

            // A report with no table of its own: the properties after "mDT": null come back intact.
            var report = new ReportProxy("Reports.EQ_Checkout", null) { Destination = ReportProxy.EDest.stream };
            report.SetupPrinter(Printer.CreatePrinter(new PrinterSettings { PrinterName = "PDF" }));
            ReportProxy sent = JToken.FromObject(report, JsonConverters.CreateSerializer()).ToObject<ReportProxy>(JsonConverters.CreateSerializer());
            // The name given as "Reports.EQ_Checkout" comes back with "HQReports." in front.
            Assert.Equal("HQReports.Reports.EQ_Checkout", sent.mReportName);
            Assert.Equal(ReportProxy.EDest.stream, sent.Destination);
        }

        [Fact]
        public void Extract_ReadsTheTypesThatTheDatabaseGives()
        {
            var table = new DataTable();
            // Each column is named after its type's Name, e.g. Byte, Int64, UInt64.
            foreach (Type t in new[] { typeof(byte), typeof(bool), typeof(long), typeof(int), typeof(string), typeof(DateTime), typeof(ulong) })
                table.Columns.Add(t.Name, t);
            table.Rows.Add((byte)1, true, 7L, 3, "x", DBNull.Value, 1UL);
            DataRow row = table.Rows[0];

            // ExtractBool reads 1 as true from byte, bool and ulong columns; for the null DateTime
            // cell it gives the default true.
            Assert.True(Query.ExtractBool(row, "Byte"));
            Assert.True(Query.ExtractBool(row, "Boolean"));
            Assert.True(Query.ExtractBool(row, "UInt64"));
            Assert.True(Query.ExtractBool(row, "DateTime", true));
            Assert.Equal(7L, Query.ExtractInt64(row, "Int64"));
            // ExtractInt64 gives 0 for the Int32 column although it holds 3, and ExtractString
            // gives "" for it.
            Assert.Equal(0L, Query.ExtractInt64(row, "Int32"));
            Assert.Equal('x', Query.ExtractChar(row, "String"));
            Assert.Equal("", Query.ExtractString(row, "Int32"));
            // The null cell gives the default passed in, with valid set to false.
            Assert.Equal(DateTime.MinValue, Query.ExtractDateTime(row, "DateTime", DateTime.MinValue, out bool valid));
            Assert.False(valid);
            // The Int64 value 7 is cast straight to the enum, with no check that 7 is one of its
            // names.
            Assert.Equal((CLang.ELang)7, Query.ExtractForEnum<CLang.ELang>(row, "Int64"));
        }
    }
}
