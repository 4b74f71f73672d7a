using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace VELRINIX
{
    /// <summary>
    /// The base class for all connections.
    /// </summary>
    public abstract class Connection
    {

        /// <summary>
        /// The connection protocol to use
        /// </summary>
        public enum EConnProtocol
        {
            /// <summary>
            /// eInherit is zero, so a default or uninitialised protocol value is eInherit, which
            /// Create refuses.
            /// </summary>
            eInherit = 0,
            eMySQL = 1,
            eSQLLite = 2,
            eSQLServer = 3
        };

        /// <summary>
        /// A global switch: SSL is used only when this is true and the target server is also marked
        /// SSL.
        /// </summary>
        public static bool gUseSSL = true;

        /// <summary>
        /// A global singleton connection watcher.
        /// </summary>
        public static Connwatcher gConnWatcher = new Connwatcher(false, new App.NullLogger(), 1);

        /// <summary>
        /// Every new connection is stamped and registered with the shared watcher at construction,
        /// before any open is tried.
        /// </summary>
        public Connection()
        {
            OpenTime = DateTime.Now;
            // Registration does nothing while the watcher's Watch flag is false, as it is by
            // default.
            gConnWatcher.Open(this);
        }

        /// <summary>
        /// Resets the connection time so it appears recent in the connection watcher; this assumes you know
        /// the connections is actively being used
        /// </summary>
        public virtual void Reset()
        {
            OpenTime = DateTime.Now;
        }

        private bool mAttemptReconnect = true;

        public bool AttemptReconnect { get => mAttemptReconnect; set => mAttemptReconnect = value; }

        /// <summary>
        /// Returns an appropriate system connection object.
        /// </summary>
        /// <param name="inProtocol">protocol to use</param>
        /// <param name="inServer">Server to connect to</param>
        /// <param name="inUser">user to connect with</param>
        /// <param name="inPassword">password to connect with</param>
        /// <param name="inDatabase">database to use</param>
        /// <param name="inReadOnly">true to force a read-only connection to servers that have rights to read</param>
        public static Connection Create(EConnProtocol inProtocol, Server inServer, string inUser, string inPassword, string inDatabase, bool inReadOnly, ServerManager inServerManager)
        {
            // Only MySQL is built here; the SQLite and SQL Server values fall through to the
            // unknown-protocol exception.
            switch (inProtocol)
            {
                case EConnProtocol.eInherit:
                    throw new Exception("Cannot create EConnProtocol.eInherit");
                case EConnProtocol.eMySQL:
                    return new Connection_MySQL(inServer, inUser, inPassword, inDatabase, inReadOnly, inServerManager);
                default:
                    throw new Exception("Unknown protocol");
            }
        }

        /// <summary>
        /// Returns a system connection object.
        /// </summary>
        /// <param name="inProtocol"></param>
        /// <param name="inConnMgr"></param>
        /// <returns></returns>
        public static Connection Create(EConnProtocol inProtocol, ConnMgr inConnMgr, bool inRequiresWriteAccess)
        {
            // Same protocol rules as the overload above; here the server and login come from the
            // ConnMgr.
            switch (inProtocol)
            {
                case EConnProtocol.eInherit:
                    throw new Exception("Cannot create EConnProtocol.eInherit");
                case EConnProtocol.eMySQL:
                    return new Connection_MySQL(inConnMgr, inRequiresWriteAccess);
                default:
                    throw new Exception("Unknown protocol");
            }
        }

        protected void ClearError()
        {
            mLastError = null;
        }

        private string mLastError;
        /// <summary>
        /// Any non-null message, an empty one included, counts as an error, while Error reads null
        /// as empty.
        /// </summary>
        public bool HasError { get { return mLastError != null; } }
        public string Error
        {
            get { if (mLastError == null) return ""; else return mLastError; }
            set { mLastError = value; }
        }

        public string SQL { get; private set; }
        DateTime? mOpenTime;
        public DateTime? OpenTime { get => mOpenTime; private set => mOpenTime = value; }



        /// <summary>
        /// Create a system command for general purpose execution.
        /// </summary>
        /// <param name="inSql"></param>
        /// <returns></returns>
        public virtual DbCommand CreateCommand(string inSql)
        {
            // Stamping the open time and keeping the SQL lets the watcher tell busy connections
            // from orphans and log the last statement.
            OpenTime = DateTime.Now;
            SQL = inSql;
            return (null);
        }

        /// <summary>
        /// (Re)open the database connection.
        /// </summary>
        /// <returns></returns>
        public virtual bool Open()
        {
            // Re-registers with the watcher on every reopen, since Close takes the connection off
            // its list.
            OpenTime = DateTime.Now;
            gConnWatcher.Open(this);
            return (true);
        }

        public virtual async Task<bool> OpenAsync()
        {
            OpenTime = DateTime.Now;
            gConnWatcher.Open(this);
            return (true);
        }

        public abstract bool Connected { get; }
        public abstract bool Connecting { get; }
        public abstract bool Dead { get; }

        public abstract void Kill();

        /// <summary>
        /// Test whether a connection is still alive and well.
        /// </summary>
        /// <returns></returns>
        public abstract bool Ping();

        /// <summary>
        /// Close the database connection.
        /// </summary>
        public virtual void Close()
        {
            // Only takes the connection off the watcher's list; the subclass closes the real link.
            gConnWatcher.Close(this);
        }

        public abstract bool SetDatabase(string inDatabase);

        public abstract void SetConnectionTimeout(int inSeconds);
        public abstract DbDataAdapter GetDataAdapter(System.Data.Common.DbCommand inCmd);

        public abstract long LastID(DbCommand inCmd);

        public abstract void AddInputParameter(string inName, Object inValue, DbCommand inCmd);
    }           // END BASE CLASS =================================================================================

    #region Connection Watcher
    /// <summary>
    /// Used to monitor HQ connections and report 
    /// </summary>
    public class Connwatcher
    {
        /// <summary>
        /// inDelay is in minutes; a connection open and connected for longer than that is logged as
        /// orphaned.
        /// </summary>
        public Connwatcher(bool inWatch, App.Logger inLogger, int inDelay = 1)
        {
            mDefLogger = mLogger = inLogger;
            mDelay = inDelay;
            mOpenConns = new System.Collections.Generic.List<Connection>();
            Watch = inWatch;
        }

        public bool Watch { get; set; }

        public void UseDefaultLogger(bool inWatch = true)
        {
            mLogger = mDefLogger;
            Watch = inWatch;
        }

        /// <summary>
        /// Sets the logger to be used to record warnings regarding open connections after delay. Only has an effect if Watch is true.
        /// </summary>
        /// <param name="inLogger"></param>
        /// <param name="inDelay"></param>
        public void SetLogger(App.Logger inLogger, int inDelay = 1, bool inWatch = true)
        {
            mLogger = inLogger;
            mDelay = inDelay;
            Watch = inWatch;
        }

        public void Open(Connection inConn)
        {
            // While Watch is false, neither Open nor Close touches the list, so turning Watch on
            // later misses connections opened before.
            if (!Watch) return;
            lock (mOpenConns)
            {
                // The Contains check keeps a reopened connection from being listed twice.
                if (!mOpenConns.Contains(inConn)) mOpenConns.Add(inConn);
                // Orphans are checked only when something opens or closes, so with no traffic
                // nothing is ever logged.
                CheckForOrphanedConns();
            }
        }

        public void Close(Connection inConn)
        {
            if (!Watch) return;
            lock (mOpenConns)
            {
                mOpenConns.Remove(inConn);
                CheckForOrphanedConns();
            }
        }

        /// <summary>
        /// Unlike Close, this removes the connection even when Watch is false, and runs no orphan
        /// check.
        /// </summary>
        public void Ignore(Connection inConn)
        {
            lock (mOpenConns)
            {
                mOpenConns.Remove(inConn);
            }
        }

        protected void CheckForOrphanedConns()
        {
            // Example: with mDelay 1 at 10:05, any connection stamped before 10:04 and still open
            // is reported.
            DateTime threshTime = DateTime.Now.AddMinutes(-1 * mDelay);
            System.Collections.Generic.List<Connection> orphansToZap = null;

            // A re-entrant lock on the same list the callers already hold, so the nested lock does
            // not deadlock.
            lock (mOpenConns)
            {
                foreach (Connection c in mOpenConns)
                {
                    // we say a connection is orphaned if it has been open and connected longer than delay
                    if ((c.OpenTime != null) && (c.OpenTime < threshTime) && c.Connected)
                    {
                        string str = String.Format("ConnWatcher - Open Connection after {0} minutes\r\n\r\n{1}", mDelay, c.SQL);
                        mLogger.Error(str );
                        if (orphansToZap == null) orphansToZap = new System.Collections.Generic.List<Connection>();
                        orphansToZap.Add(c);
                    }
                }
                // Reported orphans are dropped from the list so each one is logged only once; they
                // are not closed.
                if (orphansToZap == null) return;

                // Removal is deferred to this second pass because a List cannot be changed while
                // foreach walks it.
                orphansToZap.ForEach((c) => { mOpenConns.Remove(c); });
            }
        }

        protected System.Collections.Generic.List<Connection> mOpenConns;
        protected App.Logger mLogger = null;
        protected App.Logger mDefLogger = null;
        protected int mDelay;
    }
    #endregion
}
