/*
 * xUnit tests that run the data-access layer, translations, languages, country codes, report
 * headers and printer storage against a live MySQL server reached through Db. Each class's
 * constructor calls Db.Reset, and xUnit builds a new class instance for every test method, so that
 * call comes before each test. Tests seed rows with Db.Exec, cast an INSERT's result to long and
 * use it as the new row's key, then build a ConnMgr through Db.ConnMgr, sometimes with user and
 * division keys, and assert what the library reads back. Classes that change static state (default
 * language, internal translator, thread cultures, cached country codes) put it back in Dispose or
 * the constructor so later tests start alike.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using VELRINIX;
using VELRINIX.Data_Access;
using VELRINIX.Reports;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Covers Connection on its own, ConnMgr failover and reconnects across hqservers rows, and
    /// Connwatcher's logging.
    /// </summary>
    public class ConnectionTests
    {
        public ConnectionTests() { Db.Reset(); }

        /// <summary>
        /// Registers a server at Db.Host on the given port, always readable, plus one
        /// hqserveraccess row with the same ordinal and no division, user or subnet; returns the
        /// hqservers key.
        /// </summary>
        private static long AddServer(string inName, int inPort, bool inCanWrite, int inOrdinal)
        {
            long key = (long)Db.Exec("INSERT hqservers SET Name=@p0, Address=@p1, Port=@p2, CanRead=1, CanWrite=@p3, Ordinal_=@p4", inName, Db.Host, inPort, inCanWrite ? 1 : 0, inOrdinal);
            Db.Exec("INSERT hqserveraccess SET FK_HQServers=@p0, Ordinal=@p1", key, inOrdinal);
            return key;
        }

        [Fact]
        public void Connection_OpensPingsKillsResetsAndCloses()
        {
            // Connects straight to Db.Host:3306 without a ConnMgr, with "hq" for all three string
            // arguments.
            Connection conn = Connection.Create(Connection.EConnProtocol.eMySQL, new Server("local", Db.Host, 3306), "hq", "hq", "hq", false, null);
            Assert.True(conn.Connected);
            Assert.True(conn.Ping());

            var insert = new NonQuery(conn);
            insert.Reset("INSERT printers SET PrinterName='A'");
            // Run takes the table name and returns a PrimaryKey; its Index must be the newest
            // PK_Index in printers, the key of the row just inserted.
            long key = insert.Run("printers").Index;
            Assert.Equal(key, Convert.ToInt64(Db.Exec("SELECT MAX(PK_Index) FROM printers")));

            // After Reset the link must still answer; Kill then ends its server session, so the
            // next Ping has to report false.
            conn.Reset();
            Assert.True(conn.Ping());
            conn.Kill();
            Assert.False(conn.Ping());
            conn.Close();
            Assert.False(conn.Connected);
            // Assert.Throws matches the exact type, so eInherit with no server must throw a plain
            // Exception, not a subclass.
            Assert.Throws<Exception>(() => Connection.Create(Connection.EConnProtocol.eInherit, null, null, null, null, false, null));
        }

        [Fact]
        public async System.Threading.Tasks.Task ConnMgr_FailsOverToTheNextServer_AndReportsARefusedLogin()
        {
            // "down" uses port 3399, where no server is expected to answer, with ordinal 0; "up"
            // is the real server with ordinal 1.
            AddServer("down", 3399, true, 0);
            long up = AddServer("up", 3306, true, 1);
            ConnMgr mgr = Db.ConnMgr();
            // The first write Connect must still give a connection while "down" is recorded as the
            // writeable server; the second Connect has to land on "up".
            Assert.NotNull(mgr.Connect(true));
            Assert.Equal("down", mgr.ServerManager.WriteableServer.Name);

            Connection conn = mgr.Connect(true);
            Assert.True(conn.Connected);
            Assert.Equal(up, mgr.ServerManager.WriteableServer.Key.Index);

            // With the servers loaded, a refused login comes back null at once, after the down
            // read server has been passed over.
            var refused = System.Threading.Tasks.Task.Run(() => mgr.Connect("hq", "wrong", "hq", false));
            // WhenAny returns whichever task ends first, so getting refused back means the login
            // attempt finished within 60 seconds instead of hanging.
            Assert.Same(refused, await System.Threading.Tasks.Task.WhenAny(refused, System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(60))));
            // A refused login gives null rather than throwing, and leaves a fixed message in
            // mgr.Error.
            Assert.Null(await refused);
            Assert.Equal("Could not connect to the database server", mgr.Error);
        }

        [Fact]
        public void Reset_ReconnectsAQueryToTheReadServer_AndANonQueryToTheWriteServer()
        {
            long read = AddServer("read", 3306, false, 0);
            // The read-only server's Address becomes "localhost" so its connections can be told
            // apart from the write server's, which keeps Db.Host; both use port 3306.
            Db.Exec("UPDATE hqservers SET Address='localhost' WHERE PK_Index=@p0", read);
            AddServer("write", 3306, true, 1);
            ConnMgr mgr = Db.ConnMgr();
            mgr.Connect(false).Close();

            // A NonQuery and a Query on the same manager; each has its session killed and is then
            // Reset, and the asserts check which host each one reconnected to.
            var write = new NonQuery(mgr, "SELECT 1");
            var query = new Query(mgr, "SELECT 1", "one");
            foreach (QueryBase dropped in new QueryBase[] { write, query })
            {
                dropped.GetConnection().Kill();
                dropped.Reset("SELECT 1", mgr);
            }
            // Conn is the Devart.Data.MySql.MySqlConnection, whose Host becomes Server in the
            // connection string it builds.
            Assert.Equal(Db.Host, ((Connection_MySQL)write.GetConnection()).Conn.Host);
            Assert.Equal("localhost", ((Connection_MySQL)query.GetConnection()).Conn.Host);
            write.Close();
            query.Close();
        }

        [Fact]
        public void Watcher_LogsAConnectionLeftOpenPastItsDelay()
        {
            // A delay of 0 means any connection still open when the watcher is handed another is
            // already past its delay.
            var log = new ListLogger();
            var watcher = new Connwatcher(true, log, 0);
            Connection old = Connection.Create(Connection.EConnProtocol.eMySQL, new Server("local", Db.Host, 3306), "hq", "hq", "hq", false, null);
            // The command text set here has to appear in the logged line.
            old.CreateCommand("SELECT 'left open'");
            watcher.Open(old);
            // The 50 ms pause gives the first connection some open time before the second Open
            // triggers the check.
            Thread.Sleep(50);
            watcher.Open(Connection.Create(Connection.EConnProtocol.eMySQL, new Server("local", Db.Host, 3306), "hq", "hq", "hq", false, null));
            Assert.Contains(log.Lines, x => x.Contains("Open Connection after 0 minutes") && x.Contains("SELECT 'left open'"));
        }
    }

    /// <summary>
    /// Covers Query and NonQuery: result sets, errors, the modified and user fields, and parameter
    /// binding.
    /// </summary>
    public class QueryTests
    {
        public QueryTests() { Db.Reset(); }

        [Fact]
        public void Run_FillsEachResultSet_AndGivesAnEmptyTableWhenNotConnected()
        {
            // Two statements in one command fill two tables, named in order from the array:
            // "first" gets SELECT 1, "second" gets SELECT 'two'.
            var query = new Query(Db.ConnMgr(), "SELECT 1 AS a; SELECT 'two' AS b", new[] { "first", "second" });
            DataTable first = query.Run();
            Assert.Equal("first", first.TableName);
            Assert.Equal(1L, Convert.ToInt64(first.Rows[0]["a"]));
            Assert.Equal("two", query.DataTable("second").Rows[0]["b"]);
            Assert.Equal(2, query.DataSet.Tables.Count);
            query.Close();

            // After Close, Run does not throw; it gives an empty table that still carries the
            // first name.
            DataTable empty = query.Run();
            Assert.Equal("first", empty.TableName);
            Assert.Empty(empty.Rows);
        }

        [Fact]
        public void Run_RetriesThenReportsTheFirstError_OrThrowsAtOnceWhenAskedTo()
        {
            var query = new Query(Db.ConnMgr(), "SELECT * FROM nosuch", "nosuch");
            // Without ReportAllErrors the failure comes back as a plain Exception whose message
            // starts "Query::Run - " and names the missing table.
            Exception e = Assert.Throws<Exception>(() => query.Run());
            Assert.StartsWith("Query::Run - ", e.Message);
            Assert.Contains("nosuch", e.Message);

            query.ReportAllErrors = true;
            // With ReportAllErrors the driver error surfaces as the Devart wrapper, which takes
            // MySqlConnector's exception as its inner exception and, when it has no SQL state,
            // uses its error number as HResult.
            Assert.IsType<Devart.Data.MySql.MySqlException>(Record.Exception(() => query.Run()));
            query.Close();
        }

        [Fact]
        public async System.Threading.Tasks.Task NonQuery_AddsTheModifiedAndUserFields_AndReturnsTheNewKey()
        {
            // The manager carries user key 42, which the insert is expected to write into PK_User.
            ConnMgr mgr = Db.ConnMgr(new PrimaryKey(42, PrimaryKey.EOwner.eUnknown));
            var insert = new NonQuery(mgr, "INSERT printers SET PrinterName=@Name");
            insert.AddInputParameter("@Name", "PDF");
            PrimaryKey key = insert.Run("printers");
            insert.Close();
            Assert.Equal(42L, Convert.ToInt64(Db.Exec("SELECT PK_User FROM printers WHERE PK_Index=@p0", key.Index)));

            // PK_Modified is set back to 2001 and PK_User cleared, so QuickUpdate has to restore
            // both: user 42 and a time within the last five minutes.
            Db.Exec("UPDATE printers SET PK_Modified='2001-01-01', PK_User=NULL");
            Query.QuickUpdate(mgr, key, "printers", "PrinterName", "Laser");
            Assert.Equal("Laser", Query.QuickQuery(mgr, key, "printers", "PrinterName", "none"));
            Assert.Equal(42L, Query.QuickQuery(mgr, key, "printers", "PK_User", 0L));
            Assert.True(Query.QuickQuery(mgr, key, "printers", "PK_Modified", DateTime.MinValue) > DateTime.Now.AddMinutes(-5));

            // Touch alone must refresh PK_Modified; QuickQueryAsync returns the row's values as an
            // array, and index 0 is the single column asked for.
            Db.Exec("UPDATE printers SET PK_Modified='2001-01-01'");
            Query.Touch(mgr, key, "printers");
            Assert.True((DateTime)(await Query.QuickQueryAsync(mgr, "PK_Index", key, "printers", "PK_Modified"))[0] > DateTime.Now.AddMinutes(-5));
            // Key -1 matches no row, so the default "none" comes back.
            Assert.Equal("none", Query.QuickQuery(mgr, new PrimaryKey(-1, PrimaryKey.EOwner.eUnknown), "printers", "PrinterName", "none"));
            // A null key gives null, not an empty array.
            Assert.Null(await Query.QuickQueryAsync(mgr, null, "printers", "PrinterName"));
        }

        [Fact]
        public void AddParm_BindsParsedNumbers_AndNullForText()
        {
            var query = new Query(Db.ConnMgr(), "SELECT @i AS i, @f AS f, @bad AS bad", "parms");
            // Values arrive as text and are parsed before binding: "12" binds 12 and "2.5" binds
            // 2.5.
            Query.AddParm_Int(query, "@i", "12");
            Query.AddParm_Float(query, "@f", "2.5");
            // "twelve" does not parse as an integer, so @bad is bound as NULL and the row shows
            // DBNull.
            Query.AddParm_Int(query, "@bad", "twelve");
            DataRow row = query.Run().Rows[0];
            query.Close();
            Assert.Equal(12L, Convert.ToInt64(row["i"]));
            Assert.Equal(2.5, Convert.ToDouble(row["f"]));
            Assert.True(row.IsNull("bad"));
        }
    }

    /// <summary>
    /// Covers how ServerManager picks servers from hqserveraccess rules and keeps a server's
    /// enabled flag.
    /// </summary>
    public class ServerManagerTests
    {
        public ServerManagerTests() { Db.Reset(); }

        /// <summary>
        /// Reuses the hqservers row with this name if one exists; when the SELECT finds none,
        /// Db.Exec gives null and the ?? inserts it. Then adds an access rule with the given
        /// division, user, subnet and ordinal.
        /// </summary>
        private static long Access(string inName, int inOrdinal, long? inDivision, long? inUser, string inSubnet = null)
        {
            object key = Db.Exec("SELECT PK_Index FROM hqservers WHERE Name=@p0", inName)
                ?? Db.Exec("INSERT hqservers SET Name=@p0, Address=@p1, Port=3306, Ordinal_=@p2", inName, Db.Host, inOrdinal);
            Db.Exec("INSERT hqserveraccess SET FK_HQServers=@p0, FK_Divisions=@p1, FK_Users=@p2, Subnet=@p3, Ordinal=@p4", key, inDivision, inUser, inSubnet, inOrdinal);
            return Convert.ToInt64(key);
        }

        [Fact]
        public void LoadsTheUsersDivisionsAndGeneralServers_AndPicksTheMostSpecific()
        {
            long general = Access("general", 0, null, null);
            Access("general", 1, 5, null);
            long division = Access("division", 2, 5, null);
            long user = Access("user", 3, null, 42);
            Access("other division", 4, 6, null);
            Access("other subnet", 5, null, null, "10.99.99.0");

            ConnMgr mgr = Db.ConnMgr(new PrimaryKey(42, PrimaryKey.EOwner.eUnknown), new PrimaryKey(5, PrimaryKey.EOwner.eUnknown));
            mgr.Connect(false).Close();
            ServerManager servers = mgr.ServerManager;

            // Exactly three servers load, in this order, and general appears once although it has
            // two matching rules.
            Assert.Equal(new[] { general, division, user }, servers.Servers.Select(x => x.Key.Index));
            // General's entry counts as a division rule: ByDiv is true and IsDefault false.
            Assert.True(servers.Servers[0].ByDiv);
            Assert.False(servers.Servers[0].IsDefault);
            // The user's own server is chosen for reads as the most specific match.
            Assert.Equal(user, servers.ReadonlyServer.Key.Index);
            Assert.All(servers.Servers, x => Assert.True(x.Valid));

            // Once that server is marked unreachable, reads move to general, not to the division
            // server.
            servers.ServerIsUnreachable(servers.ReadonlyServer);
            Assert.Equal(general, servers.ReadonlyServer.Key.Index);
        }

        [Fact]
        public void DisablingAServer_IsKeptAsALocalSetting()
        {
            long key = Access("kept", 0, null, null);
            ConnMgr mgr = Db.ConnMgr();
            mgr.Connect(false).Close();
            // Disabling stores "false" as a local setting keyed by "HQServerEnabled_" plus the
            // server key, which a fresh manager reads back.
            mgr.ServerManager.Servers.Single().Enable(mgr, false);
            Assert.Equal("false", mgr.ReadLocalSetting("HQServerEnabled_" + key));

            ConnMgr again = Db.ConnMgr();
            again.Connect(false).Close();
            Assert.False(again.ServerManager.Servers.Single().Enabled);
            // With its only server disabled, the new manager has no read server at all.
            Assert.Null(again.ServerManager.ReadonlyServer);
            // Re-enabled at the end so the stored setting does not carry into other tests.
            again.ServerManager.Servers.Single().Enable(again, true);
        }
    }

    public class TranslationTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this manager is made before
        /// Db.Reset runs.
        /// </summary>
        private readonly ConnMgr mMgr = Db.ConnMgr();

        public TranslationTests() { Db.Reset(); }

        /// <summary>
        /// Puts back the static state these tests change: saved user culture, default language,
        /// cached internal translator and thread cultures.
        /// </summary>
        public void Dispose()
        {
            CLang.SaveUserCulture(mMgr, CLang.English);
            CLang.Default = CLang.English;
            CTranslator.sInternalTranslator = null;
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
        }

        private static long Add(string inText, CLang inLang, PrimaryKey.EOwner inOwner, long? inOwnerKey, string inTag)
        {
            // Lang and Owner are stored as their integer enum values.
            return (long)Db.Exec("INSERT translations SET TranslatedText=@p0, Lang=@p1, Owner=@p2, OwnerKey=@p3, Tag=@p4", inText, (int)inLang.Lang, (int)inOwner, inOwnerKey, inTag);
        }

        [Fact]
        public void Translator_LooksUpByOwnerKeyTagOrBoth_AndFallsBackToDefaults()
        {
            var owner = new PrimaryKey(7, PrimaryKey.EOwner.eUnknown);
            // One row per lookup kind: owner key only (7), tag only ("Title"), key and tag (17,
            // "Caption"), and an eUnknown-owner row found by tag alone.
            Add("Casco", CLang.Spanish, PrimaryKey.EOwner.eReport, 7, null);
            Add("Titulo", CLang.Spanish, PrimaryKey.EOwner.eReport, null, "Title");
            Add("Leyenda", CLang.Spanish, PrimaryKey.EOwner.eReport, 17, "Caption");
            Add("Compartido", CLang.Spanish, PrimaryKey.EOwner.eUnknown, null, "Shared text");

            Assert.Equal("Casco", new CTranslator(mMgr, PrimaryKey.EOwner.eReport, owner).Translate(CLang.Spanish).Translation);
            Assert.Equal("Titulo", new CTranslator(mMgr, PrimaryKey.EOwner.eReport, "Title").Translate(CLang.Spanish).Translation);
            var both = new CTranslator(mMgr, PrimaryKey.EOwner.eReport, new PrimaryKey(17, PrimaryKey.EOwner.eUnknown), "Caption", CLang.Spanish);
            Assert.Equal("Leyenda", both.Translate(CLang.Spanish).Translation);
            // A translator built with a language gives that language's translation from ToString.
            Assert.Equal("Leyenda", both.ToString());

            // With no row, TryTranslate hands back a translation marked New that holds the
            // fallback text.
            CTranslation missing = new CTranslator(mMgr, PrimaryKey.EOwner.eReport, "Nothing").TryTranslate(CLang.Spanish, "Nada");
            Assert.True(missing.New);
            Assert.Equal("Nada", missing.Translation);
            // Key 8 has no row of its own, so the lookup falls back to the eUnknown row tagged
            // "Shared text".
            Assert.Equal("Compartido", CTranslator.Translate(mMgr, PrimaryKey.EOwner.eReport, new PrimaryKey(8, PrimaryKey.EOwner.eUnknown), CLang.Spanish, "Shared text").Translation);
            // With no match and no fallback text, the static Translate gives null.
            Assert.Null(CTranslator.Translate(mMgr, PrimaryKey.EOwner.eReport, "Nothing", CLang.Spanish));
        }

        [Fact]
        public void Translate_EnumValues_TablesAndInternalStrings()
        {
            // Enum values are looked up by a tag of enum type and value name, here
            // "ELang_eSpanish".
            Add("Espanol", CLang.Spanish, PrimaryKey.EOwner.eUnknown, null, "ELang_eSpanish");
            Assert.Equal("Espanol", CTranslator.Translate(mMgr, CLang.ELang.eSpanish, CLang.Spanish).Translation);
            // No row exists for eEnglish, so the given text comes back as a new translation.
            CTranslation made = CTranslator.Translate(mMgr, CLang.ELang.eEnglish, CLang.Spanish, "English");
            Assert.True(made.New);
            Assert.Equal("English", made.Translation);

            var table = new DataTable();
            table.Columns.Add("PK_Index", typeof(long));
            table.Columns.Add("Name", typeof(object));
            table.Rows.Add(3L, "Radio");
            table.Rows.Add(4L, "Badge");
            Add("Radio ES", CLang.Spanish, PrimaryKey.EOwner.eReport, 3, "Name");
            // Each listed column is replaced by the eReport translation whose OwnerKey is the
            // row's PK_Index; row 4 has none and keeps "Badge".
            CTranslator.TranslateTable(mMgr, table, new List<string> { "Name" }, PrimaryKey.EOwner.eReport, CLang.Spanish);
            Assert.Equal("Radio ES", table.Rows[0]["Name"].ToString());
            Assert.Equal("Badge", table.Rows[1]["Name"]);

            // No eStringLiteral row exists yet, so the fallback text comes back.
            Assert.Equal("Quit", CTranslator.TranslateInternal("s_Quit", "Quit"));
            Add("Salir", CLang.Spanish, PrimaryKey.EOwner.eStringLiteral, null, "s_Quit");
            // Saving Spanish as the user culture and setting up the default culture makes
            // TranslateInternal use the Spanish row just added.
            CLang.SaveUserCulture(mMgr, CLang.Spanish);
            CLang.SetupDefaultCulture(mMgr, null, "es-MX");
            Assert.Equal("Salir", CTranslator.TranslateInternal("s_Quit", "Quit"));
            // Given a ResourceManager, the text comes from that resource instead of the fallback
            // "x".
            Assert.Equal("Report Server Test.", CTranslator.TranslateInternal("s_RSConnTest", "x", ReportsLocalization.ResourceManager));
            Assert.Equal("Not here", CTranslator.TranslateInternal("s_None", "Not here"));
        }

        [Fact]
        public void Translations_AreLoadedUpdatedDeletedInsertedAndCloned()
        {
            var owner = new PrimaryKey(9, PrimaryKey.EOwner.eUnknown);
            // Two new translations for owner 9, Spanish and English; Save writes each.
            CTranslation.NewTranslation(CLang.Spanish, "Hola", PrimaryKey.EOwner.eReport, owner).Save(mMgr);
            CTranslation.NewTranslation(CLang.English, "Hello", PrimaryKey.EOwner.eReport, owner).Save(mMgr);

            List<CTranslation> loaded = CTranslator.LoadTranslations(mMgr, PrimaryKey.EOwner.eReport, owner);
            CTranslation spanish = CTranslation.FindTranslation(loaded, CLang.Spanish);
            Assert.Equal("Hola", spanish.Translation);
            List<CTranslation> copies = CTranslation.Clone(loaded);
            // Clone makes new objects rather than copying references.
            Assert.NotSame(loaded[0], copies[0]);

            // Save updates a changed translation and removes one marked Deleted, so reloading
            // leaves only "Buenos dias".
            spanish.Translation = "Buenos dias";
            spanish.Save(mMgr);
            CTranslation english = CTranslation.FindTranslation(loaded, CLang.English);
            english.Deleted = true;
            english.Save(mMgr);

            loaded = CTranslator.LoadTranslations(mMgr, PrimaryKey.EOwner.eReport, owner);
            Assert.Equal(new[] { "Buenos dias" }, loaded.Select(x => x.Translation));
            // A tag with no rows gives null, not an empty list.
            Assert.Null(CTranslator.LoadTranslations(mMgr, PrimaryKey.EOwner.eReport, "no tag"));
            // Null as the third constructor argument throws a plain Exception.
            Assert.Throws<Exception>(() => new CTranslation(CLang.English, "x", null));
        }

        [Fact]
        public void ReportProxy_UsesTheTranslatedReportName_AndTheUsersOrDivisionsHeader()
        {
            Add("Reports.EthnicDiversity", CLang.Spanish, PrimaryKey.EOwner.eReport, null, "Reports.EQ_Checkout");
            // The Spanish translation of the report name replaces it, with "HQReports." put in
            // front.
            Assert.Equal("HQReports.Reports.EthnicDiversity", new ReportProxy("Reports.EQ_Checkout", mMgr, true, CLang.Spanish).mReportName);

            // Three header rows: general, division 5 and user 42, each with its own logo bytes and
            // size.
            Db.Exec("INSERT reportheader SET CompanyName='General', Address='1 Main', Logo=@p0, LogoWidth=1, LogoHeight=1", new byte[] { 1 });
            Db.Exec("INSERT reportheader SET FK_Divisions=5, CompanyName='Division', Address='5 Main', Logo=@p0, LogoWidth=1.5, LogoHeight=0.5", new byte[] { 5 });
            Db.Exec("INSERT reportheader SET FK_Users=42, CompanyName='User', Address='42 Main', Logo=@p0, LogoWidth=2, LogoHeight=1", new byte[] { 42 });
            ConnMgr mgr = Db.ConnMgr(new PrimaryKey(42, PrimaryKey.EOwner.eUnknown), new PrimaryKey(5, PrimaryKey.EOwner.eUnknown));

            // With both user 42 and division 5 on the manager, the user's header wins.
            Assert.Equal("User", new ReportProxy("Reports.EQ_Checkout", mgr).GetReportHeaderInfo().CompanyName);
            // Asking for division 5 explicitly gives that division's header, logo width and logo
            // bytes.
            ReportProxy.CReportHeaderInfo division = new ReportProxy("Reports.EQ_Checkout", mgr, true, null, new PrimaryKey(5, PrimaryKey.EOwner.eUnknown)).GetReportHeaderInfo();
            Assert.Equal("Division", division.CompanyName);
            Assert.Equal(1.5f, division.Width);
            Assert.Equal(new byte[] { 5 }, division.Logo);

            var withHeader = new ProxyProbe("Reports.EQ_Checkout", null, null, true, mgr) { UseHeader = true };
            ReportDocument header = withHeader.Document.OpenSubreport("ReportHeader.rpt");
            Assert.Equal(2880, header.ReportDefinition.Sections["Section3"].ReportObjects["LogoObject"].Width);
            // The exported stream is read as text; it must hold the subreport name, then company,
            // logo value and address split by tabs.
            Assert.Contains("ReportHeader.rpt\nUser\tSystem.Byte[]\t42 Main\n", new System.IO.StreamReader(withHeader.ExportToStream(ReportProxy.EFormat.ePDF)).ReadToEnd());

            // A company with no logo still gets its header.
            Db.Exec("INSERT reportheader SET FK_Users=43, CompanyName='No logo', Address='43 Main'");
            var noLogo = new ProxyProbe("Reports.EQ_Checkout", null, null, true, Db.ConnMgr(new PrimaryKey(43, PrimaryKey.EOwner.eUnknown))) { UseHeader = true };
            // With no logo the logo field is empty, between two tabs.
            Assert.Contains("ReportHeader.rpt\nNo logo\t\t43 Main\n", new System.IO.StreamReader(noLogo.ExportToStream(ReportProxy.EFormat.ePDF)).ReadToEnd());
        }
    }

    public class LanguageTests : IDisposable
    {
        public LanguageTests() { Db.Reset(); }

        public void Dispose()
        {
            // sDefLangDB is private and static, so reflection puts it back to English.
            typeof(CLang).GetField("sDefLangDB", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, CLang.English);
            CLang.Default = CLang.English;
            CTranslator.sInternalTranslator = null;
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
            // Reset again because these tests insert languages and settings.
            Db.Reset();
        }

        [Fact]
        public void Languages_ComeFromTheDatabase_OrAreEnglishAndSpanish()
        {
            // Before any language rows are inserted, the list is English then Spanish.
            Assert.Equal(new[] { CLang.English, CLang.Spanish }, CLang.GetLanguages(Db.ConnMgr()));
            Db.Reset();
            Db.Exec("INSERT translations_lang (LangCode, Code, Name) VALUES (0, 'en', 'English'), (1, 'es', 'Spanish'), (2, 'fr', 'French'), (3, 'de', 'German')");
            Db.Exec("UPDATE translations_lang SET Deprecated=1 WHERE Code='de'");

            List<LangItem> items = LangItem.GetLanguages(Db.ConnMgr());
            // Deprecated German is left out of the list.
            Assert.Equal(new[] { "English", "Spanish", "French" }, items.Select(x => x.Text));
            // The Spanish item reuses the CLang.Spanish instance itself.
            Assert.Same(CLang.Spanish, items[1].Lang);
            Assert.Equal(2L, items[2].Key.Index);
            // "fr-CA" finds French by its two-letter code.
            Assert.Equal("French", CLang.GetLanguage(null, "fr-CA").Name);
            // For deprecated German, false gives null, while the default call gives a CLang whose
            // Lang is eUnknown.
            Assert.Null(CLang.GetLanguage(null, "de", false));
            Assert.Equal(CLang.ELang.eUnknown, CLang.GetLanguage(null, "de-AT").Lang);
        }

        [Fact]
        public void DefaultCulture_ComesFromTheDatabaseThenTheSavedUserCulture()
        {
            // CULTURE_DATABASE sets the database default to Spanish, while the saved user culture,
            // English, still decides Default and the UI culture.
            Db.Exec("INSERT hq SET Setting='CULTURE_DATABASE', Value='es'");
            ConnMgr mgr = Db.ConnMgr();
            CLang.SaveUserCulture(mgr, CLang.English);
            CLang.SetupDefaultCulture(mgr, null, "es-MX");
            Assert.Same(CLang.Spanish, CLang.DefaultDB);
            Assert.Same(CLang.English, CLang.Default);
            Assert.Equal("en", Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);

            // Saving null stores the database default, "es", as USER_CULTURE.
            CLang.SaveUserCulture(mgr, null);
            Assert.Equal("es", mgr.ReadLocalSetting("USER_CULTURE"));
            Assert.Same(CLang.Spanish, CLang.GetSavedUserCulture(mgr));
            CLang.SaveUserCulture(mgr, CLang.English);

            // The user list's login refused: no languages can be loaded, and the saved culture still applies.
            Db.Reset();
            // Default has to stay English, the culture saved just above.
            CLang.SetupDefaultCulture(new ConnMgr(Connection.EConnProtocol.eMySQL, new Server("local", Db.Host, 3306), "hq", "hq", "hq", "hq", "wrong", "hq"), null);
            Assert.Same(CLang.English, CLang.Default);
        }
    }

    /// <summary>
    /// Covers the country code list, its default entry and the combo, label and number wiring.
    /// </summary>
    public class CountryCodeTests
    {
        public CountryCodeTests()
        {
            RunningServer.Start();
            Db.Reset();
            // Clears the static cache so each test reads phone_codes again.
            ClearCache();
        }

        private static void ClearCache()
        {
            // sCountryCodes is private and static, so reflection sets it to null.
            typeof(CountryCode).GetField("sCountryCodes", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void CountryCodes_MarkTheUsersDefault_AndWireTheComboLabelAndNumber()
        {
            Db.Exec("INSERT phone_codes SET Country='United States', Abbrev='US', CountryCode='1'");
            long mexico = (long)Db.Exec("INSERT phone_codes SET Country='Mexico', Abbrev='MX', CountryCode='52'");
            long user = (long)Db.Exec("INSERT users SET FK_CountryCode=@p0", mexico);
            ConnMgr mgr = Db.ConnMgr(new PrimaryKey(user, PrimaryKey.EOwner.eUnknown));

            // No user key, or a user with no preferred code: the first country by name is the default.
            long none = (long)Db.Exec("INSERT users SET FK_CountryCode=NULL");
            foreach (ConnMgr plain in new[] { Db.ConnMgr(), Db.ConnMgr(new PrimaryKey(none, PrimaryKey.EOwner.eUnknown)) })
            {
                // Mexico sorts before United States by name, so it is the only default here.
                Assert.Equal(new[] { "Mexico" }, CountryCode.CountryCodes(plain, false).Where(x => x.Default).Select(x => x.Text));
                ClearCache();
            }

            // With true, Text is the abbreviation; MX is default because the user's FK_CountryCode
            // points at Mexico.
            List<CountryCode> codes = CountryCode.CountryCodes(mgr, true);
            Assert.Equal(new[] { "MX", "US" }, codes.Select(x => x.Text));
            Assert.True(codes[0].Default);
            var byKey = new CountryCode(mgr, codes[1].Key);
            // Built from a key alone, both Country and Text are the country name; with true, Text
            // is the abbreviation.
            Assert.Equal(new[] { "United States", "United States" }, new[] { byKey.Country, byKey.Text });
            Assert.Equal("US", new CountryCode(mgr, codes[1].Key, true).Text);

            var combo = new ComboBox();
            var label = new Label();
            var number = new TextBox();
            number.Text = "55 1234 5678";
            // Wiring the controls returns the user's default code, shows "+52" and strips the
            // spaces from the number.
            Assert.Equal(mexico, CountryCode.CountryCodes(mgr, false, combo, label, number).Key.Index);
            Assert.Equal("+52", label.Text);
            Assert.Equal("5512345678", number.Text);

            // Choosing index 1, United States, changes the label to "+1"; Format then lays out the
            // ten digits as "(555) 123-4567".
            combo.SelectedIndex = 1;
            number.Text = "5551234567";
            Assert.Equal("+1", label.Text);
            Assert.True(PhoneNumFilter.Format(number, number.Text));
            Assert.Equal("(555) 123-4567", number.Text);

            // A number starting with "+" carries its own code: the combo is disabled and the label
            // cleared; without it the combo comes back on Mexico.
            number.Text = "+44 20 7946 0000";
            Assert.False(combo.Enabled);
            Assert.Equal("", label.Text);
            number.Text = "5551234567";
            Assert.True(combo.Enabled);
            Assert.Equal("Mexico", combo.Text);
        }
    }

    public class PrinterByKeyTests
    {
        public PrinterByKeyTests() { Db.Reset(); }

        [Fact]
        public void Printer_IsSavedAndLoadedByKey()
        {
            Printer printer = Printer.CreatePrinter(new PrinterSettings { PrinterName = "PDF" });
            // SavePrinter is non-public, so reflection finds the instance overload taking a
            // ConnMgr and a string.
            MethodInfo save = typeof(Printer).GetMethod("SavePrinter", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(ConnMgr), typeof(string) }, null);
            // Must report success and leave the new key on printer.Key, which the load below and
            // the direct SELECT both use.
            Assert.True((bool)save.Invoke(printer, new object[] { Db.ConnMgr(), "labels" }));
            Printer loaded = Printer.LoadPrinter(Db.ConnMgr(), printer.Key);
            Assert.Equal("PDF", loaded.Name);
            Assert.Equal("PDF", Db.Exec("SELECT PrinterName FROM printers WHERE PK_Index=@p0", printer.Key.Index));
        }
    }
}
