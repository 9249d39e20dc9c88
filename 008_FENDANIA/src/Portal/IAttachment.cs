/*
 * Describes stored attachment content: names, type, raw bytes, an MD5 hash, size, an import flag,
 * an integer data state and the time of the last data update.
 */
using System;

namespace FENDANIA.Portal
{
	public interface IAttachment : IEntity
	{
		string Name { get; set;}
		string FileName { get; set;}
        QIAttachmentTypes Type { get; set; }
        byte[] Data { get; set; }
        string MD5Hash { get; set; }
        int FileSize { get; set; }
        bool IsImported { get; set; }
        int ISDataState { get; set; }
        DateTime LastDataUpdate { get; set; }
	}
}
