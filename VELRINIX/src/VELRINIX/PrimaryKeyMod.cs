/*
 * Extends PrimaryKey with an optional modification time stamp and user key, each read from its
 * column only when the row's table has that column. A column that is absent or cannot be read
 * leaves the matching value null.
 */
using System;

namespace VELRINIX
{
    public class PrimaryKeyMod : PrimaryKey
    {
        private DateTime? mTimeStamp;
        private PrimaryKey mUserKey;

        public PrimaryKeyMod(System.Data.DataRow inRow) : base(inRow, EOwner.eUnknown)
        {
            if (inRow.Table.Columns.Contains(ModField))
            {
                // A value that fails the cast, such as DBNull, is swallowed and TimeStamp stays
                // null.
                try
                {
                    mTimeStamp = (DateTime?)inRow[ModField];
                }
                catch
                { }
            }
            if (inRow.Table.Columns.Contains(UserField))
            {
                // Any failure building the user key leaves mUserKey null.
                try
                {
                    mUserKey = new PrimaryKey(inRow, UserField, EOwner.eUnknown);
                }
                catch
                { }
            }
        }
        public DateTime? TimeStamp
        {
            get
            {
                return mTimeStamp;
            }
        }
    }
}
