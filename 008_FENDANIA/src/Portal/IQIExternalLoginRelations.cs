/*
 * Links one login, given by LoginIC and LoginU, to a parent login given by the same kind of pair.
 */
using System;
using System.ComponentModel;

namespace FENDANIA.Portal
{
    public interface IQIExternalLoginRelations : IEntity, ICloneable, INotifyPropertyChanged
    {
        long LoginIC { get; set; }
        int LoginU { get; set; }
        long ParentLoginIC { get; set; }
        int ParentLoginU { get; set; }
    }
}
