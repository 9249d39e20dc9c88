/*
 * Goods attachment entity whose values sit in the name-keyed property store inherited from
 * EntityBase and pass through GetPropertyWithNoCheck and SetPropertyWithNoCheck. Two overrides add
 * behaviour to that store. Reading "Data" on an HTML attachment returns the stored bytes
 * re-encoded as UTF-8 according to DataEncoding. Assigning a string to "DataHTML" while common
 * validation is active runs image handling and an HTML filter before the value is stored. Equality
 * rests on IC and U alone, and Clone copies into a fresh instance through CloneTo.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
	public class QIGoodsAttachment : EntityBase, IQIGoodsAttachment
	{
    private readonly Guid _objectUID = new Guid("{7F2BBDF2-6CF0-4b9b-A9B9-8A57FAD9F369}");
    private readonly UInt16 _objectMajorVersion = 1;
    private readonly UInt16 _objectMinorVersion = 0;

    public static string[] EntityProperties
    {
      // A new array is built on every call, so a caller can change the result without affecting
      // other callers.
      get { return new string[] { "InternalID", "GoodsIC", "GoodsU", "Name", "FileName", "SearchCode", "Type", "Data", "DataEncoding", "MD5Hash", "DataLength", "FileSize", "IsImported", "DataHTML" }; }
    }

    public QIGoodsAttachment()
    {
      initialize();
    }

    private void initialize()
    {
      // Common properties are registered before the attachment-specific names, so the list keeps
      // that order.
      propertiesList.AddRange(QIEntityHelper.QICommonEntityProperties);
      propertiesList.AddRange(EntityProperties);
    }

    public override Guid ObjectUID
    {
      get { return _objectUID; }
    }
    public override UInt16 ObjectMajorVersion
    {
      get { return _objectMajorVersion; }
    }
    public override UInt16 ObjectMinorVersion
    {
      get { return _objectMinorVersion; }
    }

    #region QIObjectBase implementation
    public long IC
    {
      get { return GetPropertyWithNoCheck<long>("IC"); }
      set { SetPropertyWithNoCheck("IC", value); }
    }

    public int U
    {
      get { return GetPropertyWithNoCheck<int>("U"); }
      set { SetPropertyWithNoCheck("U", value); }
    }

    public DateTime LastUpdate
    {
      get { return GetPropertyWithNoCheck<DateTime>("LastUpdate"); }
      set { SetPropertyWithNoCheck("LastUpdate", value); }
    }

    #endregion

    #region IQIGoodsReference implementation

    /// <summary>
    /// GoodsIC and GoodsU have no setters here, so they can only be filled through the underlying
    /// property store.
    /// </summary>
    public long GoodsIC
    {
      get { return GetPropertyWithNoCheck<long>("GoodsIC"); }
    }

    public int GoodsU
    {
      get { return GetPropertyWithNoCheck<int>("GoodsU"); }
    }


    #endregion
    
    #region IQIAbstractAttachment implementation
    public string Name
    {
      get { return GetPropertyWithNoCheck<string>("Name"); }
      set { SetPropertyWithNoCheck("Name", value); }
    }

    public string FileName
    {
      get { return GetPropertyWithNoCheck<string>("FileName"); }
      set { SetPropertyWithNoCheck("FileName", value); }
    }

		public string SearchCode
		{
			get { return GetPropertyWithNoCheck<string>("SearchCode"); }
			set { SetPropertyWithNoCheck("SearchCode", value); }
		}

		public QIAttachmentTypes Type
    {
      get { return GetPropertyWithNoCheck<QIAttachmentTypes>("Type"); }
      set { SetPropertyWithNoCheck("Type", value); }
    }

    public byte[] Data
    {
      get { return GetPropertyWithNoCheck<byte[]>("Data"); }
      set { SetPropertyWithNoCheck("Data", value); }
    }

    public string DataEncoding
    {
      get { return GetPropertyWithNoCheck<string>("DataEncoding"); }
      set { SetPropertyWithNoCheck("DataEncoding", value); }
    }

    public string MD5Hash
    {
      get { return GetPropertyWithNoCheck<string>("MD5Hash"); }
      set { SetPropertyWithNoCheck("MD5Hash", value); }
    }

    public Int32 DataLength
    {
      get { return GetPropertyWithNoCheck<Int32>("DataLength"); }
      set { SetPropertyWithNoCheck("DataLength", value); }
    }

    public string DataHTML
    {
      get { return GetPropertyWithNoCheck<string>("DataHTML"); }
      set { SetPropertyWithNoCheck("DataHTML", value); }
    }

    public Int32 FileSize
    {
      get { return GetPropertyWithNoCheck<Int32>("FileSize"); }
      set { SetPropertyWithNoCheck("FileSize", value); }
    }

    public Boolean IsImported
    {
      get { return GetPropertyWithNoCheck<Boolean>("IsImported"); }
      set { SetPropertyWithNoCheck("IsImported", value); }
    }

    public Int32 ISDataState
    {
      get { return GetPropertyWithNoCheck<Int32>("ISDataState"); }
      set { SetPropertyWithNoCheck("ISDataState", value); }
    }

    public DateTime LastDataUpdate
    {
      get { return GetPropertyWithNoCheck<DateTime>("LastDataUpdate"); }
      set { SetPropertyWithNoCheck("LastDataUpdate", value); }
    }
    #endregion

    #region Property accessor overrides
    protected override T GetPropertyWithNoCheck<T>(string propertyName)
    {
      // Only "Data" on HTML or HTML_LocalLink attachments is converted; other types return the raw
      // bytes. The cast through object works only when T is byte[].
      if (propertyName.Equals("Data"))
      {
        if (Type == QIAttachmentTypes.HTML || Type == QIAttachmentTypes.HTML_LocalLink)
          return (T)(object) getText();
      }
      return base.GetPropertyWithNoCheck<T>(propertyName);
    }

    protected override void SetPropertyWithNoCheck(string propertyName, object value)
    {
      // The extra processing runs only when every CommonValidation bit is set and the value is a
      // string; otherwise the value is stored as given.
      if ((State & EntityState.CommonValidation) == EntityState.CommonValidation && value is string)
      {
        if ("DataHTML".Equals(propertyName))
        {
          // The raw value is stored first, so the entity already holds it when
          // HandleFormattedTextImages is called.
          base.SetPropertyWithNoCheck(propertyName, value);

          if (PortalController.DataImport.HandleFormattedTextImages(this, "GoodsAttachments", "DataHTML", out string newValue))
          {
            value = newValue;
          }

          string valueCleaned = (value as string).Replace('\u00a0', ' ');
          var filter = PortalController.GetService<IHtmlFilter>();
          // If no IHtmlFilter service is registered, or the filter returns null, the de-spaced
          // text is kept instead.
          string cleanedValue = filter?.ProcessHtml(valueCleaned, null);

          if (cleanedValue == null)
          {
            cleanedValue = valueCleaned;
          }
          if (cleanedValue != null)
          {
            value = cleanedValue;
          }
        }
      }

      // For DataHTML this second store overwrites the raw value written above with the processed
      // text.
      base.SetPropertyWithNoCheck(propertyName, value);
    }

    private byte[] getText()
    {
      byte[] data = null;
      // Reads _values directly, because going through the Data property would re-enter the
      // override above and recurse.
      if (_values.ContainsKey("Data"))
        data = _values["Data"] as byte[];
      if (data != null)
      {
        string htmlEncoding = DataEncoding;
        // An empty encoding is treated as UTF-8, and UTF-8 data is returned as the same array. Any
        // other encoding is decoded and re-encoded as UTF-8. For example, ISO-8859-1 byte 0xE9
        // becomes the two bytes 0xC3 0xA9, and an unknown encoding name makes GetEncoding throw.
        if (string.IsNullOrEmpty(htmlEncoding))
          htmlEncoding = "utf-8";
        if ("utf-8".Equals(htmlEncoding, StringComparison.InvariantCultureIgnoreCase))
          return data;
        return Encoding.UTF8.GetBytes(Encoding.GetEncoding(htmlEncoding).GetString(data));
      }
      return null;
    }
    #endregion

    #region Equatable, ICloneable overrides
    public override bool Equals(IEntity entity)
    {
      IQIGoodsAttachment objectBase = entity as IQIGoodsAttachment;
      if (objectBase == null)
        return false;

      // Compares this entity's IC and U with those of the other attachment; no other property
      // takes part.
      return Equals(objectBase.IC, objectBase.U);
    }

    public bool Equals(long ic, int u)
    {
      return IC.Equals(ic) && U.Equals(u);
    }

    public override object Clone()
    {
      QIGoodsAttachment clone = new QIGoodsAttachment();
      this.CloneTo(clone);

      return clone;
    }
    #endregion
	}
}
