// Part of the replacement for Devart's dotConnect for MySQL: a command, its parameters and a data
// adapter, each handing on to MySqlConnector.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Connector = MySqlConnector;

namespace Devart.Data.MySql
{
    public class MySqlCommand : DbCommand
    {
        private readonly Connector.MySqlCommand mInner = new Connector.MySqlCommand();
        private readonly MySqlParameterCollection mParameters = new MySqlParameterCollection();
        private MySqlConnection mConnection;

        public MySqlCommand(string inSQL, MySqlConnection inConnection)
        {
            mInner.CommandText = inSQL;
            mConnection = inConnection;
        }

        /// <summary>The key of the row that the last INSERT added.</summary>
        public long InsertId { get { return mInner.LastInsertedId; } }

        public override string CommandText { get { return mInner.CommandText; } set { mInner.CommandText = value; } }
        public override int CommandTimeout { get { return mInner.CommandTimeout; } set { mInner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return mInner.CommandType; } set { mInner.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return mInner.UpdatedRowSource; } set { mInner.UpdatedRowSource = value; } }
        /// <summary>
        /// Setting the connection throws here, whereas Devart's command lets it be assigned. In
        /// this stub only the constructor binds a connection.
        /// </summary>
        protected override DbConnection DbConnection { get { return mConnection?.mInner; } set { throw new NotSupportedException(); } }
        protected override DbParameterCollection DbParameterCollection { get { return mParameters; } }
        /// <summary>
        /// A transaction set here is stored but never handed to the inner command, so commands run
        /// outside it, unlike Devart's.
        /// </summary>
        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel() { mInner.Cancel(); }
        /// <summary>
        /// Prepare does nothing in this stub. Devart's command prepares the statement on the
        /// server.
        /// </summary>
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new MySqlParameter(null, null); }

        public override int ExecuteNonQuery() { return Execute(() => mInner.ExecuteNonQuery()); }
        public override object ExecuteScalar() { return Execute(() => mInner.ExecuteScalar()); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return Execute(() => mInner.ExecuteReader(behavior)); }

        /// <summary>Binds the connection and the parameters as they stand, then runs the call.</summary>
        private T Execute<T>(Func<T> inCall)
        {
            mInner.Connection = mConnection?.mInner;
            mInner.Parameters.Clear();
            foreach (MySqlParameter p in mParameters)
                mInner.Parameters.Add(new Connector.MySqlParameter(p.ParameterName, p.Value ?? DBNull.Value) { Direction = p.Direction });
            try
            {
                return inCall();
            }
            catch (Connector.MySqlException e)
            {
                throw mConnection?.Raise(e) ?? new MySqlException(e);
            }
        }
    }

    public class MySqlParameter : DbParameter
    {
        public MySqlParameter(string inName, object inValue)
        {
            ParameterName = inName;
            Value = inValue;
        }

        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { }
    }

    public class MySqlParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> mList = new List<DbParameter>();

        public override int Count { get { return mList.Count; } }
        public override object SyncRoot { get { return mList; } }
        public override int Add(object value) { mList.Add((DbParameter)value); return mList.Count - 1; }
        public override void AddRange(Array values) { mList.AddRange(values.Cast<DbParameter>()); }
        public override void Clear() { mList.Clear(); }
        public override bool Contains(object value) { return mList.Contains(value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)mList).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return mList.GetEnumerator(); }
        public override int IndexOf(object value) { return mList.IndexOf((DbParameter)value); }
        public override int IndexOf(string parameterName) { return mList.FindIndex(x => x.ParameterName == parameterName); }
        public override void Insert(int index, object value) { mList.Insert(index, (DbParameter)value); }
        public override void Remove(object value) { mList.Remove((DbParameter)value); }
        public override void RemoveAt(int index) { mList.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { mList.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return mList[index]; }
        protected override DbParameter GetParameter(string parameterName) { return mList[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { mList[index] = value; }
        protected override void SetParameter(string parameterName, DbParameter value) { mList[IndexOf(parameterName)] = value; }
    }

    /// <summary>
    /// Each Fill runs the command once and fills a table for each of its result sets, as any
    /// DbDataAdapter does.
    /// </summary>
    public class MySqlDataAdapter : DbDataAdapter
    {
        public MySqlDataAdapter(MySqlCommand inSelectCommand)
        {
            SelectCommand = inSelectCommand;
        }
    }
}
