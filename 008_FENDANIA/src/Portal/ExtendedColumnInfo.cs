using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
    /// <summary>
    /// A column added to an entity table at run time (an extended attribute). It is always
    /// nullable, since the table may already hold rows.
    /// </summary>
    public class ExtendedColumnInfo : SqlColumnInfo
    {
        public ExtendedColumnInfo(string name, string dataTypeName, int length, byte precision, int scale, string description, string defaultValue, string collation)
            : base(name, dataTypeName, length, precision, scale, true, description, defaultValue, collation)
        {
        }
    }
}
