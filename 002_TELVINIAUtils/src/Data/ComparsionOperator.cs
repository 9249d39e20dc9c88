namespace TELVINIA.Utils.Data {
  /// <summary>
  /// Includes unary operators (IsNull, IsNotNull) that need no comparison value, and In, which
  /// takes a set of values.
  /// </summary>
  public enum ComparsionOperator {
    Equals,
    GreaterThan,
    GreaterThanOrEqual,
    LessThan,
    LessThanOrEqual,
    Unequal,
    In,
    Like,
    IsNull,
    IsNotNull,
    NotLike
  }
}
