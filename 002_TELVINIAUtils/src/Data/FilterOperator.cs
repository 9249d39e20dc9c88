/*
 * Lists seven filter comparisons, without null tests, In or NotLike.
 */
namespace TELVINIA.Utils.Data
{
  public enum FilterOperator
  {
    Equals,
    DoesNotEquals,
    IsGreaterThen,
    IsGreaterThenOrEqualTo,
    IsLessThen,
    IsLessThenOrEqualTo,
    Like
  }
}
