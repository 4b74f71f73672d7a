using System;
using System.Data;

namespace VELRINIX
{
    /// <summary>
    /// The key of a database row: its PK_Index value, and what kind of record owns it.
    /// </summary>
    public class PrimaryKey
    {
        /// <summary>
        /// Who owns a keyed row; stored as its int value in translations.Owner.
        /// </summary>
        public enum EOwner
        {
            eUnknown = 0,
            eReport = 1,
            eStringLiteral = 2
        }

        #region Field names spliced into SQL
        public static readonly string WhereClause = "PK_Index=@PK_Index";
        public static readonly string ModField = "PK_Modified";
        public static readonly string SetMod = "PK_Modified=NULL";
        public static readonly string UserField = "PK_User";
        public static readonly string SetUser = "PK_User=@PK_User";
        #endregion

        public long Index { get; private set; }
        public EOwner Owner { get; private set; }

        public PrimaryKey(long inIndex, EOwner inOwner)
        {
            Index = inIndex;
            Owner = inOwner;
        }

        /// <summary>
        /// A boxed value, such as a DataRow cell; any integer type is taken, and a NULL column gives 0.
        /// </summary>
        public PrimaryKey(object inValue, EOwner inOwner) : this(inValue is DBNull ? 0 : Convert.ToInt64(inValue), inOwner)
        {
        }

        public PrimaryKey(DataRow inRow, EOwner inOwner) : this(inRow, "PK_Index", inOwner)
        {
        }

        public PrimaryKey(DataRow inRow, string inField, EOwner inOwner) : this(inRow[inField], inOwner)
        {
        }

        public void AddWhereParms(QueryBase inQuery)
        {
            inQuery.AddInputParameter("@PK_Index", Index);
        }

        public void AddUserParms(NonQuery inQuery)
        {
            inQuery.AddInputParameter("@PK_User", Index);
        }

        #region Operators
        public static bool operator ==(PrimaryKey inKey1, PrimaryKey inKey2)
        {
            if ((object)inKey1 == null || (object)inKey2 == null)
                return (object)inKey1 == (object)inKey2;
            return inKey1.Index == inKey2.Index;
        }

        public static bool operator !=(PrimaryKey inKey1, PrimaryKey inKey2)
        {
            return !(inKey1 == inKey2);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as PrimaryKey);
        }

        public override int GetHashCode()
        {
            return Index.GetHashCode();
        }
        #endregion
    }
}
