/*
 * Wraps a PrimaryKey together with new, changed, deleted and initial-check flags, taking the key
 * directly or building it from a DataRow, optionally from a named field. The generic subclass adds
 * a Data value of type T alongside the key. An item counts as new exactly while it has no key.
 */
using System.Data;

namespace VELRINIX
{
    public class PKItem : IPKItem
    {
        public PrimaryKey Key
        {
            get; set;
        }

        public PKItem()
        { }
        public PKItem(PrimaryKey inKey)
        {
            Key = inKey;
        }
        public PKItem(DataRow inRow)
        {
            Key = new PrimaryKey(inRow, PrimaryKey.EOwner.eUnknown);
        }
        public PKItem(DataRow inRow, string inField)
        {
            Key = new PrimaryKey(inRow, inField, PrimaryKey.EOwner.eUnknown);
        }
        /// <summary>
        /// Derived only from Key, so an item stops being new once any key is assigned; writes to
        /// this property are ignored.
        /// </summary>
        public bool New
        {
            get
            {
                return Key == null;
            }
            set
            {
                // New follows the key, so there is nothing to store.
            }
        }

        public bool InitialCheck
        {
            get;
            set;
        }

        public virtual void UpdateItems()
        {
            //You should override this.
        }

        public bool Changed
        {
            get;
            set;
        }

        public bool Deleted
        {
            get;
            set;
        }
    }

    public class PKItem<T> : PKItem
    {
        private T mData;
        public PKItem()
        { }
        /// <summary>
        /// The base constructor already sets Key; this assigns the same key again.
        /// </summary>
        public PKItem(PrimaryKey inKey) : base(inKey)
        {
            Key = inKey;
        }
        /// <summary>
        /// Base already built a key from this row; a second PrimaryKey is built here and replaces
        /// it.
        /// </summary>
        public PKItem(DataRow inRow) : base(inRow)
        {
            Key = new PrimaryKey(inRow, PrimaryKey.EOwner.eUnknown);
        }
        public PKItem(DataRow inRow, string inField) : base(inRow, inField)
        {
            Key = new PrimaryKey(inRow, inField, PrimaryKey.EOwner.eUnknown);
        }
        public T Data
        {
            get
            {
                return mData;
            }
            set
            {
                mData = value;
            }
        }
    }
}
