using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using MySqlConnector;
using Newtonsoft.Json.Linq;
using VELRINIX;
using VELRINIX.DevSupport;
using VELRINIX.Reports;
using CrystalDecisions.CrystalReports.Engine;
using System.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The Report Server as the program starts it (Program.Main on its own UI thread), on a port set
    /// as the local setting SERVER_PORT. Started again, on the next port, once it has stopped.
    /// A closed client keeps its slot until the server's four-minute timeout, so the server is
    /// restarted before a sixth client would be refused. Program.Main sets how text is drawn before
    /// any window is made, so a test that makes controls starts it first.
    /// </summary>
    public static class RunningServer
    {
        private static int sNextPort = 51300;
        private static int sClients;
        public static int Port { get; private set; }

        /// <summary>Sets SERVER_PORT, or removes it for null.</summary>
        public static void SetPortSetting(int? inPort)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Ixvarel Protective Services\HQ\Report Server"))
                if (inPort == null)
                    key.DeleteValue("SERVER_PORT", false);
                else
                    key.SetValue("SERVER_PORT", inPort.ToString());
        }

        public static Form Form { get { return ReportServer.ReportServer.sMainForm; } }

        public static void Start(bool inWithoutPortSetting = false)
        {
            if (ReportServer.ReportServer.sServer != null && Form != null && !Form.IsDisposed)
                return;
            sClients = 0;
            Port = inWithoutPortSetting ? 51210 : sNextPort++;
            SetPortSetting(inWithoutPortSetting ? (int?)null : Port);
            // The setting's fallback is the port field's value, which a new process starts at 51210.
            ReportServer.ReportServer.kReportServerPort = 51210;
            MethodInfo main = typeof(ReportServer.Form1).Assembly.GetType("ReportServer.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            var thread = new Thread(() => main.Invoke(null, null)) { IsBackground = true, Name = "UI" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Until(() => Form != null && Form.IsHandleCreated && LogLines().Contains("Listening on port " + Port), "the server never listened on " + Port);
        }

        /// <summary>Closes the main window, which stops the listener, then starts the program again.</summary>
        public static void Restart(bool inWithoutPortSetting = false)
        {
            Start();
            var server = ReportServer.ReportServer.sServer;
            OnUI(() => { Form.Close(); return 0; });
            Until(() => ReportServer.ReportServer.sServer != server, "closing the window left the server running");
            Assert.False(Listening(Port));
            Start(inWithoutPortSetting);
        }

        /// <summary>A slot for a new client, restarting the server when its five are taken.</summary>
        public static void TakeClientSlot()
        {
            Start();
            if (++sClients > 5)
            {
                Restart();
                sClients = 1;
            }
        }

        public static bool Listening(int inPort)
        {
            try { using (new TcpClient("127.0.0.1", inPort)) return true; }
            catch (SocketException) { return false; }
        }

        public static T OnUI<T>(Func<T> inCall)
        {
            return (T)Form.Invoke(inCall);
        }

        public static ListView LogList { get { return OnUI(() => Form.Controls.OfType<ListView>().Single()); } }

        public static string[] LogLines()
        {
            return OnUI(() => Form.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(x => x.SubItems[4].Text).ToArray());
        }

        public static void Until(Func<bool> inCondition, string inWhat, int inSeconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(inSeconds);
            while (!inCondition())
            {
                Assert.True(DateTime.Now < end, inWhat);
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>A ReportProxy that shows the report document it creates.</summary>
    public class ProxyProbe : ReportProxy
    {
        public ProxyProbe() { }
        public ProxyProbe(string inName, DataTable inDT, PrimaryKey inDivision = null, bool inCanRename = true, ConnMgr inConnMgr = null)
            : base(inName, inDT, inConnMgr, inCanRename, null, inDivision) { }
        public ReportDocument Document { get { CreateReport(); return mReportDoc; } }
    }

    /// <summary>Keeps the lines it is given.</summary>
    public class ListLogger : VELRINIX.App.Logger
    {
        public List<string> Lines { get; } = new List<string>();

        protected override void DoLog(DateTime inTimestamp, string inThread, ELogLevel inLevel, string inMessage, object inContext)
        {
            lock (Lines)
                Lines.Add(inMessage);
        }
    }

    /// <summary>A client program's end of a connection to the Report Server.</summary>
    public sealed class Client : IDisposable
    {
        public TcpClient Tcp { get; }
        public TCPWriter Writer { get; }
        public TCPReader Reader { get; }

        public Client()
        {
            RunningServer.TakeClientSlot();
            Tcp = new TcpClient("127.0.0.1", RunningServer.Port);
            Writer = new TCPWriter(Tcp.GetStream());
            Reader = new TCPReader(Tcp.GetStream(), Tcp);
        }

        public Command Send(Command inCommand)
        {
            inCommand.Send(Writer);
            return Reader.ReadObject() as Command;
        }

        /// <summary>Sends a command as its JSON, with some of its fields set as a client sets them.</summary>
        public Command Send(Command inCommand, Action<JObject> inEdit)
        {
            JObject json = JObject.FromObject(inCommand, JsonConverters.CreateSerializer());
            inEdit(json);
            Writer.Write(inCommand.GetType().FullName);
            Writer.Write(json);
            return Reader.ReadObject() as Command;
        }

        public void Dispose() { Tcp.Close(); }
    }

    /// <summary>
    /// Listens as mail.company.example (pointed at 127.0.0.1 by setup.sh) and keeps each message
    /// it is sent.
    /// </summary>
    public sealed class MailHost : IDisposable
    {
        private readonly TcpListener mListener = new TcpListener(IPAddress.Loopback, 25);
        public List<string> Messages { get; } = new List<string>();

        public MailHost()
        {
            mListener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                    using (TcpClient client = mListener.AcceptTcpClient())
                    using (var reader = new StreamReader(client.GetStream()))
                    using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        writer.WriteLine("220 mail.company.example");
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            string verb = line.Split(' ')[0].ToUpperInvariant();
                            if (verb == "DATA")
                            {
                                writer.WriteLine("354 go on");
                                var data = new StringBuilder();
                                while ((line = reader.ReadLine()) != ".")
                                    data.AppendLine(line);
                                lock (Messages)
                                    Messages.Add(data.ToString());
                                writer.WriteLine("250 queued");
                            }
                            else if (verb == "QUIT")
                            {
                                writer.WriteLine("221 bye");
                                break;
                            }
                            else
                                writer.WriteLine("250 ok");
                        }
                    }
            }
            catch (Exception) { }
        }

        public string WaitForMessage()
        {
            RunningServer.Until(() => { lock (Messages) return Messages.Count > 0; }, "no mail arrived");
            lock (Messages)
                return Messages[0];
        }

        public void Dispose() { mListener.Stop(); }
    }

    /// <summary>
    /// The hq database that setup.sh loads on 127.0.0.1, emptied before each test that uses it.
    /// </summary>
    public static class Db
    {
        public const string Host = "127.0.0.1";

        public static ConnMgr ConnMgr(PrimaryKey inUserKey = null, PrimaryKey inDivision = null)
        {
            return new ConnMgr(Connection.EConnProtocol.eMySQL, new Server("local", Host, 3306), "hq", "hq", "hq", "hq", "hq", "hq", inUserKey, inDivision);
        }

        public static void Reset()
        {
            Exec("DELETE FROM hq; DELETE FROM translations; DELETE FROM translations_lang; DELETE FROM hqservers; DELETE FROM hqserveraccess;" +
                 "DELETE FROM Permissions; DELETE FROM phone_codes; DELETE FROM users; DELETE FROM printers; DELETE FROM reportheader;");
            typeof(CLang).GetField("sLanguages", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>Runs SQL as the test's own client, with @p0, @p1 ... taking the values.</summary>
        public static object Exec(string inSQL, params object[] inValues)
        {
            using (var conn = new MySqlConnection($"Server={Host};User ID=hq;Password=hq;Database=hq"))
            using (var cmd = new MySqlCommand(inSQL, conn))
            {
                conn.Open();
                for (int i = 0; i < inValues.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, inValues[i]);
                object result = cmd.ExecuteScalar();
                return cmd.LastInsertedId > 0 ? cmd.LastInsertedId : result;
            }
        }
    }
}
