// Stand-in for the Independentsoft.Exchange mail-server web-services client library (not available
// here): the item, property and request types that ContactsSync.Provider (020) uses. Service.cs
// holds the mailbox server that these requests run against.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Independentsoft.Exchange
{
    public enum RequestServerVersion { Exchange2013_SP1 }

    public enum StandardFolder { Contacts }

    public enum IndexBasePoint { Beginning }

    public enum FileAsMapping { None, GivenNameOnly }

    public enum StandardPropertySet { PublicStrings }

    public enum MapiPropertyType { Long, String }

    public enum ConflictResolution { AutoResolve }

    public class ItemId
    {
        public ItemId(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public class ItemIdCollection : List<ItemId>
    {
    }

    public class Item
    {
        internal long createdChange;
        internal long modifiedChange;

        public ItemId ItemId { get; internal set; }

        public DateTime CreatedTime { get; internal set; }

        public DateTime LastModifiedTime { get; internal set; }

        public string LastModifierName { get; internal set; }

        public ExtendedPropertyCollection ExtendedProperties { get; internal set; } = new ExtendedPropertyCollection();

        internal Item Clone()
        {
            var copy = (Item)MemberwiseClone();
            copy.ExtendedProperties = new ExtendedPropertyCollection();
            copy.ExtendedProperties.AddRange(ExtendedProperties.Select(x => new ExtendedProperty(x.PropertyPath, x.Value)));
            return copy;
        }
    }

    public class Contact : Item
    {
        public string DisplayName { get; set; }
        public string GivenName { get; set; }
        public string JobTitle { get; set; }
        public FileAsMapping FileAsMapping { get; set; }
        public string CompanyName { get; set; }
        public string Email1Address { get; set; }
        public string Email1DisplayName { get; set; }
        public string Email1Type { get; set; }
        public string HomePhone { get; set; }
        public string HomePhone2 { get; set; }
        public string MobilePhone { get; set; }
        public string BusinessPhone { get; set; }
        public string BusinessAddressStreet { get; set; }
        public string BusinessAddressPostalCode { get; set; }
        public string BusinessAddressCountry { get; set; }
        public string BusinessHomePage { get; set; }
    }

    public class ItemCollection : List<Item>
    {
    }

    /// <summary>A property of an item: a member of the item class, or (PropertyName) an extended property.</summary>
    public class PropertyPath
    {
        internal PropertyPath(string member)
        {
            Member = member;
        }

        internal string Member { get; }
    }

    public class PropertyName : PropertyPath
    {
        public PropertyName(string name, StandardPropertySet propertySet, MapiPropertyType type) : base(null)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class ItemPropertyPath
    {
        public static readonly PropertyPath CreatedTime = new PropertyPath(nameof(Item.CreatedTime));
        public static readonly PropertyPath LastModifiedTime = new PropertyPath(nameof(Item.LastModifiedTime));
        public static readonly PropertyPath LastModifierName = new PropertyPath(nameof(Item.LastModifierName));
        public static readonly PropertyPath DisplayName = new PropertyPath(nameof(Contact.DisplayName));
    }

    public static class ContactPropertyPath
    {
        public static readonly PropertyPath GivenName = new PropertyPath(nameof(Contact.GivenName));
        public static readonly PropertyPath JobTitle = new PropertyPath(nameof(Contact.JobTitle));
        public static readonly PropertyPath CompanyName = new PropertyPath(nameof(Contact.CompanyName));
        public static readonly PropertyPath Email1Address = new PropertyPath(nameof(Contact.Email1Address));
        public static readonly PropertyPath Email1DisplayName = new PropertyPath(nameof(Contact.Email1DisplayName));
        public static readonly PropertyPath HomePhone = new PropertyPath(nameof(Contact.HomePhone));
        public static readonly PropertyPath HomePhone2 = new PropertyPath(nameof(Contact.HomePhone2));
        public static readonly PropertyPath MobilePhone = new PropertyPath(nameof(Contact.MobilePhone));
        public static readonly PropertyPath BusinessPhone = new PropertyPath(nameof(Contact.BusinessPhone));
        public static readonly PropertyPath BusinessAddressStreet = new PropertyPath(nameof(Contact.BusinessAddressStreet));
        public static readonly PropertyPath BusinessAddressPostalCode = new PropertyPath(nameof(Contact.BusinessAddressPostalCode));
        public static readonly PropertyPath BusinessAddressCountry = new PropertyPath(nameof(Contact.BusinessAddressCountry));
        public static readonly PropertyPath BusinessHomePage = new PropertyPath(nameof(Contact.BusinessHomePage));
    }

    public class PropertyPathCollection : List<PropertyPath>
    {
    }

    public class Property
    {
        public Property(PropertyPath propertyPath, object value)
        {
            PropertyPath = propertyPath;
            Value = value;
        }

        public PropertyPath PropertyPath { get; }

        public object Value { get; set; }
    }

    public class ExtendedProperty : Property
    {
        public ExtendedProperty(PropertyPath propertyPath, object value) : base(propertyPath, value)
        {
        }
    }

    public class PropertyCollection : List<Property>
    {
    }

    public class ExtendedPropertyCollection : List<ExtendedProperty>
    {
        /// <summary>The extended property of that name, or null.</summary>
        public ExtendedProperty this[PropertyName name] =>
            this.FirstOrDefault(x => (x.PropertyPath as PropertyName)?.Name == name.Name);
    }

    public abstract class Restriction
    {
        internal abstract bool Matches(Item item);
    }

    /// <summary>Items that hold a value for the property.</summary>
    public class Exists : Restriction
    {
        private readonly PropertyPath propertyPath;

        public Exists(PropertyPath propertyPath)
        {
            this.propertyPath = propertyPath;
        }

        internal override bool Matches(Item item) =>
            propertyPath is PropertyName name
                ? item.ExtendedProperties[name] != null
                : item.GetType().GetProperty(propertyPath.Member)?.GetValue(item) != null;
    }

    public class IndexedPageView
    {
        public IndexedPageView(int offset, IndexBasePoint basePoint, int maxEntriesReturned)
        {
            Offset = offset;
            MaxEntriesReturned = maxEntriesReturned;
        }

        public int Offset { get; }

        public int MaxEntriesReturned { get; }
    }

    public class FindItemResponse
    {
        public IList<Item> Items { get; } = new List<Item>();

        public int IndexedPagingOffset { get; internal set; }

        public int TotalItemsInView { get; internal set; }
    }

    public class SyncItemsResponse
    {
        public IList<ItemId> DeletedItems { get; } = new List<ItemId>();

        public IList<Item> UpdatedItems { get; } = new List<Item>();

        public string State { get; internal set; }
    }

    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(string message, string xmlMessage) : base(message)
        {
            XmlMessage = xmlMessage;
        }

        public string XmlMessage { get; }
    }
}
