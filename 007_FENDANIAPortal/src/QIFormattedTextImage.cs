using System;

namespace FENDANIA.Portal
{
    /// <summary>
    /// Image of a formatted text (of an attribute of a QI object) stored with the portal.
    /// </summary>
    public class QIFormattedTextImage : EntityBase, IQIFormattedTextImage
    {
        public static string[] EntityProperties
        {
            get { return new[] { "InternalID", "ObjectIC", "ObjectU", "ObjectName", "AttributeName", "FileName", "Image" }; }
        }

        private readonly Guid _objectUID = new Guid("{E92A6B14-3D7C-4F05-B8A1-6C4E0D9F2B77}");

        public QIFormattedTextImage()
        {
            propertiesList.AddRange(EntityProperties);
        }

        public override Guid ObjectUID
        {
            get { return _objectUID; }
        }

        public long ObjectIC
        {
            get { return GetPropertyWithNoCheck<long>("ObjectIC"); }
            set { SetPropertyWithNoCheck("ObjectIC", value); }
        }

        public int ObjectU
        {
            get { return GetPropertyWithNoCheck<int>("ObjectU"); }
            set { SetPropertyWithNoCheck("ObjectU", value); }
        }

        public string ObjectName
        {
            get { return GetPropertyWithNoCheck<string>("ObjectName"); }
            set { SetPropertyWithNoCheck("ObjectName", value); }
        }

        public string AttributeName
        {
            get { return GetPropertyWithNoCheck<string>("AttributeName"); }
            set { SetPropertyWithNoCheck("AttributeName", value); }
        }

        public string FileName
        {
            get { return GetPropertyWithNoCheck<string>("FileName"); }
            set { SetPropertyWithNoCheck("FileName", value); }
        }

        public byte[] Image
        {
            get { return GetPropertyWithNoCheck<byte[]>("Image"); }
            set { SetPropertyWithNoCheck("Image", value); }
        }

        public override object Clone()
        {
            QIFormattedTextImage copy = new QIFormattedTextImage();
            CloneTo(copy);
            return copy;
        }
    }
}
