/*
 * A simple mail entity with an Id, sender, phone, subject, text and email. Reading a property by
 * name goes through GetPropertyWithNoCheck. That method serves these six names and passes any
 * other name to EntityBase.
 */
using System.Collections.Generic;

namespace FENDANIA.Portal.Common.QI.Portal
{
    /// <summary>
    /// Zjednoduseny typ-mail.
    /// </summary>
    public class Mail : EntityBase, Interfaces.IMail
    {
        public int Id { get; set; }
        public string SenderName { get; set; }
        public string Phone { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
        public string Email { get; set; }


        public Mail()
        {
            // Only Id and Subject are added to the base property list here, even though all six
            // names can be read through GetPropertyWithNoCheck.
            propertiesList.AddRange(new[] {
                    "Id",
                    "Subject",
                });
        }

	    protected override object GetPropertyWithNoCheck(string propertyName) {

	        switch (propertyName)
	        {
	            case "Id":
                    return Id;
	            case "SenderName":
                    return SenderName;
                case "Phone":
                    return Phone;
                case "Subject":
                    return Subject;
                case "Text":
                    return Text;
                case "Email":
                    return Email;
                default:
                    return base.GetPropertyWithNoCheck(propertyName);
	        }
		}

        /// <summary>
        /// MemberwiseClone is shallow, so reference-type state held by EntityBase, such as
        /// propertiesList, is shared between the clone and the original.
        /// </summary>
        public override object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
