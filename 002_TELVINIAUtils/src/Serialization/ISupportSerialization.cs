/*
 * Lets an object hook into XML serialization through a default ISerializer. Serialize returns a
 * node for one value with its descriptor and parent. EndSerialization takes a result node and
 * returns one in its place.
 */
using System.ComponentModel;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Xml;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Diagnostics;
using TELVINIA.Utils.Globalization;
using TELVINIA.Utils.Logging;

namespace TELVINIA.Utils.Serialization {
  /// <summary>
  /// Interface supports serialization of the interfaced object.
  /// </summary>
  public interface ISupportSerialization {
    void BeginSerialization(ISerializer defaultSerializer);
    XmlNode EndSerialization(ISerializer defaultSerializer, XmlNode resultNode);
    XmlNode Serialize(ISerializer defaultSerializer, object val, PropertyDescriptor pd, object parentObject);
  }
}
