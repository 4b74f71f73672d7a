/*
 * Defines the JSON-serialized commands exchanged over the TCP link and the matching of replies to
 * requests. Each Command takes a unique ID from a shared counter at construction; Send writes it
 * through TCPWriter and, when it expects an answer, first records it in a static pending list. The
 * receiving side calls the instance Process, which does the work and usually sends the same object
 * back under the same ID. When that reply arrives, the static Process finds the pending command
 * with that ID, removes it and hands it the reply, setting Response and HasResponse and raising
 * ResponseReceived.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using CrystalDecisions.Shared;
using System.Windows.Forms;
using VELRINIX;
using VELRINIX.App;
using System.Data;
using Microsoft.Win32;

namespace VELRINIX.Reports
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class Command
    {
        /// <summary>
        /// The only base member marked for serialization, so the ID travels alongside each
        /// subclass's own JsonProperty members.
        /// </summary>
        [JsonProperty]
        protected string mCommandID;
        /// <summary>
        /// Starts at 1000 and rises by one per command created in this process; IDs are compared as
        /// strings.
        /// </summary>
        private static int sCommandID = 1000;
        private static List<Command> sPendingResponse = new List<Command>();

        public delegate void ResponseReceivedDelegate(Command inCommand);
        public ResponseReceivedDelegate ResponseReceived;
        protected Logger Logger { get { return Logger.gLogger; } }

        public object Tag
        {
            get;
            set;
        }

        /// <summary>
        /// The counter is read and incremented under the pending-list lock, so commands built on
        /// different threads get distinct IDs.
        /// </summary>
        protected Command()
        {
            lock (sPendingResponse)
            {
                mCommandID = sCommandID.ToString();
                ++sCommandID;
            }
        }


        /// <summary>
        /// Registers the command before writing it, so a reply that arrives quickly still finds it;
        /// a command already pending is not added twice.
        /// </summary>
        public virtual void Send(TCPWriter inWriter)
        {
            if (AwaitResponse)
            {
                lock(sPendingResponse)
                {
                    if (!sPendingResponse.Contains(this))
                        sPendingResponse.Add(this);
                }
            }

            inWriter.Write(this);
        }

        public virtual bool Process(TCPWriter inWriter, TCPReader inReader)
        {
            return true;
        }

        /// <summary>
        /// Returns true when the received command answers a pending one. Removal is followed by an
        /// immediate return, so the foreach never continues over the modified list; the response
        /// handler runs while the lock is held.
        /// </summary>
        public static bool Process(Command inReceivedCommand)
        {
            lock (sPendingResponse)
            {
                foreach (Command command in sPendingResponse)
                {
                    if (command.mCommandID == inReceivedCommand.mCommandID)
                    {
                        sPendingResponse.Remove(command);
                        command.ProcessResponse(inReceivedCommand);
                        return true;
                    }
                }
            }

            return false;
        }

        public bool HasResponse
        {
            get;
            private set;
        }

        public Command Response
        {
            get;
            private set;
        }

        protected virtual bool AwaitResponse
        {
            get;
            set;
        }

        protected virtual void ProcessResponse(Command inResponseCommand)
        {
            Response = inResponseCommand;
            HasResponse = true;
            if (ResponseReceived != null)
                ResponseReceived(this);
        }
    }

    internal class GrammarCommand : Command
    {
        public GrammarCommand()
        {
        }

        [JsonProperty]
        public bool Checked
        {
            get;
            set;
        }

        [JsonProperty]
        public string Text
        {
            get;
            set;
        }

        public GrammarCommand(string inText)
        {
            Text = inText;
            AwaitResponse = true;
        }

        /// <summary>
        /// Puts the text into a new Word document, runs the grammar check, reads back the possibly
        /// corrected text when the check completed, closes the document without saving, quits Word
        /// and returns the command to the sender under the same ID.
        /// </summary>
        public override bool Process(TCPWriter inWriter, TCPReader inReader)
        {
            Microsoft.Office.Interop.Word.ApplicationClass   appIface = new Microsoft.Office.Interop.Word.ApplicationClass();
            Microsoft.Office.Interop.Word.DocumentClass      doc = new Microsoft.Office.Interop.Word.DocumentClass();
            var range = doc.Content;
            range.Text = Text;
            range.Select();
            doc.ShowGrammaticalErrors = true;
            doc.ShowSpellingErrors = true;
            doc.CheckGrammar();
            Checked = doc.GrammarChecked;
            if (Checked)
            {
                string  s = range.Text;
                // Strips a trailing carriage return from the text read back, e.g. "Their here\r"
                // becomes "Their here".
                if (s[s.Length - 1] == '\r')
                    s = s.Substring(0, s.Length - 1);
                Text = s;
            }
            object  ignored;
            ignored = false;
            object  missing = Type.Missing;
            doc.Close(ref ignored, ref missing, ref missing);
            ignored = Type.Missing;
            appIface.Quit(ref missing, ref missing, ref ignored);

            // Cleared so that sending the reply does not add this instance to the pending list on
            // this side.
            AwaitResponse = false;
            Send(inWriter);
            return true;
        }

    }

    internal class PingCommand : Command
    {
        public PingCommand()
        {
        }

        /// <summary>
        /// Echoes the ping back unchanged, so the sender's pending entry is matched by ID.
        /// </summary>
        public override bool Process(TCPWriter inWriter, TCPReader inReader)
        {
            Send(inWriter);
            return true;
        }
    }

    internal class ReportCommand : Command
    {
        public ReportCommand()
        {
        }

        [JsonProperty]
        public ReportProxy Report
        {
            get;
            private set;
        }

        public ReportCommand(ReportProxy inReport)
        {
            Report = inReport;
        }

        public override bool Process(TCPWriter inWriter, TCPReader inReader)
        {
            // On-screen reports are processed on the main form's thread; from another thread the
            // call is re-dispatched there with Invoke, which blocks until it finishes, and true is
            // returned whatever ProcessReport returned.
            if (Report.Destination == ReportProxy.EDest.onscreen && ReportServer.ReportServer.sMainForm.InvokeRequired)
            {
                ProcessDelegate processDelegate = new ProcessDelegate(this.Process);
                object[] args = new object[] { inWriter, inReader };
                ReportServer.ReportServer.sMainForm.Invoke(processDelegate, args);
                return true;
            }

            // Logs the title, falling back to the internal report name when no title is set.
            string  name = string.IsNullOrEmpty(Report.ReportTitle) ? Report.mReportName : Report.ReportTitle;
            Logger.Log(string.Format("Report: '{0}' to {1}", name, Report.Destination));

            return Report.ProcessReport(inWriter);
        }

        private delegate bool ProcessDelegate(TCPWriter inWriter, TCPReader inReader);
    }

}
