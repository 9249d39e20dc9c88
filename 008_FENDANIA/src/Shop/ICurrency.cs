/*
 * Read-only currency entity with a name and a decimal ratio.
 */
using FENDANIA.Portal;
using System;
using System.ComponentModel;

namespace FENDANIA.Shop
{
    public interface ICurrency : IEntity, ICloneable, INotifyPropertyChanged
    {
        string Name { get; }
        decimal Ratio { get; }
    }
}
