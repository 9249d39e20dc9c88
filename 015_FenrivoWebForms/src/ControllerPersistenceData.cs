/*
 * Holds one user session's state (last access time, ticket, credentials, NIA SAML data, act-as
 * token and configuration) as XML-serializable properties, and reads or writes it as indented
 * UTF-8 XML in a file. Both file methods build an XmlSerializer for this type and, when a crypto
 * transform is given, route the file stream through a CryptoStream. A file saved with an encryptor
 * has to be loaded with the matching decryptor, and one saved without has to be loaded with a null
 * decryptor.
 */
using Dingo.Authentication.Nia;
using Dingo.Authentication.Nia.Serialization;
using QI;
using System;
using System.IdentityModel.Tokens;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Fenrivo.WebForms;

public class ControllerPersistenceData
{
    [XmlElement]
    public DateTime LastAccess { get; set; }

    [XmlElement]
    public string? SessionTicket { get; set; }

    [XmlElement]
    public string? SessionUserName { get; set; }

    [XmlElement]
    public string? SessionPassword { get; set; }

    // NIA

    [XmlElement]
    public string? NiaSaml2Token { get; set; }

    [XmlElement]
    public string? NiaSessionIndex { get; set; }

    [XmlElement]
    public string? NiaPersonalId { get; set; }

    // ACT-AS

    [XmlElement]
    public string? ActAsToken { get; set; }

    [XmlElement]
    public Configuration? SessionConfiguration { get; set; }

    /// <summary>
    /// The file stream, crypto stream and reader are disposed before the result is returned. The
    /// result is null when the deserialized object is not a ControllerPersistenceData.
    /// </summary>
    public static ControllerPersistenceData? LoadFromFile(string fileName, ICryptoTransform decryptor)
    {
        ControllerPersistenceData? result;
        var xs = new XmlSerializer(typeof(ControllerPersistenceData));
        using (var fs = File.OpenRead(fileName))
        {
            fs.Seek(0, SeekOrigin.Begin);
            if (decryptor != null)
            {
                using var cs = new CryptoStream(fs, decryptor, CryptoStreamMode.Read);
                using var sw = new StreamReader(cs, Encoding.UTF8);
                result = xs.Deserialize(sw) as ControllerPersistenceData;
            }
            else
            {
                using var sw = new StreamReader(fs, Encoding.UTF8);
                result = xs.Deserialize(sw) as ControllerPersistenceData;
            }
        }
        return result;
    }

    /// <summary>
    /// File.Create truncates any existing file of that name. In each branch the using declarations
    /// dispose the XML writer, the stream writer and the crypto stream in reverse order at the end
    /// of the block. That flushes the XML and writes the final cipher block before the file is
    /// closed.
    /// </summary>
    public void SaveToFile(string fileName, ICryptoTransform? encryptor)
    {
        var xs = new XmlSerializer(typeof(ControllerPersistenceData));
        using (var fs = File.Create(fileName))
        {
            if(encryptor != null)
            {
                using var cs = new CryptoStream(fs, encryptor, CryptoStreamMode.Write);
                using var sw = new StreamWriter(cs, Encoding.UTF8);
                using var writer = XmlWriter.Create(sw, new XmlWriterSettings()
                {
                    Encoding = Encoding.UTF8,
                    Indent = true,
                });
                xs.Serialize(writer, this);
            }
            else
            { 
                using var sw = new StreamWriter(fs, Encoding.UTF8);
                using var writer = XmlWriter.Create(sw, new XmlWriterSettings()
                {
                    Encoding = Encoding.UTF8,
                    Indent = true,
                });
                xs.Serialize(writer, this);
            }
        }
    }
}
