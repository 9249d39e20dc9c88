/*
 * A web control that only holds one object of any type, fixed at construction.
 */
using System.Web.UI;

namespace FENDANIA.Portal.Common
{
	public class ObjectWrapperControl: Control
	{
		public ObjectWrapperControl(object wrappedObject)
		{
			WrappedObject = wrappedObject;
		}

		public object WrappedObject { get; }
	}
}
