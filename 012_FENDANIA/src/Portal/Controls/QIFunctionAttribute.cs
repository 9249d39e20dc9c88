using System;

namespace FENDANIA.Portal
{
	/// <summary>
	/// Names the portal function (qi_Functions entry) a control or page serves.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class QIFunctionAttribute : Attribute
	{
		public QIFunctionAttribute(string functionName)
		{
			FunctionName = functionName;
		}

		public string FunctionName { get; private set; }
	}
}
