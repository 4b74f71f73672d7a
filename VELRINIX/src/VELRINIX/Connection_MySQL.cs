/*
 * Implements the abstract Connection for MySQL through the Devart provider, owning one
 * MySqlConnection in mConn. Both constructors fill mConn through OpenPrimaryConnection, which
 * retries opening up to six times in an inner loop and uses NextServer to fail over to the
 * ServerManager's next server, or else to retry the original server after killing the connection
 * and clearing pools. Most overrides call the base first so OpenTime and the shared Connwatcher
 * stay current, then act on mConn. Commands passed back in must be MySqlCommand objects from
 * CreateCommand. After Close nulls mConn, Open returns false.
 */
using System;
using VELRINIX.App;
using System.Data;
using System.Data.Common;
using Devart.Data.MySql;
using System.Threading;
using System.Threading.Tasks;

namespace VELRINIX
{
    public class Connection_MySQL : Connection
    {
        /// <summary>
        /// A read-only request is turned into inRequiresWriteAccess = false. The base constructor
        /// has already stamped OpenTime and registered this instance with the watcher before the
        /// open is attempted.
        /// </summary>
        public Connection_MySQL(Server inServer, string inUser, string inPassword, string inDatabase, bool inReadOnly, ServerManager inServerManager)
        {
            mConn = this.OpenPrimaryConnection(inServer, inUser, inPassword, inDatabase, !inReadOnly, inServerManager);
        }

        public Connection_MySQL(ConnMgr inConnMgr, bool inRequiresWriteAccess)
        {
                Server server = inConnMgr.Server(inRequiresWriteAccess);
                // mConn stays null here, so Connected, Connecting and Dead are all false and Open
                // returns false.
                if (server == null) return;   // error reported in cur server
                mConn = this.OpenPrimaryConnection(server, inConnMgr.LoginName, inConnMgr.LoginPassword, inConnMgr.Database, inRequiresWriteAccess, inConnMgr.ServerManager);
           
        }

        public MySqlConnection Conn { get { return (mConn); } }

        public override bool Connected { get { return ((mConn != null) && (mConn.State == System.Data.ConnectionState.Open)); } }
        public override bool Connecting { get { return ((mConn != null) && (mConn.State == System.Data.ConnectionState.Connecting)); } }

        /// <summary>
        /// Dead is false when mConn is null, so an instance that never got a connection counts as
        /// neither connected nor dead.
        /// </summary>
        public override bool Dead
        {
            get
            {
                return ((mConn != null) && ((mConn.State == System.Data.ConnectionState.Broken) || (mConn.State == System.Data.ConnectionState.Closed)));
            }
        }

        public override DbCommand CreateCommand(String inSQL)
        {
            // The base returns null and only records the SQL text and time for the watcher's
            // orphan report, so the real command is built here, bound to mConn.
            base.CreateCommand(inSQL);
            return (new MySqlCommand(inSQL, mConn));
        }

        /// <summary>
        /// (Re)open the database connection.
        /// </summary>
        /// <returns></returns>
        public override bool Open()
        {
            // The base refreshes OpenTime and re-registers with the watcher even when the
            // connection is already open.
            if (!base.Open()) return (false);
            if (Connected) return (true);
            if (Conn == null) return (false);
            Conn.Open();
            return (Connected);
        }

        public override async Task<bool> OpenAsync()
        {
            if (!await base.OpenAsync())
                return (false);
            if (Connected)
                return (true);
            if (Conn == null )
                return (false);
            await Conn.OpenAsync();
            return (Connected);
        }

        /// <summary>
        /// This blocks the calling thread for five seconds. It clears every pool in the process,
        /// not only this connection's pool, before reopening the same mConn.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            Kill();
            MySqlConnection.ClearAllPools();
            System.Threading.Thread.Sleep(5000);
            mConn.Open();
        }

        public override System.Data.Common.DbDataAdapter GetDataAdapter(DbCommand inCmd)
        {
            // The cast throws InvalidCastException for any command not created by CreateCommand.
            return (new MySqlDataAdapter((MySqlCommand)inCmd));
        }

        public override long LastID(DbCommand inCmd)
        {
            // InsertId comes from the last statement run on this MySqlCommand, so pass the same
            // command that did the insert.
            return ((MySqlCommand)inCmd).InsertId;
        }

        /// <summary>
        /// Test whether a connection is still alive and well.
        /// </summary>
        /// <returns></returns>
        public override bool Ping()
        {
            // Answers false without contacting the server when there is no open connection, and
            // turns any provider exception into false.
            if ((mConn == null) || (mConn.State != System.Data.ConnectionState.Open)) return (false);
            try
            {
                return (mConn.Ping());
            }
            catch
            {
                return (false);
            }
        }

        public override void Kill()
        {
            if (mConn != null) mConn.Kill(this.Conn);
        }          

        /// <summary>
        /// Any exception from clearing the pools is swallowed, so this never throws.
        /// </summary>
        public static void KillPools()
        {
            try { MySqlConnection.ClearAllPools(); }
            catch {}
        }

        /// <summary>
        /// The shared tryagain counter is passed by ref. With a ServerManager it is incremented,
        /// which cancels the caller's decrement, so a failover does not use up a retry. Without one
        /// it is left alone, so the original server is retried only while retries remain.
        /// </summary>
        private Server NextServer(MySqlConnection conn, Server server, Server defServer, bool inRequiresWriteAccess, ServerManager inServerManager, ref int tryagain)
        {
            if (inServerManager != null)
            {
                Logger.gLogger.Log("Connection_MySQL - failed with " + server.Address + "; trying next server");
                // try the next server
                tryagain++;
                inServerManager.ServerIsUnreachable(server);
                Server nextServer = inServerManager.CurServer(inRequiresWriteAccess);
                // Keys are equal when the manager has no other reachable server. The failed server
                // is then reused after a kill, a pool clear and a 100 ms pause.
                if (server.Key == nextServer.Key)
                {
                    // we wrapped around to our original value, so it probably doesn't matter anymore
                    if (conn != null) conn.Kill(conn);
                    MySqlConnection.ClearAllPools();
                    System.Threading.Thread.Sleep(100);
                    return server;
                }
                else return nextServer;
            }
            else
            {
                Logger.gLogger.Log("OpenPrimaryConnection - retrying with original server");
                if (conn != null) conn.Kill(conn);
                MySqlConnection.ClearAllPools();
                System.Threading.Thread.Sleep(100);
                return defServer;
            }
        }

        /// <summary>
        /// Opens a connection to the given server, falling over to other servers on failure.
        /// </summary>
        /// <returns>Returns the successfully opeend connection or null if no connection found.</returns>
        protected MySqlConnection OpenPrimaryConnection(Server inServer, string inUser, string inPassword, string inDatabase, bool inRequiresWriteAccess, ServerManager inServerManager)
        {
            // With no ServerManager and repeated MySqlExceptions, tryagain goes 2→1 (retry the
            // original server) and then 1→0 (record Error and return null).
            int tryagain = 2;  // default is that we allow one additional try
            Server curServer = inServer;

            while (tryagain > 0)
            {
                ClearError();
                MySqlConnection mySqlConn = null;

                try
                {
                    // Add a single try
                    // - We like this since it corrects some intermittent timeouts that we've been having
                    // - IRL tests indicate that it works
                    int trycnt = 0;
                    while (true)
                    {
                        if (mySqlConn != null)
                        {
                            mySqlConn.Close();
                            mySqlConn.Kill(mySqlConn);
                        }

                        // From the fourth attempt on (trycnt 3 to 5), all pools are cleared before
                        // each attempt so a pooled connection is not reused.
                        if (trycnt >= 3)
                        {
                            MySqlConnection.ClearAllPools();
                        }

                        // Each attempt builds a fresh connection object with its own settings and
                        // handlers. The previous one was closed and killed above.
                        mySqlConn = new MySqlConnection("License Key=YOUR_DEVART_LICENSE_KEY");
                        mySqlConn.Unicode = true;
                        mySqlConn.Error += new MySqlErrorEventHandler(conn_Error);
                        mySqlConn.ConnectionLost += new Devart.Common.ConnectionLostEventHandler(conn_Lost);
                        mySqlConn.InfoMessage += new MySqlInfoMessageEventHandler(conn_InfoMessage);
                        // SSL is used only when both the global switch and this server's SSL
                        // setting are on.
                        if (Connection.gUseSSL && curServer.SSL)
                        {
                            mySqlConn.Protocol = MySqlProtocol.Ssl;
                            mySqlConn.SslOptions = new SslOptions();
                        }
                        mySqlConn.Host = curServer.Address;
                        if (curServer.Port.HasValue)
                            mySqlConn.Port = curServer.Port.Value;
                        else
                            mySqlConn.Port = 3306;
                        mySqlConn.UserId = inUser;
                        mySqlConn.Password = inPassword;
                        mySqlConn.Database = inDatabase;
                        mySqlConn.ConnectionTimeout = 15;
                        mySqlConn.Open();
                        
                        // NextServer is called before the retry check, so the next inner attempt
                        // already targets the server it returns.
                        if (mySqlConn.State != ConnectionState.Open)
                            curServer = NextServer(mySqlConn, curServer, inServer, inRequiresWriteAccess, inServerManager, ref tryagain);

                        if (mySqlConn.State == ConnectionState.Open)
                        {
                            break;
                        }

                        // The post-increment compares first, so attempts with trycnt 0 through 5
                        // run, six in all, before the loop stops.
                        if (trycnt++ >= 5)
                        {
                            break; // finally give up
                        }

                    }                  
                    // The connection's state is not checked here, so it is returned whether or not
                    // Open succeeded.
                    return (mySqlConn); //success                  
                }
                catch (MySqlException mex)
                {
                    tryagain--;
                    // For this one error code nothing is written to Error or the log.
                    if (mex.ErrorCode == -2147467259)
                    {
                        // an exception from Devart, we're ignoring since we're putting something else on the screen for the user
                        // possible cases are not allowed to access that version of the application, or didn't get employee login yet
                        return (null);
                    }
                    // The connection is given up on when retries are spent, when the failure came
                    // before any connection object existed, or when reconnection is turned off.
                    if ((tryagain <= 0) || (mySqlConn == null) || !AttemptReconnect)
                    {
                        Error = mex.Message;
                        Logger.gLogger.Error(mex, "OpenPrimaryConnection failed");
                    }
                    else
                    {
                        curServer = NextServer(mySqlConn, curServer, inServer, inRequiresWriteAccess, inServerManager, ref tryagain);
                        continue;  // move along to the next server
                    }
                }
                catch (Exception e)
                {
                    Error = e.Message;
                    Logger.gLogger.Error(e, "OpenPrimaryConnection failed");
                }

                // if we get to this point without a return or continue, then we've failed at this conneciton
                break;
            }
            return (null);
        }

        /// <summary>
        /// Allow us to start a connection in async mode
        /// </summary>
        protected MySqlConnection StartPrimaryConnection(Server inServer, string inUser, string inPassword, string inDatabase)
        {
            // Unlike OpenPrimaryConnection, this sets no SSL, Unicode or event handlers, does no
            // retry or failover, and leaves the port at the provider default when the server has
            // none.
            ClearError();
            MySqlConnection mySqlConn = null;

            {
                mySqlConn = new MySqlConnection();
                mySqlConn.Host = inServer.Address;
                if (inServer.Port.HasValue)
                    mySqlConn.Port = inServer.Port.Value;
                mySqlConn.UserId = inUser;
                mySqlConn.Password = inPassword;
                mySqlConn.Database = inDatabase;
                mySqlConn.ConnectionTimeout = 60;
                // BeginOpen returns at once, so the returned connection may still be connecting.
                // Its state can be read through the Connecting property once it is stored in
                // mConn.
                mySqlConn.BeginOpen(null, null);

                return (mySqlConn); //success
            }
        }

        /// <summary>
        /// The three handlers are attached to each new connection and take no action.
        /// </summary>
        private void conn_InfoMessage(object sender, MySqlInfoMessageEventArgs e)
        {
        }

        private void conn_Error(object sender, MySqlErrorEventArgs e)
        {
        }

        private void conn_Lost(object sender, Devart.Common.ConnectionLostEventArgs e)
        {
        }

        public override void Close()
        {
            base.Close();
            // Nulling mConn means a second Close only deregisters from the watcher again.
            // Afterwards Open, SetDatabase and Ping return false.
            if (mConn != null)
            {
                mConn.Close();
                mConn.Dispose();
                mConn = null;
            }
        }

        public override bool SetDatabase(string inDatabase)
        {
            if (mConn == null) return (false);
            // Only the property is assigned. Whether a switch happens on an open session is up to
            // the provider.
            mConn.Database = inDatabase;
            return (true);
        }

        public override void SetConnectionTimeout(int inSeconds)
        {
            // There is no null check, unlike SetDatabase. The value governs how long later open
            // attempts wait.
            mConn.ConnectionTimeout = inSeconds;
        }

        public override void AddInputParameter(string inName, object inValue, System.Data.Common.DbCommand inCmd)
        {
            var param = new MySqlParameter(inName, inValue);
            param.Direction = ParameterDirection.Input;
            inCmd.Parameters.Add(param);
        }


        /// <summary>
        /// Null when the ConnMgr had no server and after Close. Otherwise it holds whatever
        /// OpenPrimaryConnection returned.
        /// </summary>
        private MySqlConnection mConn;
    }
}
