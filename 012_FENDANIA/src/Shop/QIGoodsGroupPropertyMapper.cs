using System;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Mapper pro produktove skupiny v designu.
    /// </summary>
    public class QIGoodsGroupPropertyMapper : EntityPropertyMapperBase, ITemplateBasedEntityPropertyMapper
    {
        /// <summary>
        /// Konstruktor.
        /// </summary>
        public QIGoodsGroupPropertyMapper()
        {
            // The base mapper works from this sample instance to resolve the remaining properties.
            base.entityInstance = new QIGoodsGroup();
        }

        /// <summary>
        /// Vrati hodnotu pozadovane property.
        /// </summary>        
        protected override object getProperty(IEntity entity, string propertyName)
        {
            if ("NodeType".Equals(propertyName))
            {
                // A group with no child groups is reported as Item and any other group as Folder,
                // so adding or removing a child changes the node type.
                IQIGoodsGroup[] childs = ShopController.GoodsGroups.Controller.GetChildGroups((entity as IQIGoodsGroup), false, -1);
                return (childs.Length == 0 ? FieldNodeType.Item : FieldNodeType.Folder);
            }
            return base.getProperty(entity, propertyName);
        }

        /// <summary>
        /// Identifikuje, je li property s danym nazvem mapovana.
        /// </summary>
        protected override bool hasProperty(string propertyName, out EntityPropertyOrigin propertyOrigin)
        {
            if ("NodeType".Equals(propertyName))
            {
                // NodeType is computed from child groups on every read and is not held in the
                // entity's property list.
                propertyOrigin = EntityPropertyOrigin.Calculated;
                return true;
            }
            return base.hasProperty(propertyName, out propertyOrigin);
        }

        /// <summary>
        /// Vrati hodnotu pozadovane property.
        /// </summary>
        public object GetProperty(IEntity entity, string propertyName, TokenInfo tokenInfo)
        {
            // The token info is ignored, so template reads give the same value as plain property
            // reads.
            return base.GetProperty(entity, propertyName);
        }

        /// <summary>
        /// Identifikuje, zda je property s danym nazvem persistovatelna.
        /// </summary>
        protected override bool isPropertyPersistable(string propertyName)
        {
            // NodeType has no column to store, so it is excluded from persistence.
            if ("NodeType".Equals(propertyName))
                return false;

            return base.isPropertyPersistable(propertyName);
        }
    }
}
