/*
 * Windows Forms list items, tree nodes, menu items and column headers that carry a PrimaryKey or
 * another payload, so entries in a control can be matched back to database records. PKListItem and
 * PKTreeNode pair the key with New, Changed and Deleted flags. New is true whenever the key is
 * null, including when the Key property is assigned later. DataRow constructors build the key from
 * the row and clear New. PKListItem.SetItems rewrites the item's columns and moves itself onto the
 * owning ListView's thread when called from another one. PKItemComparer sorts a ListView of
 * PKListItem entries by the text of one column.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;

namespace VELRINIX
{
  /// <summary>
  /// Summary description for PKWinControl.
  /// </summary>
  public interface IPKItem
  {
    /// <summary>
    /// PKListItem implements this contract. UpdateItems is the hook that refreshes the displayed
    /// columns from the item's own data.
    /// </summary>
    bool InitialCheck { get; set; }
    void UpdateItems();
    /// <summary>
    /// New marks an entry with no database record yet. Changed and Deleted are only stored here and
    /// are read by the code that saves the entries.
    /// </summary>
    bool New { get; set; }
    bool Changed { get; set; }
    bool Deleted { get; set; }
  }

  /// <summary>
  /// ListView row that carries a PrimaryKey. Column 0 is the item's Text, and the later sub-items
  /// follow in the order the caller gives.
  /// </summary>
  public class PKListItem : ListViewItem, IPKItem
  {
    //User defined Keys.
    private PrimaryKey mKey;
    /// <summary>
    /// Nothing in this class sets Changed or Deleted by itself. Callers set them through the
    /// properties, and only the copy constructor carries them over.
    /// </summary>
    protected bool mNew;
    protected bool mChanged;
    protected bool mDeleted;

    //User defined internal flags
    protected bool mInitialCheck;

    /// <summary>
    /// Text-only constructors have no key, so the item starts as New.
    /// </summary>
    public PKListItem(string inText) : base(inText)
    {
      mKey = null;
      mNew = true;
    }

    /// <summary>
    /// The call goes through SetItems, so the given value becomes sub-item 1 after the text.
    /// </summary>
    public PKListItem(string inText, string inItem1) : base(inText)
    {
      mKey = null;
      mNew = true;
      SetItems(inText, new string[] { inItem1 });
    }

    public PKListItem(string[] inItems) : base(inItems)
    {
      mKey = null;
      mNew = true;
    }

    /// <summary>
    /// A null key gives a New item and a non-null key gives an existing one, the same rule the Key
    /// setter applies.
    /// </summary>
    public PKListItem(PrimaryKey inKey) : base("")
    {
      mKey = inKey;
      mNew = (inKey == null);
    }

    public PKListItem(PrimaryKey inKey, string inText) : base(inText)
    {
      mKey = inKey;
      mNew = (inKey == null);
    }

    public PKListItem(PrimaryKey inKey, string[] inItems) : base(inItems)
    {
      mKey = inKey;
      mNew = (inKey == null);
    }

    /// <summary>
    /// The key is read from the row's key columns by PrimaryKey, and a row means the record already
    /// exists, so New is false.
    /// </summary>
    public PKListItem(DataRow inRow) : base("")
    {
      mKey = new PrimaryKey(inRow, PrimaryKey.EOwner.eUnknown);
      mNew = false;
    }

    public PKListItem(DataRow inRow, string inText) : base(inText)
    {
      mKey = new PrimaryKey(inRow, PrimaryKey.EOwner.eUnknown);
      mNew = false;
    }

    /// <summary>
    /// This is the only DataRow constructor that accepts a null row. It falls back to a keyless New
    /// item instead of building a key.
    /// </summary>
    public PKListItem(DataRow inRow, string[] inItems) : base(inItems)
    {
      if (null == inRow)
      {
        mKey = null;
        mNew = true;
        return;
      }

      mKey = new PrimaryKey(inRow, PrimaryKey.EOwner.eUnknown);
      mNew = false;
    }

    //Copy constructor.
    public PKListItem(PKListItem inItem)
    {
      // Rebuilds the columns from the source item, then copies its key and its three flags.
      // InitialCheck is not copied.
      SubItems.Clear();
      Text = inItem.Text;
      int count = inItem.SubItems.Count;
      string[] items = new string[count];
      // The loop starts at 1 because sub-item 0 is the Text, which is already set above.
      for (int i = 1; i < count; ++i)
        items[i] = inItem.SubItems[i].Text;

      SubItems.AddRange(items);

      // The copy holds the same key reference as the source.
      mKey = inItem.mKey;
      mNew = inItem.mNew;
      mChanged = inItem.mChanged;
      mDeleted = inItem.mDeleted;
    }

    //Flagged members.
    public bool InitialCheck { set => mInitialCheck = value; get => mInitialCheck; }

    //IPKItem members.
    public virtual void UpdateItems()
    {
      //You should override this.
    }

    //Commonly overridden methods.
    public delegate void SetItemsDelegate(string inText, string[] inItems);
    /// <summary>
    /// Replaces the text and sub-items. The ListView shown in a form may be updated only from the
    /// thread that owns it.
    /// </summary>
    public virtual void SetItems(string inText, string[] inItems)
    {
      // When called off the UI thread, the call re-enters itself through Invoke on the owner
      // thread and waits there. An item not yet added to a ListView is updated directly.
      if (ListView != null && ListView.InvokeRequired == true)
      {
        SetItemsDelegate dlg = new SetItemsDelegate(SetItems);
        object[] args = { inText, inItems };
        ListView.Invoke(dlg, args);
        return;
      }

      try
      {
        // A null array leaves only the text column.
        if (null == inItems)
        {
          SubItems.Clear();
          SubItems[0].Text = inText;
        }
        else
        {
          // Sub-items are rebuilt only when the column count differs. Example: with inItems of
          // length 2 and SubItems.Count of 3, the else branch overwrites indices 1 and 2 in place.
          if (SubItems.Count != (inItems.Length + 1))
          {
            SubItems.Clear();
            SubItems[0].Text = inText;
            if (null != inItems)
              SubItems.AddRange(inItems);
          }
          else
          {
            // Any exception from either branch is swallowed, so a failed update leaves the item as
            // it was at the point of failure.
            SubItems[0].Text = inText;
            for (int i = 0; i < inItems.Length; ++i)
              SubItems[i + 1].Text = inItems[i];
          }
        }
      }
      catch (Exception) { }
    }

    //Commonly used methods.
    public void SetItems(string[] inItems)
    {
      // Overload where the text is the first array element. Example: {"A","B","C"} gives Text "A"
      // and sub-items "B" and "C". Errors are swallowed as in the other overload, and it does not
      // marshal to the UI thread.
      try
      {
        SubItems.Clear();
        if (null != inItems)
        {
          SubItems[0].Text = inItems[0];

          int i;
          // The array is one shorter than the input because element 0 has become the text.
          string[] items = new string[inItems.Length - 1];
          for (i = 0; i < inItems.Length - 1; ++i)
            items[i] = inItems[i + 1];
          SubItems.AddRange(items);
        }
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Assigning a key also recomputes New, so clearing the key marks the item New again and
    /// setting one marks it existing.
    /// </summary>
    public PrimaryKey Key { set { mKey = value; mNew = (mKey == null); } get { return mKey; } }
    public bool New { set => mNew = value; get => mNew; }
    public bool Changed { set => mChanged = value; get => mChanged; }
    public bool Deleted { set => mDeleted = value; get => mDeleted; }

    public override string ToString()
    {
      return Text;
    }
  }

  /// <summary>
  /// PKListItem with a second key stored beside the main one. Every constructor passes its
  /// remaining arguments to the matching base constructor.
  /// </summary>
  public class PKListItem2 : PKListItem
  {
    private PrimaryKey mOtherKey; //Another FK or record-specific key to be used for quick lookup.

    public PKListItem2(string inText, PrimaryKey inOtherKey) : base(inText)
    {
      mOtherKey = inOtherKey;
    }

    public PKListItem2(PrimaryKey inKey, PrimaryKey inOtherKey) : base(inKey)
    {
      mOtherKey = inOtherKey;
    }

    public PKListItem2(PrimaryKey inKey, string inText, PrimaryKey inOtherKey) : base(inKey, inText)
    {
      mOtherKey = inOtherKey;
    }

    public PKListItem2(PrimaryKey inKey, string[] inItems, PrimaryKey inOtherKey) : base(inKey, inItems)
    {
      mOtherKey = inOtherKey;
    }

    public PKListItem2(DataRow inRow, PrimaryKey inOtherKey) : base(inRow)
    {
      mOtherKey = inOtherKey;
    }

    public PKListItem2(DataRow inRow, string inText, PrimaryKey inOtherKey) : base(inRow, inText)
    {
      mOtherKey = inOtherKey;
    }

    public PKListItem2(DataRow inRow, string[] inItems, PrimaryKey inOtherKey) : base(inRow, inItems)
    {
      mOtherKey = inOtherKey;
    }

    public PKListItem2(PKListItem2 inItem) : base(inItem)
    {
      mOtherKey = inItem.mOtherKey;
    }

    public PrimaryKey OtherKey { set { mOtherKey = value; } get { return mOtherKey; } }
  }

  /// <summary>
  /// TreeNode version of PKListItem with the same key and flag rules. It does not declare IPKItem
  /// and has no column handling.
  /// </summary>
  public class PKTreeNode : TreeNode
  {
    //User defined Keys.
    protected PrimaryKey mKey;
    protected bool mNew;
    protected bool mChanged;
    protected bool mDeleted;

    //User defined internal flags
    protected bool mInitialCheck;

    public PKTreeNode(string inText) : base(inText)
    {
      mKey = null;
      mNew = true;
    }

    /// <summary>
    /// As in PKListItem, a null key means New.
    /// </summary>
    public PKTreeNode(PrimaryKey inKey) : base("")
    {
      mKey = inKey;
      mNew = (inKey == null);
    }

    public PKTreeNode(PrimaryKey inKey, string inText) : base(inText)
    {
      mKey = inKey;
      mNew = (inKey == null);
    }

    public PKTreeNode(DataRow inRow) : base("")
    {
      mKey = new PrimaryKey(inRow, PrimaryKey.EOwner.eUnknown);
      mNew = false;
    }

    public PKTreeNode(DataRow inRow, string inText) : base(inText)
    {
      mKey = new PrimaryKey(inRow, PrimaryKey.EOwner.eUnknown);
      mNew = false;
    }

    /// <summary>
    /// Copies Text, key and flags only. Child nodes and InitialCheck are not copied.
    /// </summary>
    public PKTreeNode(PKTreeNode inItem)
    {
      Text = inItem.Text;
      mKey = inItem.mKey;
      mNew = inItem.mNew;
      mChanged = inItem.mChanged;
      mDeleted = inItem.mDeleted;
    }

    //Flagged members.
    public bool InitialCheck { set => mInitialCheck = value; get => mInitialCheck; }

    //Commonly used methods.
    public PrimaryKey Key { set { mKey = value; mNew = (mKey == null); } get { return mKey; } }
    public bool New { set => mNew = value; get => mNew; }
    public bool Changed { set => mChanged = value; get => mChanged; }
    public bool Deleted { set => mDeleted = value; get => mDeleted; }

    public override string ToString()
    {
      return Text;
    }
  }

  /// <summary>
  /// Menu item that carries a PrimaryKey. The parameterless constructor leaves the key at its
  /// default of null.
  /// </summary>
  public class PKMenuItem : ToolStripMenuItem
  {
    protected PrimaryKey mKey; //Unique ID of menu item (used for sorting).

    public PKMenuItem() : base() { }

    public PKMenuItem(string inText) : base(inText)
    {
      mKey = null;
    }

    /// <summary>
    /// Passes a null image and wires inHandler as the Click handler.
    /// </summary>
    public PKMenuItem(PrimaryKey inKey, string inText, System.EventHandler inHandler) : base(inText, null, inHandler)
    {
      mKey = inKey;
    }

    public PrimaryKey Key { set => mKey = value; get => mKey; }
  }

  /// <summary>
  /// Adds a typed Data payload. Construction is the same as the base class.
  /// </summary>
  public class PKMenuItem<T> : PKMenuItem
  {
    public T Data { set; get; }

    public PKMenuItem() : base() { }
    public PKMenuItem(string inText) : base(inText) { }
    public PKMenuItem(PrimaryKey inKey, string inText, System.EventHandler inHandler) : base(inKey, inText, inHandler) { }
  }  

  /// <summary>
  /// Menu item that carries any object, passed with the click handler and no image.
  /// </summary>
  public class ObjectMenuItem : ToolStripMenuItem
  {
    private object mObject; 

    public ObjectMenuItem(object inObject, string inText, System.EventHandler inHandler) : base(inText, null, inHandler)
    {
      mObject = inObject;
    }

    public object Object { set => mObject = value;get => mObject; }
  }

  /// <summary>
  /// Typed variant. It derives straight from ToolStripMenuItem, not from ObjectMenuItem, so code
  /// that checks for ObjectMenuItem does not match it.
  /// </summary>
  public class ObjectMenuItem<T> : ToolStripMenuItem
  {
    private T mObject;

    public ObjectMenuItem(T inObject, string inText, System.EventHandler inHandler) : base(inText, null, inHandler)
    {
      mObject = inObject;
    }

    public T Object { set => mObject = value; get => mObject; }
  }
  /// <summary>
  /// ObjectMenuItem with a second untyped payload.
  /// </summary>
  public class ObjectMenuItem2 : ObjectMenuItem
  {
    private object mObject2;

    public ObjectMenuItem2(object inObject, object inObject2, string inText, System.EventHandler inHandler) : base(inObject, inText, inHandler)
    {
      mObject2 = inObject2;
    }

    public object Object2 { set => mObject2 = value; get => mObject2; }
  }

  //These menu items are enabled/disabled based on if something is selected.
  public class PKTSMenuItem : ToolStripMenuItem
  {
    private PrimaryKey mKey; //Unique ID of menu item (used for sorting).
    private bool mCanEnable = true; //Does this menu item automatically get enabled/disabled

    public PKTSMenuItem(PrimaryKey inKey, string inText, System.EventHandler inHandler) : base(inText, null, inHandler)
    {
      mKey = inKey;
    }

    public PKTSMenuItem(string inText) : base(inText)
    {
    }

    public PrimaryKey Key { set => mKey = value; get => mKey; }
    public bool CanEnable { set => mCanEnable = value; get => mCanEnable; }
  }

  /// <summary>
  /// Adds a typed Data payload while keeping the Key and CanEnable behaviour of PKTSMenuItem.
  /// </summary>
  public class PKTSMenuItem<T> : PKTSMenuItem
  {
    public PKTSMenuItem(string inText) : base(inText) { }

    public PKTSMenuItem(PrimaryKey inKey, string inText, System.EventHandler inHandler) : base(inKey, inText, inHandler) { }

    public T Data { set; get; }
  }

  /// <summary>
  /// Compares ListView items by the text of column mColumn. Both items are expected to be
  /// PKListItem and to have a sub-item at that index.
  /// </summary>
  public class PKItemComparer : IComparer
  {
    protected int mColumn;
  
    public PKItemComparer(int inColumn)
    {
      mColumn = inColumn;
    }
    
    /// <summary>
    /// Installs itself as the list's sorter, so no separate assignment is needed after
    /// construction.
    /// </summary>
    public PKItemComparer(int inColumn, ListView inLVC)
    {
      mColumn = inColumn;
      inLVC.ListViewItemSorter = this;
    }
  
    public int Compare(object x, object y)
    {
      PKListItem x1 = x as PKListItem;
      PKListItem y1 = y as PKListItem;
  
      // The comparison ignores case. Example: "apple" and "Apple" compare equal, and a negative
      // result puts x first.
      int result = string.Compare( x1.SubItems[mColumn].Text, y1.SubItems[mColumn].Text, true);
      // Ties in the first column fall back to the second column, where both items have one.
      if (result == 0 && mColumn == 0 && x1.SubItems.Count > 1 && y1.SubItems.Count > 1)
        result = string.Compare(x1.SubItems[1].Text, y1.SubItems[1].Text, true);
      // When two column-0 texts tie and either item lacks a second column, the result stays 0 and
      // their order is left to the ListView.
      return result;
    }
  }

  /// <summary>
  /// Column header that carries a PrimaryKey together with its caption and width in pixels.
  /// </summary>
  public class PKColumnHeader : ColumnHeader
  {
    protected PrimaryKey mKey;

    public PKColumnHeader(PrimaryKey inKey, string inText, int inWidth)
    {
      mKey = inKey;
      this.Text = inText;
      this.Width = inWidth;
    }

    public PrimaryKey Key { set => mKey = value; get => mKey; }
  }

  /// <summary>
  /// Adds a typed Data payload to the header.
  /// </summary>
  public class PKColumnHeader<T> : PKColumnHeader
  {
    public T Data { set; get; }

    public PKColumnHeader(PrimaryKey inKey, string inText, int inWidth) : base(inKey, inText, inWidth) { }
  }

}
