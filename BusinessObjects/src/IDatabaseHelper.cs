/*
 * Declares the lookup contract that business objects use to load related entities by ID and to
 * read attributes, documents, configuration values and enumeration entries. Entities can also
 * register for change notifications on an ID property. The interface fixes only signatures, not
 * caching or failure behavior.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ElneRel.SmartDispo.BusinessObjects
{
    public interface IDatabaseHelper
    {
        void StoreCategoryIsExpanded(long catID, bool isExpanded);

        AssetType GetAssetType(long atID);

        Location GetLocation(long locID);

        AttributeType GetAttributeType(long attrTypeID);

        List<AttributeType> GetEntityAttributeTypes(EntityTypes t);

        AttributeGroup GetAttributeGroup(long attrGroupID);

        Asset GetAsset(long assetID);

        Tracker GetTracker(long trackerID);

        TrackerType GetTrackerType(long trackerTypeID);

        User GetUser(long userID);

        OrderItem GetOrderItem(long orderItemID);

        EntityBase GetEntity(EntityTypes type, long id);

        EntityBase GetEntityFromDB(EntityTypes type, long id);

        /// <summary>
        /// idProperty and notifyProperty are property names passed as strings, so the compiler
        /// won't catch a renamed property; the returned notifier's Unregister ends the
        /// registration.
        /// </summary>
        IEntityChangedNotifier RegisterNotification(EntityBase entity, EntityTypes propertyEntityType, string idProperty, string notifyProperty);
        IEntityChangedNotifier RegisterListNotification(EntityBase entity, EntityTypes propertyEntityType, string idProperty, string notifyProperty);

        Order GetOrder(long orderID);

        Delivery GetDelivery(long deliveryID);

        Category GetCategory(long categoryID);

        /// <summary>
        /// Attributes and documents take the entity type as an int, while GetEntity takes
        /// EntityTypes.
        /// </summary>
        List<Attribute> GetAttributes(long entityID, int entityType);
        ObservableCollection<Document> GetDocuments(long entityID, int entityType);

        string GetConfigValue(string name);

        AssetAvailability GetCurrentAvailability(long assetID);

        /// <summary>
        /// The entry of the value list enumTypeKey with the given KeyValue, or null.
        /// </summary>
        Enumerations GetEnumeration(string enumTypeKey, int keyValue);


    }
}
