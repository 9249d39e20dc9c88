/*
 * Pairs a type name with its CLR class type, its SQL type class, and its SqlDbType and DbType enum
 * values. All five are set by the constructor and can be changed later through the properties.
 */
using System;
using System.Data;

namespace TELVINIA.Utils.Data
{
    public class SqlDataType
    {
        private String _typeName;
        private System.Type _classType;
        private System.Type _sqlType;
        private SqlDbType _sqlDbType;
        private DbType _dbType;

        /// <summary>
        /// Stores the arguments as given without checking them, so any of the two type references
        /// may be null and the five values need not agree.
        /// </summary>
        public SqlDataType(String typeName, System.Type classType, System.Type sqlType, System.Data.SqlDbType sqldbType, System.Data.DbType dbType)
        {
            _typeName = typeName;
            _classType = classType;
            _sqlType = sqlType;
            _sqlDbType = sqldbType;
            _dbType = dbType;
        }

        public String TypeName
        {
            get { return _typeName; }
            set { _typeName = value; }
        }

        public System.Type ClassType
        {
            get { return _classType; }
            set { _classType = value; }
        }

        public System.Type SqlType
        {
            get { return _sqlType; }
            set { _sqlType = value; }
        }

        public SqlDbType SqlDbType
        {
            get { return _sqlDbType; }
            set { _sqlDbType = value; }
        }

        public DbType DbType
        {
            get { return _dbType; }
            set { _dbType = value; }
        }
    }
}
