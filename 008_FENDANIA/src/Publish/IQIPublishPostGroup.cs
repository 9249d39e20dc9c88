/*
 * A post group entity that points to its parent through ParentIC and ParentU, with names,
 * descriptions, a sort order and a hidden flag. The picture, IsActive, IsInPath, NodeType and
 * Level are read-only.
 */
using System.ComponentModel;
using FENDANIA.Portal;

namespace FENDANIA.Publish
{
    public interface IQIPublishPostGroup : IQIEntity
    {
        string GroupName { get; set; }
        string GroupShortName { get; set; }
        string GroupDescription { get; set; }
        string GroupShortDescription { get; set; }
        long ParentIC { get; set; }
        int ParentU { get; set; }
        int Order { get; set; }
        bool Hidden { get; set; }
        byte[] GroupPicture { get; }
        bool IsActive { get; }
        bool IsInPath { get; }
        int NodeType { get; }
        int Level { get; }

        bool Equals(IQIPublishPostGroup postGroup);
    }
}
