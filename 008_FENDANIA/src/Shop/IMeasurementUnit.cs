/*
 * Read-only measurement unit entity with the unit string and its name.
 */
using FENDANIA.Portal;
using System;
using System.ComponentModel;

namespace FENDANIA.Shop
{
    public interface IMeasurementUnit : IEntity, ICloneable, INotifyPropertyChanged
    {
        string MeasurementUnit { get; }
        string MeasurementUnitName { get; }
    }
}
