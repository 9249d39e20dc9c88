using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Provider of the goods pictures and files (GetFile, fm=0).
    /// </summary>
    public interface IGoodsFileProvider : IFileProvider
    {
    }

    /// <summary>
    /// Service that provides the goods group pictures (GetFile, fm=ggrp, looks it up under this type).
    /// </summary>
    public interface IGoodsGroupImageFileProvider : IFileProvider
    {
    }
}
