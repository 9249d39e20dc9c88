/*
 * Payment method entity: name, sort order, payment type number and a configuration string, all
 * settable.
 */
using System;
using FENDANIA.Portal;
using System.ComponentModel;

namespace FENDANIA.Shop
{
    public interface IPaymentMethod : IEntity, ICloneable, INotifyPropertyChanged
    {
        string PaymentMethodName { get; set; }
        int Order { get; set; }
        int PaymentType { get; set; }
        string PaymentConfiguration { get; set; }
    }
}
