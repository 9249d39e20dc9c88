using System;

namespace TELVINIA
{
	/// <summary>
	/// Marks a member as used by the given module (e.g. "QIShop"), as the portal's function modules
	/// record their usage.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
	public class UsageAttribute : Attribute
	{
		public UsageAttribute(string module)
		{
			Module = module;
		}

		public string Module { get; private set; }
	}
}
