/*
 * A named category with a position and an array of variants.
 */
namespace TELVINIA.Utils.Data
{
  public interface ISizeTableCategory {
    string Name {get;}
    int Position {get;}
    ISizeTableVariant[] Variants {get;}
  }
}
