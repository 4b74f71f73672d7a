/*
 * Runs a TCP server on a background thread that accepts clients on a configurable port and gives
 * each client its own worker thread. Create keeps a single instance in sServer, and the
 * constructor reads the port setting and starts the listener thread. Each worker reads Command
 * objects from its stream and passes them to the static Command.Process. If that declines, the
 * command runs its own Process with the connection's reader and writer, and then CommandReceived
 * is raised. A client list, locked on itself, limits connections per address and lets the listener
 * close every client once Stop ends its loop.
 */
using VELRINIX;
using VELRINIX.App;
using VELRINIX.Reports;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;

namespace ReportServer
{
    public class ReportServer
    {
        static public ReportServer sServer;
        static public Form1 sMainForm;

        /// <summary>
        /// Default port, which the constructor overwrites with the local setting, so later reads
        /// see the configured value.
        /// </summary>
        public static int kReportServerPort = 51210;

        #region Report Server
        public static ReportServer Create(Form1 inMainForm)
        {
            // An existing instance is returned as is, and the new form is neither stored nor
            // subscribed.
            if (sServer != null)
                return sServer;

            sMainForm = inMainForm;
            var server = new ReportServer();
            if (inMainForm != null)
                server.CommandReceived += inMainForm.CommandReceived;
            return server;
        }

        Thread mThread;
        TcpListener mServer;

        private VELRINIX.App.Logger Logger { get { return VELRINIX.App.Logger.gLogger; } } 
        private ReportServer() 
        {
            // Falls back to the current value when the setting is absent. A non-numeric setting
            // makes int.Parse throw before sServer is set or the thread starts.
            kReportServerPort = int.Parse(VELRINIX.ConnMgr.ReadLocalSetting_("SERVER_PORT", "Report Server", kReportServerPort.ToString()));
            sServer = this;
            mThread = new Thread(Run);
            mThread.Name = "Report Server";
            mThread.Start();
        }

        public delegate void CommandReceivedDelegate(Command inCommand);
        public event CommandReceivedDelegate CommandReceived;

        /// <summary>
        /// Only raises a flag. The listener notices it within about a second and then shuts itself
        /// and its clients down.
        /// </summary>
        public void Stop()
        {
            mStop = true;
        }

        class ClientData
        {
            public TcpClient Client { get; set; }
            public VALMEMEXThread Thread { get; set; }
        }

        List<ClientData> mClients;
        bool mStop;

        private bool AllowNewConnection(TcpClient client)
        {
            // Counts existing connected clients from the new client's address; with five already
            // present the next is refused, so each address keeps at most five connections.
            lock (mClients)
            {
                int count = 0;

                foreach (var pair in mClients)
                {
                    var socket = pair.Client;
                    if (socket.Connected &&
                    socket.Client.RemoteEndPoint.AddressFamily == client.Client.RemoteEndPoint.AddressFamily)
                    {
                        // Both branches compare the IP address, and endpoints of any other family
                        // never add to the count.
                        switch (client.Client.RemoteEndPoint.AddressFamily)
                        {
                            case AddressFamily.InterNetwork:
                                if (((IPEndPoint)socket.Client.RemoteEndPoint).Address.Equals(((IPEndPoint)client.Client.RemoteEndPoint).Address))
                                    count++;
                                break;

                            case AddressFamily.InterNetworkV6:
                                if (((IPEndPoint)socket.Client.RemoteEndPoint).Address.Equals(((IPEndPoint)client.Client.RemoteEndPoint).Address))
                                    count++;
                                break;
                        }

                        if (count >= 5)
                        {
                            Logger.Log(string.Format("Too many connections from {0}", client.Client.RemoteEndPoint));
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        private void Run()
        {
            Logger.Debug("Thread started");

            try
            {
                // The list is created here on the listener thread, and until then StopClients sees
                // null and returns.
                if (mClients == null)
                    mClients = new List<ClientData>();

                var endPoint = new IPEndPoint(IPAddress.Any, kReportServerPort);
                mServer = new TcpListener(endPoint);
                mServer.Start();

                Logger.Log(string.Format("Listening on port {0}", endPoint.Port));

                while (!mStop)
                {
                    // Polls instead of blocking in AcceptTcpClient so the stop flag gets checked.
                    // When no other thread is ready, it sleeps one second, which bounds both
                    // accept and stop delay.
                    if (!mServer.Pending())
                    {
                        if (!Thread.Yield())
                            Thread.Sleep(1000);
                    }
                    else
                    {
                        try
                        {
                            Logger.Log("Connection pending");

                            var client = mServer.AcceptTcpClient();
                            // Synchronous reads on this socket time out after 60,000 ms, one
                            // minute.
                            client.ReceiveTimeout = 1 * 60 * 1000;

                            if (!AllowNewConnection(client))
                            {
                                client.Close();
                                client = null;
                                continue;
                            }

                            Logger.Log(string.Format("Connected to {0}", client.Client.RemoteEndPoint));

                            VALMEMEXThread thread = new VALMEMEXThread(StartProcess, string.Format("{0} Thread", client.Client.RemoteEndPoint), null);
                            ClientData clientData = new ClientData() { Client = client, Thread = thread };
                            // Added before the thread starts so the worker's final Remove finds
                            // its entry.
                            lock (mClients)
                            {
                                mClients.Add(clientData);
                            }

                            thread.Start(clientData);
                        }
                        catch (Exception e)
                        {
                            // A failed accept or thread start is logged and the loop keeps
                            // listening.
                            Logger.Error(e, "Error processing connection");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when setup fails, for example if the port is already in use; the cleanup
                // below still runs.
                Logger.Error(e, "Error starting server");
            }

            Logger.Log("Stopping server");

            // Null when the listener was never constructed.
            mServer?.Stop();
            StopClients();
            mThread = null;

            // Clears the singleton only if no newer instance replaced it, so Create can build a
            // fresh server afterwards.
            if (sServer == this)
                sServer = null;
        }

        private void StopClients()
        {
            if (mClients == null)
                return;
            // Workers removing themselves wait on this lock, so the list is not changed while it
            // is enumerated.
            lock (mClients)
            {
                foreach (var pair in mClients)
                {
                    pair.Client.Close();
                    // Closing the socket and setting Cancel both end the worker's loop condition
                    // at its next check.
                    pair.Thread.Cancel = true;
                }
            }
        }

        private void StartProcess(object data)
        {
            Process(data as ClientData);
        }

        private void Process(ClientData data)
        {
            var client = data.Client;
            var thread = data.Thread;
            var ns = client.GetStream();
            var readStream = new TCPReader(ns, data.Client);
            var writeStream = new TCPWriter(ns);

            // Connection start counts as activity for the idle timeout.
            DateTime last = DateTime.Now;

            while (!thread.Cancel && client.Connected)
            {
                try
                {
                    var command = readStream.ReadObject() as Command;
                    // Null means no Command was read. After 240 seconds without a command the
                    // connection is dropped; otherwise the worker yields and polls again.
                    if (command == null)
                    {
                        if ((DateTime.Now - last).TotalSeconds > 4 * 60)
                        {
                            Logger.Log(string.Format("Connection timeout: {0}", data.Client.Client.RemoteEndPoint));
                            break;
                        }

                        Thread.Yield();
                        continue;
                    }

                    Logger.Log(string.Format("Command: {0}", command.GetType()));

                    // The static handler gets the first chance, and only when it returns false
                    // does the command process itself.
                    if (!Command.Process(command))
                        command.Process(writeStream, readStream);

                    // Raised on this worker thread for each command, after processing.
                    CommandReceived?.Invoke(command);

                    last = DateTime.Now;
                }
                catch (Exception e)
                {
                    // Errors are logged and the loop retries while the client stays connected.
                    Logger.Error(e, string.Format("Error processing client: {0}", data.Client.Client.RemoteEndPoint));
                }
            }

            // StopClients may already have closed the socket, making the endpoint unreadable, so
            // this log line is guarded.
            try { Logger.Log(string.Format("Connection closed: {0}", data.Client.Client.RemoteEndPoint)); } catch (Exception e) { Logger.Debug(e, "Error closing connection"); }

            ns.Close();
            client.Close();
            lock (mClients)
            {
                // Removes the entry so it no longer counts toward the per-address limit or gets
                // closed again by StopClients.
                mClients.Remove(data);
            }
        }

        #endregion Report Server
    }
}
