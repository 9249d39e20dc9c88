using System.Collections.Generic;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
	/// <summary>
	///	Represents a factory of entities identified by IC and U.
	/// </summary>
	public interface IQIEntityFactory<T> : IEntityFactory<T>, IEntityFactory where T : IEntity
	{
		#region Members

		/// <summary>
		/// Returns the entity identified by the IC and U pair.
		/// </summary>
		T GetEntityByICU(long ic, int u);

		/// <summary>
		/// Returns at most maxCount entities from the given IDs that match subCondition, sorted by
		/// orderBy.
		/// </summary>
		IEnumerable<T> GetEntitiesByICUList(IList<QIObjectID> ICUList, Condition subCondition, string orderBy, int maxCount);

		int GetEntitiesCount(IList<QIObjectID> ICUList, Condition subCondition);

		/// <summary>
		/// Reserves a temporary IC and U pair for a new entity.
		/// </summary>
		void CreateTempICU(out long ic, out int u);

		#endregion Members
	}
}
