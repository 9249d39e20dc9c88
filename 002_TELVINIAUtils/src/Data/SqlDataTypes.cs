namespace TELVINIA.Utils.Data
{
    /// <summary>
    /// SQL Server type names (lower case, as SQL Server reports them) grouped by how a column
    /// definition treats them.
    /// </summary>
    public static class SqlDataTypes
    {
        /// <summary>
        /// Types that hold numbers.
        /// </summary>
        public static readonly string[] NumericSqlTypeNames = new string[] {
            "tinyint", "smallint", "int", "bigint", "decimal", "numeric", "float", "real", "money", "smallmoney" };

        /// <summary>
        /// Types declared with a length, e.g. nvarchar(50).
        /// </summary>
        public static readonly string[] SqlTypeNamesWithLength = new string[] {
            "char", "varchar", "nchar", "nvarchar", "binary", "varbinary" };
    }
}
