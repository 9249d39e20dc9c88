/*
 * Holds any object inside a Control; the object is set once in the constructor and read back
 * through WrappedObject.
 */
using System;
using System.Web.UI;

namespace FENDANIA.Portal.controls {
    public class ObjectWrapperControl : Control {
        private Object _wrappedObject;
        public ObjectWrapperControl(Object wrappedObject) {
            _wrappedObject = wrappedObject;
        }
        public Object WrappedObject { get { return _wrappedObject; } }
    }
}
