namespace FENDANIA.Publish
{	
	/// <summary>
	/// Links a post to an organization.
	/// </summary>
	public interface IQIPublishPostOrganization
	{
		long PostIC { get; set; }
		int PostU { get; set; }
		long OrganizationIC { get; set; }
		int OrganizationU { get; set; }
	}
}
