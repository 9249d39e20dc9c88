/*
 * A link record that places a tag on a post, with an Order position.
 */
namespace FENDANIA.Publish
{	
	public interface IQIPublishPostTags
	{
		long PostIC { get; set; }
		int PostU { get; set; }
		long TagIC { get; set; }
		int TagU { get; set; }
		int Order { get; set; }
	}
}
