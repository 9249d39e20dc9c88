/*
 * Carries the entity whose save failed, alongside the SQL error details inherited from
 * SqlQueryException.
 */
using System;
using System.Runtime.Serialization;
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
	public class EntitySaveException : SqlQueryException
	{
		private IEntity _entity;

		#region construction

        public EntitySaveException(IEntity entity, string message)
            : base(message)
        {
            _entity = entity;
        }

        public EntitySaveException(IEntity entity, string message, Exception innerException)
            : base(message, innerException)
        {
            _entity = entity;
        }

        /// <summary>
        /// The base receives the query before the message, the reverse of this constructor's
        /// parameter order.
        /// </summary>
        public EntitySaveException(IEntity entity, string message, string sqlQuery, Exception innerException)
            : base(sqlQuery, message, innerException)
        {
            _entity = entity;
        }

        #region ISerializable Members

        /// <summary>
        /// Only base state is read here; the entity is not restored, so Entity is null on a
        /// deserialized instance.
        /// </summary>
        protected EntitySaveException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion

		#endregion construction

		#region properties

		public IEntity Entity
		{
			get { return _entity; }
		}
		#endregion properties

	}
}
