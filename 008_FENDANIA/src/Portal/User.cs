#region Using

using System;
using System.Collections.Generic;
using TELVINIA.Utils;
using TELVINIA.Utils.Configuration;
using TELVINIA.Utils.Security;

#endregion

namespace FENDANIA.Portal
{
    /// <summary>
    /// Default Entity for User.
    /// </summary>
    public class User : EntityBase, IUser
    {
        #region object members

        public static string[] EntityProperties
        {
            get { return new[] { "InternalID", "Login", "FirstName", "LastName", "Password", "Active", "LoginType" }; }
        }

        #endregion // object members

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="User"/> class.
        /// </summary>
        public User()
        {
            initialize();
        }

        /// <summary>
        /// Initializes all required information
        /// </summary>
        private void initialize()
        {
            propertiesList.AddRange(EntityProperties);
        }

        #endregion // constructors

        #region Entity Specific

        private readonly Guid _objectUID = new Guid("{5C659149-7479-4be5-8F14-208032EE6584}");

        /// <summary>
        /// UID of this entity type.
        /// </summary>
        public override Guid ObjectUID
        {
            get { return _objectUID; }
        }

        private UInt16 _objectMajorVersion = 1;

        /// <summary>
        /// Entity major version
        /// </summary>
        public override UInt16 ObjectMajorVersion
        {
            get { return _objectMajorVersion; }
        }

        private UInt16 _objectMinorVersion;

        /// <summary>
        /// Entity minor version
        /// </summary>
        public override UInt16 ObjectMinorVersion
        {
            get { return _objectMinorVersion; }
        }

        public Object OrganizationID
        {
            get { return GetPropertyWithNoCheck<Object>("OrganizationID"); }
        }

        public virtual string Login
        {
            get { return GetPropertyWithNoCheck<string>("Login"); }
        }

        public virtual string FirstName
        {
            get { return GetPropertyWithNoCheck<string>("FirstName"); }
        }

        public virtual string LastName
        {
            get { return GetPropertyWithNoCheck<string>("LastName"); }
        }

        public virtual string Password
        {
            get { return GetPropertyWithNoCheck<string>("Password"); }
        }

        public Int32 Active
        {
            get { return GetPropertyWithNoCheck<int>("Active"); }
        }

        public Int32 LoginType
        {
            get { return GetPropertyWithNoCheck<int>("LoginType"); }
        }

        public virtual bool IsAnonymous
        {
            get { return (LoginType == 1); }
        }

        #endregion // Entity Specific

        #region Methods

        public virtual bool ValidatePassword(string password)
        {
            return Password.Equals(password);
        }

        /// <summary>
        /// Returns whether this object equals to the provided one.
        /// This is valid when both objects are the same entity type, and have the same
        /// internal id.
        /// </summary>
        /// <param name="entity">The second entity to compare to.</param>
        /// <returns>Whether both objects are equal.</returns>
        public override bool Equals(IEntity entity)
        {
            return base.InternalIDEquals(entity);
        }

        /// <summary>
        /// Clone the current instance to a new object, with the same data.
        /// </summary>
        /// <returns>A new instance of this object, with same data.</returns>
        public override object Clone()
        {
            var clone = new User();
            CloneTo(clone);
            return clone;
        }

        public virtual void DoLogout()
        {
        }

        #endregion //Methods
    }
}
