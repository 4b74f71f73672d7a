using System.Data;

namespace VELRINIX
 {
  /// <summary>
  /// The same as PKListItem, but you can also attach some generic data if needed.
  /// </summary>
  public class PKListItem<T> : PKListItem
   {
    /// <summary>
    /// Stays default(T), null for reference types, unless set through Data or by the (string, T) or
    /// copy constructor.
    /// </summary>
    private T mData;

    /// <summary>
    /// Create a new instance of this class.
    /// </summary>
    public PKListItem(string inText) : base(inText)
     {
     }

    /// <summary>
    /// Create a new instance of this class.
    /// </summary>
    public PKListItem(string inText, T inData) : base(inText)
     {
      mData = inData;
     }
 
    /// <summary>
    /// Create a new instance of this class.
    /// </summary>
    public PKListItem(PrimaryKey inKey) : base(inKey)
     {
     }
 
    /// <summary>
    /// Create a new instance of this class.
    /// </summary>
    public PKListItem(PrimaryKey inKey, string inText) : base(inKey, inText)
     {
     }
 
    /// <summary>
    /// Create a new instance of this class.
    /// </summary>
    public PKListItem(PrimaryKey inKey, string[] inItems) : base(inKey, inItems)
     {
     }
 
    /// <summary>
    /// Create a new instance of this class.
    /// </summary>
    public PKListItem(DataRow inRow) : base(inRow)
     {
     }

    /// <summary>
    /// Create a new instance of this class.
    /// </summary>
    public PKListItem(DataRow inRow, string inText) : base(inRow, inText)
     {
     }
 
    /// <summary>
    /// Create a new instance of this class.
    /// </summary>
    public PKListItem(DataRow inRow, string[] inItems) : base(inRow, inItems)
     {
     }

    /// <summary>
    /// Create a new instance of this class.
    /// </summary>
    public PKListItem(PKListItem<T> inItem) : base(inItem)
     {
      // For a reference type T both items share one data object, so changes through either item's
      // Data show in both; a value type T is copied.
      mData = inItem.mData;
     }

    /// <summary>
    /// Get or set the attached data.
    /// </summary>
    public T Data
     {
      get { return mData; }
      set { mData = value; }
     }
   }
 }
