using System;
using Microsoft.Win32;
using VELRINIX.App;

namespace VELRINIX
{
    /// <summary>
    /// Hands out database connections for one login: to the server the ServerManager picks for the
    /// access asked for, or to the server the manager was made with until hqservers is loaded.
    /// Also keeps this machine's local settings.
    /// </summary>
    public class ConnMgr
    {
        /// <summary>
        /// Local settings sit beside the printers that Printer keeps, one subkey a section.
        /// </summary>
        private const string kSettingsKey = @"Software\Ixvarel Protective Services\HQ";

        private Server mServer;
        private PrimaryKey mDivision;
        private bool mLoadingServers;

        public ConnMgr(Connection.EConnProtocol inProtocol, Server inServer, string inLoginName, string inLoginPassword, string inDatabase,
            string inUserListLogin, string inUserListPassword, string inUserDatabase, PrimaryKey inUserKey = null, PrimaryKey inDivision = null)
        {
            Protocol = inProtocol;
            mServer = inServer;
            LoginName = inLoginName;
            LoginPassword = inLoginPassword;
            Database = inDatabase;
            UserListLogin = inUserListLogin;
            UserListPassword = inUserListPassword;
            UserDatabase = inUserDatabase;
            UserKey = inUserKey;
            mDivision = inDivision;
        }

        #region Properties
        public Connection.EConnProtocol Protocol { get; private set; }
        public string LoginName { get; private set; }
        public string LoginPassword { get; private set; }
        public string Database { get; private set; }
        public string UserListLogin { get; private set; }
        public string UserListPassword { get; private set; }
        public string UserDatabase { get; private set; }
        public PrimaryKey UserKey { get; private set; }
        /// <summary>
        /// True once a connection with LoginName and LoginPassword has opened.
        /// </summary>
        public bool ValidatedCredentials { get; private set; }
        /// <summary>
        /// The message of the last failed connect.
        /// </summary>
        public string Error { get; private set; }
        public ServerManager ServerManager { get; private set; }

        public PrimaryKey GetDivision()
        {
            return mDivision;
        }

        public Server Server(bool inRequiresWriteAccess)
        {
            return ServerManager?.CurServer(inRequiresWriteAccess) ?? mServer;
        }
        #endregion

        #region Connections
        public Connection Connect(bool inRequiresWriteAccess)
        {
            Connection conn = Checked(Connection.Create(Protocol, this, inRequiresWriteAccess));
            if (conn == null)
                return null;

            ValidatedCredentials = true;
            if (ServerManager == null && !mLoadingServers)
            {
                mLoadingServers = true;
                try
                {
                    ServerManager = new ServerManager(this);
                }
                catch (Exception e)
                {
                    Logger.gLogger.Error(e, "ConnMgr - could not load hqservers");
                }
                mLoadingServers = false;
            }
            return conn;
        }

        /// <summary>
        /// The login on one given server, with no fail-over to another.
        /// </summary>
        public Connection Connect(Server inServer, bool inRequiresWriteAccess)
        {
            return Checked(Connection.Create(Protocol, inServer, LoginName, LoginPassword, Database, !inRequiresWriteAccess, null));
        }

        /// <summary>
        /// Other credentials, such as the user list login, on the current server.
        /// </summary>
        public Connection Connect(string inLogin, string inPassword, string inDatabase, bool inRequiresWriteAccess)
        {
            return Checked(Connection.Create(Protocol, Server(inRequiresWriteAccess), inLogin, inPassword, inDatabase, !inRequiresWriteAccess, ServerManager));
        }

        private Connection Checked(Connection inConn)
        {
            Error = null;
            if (inConn.Connected)
                return inConn;

            Error = inConn.HasError ? inConn.Error : "Could not connect to the database server";
            inConn.Close();
            return null;
        }
        #endregion

        #region Local settings
        public static string ReadLocalSetting_(string inSetting, string inSection, string inDefault)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SectionKey(inSection)))
                return key?.GetValue(inSetting) as string ?? inDefault;
        }

        public string ReadLocalSetting(string inSetting, string inDefault = null)
        {
            return ReadLocalSetting_(inSetting, null, inDefault);
        }

        public void SaveLocalSetting(string inSetting, string inValue)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SectionKey(null)))
                key.SetValue(inSetting, inValue);
        }

        private static string SectionKey(string inSection)
        {
            return inSection == null ? kSettingsKey : kSettingsKey + @"\" + inSection;
        }
        #endregion
    }
}
