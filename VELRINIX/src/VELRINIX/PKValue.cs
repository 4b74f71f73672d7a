using System.Data;

namespace VELRINIX
 {
  /// <summary>
  /// A class that stores a PrimaryKey and a value for that key.
  /// </summary>
  public class PKValue<T>
   {
    /// <summary>
    /// The primary key for the row.
    /// </summary>
    public PrimaryKey Key
     {
      get;
      set;
     }

    /// <summary>
    /// The value returned from the query.
    /// </summary>
    public T Value
     {
      get;
      set;
     }

    /// <summary>
    /// Create a new instance of this class. 
    /// </summary>
    public PKValue(DataRow inRow, string inValueField)
     {
      Key = new PrimaryKey(inRow, PrimaryKey.EOwner.eUnknown);
      // This unboxes the stored object, so T must match the column's runtime type exactly (an
      // Int32 column fails as long); DBNull fails unless T is object.
      Value = (T)inRow[inValueField];
     }

    /// <summary>
    /// Create a copy of this class. 
    /// </summary>
    public PKValue(PKValue<T> inValue)
     {
      Key = inValue.Key;
      Value = inValue.Value;
     }

    /// <summary>
    /// Return a string representation of this value.
    /// </summary>
    public override string ToString()
     {
      // Throws when Value is null.
      return Value.ToString();
     }
   }
 }
