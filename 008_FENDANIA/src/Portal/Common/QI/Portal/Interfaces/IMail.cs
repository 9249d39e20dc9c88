/*
 * A mail message entity with an integer Id, sender name, email and phone, a subject and a text. It
 * can be cloned and raises property-change notifications.
 */
using System;
using System.ComponentModel;

namespace FENDANIA.Portal.Common.QI.Portal.Interfaces
{
  public interface IMail : IEntity, ICloneable, INotifyPropertyChanged
	{
    int Id { get; set; }
    string Email { get; set; }
    string SenderName { get; set; }
    string Phone { get; set; }
    string Subject { get; set; }
    string Text { get; set; }
  }
}
