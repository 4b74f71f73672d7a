/*
 * Server describes one HQ database server: its address, port, SSL and read and write capability,
 * and whether a division or user access entry grants it. ServerManager loads the servers allowed
 * for the current division, user and local subnets, merging repeated rows for one server. It then
 * picks one writeable and one readonly server. A user-specific entry outranks a division-specific
 * one, which outranks a general one, and the earliest in query order wins ties. For the MySQL
 * protocol, a timer re-probes servers every five minutes and moves the readonly choice off any
 * that fails. Callers report failures through ServerIsUnreachable, which advances to the next
 * enabled, valid server in list order, wrapping around.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;

namespace VELRINIX {

	public class Server {
		public PrimaryKey Key { get; private set; }
		public string Name { get; set; }
		public string Address { get; set; }
		public int? Port { get; set; }
		public bool SSL { get; set; }
		public bool Readable { get; set; }
		public bool Writeable { get; set; }
		public bool Active { get; private set; }
		public bool Valid { get; set; }
		public bool Enabled { get; private set; }
		public bool ByDiv { get; private set; }
		public bool ByUser { get; private set; }

		/// <summary>
		/// ByDiv and ByUser can only be switched on by Update, so a server stops being default once
		/// any access row ties it to a division or user.
		/// </summary>
		public bool IsDefault { //Is this server available to everyone?
			get {
				return !ByDiv && !ByUser;
			}
		}

		public Server(string inName, string inAddress, string inPort, bool inSSL = false) {
			Name = inName;
			Address = inAddress;
			// A null or empty port leaves Port null. Non-numeric text makes int.Parse throw.
			if (inPort != null && inPort.Length > 0) {
				Port = int.Parse(inPort);
			}
			SSL = inSSL;
			Readable = true;
			Writeable = true;
			Active = true;
			Enabled = true;
			Valid = true;
		}

		public Server(string inName, string inAddress, int? inPort, bool inSSL = false) {
			Name = inName;
			Address = inAddress;
			Port = inPort;
			SSL = inSSL;
			Readable = true;
			Writeable = true;
			Active = true;
			Enabled = true;
			Valid = true;
		}

		public Server(ConnMgr inConnMgr, PrimaryKey inKey, DataRow inRow) {
			Key = inKey;
			Name = inRow["Name"] as string;
			Address = inRow["Address"] as string;
			if (!inRow.IsNull("Port")) {
				// The cast requires the Port column to hold an int.
				Port = (int)inRow["Port"];
			}
			SSL = Query.ExtractBool(inRow, "UseSSL");
			Readable = Query.ExtractBool(inRow, "CanRead");
			Writeable = Query.ExtractBool(inRow, "CanWrite");
			Active = Query.ExtractBool(inRow, "Active");

			// Only the exact text "false" disables the server. A missing setting or any other
			// value leaves it enabled.
			string enabledStr = inConnMgr.ReadLocalSetting("HQServerEnabled_" + Key.Index.ToString());
			Enabled = (enabledStr == null || !enabledStr.Equals("false"));

			Valid = true;
			// The first access row sets ByDiv and ByUser. Later rows for the same server are
			// merged by LoadServers through further Update calls.
			Update(inRow);
		}

		/// <summary>
		/// Nothing is written when the state is unchanged. Otherwise "true" or "false" is stored
		/// under the same key the row constructor reads.
		/// </summary>
		public void Enable(ConnMgr inConnMgr, bool inEnabled) { //Turn this server off/on
			if (inEnabled == Enabled) {
				return;
			}
			Enabled = inEnabled;
			inConnMgr.SaveLocalSetting("HQServerEnabled_" + Key.Index.ToString(), Enabled ? "true" : "false");
		}

		public void Update(DataRow inRow) {
			// The flags only accumulate. For example, a server returned by both a general row and
			// a division row ends with ByDiv true and IsDefault false.
			if (!ByDiv && !inRow.IsNull("FK_Divisions")) {
				ByDiv = true;
			}
			if (!ByUser && !inRow.IsNull("FK_Users")) {
				ByUser = true;
			}
		}

		public override string ToString() {
			return (Name);
		}
	};

	public class ServerManager {
		private ConnMgr mConnMgr;
		private List<Server> mServers;
		private Timer mStatusTimer;

		public ServerManager(ConnMgr inConnMgr) {
			mConnMgr = inConnMgr;
			// LoadServers fills the list and picks the defaults first, so the initial CheckStatus
			// can replace a readonly choice that fails its probe. The timer waits 300000 ms, which
			// is five minutes, before its first run and between runs, and it only exists for
			// MySQL.
			LoadServers();
			CheckStatus(null);
			if (mConnMgr.Protocol == Connection.EConnProtocol.eMySQL) {
				mStatusTimer = new Timer(CheckStatus, null, 300000, 300000);
			}
		}

		private void CheckStatus(object state) { //Make sure all servers in our list are valid and still on the network
			if (mServers == null) {
				return;
			}
			foreach (Server server in mServers) {
				// Only enabled, non-writeable servers are probed. Writeable servers keep whatever
				// Valid value they have.
				if (server.Enabled && !server.Writeable) { //We can always validate the current server, so don't check it
					Query qry = null;
					try {
						Connection conn = mConnMgr.Connect(server, false);
						string sql = "SELECT COUNT(*) FROM Permissions";
						qry = new Query(conn, sql, "system");
						DataTable tbl = qry.Run();
						qry.Close();
						// A server counts as valid only if the count query returns a row and the
						// connection reports no error text.
						bool valid = (tbl.Rows.Count > 0 && string.IsNullOrEmpty(conn.Error));
						server.Valid = valid;
						VELRINIX.App.Logger.gLogger.Debug($"Validated server {server.Address}; valid={valid}");
					}
					catch(Exception ex) {
						// Any exception marks the server invalid. The null-conditional close
						// covers failures that happen before the query object exists.
						server.Valid = false;
						qry?.Close();
						VELRINIX.App.Logger.gLogger.Error(ex, "Could not validate server " + server.Address);
					}
				}
			}

			Server curServer = ReadonlyServer; //Also make sure the readable server, which is what we're using, is valid
			if (curServer != null && !curServer.Valid) {
				// The readonly choice moves to the next enabled, valid server after it, or to null
				// if none remains.
				ReadonlyServer = NextServer(false);
			}
		}

		public List<Server> Servers {
			get {
				return (mServers);
			}
		}

		public static string CurrentSubnets() {
			System.Text.StringBuilder subnets = new System.Text.StringBuilder();
			try {
				foreach (System.Net.NetworkInformation.NetworkInterface n in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()) {
					if (n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up
					    && !n.IsReceiveOnly
					    && n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback) {
						try {
							System.Net.NetworkInformation.IPInterfaceProperties props = n.GetIPProperties();
							for (int i = 0; i < props.UnicastAddresses.Count; i++) {
								byte[] maskBytes = props.UnicastAddresses[i].IPv4Mask.GetAddressBytes();
								// An entry whose mask starts with zero is skipped, as is one whose
								// address and mask lengths differ, so the bytewise AND below stays
								// in range.
								if (maskBytes[0] == 0) {
									continue;  //Found an IPv6 Address
								}
								byte[] addressBytes = props.UnicastAddresses[i].Address.GetAddressBytes();
								if (addressBytes.Length != maskBytes.Length) {
									continue;
								}
								if (subnets.Length > 0) {
									subnets.Append(',');
								}
								subnets.Append('"');
								for (int j = 0; j < addressBytes.Length; j++) {
									if (j > 0) {
										subnets.Append('.');
									}
									int subnetPart = addressBytes[j] & maskBytes[j];
									subnets.Append(subnetPart);
								}
								subnets.Append('"');
							}
						}
						catch {
							//Intentional eat
						}
					}
				}
			}
			catch {
			}
			return (subnets.ToString());
		}

		protected void LoadServers() { //(Re)Load HQ Server list and select which servers we are allowed to use
			string subnets = CurrentSubnets();

			// The query selects active servers with active access rows that are general, for this
			// division, or for this user, with no subnet. When subnets are known, it also accepts
			// the same three scopes limited to a local subnet. The ORDER BY fixes the tie-break
			// order used by SelectDefaultServers and the search order of NextServer.
			string sql = "SELECT hqservers.PK_Index, Name, Address, UseSSL, Port, CanRead, CanWrite, Active, AsPrimary, FK_Divisions, FK_Users FROM hqservers LEFT JOIN hqserveraccess ON hqserveraccess.FK_HQServers=hqservers.PK_Index WHERE hqservers.Active=@Active AND hqserveraccess.Active_=@Active "
										 + " AND ((FK_Divisions IS NULL AND FK_Users IS NULL AND Subnet IS NULL)"
										 + "    OR (FK_Divisions=@FK_Divisions AND FK_Users IS NULL AND Subnet IS NULL)"
										 + "    OR (FK_Divisions IS NULL AND FK_Users=@FK_Users AND Subnet IS NULL)";
			if (subnets.Length > 0) {
				sql += " OR (FK_Divisions IS NULL AND FK_Users IS NULL AND Subnet IN (" + subnets + "))";
				sql += " OR (FK_Divisions=@FK_Divisions AND FK_Users IS NULL AND Subnet IN (" + subnets + "))";
				sql += " OR (FK_Divisions IS NULL AND FK_Users=@FK_Users AND Subnet IN (" + subnets + "))";
			}
			sql += ")";
			sql += " ORDER BY hqserveraccess.Ordinal, hqservers.Ordinal_";

			Query qry = new Query(mConnMgr, sql, "hqservers", false);
			qry.AddInputParameter("@Active", true);
			// Under SQL equality a null parameter never matches, so the division or user branches
			// then select nothing.
			qry.AddInputParameter("@FK_Divisions", mConnMgr.GetDivision()); //May be null which is ok
			qry.AddInputParameter("@FK_Users", mConnMgr.UserKey); //May be null which is ok
			DataTable tbl = qry.Run();
			qry.Close();

			// On a reload the existing list is kept. Rows whose key is already present only update
			// that Server, so its Enabled and Valid state survives, and no entries are removed.
			if (mServers == null) {
				mServers = new List<Server>(tbl.Rows.Count);
			}
			foreach (DataRow row in tbl.Rows) {
				Server server = null;
				PrimaryKey key = new PrimaryKey(row, PrimaryKey.EOwner.eUnknown);
				foreach (Server s in mServers) {
					if (s.Key == key) { //Yes, maybe it was already added because by div or by user
						server = s;
						server.Update(row);
						break;
					}
				}
				if (server == null) { //Didn't find it
					server = new Server(mConnMgr, key, row);
					mServers.Add(server);
				}
			}
			// The defaults are picked again after every load.
			SelectDefaultServers();
		}

		public void SelectDefaultServers() { //Pick which of our allowed servers to use (may be different if server down, etc.)
			if (mServers == null) {
				return;
			}
			// Both choices are cleared first, so each stays null when no enabled server has that
			// capability. Selection looks only at Enabled and the capability flags, not Valid.
			ReadonlyServer = null;
			WriteableServer = null;
			foreach (Server server in mServers) {
				if (server.Enabled) {
					//If there are BOTH Primary and Secondary servers available, the Primaries rule
					//If there is more than one Primary or more than one Secondary for a given level of access, the Division overrides the General
					if (server.Writeable) {
						// For writeable servers in the order general A, division B, user C, A is
						// taken, then B replaces it, then C replaces B. In the order C, B, A, C is
						// kept, since it is neither default nor division-only.
						bool setPrimary = false;
						Server curPrimary = WriteableServer;
						if (curPrimary == null) {
							setPrimary = true;
						}
						else if (curPrimary.IsDefault && !server.IsDefault) {
							setPrimary = true;
						}
						else if (curPrimary.ByDiv && server.ByUser) {
							setPrimary = true;
						}
						if (setPrimary) {
							WriteableServer = server;
						}
					}
					if (server.Readable) {
						bool setSecondary = false;
						Server curSecondary = ReadonlyServer;
						if (curSecondary == null) {
							setSecondary = true;
						}
						else if (curSecondary.IsDefault && !server.IsDefault) {
							setSecondary = true;
						}
						else if (curSecondary.ByDiv && server.ByUser) {
							setSecondary = true;
						}
						if (setSecondary) {
							ReadonlyServer = server;
						}
					}
				}
			}
		}

		/// <summary>
		/// Adding a server does not change WriteableServer or ReadonlyServer.
		/// </summary>
		public void AddServer(Server inServer) { // only used to add a local server
			if (mServers == null) {
				mServers = new List<Server>();
			}
			mServers.Add(inServer);
		}

		public Server WriteableServer { get; set; } = null;
		public Server ReadonlyServer { get; set; } = null;

		public Server CurServer(bool inRequiresWrite) {
			return (inRequiresWrite ? WriteableServer : ReadonlyServer);
		}

		public void ServerIsUnreachable(Server inServer) { //Something failed deep in the connections stack - try another server if we can
			if (inServer == null) {
				return;
			}
			// A writeable server stays valid, so NextServer can still return it. With a single
			// writeable server, the wrap-around search finds that same server again.
			if (!inServer.Writeable) {
				inServer.Valid = false; //Only invalidate servers we aren't using for updates
			}
			if (WriteableServer != null && WriteableServer.Key == inServer.Key) {
				WriteableServer = NextServer(true);
			}
			if (ReadonlyServer != null && ReadonlyServer.Key == inServer.Key) {
				ReadonlyServer = NextServer(false);
			}
		}

		protected Server NextServer(bool inRequiresWrite) {
			// The current server for the mode must be non-null, because its key is read below. If
			// its key is not in the list, pos ends at Count and only the wrap-around search runs.
			Server curSrv = CurServer(inRequiresWrite);
			Server foundSrv = null;
			int pos = 0;
			foreach (Server server in mServers) {
				if (server.Key == curSrv.Key) {
					break;
				}
				++pos;
			}
			// The search runs forward from just after the current server. The second loop restarts
			// at index 0 and may return the current server itself. The result is null when nothing
			// is enabled and valid, or nothing is also writeable when write access is required.
			for (int i = pos + 1; i < mServers.Count; ++i) {
				Server server = mServers[i];
				if (server.Enabled && server.Valid) {
					if (!inRequiresWrite || server.Writeable) { //This test might not be necessary - but just in case...
						foundSrv = server;
						break;
					}
				}
			}
			if (foundSrv == null) {
				for (int i = 0; i < mServers.Count; ++i) {
					Server server = mServers[i];
					if (server.Enabled && server.Valid) {
						if (!inRequiresWrite || server.Writeable) {
							foundSrv = server;
							break;
						}
					}
				}
			}
			return (foundSrv);
		}
	};
}
