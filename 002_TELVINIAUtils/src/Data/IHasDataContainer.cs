/*
 * Exposes an object's IDataContainer through a get-only property.
 */
namespace TELVINIA.Utils.Data
{
  public interface IHasDataContainer
  {
    IDataContainer DataContainer {get;}
  }
}
