/*
 * Declares a container's path, settable title and read-only skin path.
 */
namespace FENDANIA.Portal.Controls
{
	public interface IContainerBase
	{
		#region Public Members

		string ContainerPath { get; set; }

		string SkinPath { get; }

		string Title { get; set; }

		#endregion Public Members
	}
}
