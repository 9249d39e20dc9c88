/*
 * Exposes one step that finishes a complementary temp-table import, returning a bool.
 */
namespace FENDANIA.Portal
{
	public interface IComplementaryImportHandler
	{
		bool FinishImportComplementaryTempTable();
	}
}
