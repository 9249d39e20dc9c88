/*
 * Persists an object to a file by serializing it with BinaryFormatter, protecting the bytes with
 * DataProtection in the user store and writing the result as base64 text; Deserialize reverses
 * those steps. Every exception is swallowed: a failed Serialize leaves no sign, and a failed
 * Deserialize returns null.
 */
using System;
using System.IO;
using System.Security;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using TELVINIA.Utils.Security;

namespace TELVINIA.Utils.Serialization
{
	public class SecureFileSerializationHelper
	{
		public static void Serialize(object data, string filePath)
		{
			try
			{
				StreamWriter writer = new StreamWriter(filePath, false);
				try
				{
					MemoryStream ms = new MemoryStream();
					BinaryFormatter formatter = new BinaryFormatter();
					formatter.Serialize(ms, data);
					// GetBuffer returns the stream's whole internal array, which may be longer
					// than ms.Length, so unused trailing bytes are encrypted too.
					byte[] buf = ms.GetBuffer();
					DataProtection dp = new DataProtection();
					string s = dp.EncryptToBase64String(buf, DataProtection.Store.User);
					writer.Write(s);
				}
				finally
				{
					writer.Flush();
					writer.Close();
				}
			}
			catch {}
		}

		public static object Deserialize(string filePath)
		{
			object o = new object();
			try
			{
				StreamReader reader = new StreamReader(filePath);            
				try
				{
					BinaryFormatter formatter = new BinaryFormatter();
					string s = reader.ReadToEnd();
					DataProtection dp = new DataProtection();
					byte[] buf = Convert.FromBase64String(dp.Decrypt(s, DataProtection.Store.User));
					MemoryStream ms = new MemoryStream(buf);
					o = formatter.Deserialize(ms);
				}
				catch
				{
					o = null;
				}
				finally
				{
					reader.Close();
				}
			}
			catch
			{
				o = null;
			}
			return o;
		}
	}
}
