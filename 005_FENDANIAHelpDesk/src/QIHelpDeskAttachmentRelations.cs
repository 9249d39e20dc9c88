/*
 * Models a record that links a ticket description to an attachment, each identified by an Int64
 * and an Int32 value. The four values live in the inherited name-keyed property store rather than
 * in fields of this class. The constructor registers the four names, and each wrapper property
 * reads or writes the stored value under its matching name. Clone builds a fresh instance and has
 * the base class fill it. Equals compares two instances by the four values.
 */
using System;
using System.Data.SqlClient;
using TELVINIA.Utils;


namespace FENDANIA.HelpDesk
{
    public class QIHelpDeskAttachmentRelations : FENDANIA.Portal.EntityBase, IQIHelpDeskAttachmentRelations
    {
        #region Constructor(s).
        public QIHelpDeskAttachmentRelations()
        {
            // Adds the names from EntityProperties to the inherited list. The wrappers below use
            // the same strings as keys, so any rename or new property must change both places.
            propertiesList.AddRange(EntityProperties);
        }
        #endregion

        #region Static properties.
        
        // Array containing the name of all properties available.
        public static string[] EntityProperties {
            get
            {
                // A new array is built on every get, so a caller that changes the returned array
                // does not change the names seen elsewhere.
                return (new string[]{"TicketDescIC"
                , "TicketDescU"
                , "AttachmentIC"
                , "AttachmentU"});
            }
        }
        #endregion

        #region Base class overrides.
        public override object Clone()
        {
            // The copy is built as this concrete type, so Equals below can match it against the
            // original.
            QIHelpDeskAttachmentRelations entToReturn = new QIHelpDeskAttachmentRelations();
            CloneTo(entToReturn);
            return entToReturn;
        }

        public override Guid ObjectUID
        {
            get
            {
                // The same fixed GUID is returned for every instance, so it identifies the type
                // rather than one object.
                return new Guid("{82F76A8C-95AF-4fbd-985E-11F7C181B358}");
            }
        }

        public override UInt16 ObjectMajorVersion
        {
            get
            {
                return 1;
            }
        }

        public override UInt16 ObjectMinorVersion
        {
            get
            {
                return 0;
            }
        }
        #endregion

        #region Properties.
        
        //Wrapper property for TicketDescIC.
        public Int64 TicketDescIC {
            get{ return GetPropertyWithNoCheck<Int64>("TicketDescIC"); }
            set{ this.SetPropertyWithNoCheck("TicketDescIC", value); }
        }
        
        //Wrapper property for TicketDescU.
        public Int32 TicketDescU {
            get{ return GetPropertyWithNoCheck<Int32>("TicketDescU"); }
            set{ this.SetPropertyWithNoCheck("TicketDescU", value); }
        }
        
        //Wrapper property for AttachmentIC.
        public Int64 AttachmentIC {
            get{ return GetPropertyWithNoCheck<Int64>("AttachmentIC"); }
            set{ this.SetPropertyWithNoCheck("AttachmentIC", value); }
        }
        
        //Wrapper property for AttachmentU.
        public Int32 AttachmentU {
            get{ return GetPropertyWithNoCheck<Int32>("AttachmentU"); }
            set{ this.SetPropertyWithNoCheck("AttachmentU", value); }
        }
        #endregion
        
        #region Equals implementation(s).
        public override bool Equals(FENDANIA.Portal.IEntity entity)
        {
            // The "as" cast gives null both for a null argument and for any other entity type, so
            // those cases return false instead of throwing.
            QIHelpDeskAttachmentRelations toCompare = entity as QIHelpDeskAttachmentRelations;

            if (toCompare == null)
                return false;

            // Equality depends on the values only: two separate instances with the same four
            // values are equal.
            return (TicketDescIC == toCompare.TicketDescIC
            && TicketDescU == toCompare.TicketDescU
            && AttachmentIC == toCompare.AttachmentIC
            && AttachmentU == toCompare.AttachmentU);
        }
        #endregion
    }
}
