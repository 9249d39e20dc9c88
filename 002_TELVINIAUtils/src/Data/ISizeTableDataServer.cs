/*
 * Defines a data server for a size table. Categories with variants are added, and one variant is
 * chosen by category and variant name. Cell members, added by caption and type, are then read,
 * written and enabled as a current value, by index or by caption.
 */
namespace TELVINIA.Utils.Data
{
  /// <summary>
  /// Interface dataserveru pro stanovení rozměrů vyráběného výrobku
  /// </summary>
  public interface ISizeTableDataServer
  {
    /// <summary>
    /// Initialization and data loading each come as a Begin and End pair.
    /// </summary>
    void BeginInit();
    void EndInit();

    void BeginLoadData();
    void EndLoadData();

    void	    AddCategory(ISizeTableCategory category);
    void	    RemoveCategory(ISizeTableCategory category);
    ISizeTableCategory[]  SourceCategories {get;}

    void AddCellMember(string caption, SizeTableCellMemberType type);
    void RemoveCellMember(string caption, SizeTableCellMemberType type);

    void SelectVariant(string categoryName, string variantName);
    bool SetValue(object value);
    object GetValue();

    void SetCellEnable(int index, bool enable);
    bool  GetCellEnable(int index);
    void SetCellEnable(string cellMemberCaption, bool enable);
    bool GetCellEnable(string cellMemberCaption);
    void SetAllCellsEnable(bool enable);

    bool SetValue(object value, int index);
    bool SetValue(object value, string cellMemberCaption);
    object GetValue(int index);
    object GetValue(string cellMemberCaption);
  }
}
