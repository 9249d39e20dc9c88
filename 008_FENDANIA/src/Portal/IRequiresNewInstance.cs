/*
 * A contract for objects that hand out an instance through GetInstance, typed as object.
 */
namespace FENDANIA.Portal
{
	public interface IRequiresNewInstance
	{
		object GetInstance();
	}
}
