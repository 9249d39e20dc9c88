/*
 * Has a single member, unknown, which is also its zero default.
 */
namespace TELVINIA.Utils.Data
{
  public enum SizeTableCellMemberType
  {		
    unknown
  }
}
