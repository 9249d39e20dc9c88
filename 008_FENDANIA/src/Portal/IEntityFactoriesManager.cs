/*
 * Registers, removes and looks up factories by an object key or by a type parameter.
 */
namespace FENDANIA.Portal
{
    public interface IEntityFactoriesManager
    {
        void AddFactory(object factoryId, object factoryInstance);
        void RemoveFactory(object factoryId);

        object GetFactory(object factoryId);
        object GetFactory<T>();
    }
}
