// Replacement for Devart's dotConnect for MySQL (Devart.Data.MySql, Devart.Common), which is not
// served. It holds only the members that the project calls and hands the work on to the served
// MySqlConnector package. It is not Devart's library and has no licensing of its own: a
// "License Key=" given to the constructor is neither used nor checked.
using System;
using System.Data;
using System.Threading.Tasks;
using Connector = MySqlConnector;

namespace Devart.Common
{
    public class ConnectionLostEventArgs : EventArgs { }
    public delegate void ConnectionLostEventHandler(object sender, ConnectionLostEventArgs e);
}

namespace Devart.Data.MySql
{
    /// <summary>Only the values the project uses: 5 asks for SSL.</summary>
    public enum MySqlProtocol { Tcp = 0, Ssl = 5 }

    public class SslOptions { }

    public class MySqlErrorEventArgs : EventArgs
    {
        public MySqlErrorEventArgs(MySqlException inError) { Error = inError; }
        public MySqlException Error { get; }
    }
    public delegate void MySqlErrorEventHandler(object sender, MySqlErrorEventArgs e);

    public class MySqlInfoMessageEventArgs : EventArgs
    {
        public MySqlInfoMessageEventArgs(string inMessage) { Message = inMessage; }
        public string Message { get; }
    }
    public delegate void MySqlInfoMessageEventHandler(object sender, MySqlInfoMessageEventArgs e);

    /// <summary>
    /// An error the server answered (it carries an SQL state: a refused login, an unknown database)
    /// keeps the ErrorCode a DbException has by default; one raised here, such as an unreachable
    /// host (1042), has its error number as ErrorCode.
    /// </summary>
    public class MySqlException : System.Data.Common.DbException
    {
        public MySqlException(Connector.MySqlException inError) : base(inError.Message, inError)
        {
            if (inError.SqlState == null)
                HResult = inError.Number;
        }
    }

    public class MySqlConnection : IDisposable
    {
        internal readonly Connector.MySqlConnection mInner = new Connector.MySqlConnection();

        public MySqlConnection()
        {
            mInner.InfoMessage += (s, e) =>
            {
                foreach (var err in e.Errors)
                    InfoMessage?.Invoke(this, new MySqlInfoMessageEventArgs(err.Message));
            };
        }

        public MySqlConnection(string inConnectionString) : this() { }

        public string Host { get; set; }
        public int Port { get; set; } = 3306;
        public string UserId { get; set; }
        public string Password { get; set; }
        public int ConnectionTimeout { get; set; } = 15;
        public bool Unicode { get; set; }
        public MySqlProtocol Protocol { get; set; }
        public SslOptions SslOptions { get; set; }

        private string mDatabase;
        public string Database
        {
            get { return mDatabase; }
            set
            {
                mDatabase = value;
                if (State == ConnectionState.Open)
                    try { mInner.ChangeDatabase(value); } catch (Connector.MySqlException e) { throw Raise(e); }
            }
        }

        public ConnectionState State { get { return mInner.State; } }

        public event MySqlErrorEventHandler Error;
        public event MySqlInfoMessageEventHandler InfoMessage;
        public event Devart.Common.ConnectionLostEventHandler ConnectionLost;

        private string ConnectionString()
        {
            return new Connector.MySqlConnectionStringBuilder
            {
                Server = Host,
                Port = (uint)Port,
                UserID = UserId,
                Password = Password,
                Database = Database ?? "",
                ConnectionTimeout = (uint)ConnectionTimeout,
                SslMode = Protocol == MySqlProtocol.Ssl ? Connector.MySqlSslMode.Required : Connector.MySqlSslMode.Preferred,
            }.ConnectionString;
        }

        public void Open()
        {
            mInner.ConnectionString = ConnectionString();
            try { mInner.Open(); } catch (Connector.MySqlException e) { throw Raise(e); }
        }

        public async Task OpenAsync()
        {
            mInner.ConnectionString = ConnectionString();
            try { await mInner.OpenAsync(); } catch (Connector.MySqlException e) { throw Raise(e); }
        }

        public IAsyncResult BeginOpen(AsyncCallback inCallback, object inState)
        {
            Task task = OpenAsync();
            if (inCallback != null)
                task.ContinueWith(t => inCallback(t));
            return task;
        }

        public void Close() { mInner.Close(); }

        public void Dispose() { mInner.Dispose(); }

        /// <summary>False, and ConnectionLost raised, when the link no longer answers.</summary>
        public bool Ping()
        {
            if (mInner.Ping())
                return true;
            ConnectionLost?.Invoke(this, new Devart.Common.ConnectionLostEventArgs());
            return false;
        }

        /// <summary>
        /// Ends the given connection's session on the server, through a connection of its own.
        /// </summary>
        public void Kill(MySqlConnection inConnection)
        {
            if (inConnection.State != ConnectionState.Open)
                return;
            int thread = inConnection.mInner.ServerThread;
            using (var killer = new Connector.MySqlConnection(inConnection.ConnectionString()))
            using (var cmd = new Connector.MySqlCommand("KILL " + thread, killer))
            {
                try { killer.Open(); cmd.ExecuteNonQuery(); } catch (Connector.MySqlException e) { throw Raise(e); }
            }
            inConnection.Close();
        }

        public static void ClearAllPools() { Connector.MySqlConnection.ClearAllPools(); }

        /// <summary>Raises Error for a failure of the link, and gives this library's exception for it.</summary>
        internal MySqlException Raise(Connector.MySqlException inError)
        {
            var error = new MySqlException(inError);
            Error?.Invoke(this, new MySqlErrorEventArgs(error));
            return error;
        }
    }
}
