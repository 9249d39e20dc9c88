/*
 * A link record that pairs a post with an attachment by their IC/U pairs.
 */
namespace FENDANIA.Publish
{
	public interface IQIPublishPostAttachmentRelations
	{
		long PostIC { get; set; }
		int PostU { get; set; }
		long AttachmentIC { get; set; }
		int AttachmentU { get; set; }
	}
}
