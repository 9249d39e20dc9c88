using FENDANIA.Portal;

namespace FENDANIA.Publish
{
	/// <summary>
	/// Provider of the post attachments (GetFile, fm=2).
	/// </summary>
	public interface IPostFileProvider : IFileProvider
	{
	}

	/// <summary>
	/// Post attachment provider with the lookups by IC and U, by name and by InternalID.
	/// </summary>
	public interface IQIPostFileProvider : IPostFileProvider, IQIFileProvider
	{
	}

	/// <summary>
	/// Provider of the post group pictures (GetFile, fm=pgrp).
	/// </summary>
	public interface IPostGroupImageFileProvider : IFileProvider
	{
	}

	/// <summary>
	/// Post group picture provider with the lookups by IC and U, by name and by InternalID.
	/// </summary>
	public interface IQIPostGroupImageFileProvider : IPostGroupImageFileProvider, IQIFileProvider
	{
	}
}
