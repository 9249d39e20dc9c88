/*
 * Read-only node of the goods group tree: code, name, description, parent ID, position, active
 * flag, IsInPath flag, node type and level.
 */
using FENDANIA.Portal;
using System;
using System.ComponentModel;

namespace FENDANIA.Shop
{
    public interface IGoodsGroup : IEntity, ICloneable, INotifyPropertyChanged
    {
        string GroupCode { get; }
        string GroupName { get; }
        string GroupDescription { get; }
        int Order { get; } //U odnosu na svog parenta
        object GroupParentID { get; }
        bool IsActive { get; }
        bool IsInPath { get; }
        int NodeType { get; }
        int Level { get; }
    }
}
