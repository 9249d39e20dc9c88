/*
 * Five logical connectives, including negated forms of And and Or.
 */
namespace TELVINIA.Utils.Data
{
  public enum LogicalOperator
  {
    And,
    AndNot,
    Or,
    OrNot,
    Not
  }
}
