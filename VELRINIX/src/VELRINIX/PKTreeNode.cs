using System.Windows.Forms;
using System.Data;

namespace VELRINIX
 {
  /// <summary>
  /// A generic form of PKTreeNode.
  /// </summary>
  public class PKTreeNode<T> : PKTreeNode
   {
    /// <summary>
    /// Create a new instance of this class.
    /// </summary>
    public PKTreeNode(string inText) : base(inText)
     {
     }
 
    /// <summary>
    /// Create a new instance of this class.
    /// </summary>
    public PKTreeNode(PrimaryKey inKey) : base(inKey)
     {
     }
 
    /// <summary>
    /// Create a new instance of this class.
    /// </summary>
    public PKTreeNode(PrimaryKey inKey, string inText) : base(inKey, inText)
     {
     }
 
    /// <summary>
    /// Create a new instance of this class.
    /// </summary>
    public PKTreeNode(DataRow inRow) : base(inRow)
     {
     }

    /// <summary>
    /// Create a new instance of this class.
    /// </summary>
    public PKTreeNode(DataRow inRow, string inText) : base(inRow, inText)
     {
     }
 
    /// <summary>
    /// Create a new instance of this class.
    /// </summary>
    public PKTreeNode(PKTreeNode inItem) : base(inItem)
     {
     }
   }
 }
