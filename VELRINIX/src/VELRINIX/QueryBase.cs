/*
 * Wraps one Connection and one DbCommand for running SQL. A QueryBase gets its connection either
 * directly or from ConnMgr.Connect, and every command is built by CreateCommand, which passes the
 * SQL through the virtual VerifySQL first. NonQuery overrides VerifySQL to splice PK_Modified=NULL
 * and PK_User=@PK_User into the SET part of UPDATE, INSERT and REPLACE statements. It then binds
 * @PK_User in UpdateParms just before each execution. The SQL is rewritten when the command is
 * made and the user parameter is added when it runs, so the fields VerifySQL reads must be set
 * before the command exists.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;

namespace VELRINIX
{
  /// <summary>
  /// Summary description for Query.
  /// </summary>
  public abstract class QueryBase
  {
    protected Connection mConn;

    protected DbCommand mCmd;

    protected string mError;

    public QueryBase(Connection inConn) { mConn = inConn; }

    public QueryBase(Connection inConn, string inSQL) { CreateCommand(inConn, inSQL); }

    /// <summary>
    /// mConn is left null when ConnMgr cannot connect. Nothing checks it here, so the failure only
    /// surfaces later, when CreateCommand throws "Invalid connection".
    /// </summary>
    public QueryBase(ConnMgr inMgr, bool inRequiresWriteAccess)
    {
      mConn = inMgr.Connect(inRequiresWriteAccess);
    }

    /// <summary>
    /// Unlike the constructor above, this one fails at once. The exception text carries
    /// ConnMgr.Error and the SQL, so the cause can be read from one message.
    /// </summary>
    public QueryBase(ConnMgr inMgr, string inSQL, bool inRequiresWriteAccess)
    {
      Connection c = inMgr.Connect(inRequiresWriteAccess);
      if (null == c)
        throw new Exception("Invalid connection in QueryBase().\r\n\r\nQueryBase Error=" + (mError ?? "none") + "\r\nConnMgr Error=" + (inMgr.Error ?? "none") + "\r\n\r\n" + inSQL);
      CreateCommand(c, inSQL);
    }

    protected virtual string VerifySQL(string inSQL) { return inSQL; }

    /// <summary>
    /// Ends both the command and the connection. Close(false) disposes only the command, which
    /// leaves the connection open for a following Reset.
    /// </summary>
    public void Close()
    {
      if (mConn != null)
        mConn.Close();

      mCmd?.Dispose();
      mCmd = null;
    }

    public void Close(bool inCloseConn)
    {
      if (inCloseConn && mConn != null)
        mConn.Close();

      mCmd?.Dispose();
      mCmd = null;
    }

    /// <summary>
    /// Builds a new command on the same connection. Any parameters added before are lost with the
    /// old command, so they must be added again after this call.
    /// </summary>
    public void Reset(string inSQL)
    {
      CreateCommand(mConn, inSQL);
    }

    public void Reset(string inSQL, ConnMgr inConnMgr)
    {
      // A dead connection is dropped and a new one made; write access is asked for only when this
      // is a NonQuery.
      if (!mConn.Ping())
      {
        mConn.Kill();
        mConn = inConnMgr.Connect(this is NonQuery);
      }
      CreateCommand(mConn, inSQL);
    }

    protected void Reset()
    {
      mConn.Reset();
    }

    public void SetTimeout(int inTimeout)
    {
      if (null != mCmd)
        mCmd.CommandTimeout = inTimeout;
    }

    /// <summary>
    /// Every command is made here, so VerifySQL always sees the SQL before the provider does.
    /// </summary>
    protected void CreateCommand(Connection inConn, string inSQL)
    {
      if (inConn == null)
      {
        if (mError == null)
          throw new Exception("Invalid connection in CreateCommand.\r\n\r\n" + inSQL);
        
        throw new Exception("Invalid connection in CreateCommand.\r\n\r\nQueryBase Error=" + mError + "\r\n\r\n" + inSQL);
      }

      mConn = inConn;
      // The previous command is disposed before the new one is made, so a Reset never leaves two
      // commands alive on one query.
      mCmd?.Dispose();
      mCmd = null;
      mCmd = mConn.CreateCommand(VerifySQL(inSQL));
    }

    public Connection GetConnection() { return mConn; }

    /// <summary>
    /// Booleans are sent as 1 or 0. For example, true becomes 1.
    /// </summary>
    public void AddInputParameter(string inName, bool inValue) { AddInputParameter(inName, inValue ? 1 : 0); }
    public void AddInputParameter(string inName, PrimaryKey inKey)
    {
      if (inKey == null)
        AddInputParameter(inName, (object)null);
      else
        AddInputParameter(inName, inKey.Index);
    }
    public void AddInputParameter(string inName, object inValue)
    {
      if (inValue != null)
      {
        Type t = inValue.GetType();
        // Enums are unboxed to their underlying int or long so the provider receives a plain
        // number. An enum over any other type, such as byte, is passed on as the enum value
        // itself.
        if (t.IsEnum)
        {
          Type underlyingType = t.GetEnumUnderlyingType();
          if (underlyingType == typeof(int))
            inValue = (int)inValue;
          else if (underlyingType == typeof(long))
            inValue = (long)inValue;
        }
      }
      // Parameters attach to the current mCmd, so they must be added after CreateCommand or Reset.
      mConn.AddInputParameter(inName, inValue, mCmd);
    }
  }

  /// <summary>
  /// A query that changes rows. It stamps PK_Modified and PK_User into writes unless SetMod or
  /// SetUser is turned off.
  /// </summary>
  public class NonQuery : QueryBase
  {
    private PrimaryKey mUserKey; //We need to update the user's mod field giving a primary key.
    private bool mHasUser;
    /// <summary>
    /// When set, Exec, ExecScalar and Run still bind parameters but return 0 without touching the
    /// database.
    /// </summary>
    protected bool mNoExecute;
    /// <summary>
    /// No command is made yet, so Reset(inSQL) must follow. UserKey is null here, so PK_User is
    /// spliced in only if UserKey is set before that Reset.
    /// </summary>
    public NonQuery(Connection inConn, bool inSetMod = true) : base(inConn) { mUserKey = null; mSetMod = inSetMod; }
    public NonQuery(ConnMgr inMgr) : base(inMgr, true) { mUserKey = inMgr.UserKey; }
    public NonQuery(ConnMgr inMgr, bool inSetMod) : base(inMgr, true) { mUserKey = inMgr.UserKey; mSetMod = inSetMod; }
    /// <summary>
    /// The command is built in the body rather than by the base constructor, because VerifySQL
    /// reads mUserKey. That field is assigned only after the base constructor returns.
    /// </summary>
    public NonQuery(ConnMgr inMgr, string inSQL) : base(inMgr, true) { mUserKey = inMgr.UserKey; CreateCommand(mConn, inSQL); }
    public NonQuery(ConnMgr inMgr, string inSQL, bool inSetMod) : base(inMgr, true) { mUserKey = inMgr.UserKey; mSetMod = inSetMod; CreateCommand(mConn, inSQL); }

    private bool mSetUser = true;
    private bool mSetMod = true;

    public bool SetUser { get { return mSetUser; } set { mSetUser = value; } }

    public PrimaryKey UserKey { get { return mUserKey; } set { mUserKey = value; } }

    public bool NoExecute { get { return mNoExecute; } set { mNoExecute = value; } }

    /// <summary>
    /// If the field name already appears anywhere in the SQL, or there is no " SET ", the SQL comes
    /// back unchanged with outAdded false. Example: "UPDATE t SET a=1 WHERE x" becomes "UPDATE t
    /// SET PK_Modified=NULL,a=1 WHERE x". An INSERT written with VALUES has no " SET " and is left
    /// as is.
    /// </summary>
    protected string AddSet(string inSQL, string inFieldName, string inFieldValue, ref bool outAdded)
    {
      outAdded = false;
      if (inSQL.IndexOf(inFieldName) != -1)
        return inSQL;

      string setStr = " SET ";
      int setPos = inSQL.IndexOf(setStr);
      if (setPos < 0)
        return inSQL;
      else
      {
        setPos += setStr.Length;
        string newSQL = inSQL.Substring(0, setPos) + inFieldValue + "," + inSQL.Substring(setPos);
        outAdded = true;
        return newSQL;
      }
    }

    protected override string VerifySQL(string inSQL)
    {
      if (mConn == null)
        return inSQL;

      mHasUser = false;
      string newSQL = inSQL;
      // These prefix tests are case-sensitive, so SQL starting with lowercase "update" is not
      // rewritten.
      bool isUpdate = inSQL.StartsWith("UPDATE");
      bool isInsert = inSQL.StartsWith("INSERT");
      bool isReplace = inSQL.StartsWith("REPLACE");
      if (isUpdate || isInsert || isReplace)
      {
        bool a = false;
        if (mSetMod)
          newSQL = AddSet(newSQL, PrimaryKey.ModField, PrimaryKey.SetMod, ref a);
        if (mUserKey != null && mSetUser)
          newSQL = AddSet(newSQL, PrimaryKey.UserField, PrimaryKey.SetUser, ref mHasUser);
      }
      return newSQL;
    }

    protected void UpdateParms()
    {
      if (mHasUser)
      {
        if (mUserKey != null)
          mUserKey.AddUserParms(this);
        else
          AddInputParameter("@PK_User", (PrimaryKey)null);
      }
    }

    public int Exec()
    {
      UpdateParms();
      if (mNoExecute)
        return 0;
      return mCmd.ExecuteNonQuery();
    }

    public int ExecScalar()
    {
      UpdateParms();
      if (mNoExecute)
        return 0;
      // ExecScalar expects the provider to return a boxed long. Any other type, or null, makes the
      // cast throw.
      return (int)((long)mCmd.ExecuteScalar());
    }

    public int Run() //Returns number of rows affected.
    {
      if (null == mConn)
        throw new Exception("Null connection for NonQuery::Run()");
      // Unlike Exec, Run reopens a closed connection before executing.
      if (!mConn.Connected)
      {
        if (!mConn.Open())
          throw new Exception("Could not open connection");
      }

      UpdateParms();
      if (mNoExecute)
        return 0;
      return mCmd.ExecuteNonQuery();
    }

    public async Task<int> RunAsync() //Returns number of rows affected.
    {
      if (null == mConn)
        throw new Exception("Null connection for NonQuery::Run()");
      if (!mConn.Connected)
      {
        if (!(await mConn.OpenAsync()))
          throw new Exception("Could not open connection");
      }

      UpdateParms();
      if (mNoExecute)
        return 0;
      return await mCmd.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Returns the key reported by Connection.LastID for this command, with Owner eUnknown. Under
    /// NoExecute the key is 0.
    /// </summary>
    public PrimaryKey Run(string inTable) //Returns primary key of inserted row.
    {
      Run();
      if (mNoExecute)
        return new PrimaryKey(0, PrimaryKey.EOwner.eUnknown);
      return new PrimaryKey(mConn.LastID(mCmd), PrimaryKey.EOwner.eUnknown);
    }

    public async Task<PrimaryKey> RunAsync(string inTable) //Returns primary key of inserted row.
    {
      await RunAsync();
      if (mNoExecute)
        return new PrimaryKey(0, PrimaryKey.EOwner.eUnknown);
      return new PrimaryKey(mConn.LastID(mCmd), PrimaryKey.EOwner.eUnknown);
    }

    /// <summary>
    /// For an update, pass the row's key and get it straight back. For an insert, pass null to get
    /// the new row's key, or 0 under NoExecute.
    /// </summary>
    public PrimaryKey Run(PrimaryKey inCurKey) //Returns primary key of inserted row if inCurKey is null.
    {
      Run();
      if (inCurKey != null)
        return inCurKey;
      if (mNoExecute)
        return new PrimaryKey(0, PrimaryKey.EOwner.eUnknown);
      return new PrimaryKey(mConn.LastID(mCmd), PrimaryKey.EOwner.eUnknown);
    }

    public async Task<PrimaryKey> RunAsync(PrimaryKey inCurKey) //Returns primary key of inserted row if inCurKey is null.
    {
      await RunAsync();
      if (inCurKey != null)
        return inCurKey;
      if (mNoExecute)
        return new PrimaryKey(0, PrimaryKey.EOwner.eUnknown);
      return new PrimaryKey(mConn.LastID(mCmd), PrimaryKey.EOwner.eUnknown);
    }
  }
}
