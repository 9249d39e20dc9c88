/*
 * A link record that pairs a post with a login, each by an IC/U pair.
 */
namespace FENDANIA.Publish
{	
	public interface IQIPublishPostExternalLogins
	{
		long PostIC { get; set; }
		int PostU { get; set; }
		long LoginIC { get; set; }
		int LoginU { get; set; }
	}
}
