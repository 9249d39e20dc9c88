/*
 * Lets an object list the serialization types it supports and serialize in one of them to a
 * stream.
 */
using System.IO;

namespace FENDANIA.Portal
{
	public interface ICustomSerialization
	{
		bool SupportsSerialization(string serializationType);
		string[] SupportedSerializationTypes{ get; }
		void Serialize(string serializationType, Stream serializationStream);
	}
}
