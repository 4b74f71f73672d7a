/*
 * Defines a logging base class whose Log overloads filter a message by Active and LogLevel, indent
 * it by the current section depth and count errors. The message then goes, with a timestamp and
 * the calling thread's name, to the abstract DoLog. Subclasses mostly supply only DoLog:
 * NullLogger drops messages, FileLogger appends them to daily files, EmailLogger mails them and
 * TraceLogger writes them to System.Diagnostics.Trace. MultiLogger and RedirectLogger instead
 * override Log itself and pass the raw message to other loggers, each of which then applies its
 * own filter and indentation. Username and the SMTP settings are shared state that MultiLogger
 * copies into its outputs.
 */
using System;
using System.Text;
using System.Net.Mail;
using System.Threading;
using System.IO;
using System.Collections.Generic;

namespace VELRINIX.App
{
    public abstract class Logger
    {
        #region Types
        /// <summary>
        /// Levels are ordered from eAll (0) to eNone (6), and Log compares them as numbers, so a
        /// message passes only when its level is at or above LogLevel.
        /// </summary>
        public enum ELogLevel { eAll, eDebug, eGeneral, eWarning, eError, eFatal, eNone };
        #endregion

        #region Properties
        public virtual ELogLevel LogLevel { get; set; }
        /// <summary>
        /// Counts only eError messages that got past the Active and LogLevel checks; eFatal
        /// messages do not add to it.
        /// </summary>
        public int Errors { get; set; }
        public virtual bool Active { get; set; }
        protected bool IndentSections { get; set; }
        /// <summary>
        /// Current indentation depth; StartSection and StopSection raise and lower it, and
        /// StopSection clamps it at zero so extra stops cannot make it negative.
        /// </summary>
        protected int Section { get; set; }
        protected string mSMTPServer = "mail.company.example";
        protected string mMailFromAddress = "it@company.example";
        protected string mMailToAddress = "it@company.example";
        /// <summary>
        /// Starts as a NullLogger, so logging through it before another logger is assigned has no
        /// effect.
        /// </summary>
        public static Logger gLogger = new NullLogger();
        #endregion

        /// <summary>
        /// Every level passes, sections are indented and the logger starts active; EmailLogger and
        /// TraceLogger change some of these after this runs.
        /// </summary>
        public Logger()
        {
            LogLevel = ELogLevel.eAll;
            IndentSections = true;
            Active = true;
        }
        #region Indentation
        public virtual void StartSection()
        {
            Section++;
        }
        public virtual void StopSection()
        {
            Section--;
            if (Section < 0)
                Section = 0;
        }
        public virtual void ResetSection()
        {
            Section = 0;
        }
        #endregion

        #region General Log Functions
        public virtual string Username { get; set; }

        /// <summary>
        /// Folds the exception into one text: the message, the exception message and stack trace,
        /// plus the inner exception's message and trace when there is one. The text then goes
        /// through the string overload, so filtering still applies. Only one level of inner
        /// exception is included, and a null exception leaves blank lines after the message.
        /// </summary>
        public virtual void Log(ELogLevel inLevel, Exception inErr, string inMessage, object inContext = null)
        {
            if (inErr?.InnerException != null)
            {
                Log(inLevel, $"{inMessage}\r\n{inErr.Message}\r\n\r\n{inErr.StackTrace}" +
                    $"\r\n\r\n---INNER EXCEPTION---\r\n{inErr.InnerException.Message}\r\n\r\n{inErr.InnerException.StackTrace}",
                    inContext);
            }
            else
            {
                Log(inLevel, $"{inMessage}\r\n{inErr?.Message}\r\n\r\n{inErr?.StackTrace}", inContext);
            }
        }

        public virtual void Log(ELogLevel inLevel, string inMessage, object inContext = null)
        {
            if (!Active) return;

            // Example: with LogLevel eWarning (3), a Debug call (1) returns here, while Warning
            // (3) and Error (4) go on.
            if (LogLevel > inLevel)
                return;

            string msg = inMessage;
            // Each section level adds four spaces: depth 2 takes the eight-space entry from the
            // table, and depth 6, past the table's end, builds 24 spaces in the loop. Entry 0 is
            // never used because depth is above zero here.
            if (IndentSections && Section > 0)
            {
                msg = "";
                string[] indents = { null, "    ", "        ", "            ", "                " };
                if (Section < indents.Length)
                    msg = indents[Section];
                else
                {
                    for (int i = 0; i < Section; i++)
                        msg += "    ";
                }
                msg += inMessage;
            }

            if (inLevel == ELogLevel.eError)
                Errors++;

            // Thread.CurrentThread.Name is null for an unnamed thread, and the file writers then
            // leave the thread name out of the file name.
            DoLog(DateTime.Now, Thread.CurrentThread.Name, inLevel, msg, inContext);
        }
        public virtual void Log(string inMessage, object inContext = null)
        {
            Log(ELogLevel.eGeneral, inMessage, inContext);
        }
        public virtual void Log(Exception inErr, string inMessage, object inContext = null)
        {
            Log(ELogLevel.eGeneral, inErr, inMessage, inContext);
        }
        public virtual void Debug(string inMessage, object inContext = null)
        {
            Log(ELogLevel.eDebug, inMessage, inContext);
        }
        public virtual void Debug(Exception inErr, string inMessage, object inContext = null)
        {
            Log(ELogLevel.eDebug, inErr, inMessage, inContext);
        }
        public virtual void Warning(string inMessage, object inContext = null)
        {
            Log(ELogLevel.eWarning, inMessage, inContext);
        }
        public virtual void Warning(Exception inErr, string inMessage, object inContext = null)
        {
            // Unlike the other exception overloads, this one formats the exception itself and so
            // leaves out any inner exception.
            Log(ELogLevel.eWarning, $"{inMessage}\r\n{inErr?.Message}\r\n\r\n{inErr?.StackTrace}", inContext);
        }
        public virtual void Error(string inMessage, object inContext = null)
        {
            Log(ELogLevel.eError, inMessage, inContext);
        }
        public virtual void Error(Exception inErr, string inMessage, object inContext = null)
        {
            Log(ELogLevel.eError, inErr, inMessage, inContext);
        }

        /// <summary>
        /// An empty array logs the message followed by " - 0 Bytes: " and nothing more.
        /// </summary>
        public virtual void Debug(string inMessage, byte[] inBytes)
        {
            var sb = new StringBuilder(inMessage);
            // Each byte is written as two hex digits, so 0x0A comes out as "0A".
            sb.AppendFormat(" - {0} Bytes: ", inBytes.Length);
            foreach (byte b in inBytes)
                sb.AppendFormat("{0:X2}", b);
            Debug(sb.ToString());
        }
        #endregion

        public virtual Logger GetThreadLogger(string inName)
        {
            return this;   //Derived class should handle this directly
        }

        public virtual void Close()
        {
        }

        #region Support_Methods
        public virtual string GetLevel(ELogLevel inLevel)
        {
            switch (inLevel)
            {
                case ELogLevel.eAll: return "All Levels";
                case ELogLevel.eDebug: return "Debug";
                case ELogLevel.eGeneral: return "Info";
                case ELogLevel.eWarning: return "Warning";
                case ELogLevel.eError: return "Error";
                case ELogLevel.eFatal: return "Fatal";
                case ELogLevel.eNone: return "No Levels";
                default: return "<Unknown>";
            }
        }

        /// <summary>
        /// Opens, appends to and closes a file under .\Logs, relative to the current directory, on
        /// every call. The file name is built from the prefix, today's date and the thread name,
        /// with a space only before parts that are present; for example, prefix "App" and a null
        /// thread give "App " followed by the date. The date comes from DateTime.Today, not from
        /// the message timestamp. The lock stops concurrent calls on this logger from opening the
        /// file together. Any failure, such as a missing Logs folder, is swallowed and the line is
        /// lost.
        /// </summary>
        public virtual void LogToFile(string inPrefix, DateTime inTimestamp, string inThread, ELogLevel inLevel, string inMessage, object inContext = null)
        {
            try
            {
                var log = string.Format("{0} {1}  {2}",
                    inTimestamp.ToString("HH:mm:ss.ff"), GetLevel(inLevel), inMessage);

                var path = string.Format(@".\Logs\{0}{1}{2:yyyy-MM-dd}{3}{4}.log",
                    inPrefix ?? "", inPrefix == null ? "" : " ", DateTime.Today, inThread == null ? "" : " ", inThread ?? "");

                lock (this)
                {
                    var file = new StreamWriter(path, true);
                    file.WriteLine(log);
                    file.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// Replaces the server and addresses that SendErrorReportEmail uses; MultiLogger overrides
        /// this to pass them on to its outputs.
        /// </summary>
        public virtual void SetEmailOptions(string inSMTPServer, string inFrom, string inTo)
        {
            mSMTPServer = inSMTPServer;
            mMailFromAddress = inFrom;
            mMailToAddress = inTo;
        }
        public virtual void SendErrorReportEmail(DateTime inTimestamp, string inThread, ELogLevel inLevel,
            string inTitle, string inMessage, object inContext = null)
        {
            try
            {
                var client = new SmtpClient(mSMTPServer);
                // The body puts the thread name on its own line first, then the time, level name
                // and message; when Username is set, a user line is put in front.
                var body = string.Format("An error has occurred while processing:\r\n\r\n{3}\r\n{0} {1}  {2}",
                    inTimestamp.ToString("HH:mm:ss.ff"), GetLevel(inLevel), inMessage, inThread);
                if (Username != null)
                    body = $"User: {Username}\r\n\r\n" + body;
                // The send runs asynchronously and only errors raised before it starts are caught.
                // The client is disposed once the send completes.
                client.SendCompleted += (sender, e) => client.Dispose();
                client.SendAsync(mMailFromAddress, mMailToAddress, inTitle, body, null);
            }
            catch { }
        }
        #endregion

        #region Abstract_Methods
        /// <summary>
        /// Receives only messages that already passed the filters and indentation in Log; each
        /// subclass decides where they go.
        /// </summary>
        protected abstract void DoLog(DateTime inTimestamp, string inThread, ELogLevel inLevel, string inMessage, object inContext);

        protected static bool IsWindows()
        {
            return true;
        }
        #endregion
    }

    public class NullLogger : Logger
    {
        protected override void DoLog(DateTime inTimestamp, string inThread, ELogLevel inLevel, string inMessage, object inContext) { }
    }

    /// <summary>
    /// Keeps one writer open between calls, unlike the base LogToFile, which reopens the file for
    /// each line.
    /// </summary>
    public class FileLogger : Logger
    {
        string mPrefix;
        string mPath;
        /// <summary>
        /// Date and thread that the open writer belongs to; LogToFile compares them on each call to
        /// decide when to reopen.
        /// </summary>
        DateTime mCurrentDate;
        string mCurrentThread;
        bool mUseThreadAsName;

        private StreamWriter mLogWriter;

        public FileLogger(string inPrefix, string inAppName, bool inUseThreadAsName = true)
        {
            mUseThreadAsName = inUseThreadAsName;
            mPrefix = inPrefix;
            // Files go under C:\Logs followed by the app name; the LogsPath setter creates that
            // folder, so a failure to create it throws from this constructor.
            LogsPath = @"C:\Logs\" + inAppName;
        }

        public bool UseThreadAsName
        {
            get { return mUseThreadAsName; }
            set { mUseThreadAsName = value; }
        }

        public string LogsPath
        {
            get { return mPath; }
            set
            {
                mPath = value;
                Directory.CreateDirectory(mPath);
            }
        }

        protected override void DoLog(DateTime inTimestamp, string inThread, ELogLevel inLevel, string inMessage, object inContext)
        {
            LogToFile(mPrefix, inTimestamp, inThread, inLevel, inMessage, inContext);
        }

        /// <summary>
        /// Keeps one writer open and reopens it when the date changes, or, when the thread names
        /// the file, when another thread logs.
        /// </summary>
        public override void LogToFile(string inPrefix, DateTime inTimestamp, string inThread, ELogLevel inLevel, string inMessage, object inContext = null)
        {
            try
            {
                // When the thread names the file, the line leaves the thread out; otherwise it
                // starts with the thread name and a tab, then the time, level and message,
                // separated by tabs.
                var log = string.Format("{0}{1}{2}\t{3}\t{4}",
                    mUseThreadAsName ? "" : inThread, mUseThreadAsName ? "" : "\t",
                    inTimestamp.ToString("HH:mm:ss.ff"), GetLevel(inLevel), inMessage);

                lock (this)
                {
                    // Example: with thread names in file names, a line from thread A and then one
                    // from B closes A's file and opens B's, so threads that take turns reopen the
                    // file at every switch. After midnight, the date check moves writing to the
                    // new day's file.
                    if (mLogWriter != null && (mCurrentDate != DateTime.Today || (mUseThreadAsName && mCurrentThread != inThread)))
                    {
                        mLogWriter.Close();
                        mLogWriter = null;
                    }
                    if (mLogWriter == null)
                    {
                        mCurrentDate = DateTime.Today;
                        mCurrentThread = inThread;
                        var path = string.Format(@"{0}\{1}{2}{3:yyyy-MM-dd}{4}{5}.log",
                            mPath, inPrefix ?? "", inPrefix == null ? "" : " ", mCurrentDate,
                            (mUseThreadAsName && inThread != null) ? " " : "", (mUseThreadAsName && inThread != null) ? inThread : "");
                        mLogWriter = new StreamWriter(path, true);
                    }

                    mLogWriter.WriteLine(log);
                    // Flushing after each line gets it into the file while the writer stays open.
                    mLogWriter.Flush();
                }
            }
            catch { }
        }

        /// <summary>
        /// A later log call reopens the writer, so Close does not stop this logger.
        /// </summary>
        public override void Close()
        {
            lock (this)
            {
                mLogWriter?.Close();
                mLogWriter = null;
            }
        }
    }

    public class EmailLogger : Logger
    {
        string mTitle;

        /// <summary>
        /// Defaults to eWarning, so each warning, error or fatal message sends its own email with
        /// the given subject.
        /// </summary>
        public EmailLogger(string inTitle, ELogLevel inLevel = ELogLevel.eWarning)
        {
            mTitle = inTitle;
            LogLevel = inLevel;
        }

        protected override void DoLog(DateTime inTimestamp, string inThread, ELogLevel inLevel, string inMessage, object inContext)
        {
            SendErrorReportEmail(inTimestamp, inThread, inLevel, mTitle, inMessage, inContext);
        }
    }

    public class TraceLogger : Logger
    {
        public TraceLogger()
        {
            // The trace indent level shows the section, so the message itself is not indented.
            IndentSections = false;
        }

        protected override void DoLog(DateTime inTimestamp, string inThread, ELogLevel inLevel, string inMessage, object inContext)
        {
            // ToShortTimeString follows the current culture and leaves out seconds.
            var message = $"{inTimestamp.ToShortTimeString()} [{inThread}] {GetLevel(inLevel)}: {inMessage}";
            // Trace.IndentLevel is static and shared, so it is set before every write to match
            // this logger's section depth.
            System.Diagnostics.Trace.IndentLevel = Section;
            System.Diagnostics.Trace.WriteLine(message);
        }
    }

    public class MultiLogger : Logger
    {
        /// <summary>
        /// Output loggers; AddOutputLogger, RemoveOutputLogger, Log and SetEmailOptions lock the
        /// list itself while they use it.
        /// </summary>
        protected List<Logger> mOutputLoggers;

        public MultiLogger()
        {
            mOutputLoggers = new List<Logger>();
        }

        /// <summary>
        /// Setting the user name copies it into every current output; AddOutputLogger copies it
        /// into outputs added later.
        /// </summary>
        public override string Username
        {
            get => base.Username;
            set
            {
                base.Username = value;
                foreach (Logger logger in mOutputLoggers)
                    logger.Username = value;
            }
        }

        /// <summary>
        /// The options are kept here too, so loggers added later get them.
        /// </summary>
        public override void SetEmailOptions(string inSMTPServer, string inFrom, string inTo)
        {
            base.SetEmailOptions(inSMTPServer, inFrom, inTo);
            lock (mOutputLoggers)
            {
                foreach (var logger in mOutputLoggers)
                {
                    try
                    {
                        logger.SetEmailOptions(inSMTPServer, inFrom, inTo);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// After it is added, outside the lock, the new logger takes this logger's user name and
        /// email options.
        /// </summary>
        public void AddOutputLogger(Logger inLogger)
        {
            lock (mOutputLoggers)
            {
                mOutputLoggers.Add(inLogger);
            }
            inLogger.Username = Username;
            inLogger.SetEmailOptions(mSMTPServer, mMailFromAddress, mMailToAddress);
        }

        public void RemoveOutputLogger(Logger inLogger)
        {
            lock (mOutputLoggers)
            {
                mOutputLoggers.Remove(inLogger);
            }
        }

        /// <summary>
        /// Replaces the base filtering: no Active, LogLevel, indentation or error count applies
        /// here, and each output filters the message by its own settings. Sections started on this
        /// logger therefore do not indent its outputs. The exception overloads reach this method
        /// through the base class, so they fan out too. If an output throws, its exception is
        /// swallowed and the remaining outputs still get the message.
        /// </summary>
        public override void Log(ELogLevel inLevel, string inMessage, object inContext = null)
        {
            lock (mOutputLoggers)
            {
                foreach (var logger in mOutputLoggers)
                {
                    try
                    {
                        logger.Log(inLevel, inMessage, inContext);
                    }
                    catch { }
                }
            }
        }
        /// <summary>
        /// Not reached, because Log is overridden and never calls DoLog.
        /// </summary>
        protected override void DoLog(DateTime inTimestamp, string inThread, ELogLevel inLevel, string inMessage, object inContext) { }
    }

    public class RedirectLogger : Logger
    {
        protected Logger mOutputLogger;

        public RedirectLogger(Logger inLogger)
        {
            mOutputLogger = inLogger;
        }

        /// <summary>
        /// Forwards the message unfiltered; the target applies its own level, indentation and error
        /// count.
        /// </summary>
        public override void Log(ELogLevel inLevel, string inMessage, object inContext = null)
        {
            mOutputLogger.Log(inLevel, inMessage, inContext);
        }
        protected override void DoLog(DateTime inTimestamp, string inThread, ELogLevel inLevel, string inMessage, object inContext) {}
    }
}
