/*
 * Starts, restarts and talks to the report server through its TCP client and checks the server's
 * behaviour: the listening port, ping and grammar replies, and refusal of a sixth connection from
 * one address. It also checks reader framing and the log window's limit and error mails. Loopback
 * gives a test both ends of a private connection, so the command classes can be used with no
 * server in between. Encode uses Loopback to capture the exact bytes one command puts on the wire.
 * Several tests restart the shared server or read its log lines, so they rely on its state at the
 * time they run.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using VELRINIX.App;
using VELRINIX.DevSupport;
using VELRINIX.Reports;
using Xunit;

namespace Tests
{
    public class ServerTests
    {
        private static string Id(Command inCommand)
        {
            // Replies are separate objects, so commands are matched by the mCommandID field in
            // their serialized JSON.
            return (string)JObject.FromObject(inCommand, JsonConverters.CreateSerializer())["mCommandID"];
        }

        [Fact]
        public void Start_ListensOnTheSetPortOr51210_AndClosingTheWindowStopsIt()
        {
            RunningServer.Restart();
            Assert.Equal(RunningServer.Port, ReportServer.ReportServer.kReportServerPort);
            using (new Client())
                RunningServer.Until(() => RunningServer.LogLines().Any(x => x.StartsWith("Connected to 127.0.0.1")), "no connection logged");
            Assert.Contains("Listening on port " + RunningServer.Port, RunningServer.LogLines());

            RunningServer.Restart(true);
            // After Restart(true) the port constant is expected to read 51210. The final Restart
            // ends the test the same way it began.
            Assert.Equal(51210, ReportServer.ReportServer.kReportServerPort);
            RunningServer.Restart();
        }

        [Fact]
        public void Ping_ComesBackWithTheSameId_AndTheWindowShowsIt()
        {
            using (var client = new Client())
            {
                var ping = new PingCommand();
                Command reply = client.Send(ping);
                Assert.IsType<PingCommand>(reply);
                Assert.Equal(Id(ping), Id(reply));
                // The window updates on its own thread, so the status text is polled until it
                // shows the command.
                RunningServer.Until(() => RunningServer.OnUI(() => RunningServer.Form.Controls.OfType<StatusStrip>().Single().Items[0].Text) == "Last command: PingCommand",
                    "the window does not show the command");
            }
        }

        [Fact]
        public void Grammar_ComesBackChecked_AndEmptyTextStaysEmpty()
        {
            using (var client = new Client())
            {
                var reply = (GrammarCommand)client.Send(new GrammarCommand("Their going home."), json => { });
                Assert.True(reply.Checked);
                Assert.Equal("Their going home.", reply.Text);
                reply = (GrammarCommand)client.Send(new GrammarCommand(""), json => { });
                Assert.Equal("", reply.Text);
            }
        }

        /// <summary>
        /// A client awaiting a response, against a peer that runs the command as the server does.
        /// Client and server share Command's pending list within one process, so the running server
        /// would take the request for its own response.
        /// </summary>
        [Fact]
        public void Client_SendAwaitingResponse_MatchesItById_AndRaisesResponseReceived()
        {
            Loopback((tcp, peer) =>
            {
                var grammar = new GrammarCommand("A sentence.");
                Command raised = null;
                grammar.ResponseReceived += x => raised = x;
                // The command is written on one end and read back on the other, so the only party
                // waiting for a response is this test.
                grammar.Send(new VELRINIX.TCPWriter(tcp.GetStream()));

                var received = (Command)new VELRINIX.TCPReader(peer.GetStream(), peer).ReadObject();
                // Process runs the command on the peer and writes the reply back through the
                // peer's writer.
                received.Process(new VELRINIX.TCPWriter(peer.GetStream()), null);
                var reply = (Command)new VELRINIX.TCPReader(tcp.GetStream(), tcp).ReadObject();

                Assert.NotSame(grammar, reply);
                // The first Process call finds the pending command by its id, raises
                // ResponseReceived with the original command and stores the reply. The second call
                // returns false because nothing is pending any more.
                Assert.True(Command.Process(reply));
                Assert.Same(grammar, raised);
                Assert.True(grammar.HasResponse);
                Assert.Same(reply, grammar.Response);
                Assert.False(Command.Process(reply));
            });
        }

        [Fact]
        public void SixthConnectionFromOneAddress_IsRefused()
        {
            RunningServer.Restart();
            var clients = Enumerable.Range(0, 5).Select(x => new Client()).ToList();
            try
            {
                // All five connections must be logged before the sixth is opened, otherwise it
                // might not be the one counted as sixth.
                RunningServer.Until(() => RunningServer.LogLines().Count(x => x.StartsWith("Connected to")) == 5, "five connections were not taken");
                using (var sixth = new TcpClient("127.0.0.1", RunningServer.Port))
                {
                    sixth.ReceiveTimeout = 10000;
                    // A read of 0 bytes means the server closed the connection. The ten-second
                    // timeout makes a hang fail the test instead of blocking it.
                    Assert.Equal(0, sixth.GetStream().Read(new byte[1], 0, 1));
                }
                Assert.Contains(RunningServer.LogLines(), x => x.StartsWith("Too many connections from 127.0.0.1"));
                // The refusal leaves the connections already accepted working.
                Assert.IsType<PingCommand>(clients[4].Send(new PingCommand()));
            }
            finally
            {
                clients.ForEach(x => x.Dispose());
            }
        }

        [Fact]
        public void Reader_TakesACommandSplitOverReads_AndSeveralCommandsInOneRead()
        {
            using (var client = new Client())
            {
                var first = new PingCommand();
                var second = new PingCommand();
                byte[] bytes = Encode(first).Concat(Encode(second)).ToArray();
                NetworkStream ns = client.Tcp.GetStream();

                // Ten bytes cut into the first command, and the pause lets them arrive on their
                // own. The second write then carries the rest of the first command and all of the
                // second.
                ns.Write(bytes, 0, 10);
                Thread.Sleep(500);
                ns.Write(bytes, 10, bytes.Length - 10);

                Assert.Equal(Id(first), Id((Command)client.Reader.ReadObject()));
                Assert.Equal(Id(second), Id((Command)client.Reader.ReadObject()));
            }
        }

        [Fact]
        public void Reader_TakesLinesEmptyLinesAndStreams_AndALineThatOutgrowsItsBuffer()
        {
            Loopback((tcp, peer) =>
            {
                var writer = new VELRINIX.TCPWriter(tcp.GetStream());
                var reader = new VELRINIX.TCPReader(peer.GetStream(), peer);
                writer.WriteLine("first");
                writer.WriteLine("");
                writer.WriteLine("third");
                writer.Write(new byte[] { 1, 2, 3 });
                Assert.Equal("first", reader.ReadLine());
                Assert.Equal("", reader.ReadLine());
                Assert.Equal("third", reader.ReadLine());
                var bytes = new byte[3];
                Assert.Equal(3, reader.ReadStream().Read(bytes, 0, 3));
                Assert.Equal(new byte[] { 1, 2, 3 }, bytes);

                // The rest of a long line arrives once the buffer is nearly full.
                string longLine = new string('x', 600);
                // "\r" alone ends the short line, and the following 590 characters are sent
                // without a terminator.
                byte[] partial = Encoding.UTF8.GetBytes("short\r" + longLine.Substring(0, 590));
                tcp.GetStream().Write(partial, 0, partial.Length);
                Thread.Sleep(300);
                // ReadLine must return the complete short line while the long line is still
                // unfinished in the buffer.
                Assert.Equal("short", reader.ReadLine());
                // The last 10 characters complete the line, which must come back as all 600
                // characters.
                writer.WriteLine(longLine.Substring(590));
                Thread.Sleep(300);
                Assert.Equal(longLine, reader.ReadLine());
            });
        }

        private static byte[] Encode(Command inCommand)
        {
            var ms = new MemoryStream();
            Loopback((tcp, peer) =>
            {
                inCommand.Send(new VELRINIX.TCPWriter(tcp.GetStream()));
                // Shutting down the send side ends the peer's stream, so CopyTo returns with
                // exactly the bytes of one command.
                tcp.Client.Shutdown(SocketShutdown.Send);
                peer.GetStream().CopyTo(ms);
            });
            return ms.ToArray();
        }

        /// <summary>Runs the test with both ends of a loopback connection.</summary>
        private static void Loopback(Action<TcpClient, TcpClient> inTest)
        {
            // Port 0 lets the system choose a free port, which is then read back from
            // LocalEndpoint.
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (var tcp = new TcpClient("127.0.0.1", ((System.Net.IPEndPoint)listener.LocalEndpoint).Port))
                using (TcpClient peer = listener.AcceptTcpClient())
                    inTest(tcp, peer);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void LogWindow_ShowsNewestFirst_KeepsAtMost500_AndMailsTheFirstTenErrors()
        {
            RunningServer.Restart();
            for (int i = 0; i < 505; i++)
                Logger.gLogger.Log("line " + i);
            string[] lines = RunningServer.LogLines();
            Assert.Equal(500, lines.Length);
            Assert.Equal("line 504", lines[0]);

            using (var mail = new MailHost())
            {
                // Eleven errors are logged, but only the first ten are expected to be mailed.
                for (int i = 0; i < 11; i++)
                    Logger.gLogger.Error("failure " + i);
                RunningServer.Until(() => { lock (mail.Messages) return mail.Messages.Count == 10; }, "ten mails did not arrive");
                // The extra second leaves time for an eleventh mail to arrive if one were sent, so
                // the count of exactly 10 means something.
                Thread.Sleep(1000);
                Assert.Equal(10, mail.Messages.Count);
                Assert.Contains("Subject: Automatic Report Server Log", mail.Messages[0]);
                Assert.Contains("failure 0", mail.Messages[0]);
            }
        }
    }
}
