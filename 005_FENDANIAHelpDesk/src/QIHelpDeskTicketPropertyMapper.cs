/*
 * Resolves template property names on help desk tickets. Dotted names with a known prefix go to
 * the related entity, and all other names go to the base mapper. Prefixes match
 * case-insensitively, while the remainder keeps its original case. hasProperty reports every
 * prefixed name as related, so its prefix list must stay in step with the branches of GetProperty.
 */
using System;

using TELVINIA.Utils.Data;
using TELVINIA.Utils.Logging;

using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
  public class QIHelpDeskTicketPropertyMapper : EntityPropertyMapperBase, ITemplateBasedEntityPropertyMapper
  {
    #region Constructors

    public QIHelpDeskTicketPropertyMapper()
      : base()
    {
      entityInstance = new QIHelpDeskTicket();
    }

    #endregion // Constructors 

    #region Methods

    /// <summary>
    /// Returns null for an entity that is not a ticket. Example: "Product.Name" lowercases to
    /// "product.", Substring(8) gives "Name", and that property is read from ProductInstance; with
    /// no ProductInstance the result is null. "DeviceVersion.X" does not match "device." because
    /// the character after "Device" is V, not a dot.
    /// </summary>
    public object GetProperty(IEntity entity, string propertyName, TokenInfo tokenInfo)
    {
      IQIHelpDeskTicket ticket = entity as IQIHelpDeskTicket;
      if (ticket == null)
        return null;

      string lwName = propertyName.ToLowerInvariant();

      if (lwName.StartsWith("user."))
      { 
        if(ticket.User != null)
        {
          string userProp = propertyName.Substring(5); // remove User.
          return EntityHelper.GetEntityProperty(ticket.User, userProp); // pass without User
        }

        return null;
      }

      if (lwName.StartsWith("device."))
      {
        object result = null;

        // Device names fall back to the ticket itself. If DeviceInstance is missing or returns
        // null, and the ticket has a non-empty property with the remaining name, the ticket's
        // value is returned.
        string deviceProp = propertyName.Substring(7); // remove Device.
          if(ticket.DeviceInstance!=null)
          {            
            result = EntityHelper.GetEntityProperty(ticket.DeviceInstance, deviceProp); // pass without Device
          }
        if(result==null && !EntityHelper.IsPropertyEmpty(ticket, deviceProp))
            result = EntityHelper.GetEntityProperty(ticket, deviceProp); // try ticket property

        return result;
      }
      if (lwName.StartsWith("deviceversion."))
      { 
        if(ticket.DeviceVersionInstance != null)
        {
          string dvProp = propertyName.Substring(14); // remove DeviceVersion.
          return EntityHelper.GetEntityProperty(ticket.DeviceVersionInstance, dvProp); // pass without DeviceVersion
        }

        return null;
      }
      if (lwName.StartsWith("product."))
      { 
        if(ticket.ProductInstance != null)
        {
          string productProp = propertyName.Substring(8); // remove Product.
          return EntityHelper.GetEntityProperty(ticket.ProductInstance, productProp); // pass without Product
        }

        return null;
      }
      if (lwName.StartsWith("productversion."))
      { 
        if(ticket.ProductVersionInstance != null)
        {
          string pvProp = propertyName.Substring(15); // remove ProductVersion.
          return EntityHelper.GetEntityProperty(ticket.ProductVersionInstance, pvProp); // pass without ProductVersion
        }

        return null;
      }
      if (lwName.StartsWith("topic."))
      { 
        if(ticket.Topic != null)
        {
          string topicProp = propertyName.Substring(6); // remove Topic.
          return EntityHelper.GetEntityProperty(ticket.Topic,topicProp); // pass without Topic
        }

        return null;
      }
      if (lwName.StartsWith("importance."))
      { 
        if(ticket.ImportanceInstance != null)
        {
          string importanceProp = propertyName.Substring(11); // remove Importance.
          return EntityHelper.GetEntityProperty(ticket.ImportanceInstance, importanceProp); // pass without Importance
        }

        return null;
      }
      if (lwName.StartsWith("contract."))
      { 
        if(ticket.Contract != null)
        {
          string contractProp = propertyName.Substring(9); // remove Contract.
          return EntityHelper.GetEntityProperty(ticket.Contract, contractProp); // pass without Contract
        }

        return null;
      }

      // Names without a known prefix go to the base mapper.
      return base.getProperty(entity, propertyName);
    }

    /// <summary>
    /// Routes base-class lookups through GetProperty with no token, so both paths share the prefix
    /// handling.
    /// </summary>
    protected override object getProperty(IEntity entity, string propertyName)
    {
      return GetProperty(entity, propertyName, null);
    }

    /// <summary>
    /// Returns true with Related origin for any of the eight prefixes, without checking that the
    /// related entity or its property exists.
    /// </summary>
    protected override bool hasProperty(string propertyName, out EntityPropertyOrigin propertyOrigin)
    {
      string lwName = propertyName.ToLowerInvariant();

      if (lwName.StartsWith("user.") || lwName.StartsWith("device.") || lwName.StartsWith("deviceversion.") || lwName.StartsWith("product.") || lwName.StartsWith("productversion.") || lwName.StartsWith("topic.") || lwName.StartsWith("importance.") || lwName.StartsWith("contract."))
      {
        propertyOrigin = EntityPropertyOrigin.Related;
        return true;
      }

      return base.hasProperty(propertyName, out propertyOrigin);
    }
    #endregion // Methods
  }
}
