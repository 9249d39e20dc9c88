/*
 * Turns a value, with its property descriptor and owning object, into an XmlNode.
 */
using System.ComponentModel;
using System.Drawing.Text;
using System.Xml;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Graphics;

namespace TELVINIA.Utils.Serialization {
  public interface ISerializer {
    XmlNode Save(object val, PropertyDescriptor pi, object parentObject);
  }
}
