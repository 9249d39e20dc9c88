/*
 * Lists eleven distinct comparison operators, then aliases that reuse their values.
 */
namespace TELVINIA.Utils.Data {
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
    NotLike,

    // Other names the callers use for the operators above.
    Equal = Equals, Eq = Equals, EQ = Equals, EqualsTo = Equals,
    /// <summary>
    /// Aliases share the underlying value, so Enum.ToString on such a value may return either name.
    /// </summary>
    NotEqual = Unequal, NotEquals = Unequal, NotEQ = Unequal,
    Gt = GreaterThan, Greater = GreaterThan, More = GreaterThan,
    GreaterThanOrEquals = GreaterThanOrEqual, GreaterThanEqual = GreaterThanOrEqual, GreaterOrEqual = GreaterThanOrEqual,
    GreaterThanOrEqualsTo = GreaterThanOrEqual, GtEq = GreaterThanOrEqual, Ge = GreaterThanOrEqual, GTE = GreaterThanOrEqual,
    LT = LessThan,
    LessThanOrEquals = LessThanOrEqual, LessThanEqual = LessThanOrEqual, LessOrEqual = LessThanOrEqual,
    LesserThanOrEqualsTo = LessThanOrEqual, LtEq = LessThanOrEqual,
    /// <summary>
    /// LikeOr, Bw and NotLikeOr have no values of their own, so a switch cannot tell them from Like
    /// or NotLike.
    /// </summary>
    LikeOr = Like, Bw = Like, NotLikeOr = NotLike,
    Is = IsNull, Null = IsNull, IsNot = IsNotNull
  }
}
