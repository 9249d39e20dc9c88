/*
 * Writes a value to a BinaryWriter as a one-byte type tag followed by its payload, and reads it
 * back the same way. Tags 1 to 19 are the positions of a fixed set of primitive types in typeList
 * and use the native BinaryWriter and BinaryReader encodings. Any other type gets tag 20 and goes
 * through BinaryFormatter on the underlying stream, while null and DBNull get tags 21 and 22 with
 * no payload. Serialize and Deserialize must agree on the list order, so reordering the list or
 * inserting types changes the meaning of stored tags.
 */
using System;
using System.IO;
using System.Collections;

namespace TELVINIA.Utils.Serialization
{
	public class AlternateSerialization
  {
    /// <summary>
    /// The index of each Type in this list is its wire tag. Serialize finds it with IndexOf, and
    /// Deserialize hard-codes the same numbers.
    /// </summary>
    static private ArrayList typeList;

    private const byte nullType = 21;
    private const byte DBNullType = 22;

    static AlternateSerialization()
    {
      typeList = new ArrayList();
      typeList = new ArrayList();
      // Placeholder at index 0. It is a string, not a Type, so IndexOf never returns 0 for a
      // value's type and tag 0 stays unused.
      typeList.Add("");
      typeList.Add(typeof(String));
      typeList.Add(typeof(int));
      typeList.Add(typeof(bool));
      typeList.Add(typeof(DateTime));
      typeList.Add(typeof(decimal));
      typeList.Add(typeof(byte));
      typeList.Add(typeof(char));
      typeList.Add(typeof(float));
      typeList.Add(typeof(double));
      typeList.Add(typeof(sbyte));
      typeList.Add(typeof(short));
      typeList.Add(typeof(long));
      typeList.Add(typeof(ushort));
      typeList.Add(typeof(uint));
      typeList.Add(typeof(ulong));
      typeList.Add(typeof(TimeSpan));
      typeList.Add(typeof(Guid));
      typeList.Add(typeof(IntPtr));
      typeList.Add(typeof(UIntPtr));
    }

    public static void Serialize(BinaryWriter writer, Object value)
    {
      if (value == null)
      {
        writer.Write(nullType);
        return;
      }
      if (value == DBNull.Value)
      {
        writer.Write(DBNullType);
        return;
      }

      Type t = value.GetType();
      // IndexOf compares exact types, so an enum or any type not listed returns -1 and takes the
      // default branch. For example, an int-based enum value is written through BinaryFormatter,
      // not as tag 2.
      int typeIndex = typeList.IndexOf(t);
      
      // Only known types write their tag here; the default branch writes tag 20 itself.
      if (typeIndex != -1)
        writer.Write((byte)typeIndex);
        
      switch(typeIndex)
      {
        case 1: //string
          writer.Write((string)value);
          break;
        case 2: //int
          writer.Write((int)value);
          break;
        case 3: //bool
          writer.Write((bool)value);
          break;
        case 4: //DateTime
          // Only Ticks are stored, so the value is read back with DateTimeKind.Unspecified.
          writer.Write(((DateTime)value).Ticks);
          break;
        case 5: //decimal
          writer.Write((decimal)value);
          break;
        case 6: //byte
          writer.Write((byte)value);
          break;
        case 7: 
          writer.Write((char)value);
          break;
        case 8:
          writer.Write((float)value);
          break;
        case 9:
          writer.Write((double)value);
          break;
        case 10:
          writer.Write((sbyte)value);
          break;
        case 11:
          writer.Write((short)value);
          break;
        case 12:
          writer.Write((long)value);
          break;
        case 13:
          writer.Write((ushort)value);
          break;
        case 14:
          writer.Write((uint)value);
          break;
        case 15:
          writer.Write((ulong)value);
          break;
        case 16:
          writer.Write(((TimeSpan)value).Ticks);
          break;
        case 17:
          writer.Write(((Guid)value).ToByteArray());
          break;
        case 18:
          // The width follows the current process's pointer size, so the reader must run with the
          // same IntPtr.Size to read the right number of bytes.
          if (IntPtr.Size == 4) 
            writer.Write(((IntPtr)value).ToInt32());
          else
            writer.Write(((IntPtr)value).ToInt64());
          break;
        case 19:
          if (UIntPtr.Size == 4) 
            writer.Write(((UIntPtr)value).ToUInt32());
          else
            writer.Write(((UIntPtr)value).ToUInt64());
          break;
        default:
          writer.Write((byte)20);
          System.Runtime.Serialization.Formatters.Binary.BinaryFormatter f = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
          f.Serialize(writer.BaseStream, value);
          break;
      }
    }

    public static object Deserialize(BinaryReader reader)
    {
      // Unknown tags yield null rather than an exception.
      return Deserialize(reader, false);
    }

    public static object Deserialize(BinaryReader reader, bool throwOnUndefinedType)
    {
      byte index = reader.ReadByte();
      switch(index)
      {
        case 1:
          return reader.ReadString();
        case 2:
          return reader.ReadInt32();
        case 3:
          return reader.ReadBoolean();
        case 4:
          return new DateTime(reader.ReadInt64());
        case 5:
          return reader.ReadDecimal();
        case 6:
          return reader.ReadByte();
        case 7:
          return reader.ReadChar();
        case 8:
          return reader.ReadSingle();
        case 9:
          return reader.ReadDouble();
        case 10:
          return reader.ReadSByte();
        case 11:
          return reader.ReadInt16();
        case 12:
          return reader.ReadInt64();
        case 13:
          return reader.ReadUInt16();
        case 14:
          return reader.ReadUInt32();
        case 15:
          return reader.ReadUInt64();
        case 16:
          return new TimeSpan(reader.ReadInt64());
        case 17:
          // Guid.ToByteArray always produces 16 bytes, which matches this fixed-length read.
          return new Guid(reader.ReadBytes(16));
        case 18:
          if (IntPtr.Size == 4) return new IntPtr(reader.ReadInt32());
          return new IntPtr(reader.ReadInt64());
        case 19:
          if (UIntPtr.Size == 4) return new UIntPtr(reader.ReadUInt32());
          return new UIntPtr(reader.ReadUInt64());
        case 20:
          System.Runtime.Serialization.Formatters.Binary.BinaryFormatter f;
          f = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
          return f.Deserialize(reader.BaseStream);
        case nullType:
          return null;
        case DBNullType:
          return DBNull.Value;
        default:
          // Tag 0 and tags above 22 land here. When not throwing, the method returns null and
          // leaves the stream position just after the tag byte.
          if (throwOnUndefinedType)
            throw new ApplicationException("Undefined serialization type: " + index.ToString());
          return null;
      }
    }
  }
}
