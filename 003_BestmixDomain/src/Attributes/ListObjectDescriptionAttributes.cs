// The attributes ListProductMaster describes its list object and fields with (display, lookup, check boxes, sort
// order, formats), written from those uses: each records what it is given. The foreign keys and display tokens are
// 022's ForeignKeyId and FieldToken, which the validator, the field errors and the meta model read; nothing in the
// tree reads these yet.
using System;

namespace Bestmix.Domain.Attributes
{
    public enum NorrorelDomainBaseType
    {
        Bestmix
    }

    public enum DefaultViewSetting
    {
        Defaultview_TiledView
    }

    public enum DefaultClientFilterOption
    {
        ShowCustomerToUsers
    }

    /// <summary>The list object's domain object name, table name and base type, with how its list is retrieved and shown.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DomainObjectAttribute : Attribute
    {
        public DomainObjectAttribute(string name, string tableName, NorrorelDomainBaseType baseType)
        {
            Name = name;
            TableName = tableName;
            BaseType = baseType;
        }

        public string Name { get; }
        public string TableName { get; }
        public NorrorelDomainBaseType BaseType { get; }
        public Type RetrieveServiceType { get; set; }
        public string DefaultSearchOrder { get; set; }
        public DefaultViewSetting DefaultViewType { get; set; }
        public Type ParentListObjectType { get; set; }
        public Type BrowseCombinationItemsType { get; set; }
        public DefaultClientFilterOption DefaultClientFilterOptions { get; set; }
    }

    /// <summary>The list object's identifier.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ListObjectAttribute : Attribute
    {
        public ListObjectAttribute(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; }
    }

    /// <summary>The filter type of the list object's advanced search.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class BrowseCombinationAttribute : Attribute
    {
        public BrowseCombinationAttribute(Type filterType)
        {
            FilterType = filterType;
        }

        public Type FilterType { get; }
    }

    /// <summary>The items of a browse combination.</summary>
    public class NorrorelBrowseCombinationItem
    {
    }

    public enum NorrorelDomainPropertyType
    {
        Domain,
        Object,
        Delivered,
        DeliveredObject,
        Dummy
    }

    /// <summary>What kind of property a list object field is (stored, object, delivered, dummy).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DomainPropertyTypeAttribute : Attribute
    {
        public DomainPropertyTypeAttribute(NorrorelDomainPropertyType propertyType)
        {
            PropertyType = propertyType;
        }

        public NorrorelDomainPropertyType PropertyType { get; }
    }

    /// <summary>The token of a field's tooltip.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DomainFieldTooltipAttribute : Attribute
    {
        public DomainFieldTooltipAttribute(string tooltipToken)
        {
            TooltipToken = tooltipToken;
        }

        public string TooltipToken { get; }
    }

    /// <summary>The name a field goes by in the domain.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DomainFieldNameAttribute : Attribute
    {
        public DomainFieldNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>The field is hidden.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DomainFieldHiddenAttribute : Attribute
    {
    }

    /// <summary>The width of the field's table column.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class TableColumnWidthAttribute : Attribute
    {
        public TableColumnWidthAttribute(int width)
        {
            Width = width;
        }

        public int Width { get; }
    }

    /// <summary>The properties (by name) the field's value applies to as well.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ApplyToPropertiesAttribute : Attribute
    {
        public ApplyToPropertiesAttribute(params string[] propertyNames)
        {
            PropertyNames = propertyNames;
        }

        public string[] PropertyNames { get; }
    }

    /// <summary>The field is shown with a check box.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ShowCheckBoxAttribute : Attribute
    {
    }

    /// <summary>Whether the field's values are shown with check boxes.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ShowCheckBoxesAttribute : Attribute
    {
        public ShowCheckBoxesAttribute(bool show)
        {
            Show = show;
        }

        public bool Show { get; }
    }

    /// <summary>The field's sort order.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SortOrderAttribute : Attribute
    {
        public SortOrderAttribute(int order)
        {
            Order = order;
        }

        public int Order { get; }
    }

    /// <summary>How the field's setter is used.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SetterParametersAttribute : Attribute
    {
        public bool SetValueAlways { get; set; }
    }

    /// <summary>A constraint on a foreign key: the referenced entity must match on the given interface.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FkConstraintAttribute : Attribute
    {
        public enum FkType
        {
            MustBeSameSite
        }

        public FkConstraintAttribute(FkType type, Type constrainedBy)
        {
            Type = type;
            ConstrainedBy = constrainedBy;
        }

        public FkType Type { get; }
        public Type ConstrainedBy { get; }
        public string DisplayValueToken { get; set; }
    }

    public enum Operators
    {
        GreaterOrEqual
    }

    /// <summary>The list object type a navigation property holds, with how a look-up of it is requested.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class BmxObjectAttribute : Attribute
    {
        public BmxObjectAttribute(Type objectType)
        {
            ObjectType = objectType;
        }

        public Type ObjectType { get; }
        public Type LookUpRequestType { get; set; }
        public Operators LookUpOperator { get; set; }
        public string LookUpUserIdPropertyName { get; set; }
    }

    public enum ClientOnlyEditValue
    {
        HideWhenNoCustomer
    }

    /// <summary>How the client shows the field's edit control.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ClientOnlyEditControlAttribute : Attribute
    {
        public ClientOnlyEditControlAttribute(ClientOnlyEditValue value)
        {
            Value = value;
        }

        public ClientOnlyEditValue Value { get; }
    }

    /// <summary>The base structure of the field's value (e.g. "Float").</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DomainPropertyBaseStructureAttribute : Attribute
    {
        public DomainPropertyBaseStructureAttribute(string structure)
        {
            Structure = structure;
        }

        public string Structure { get; }
    }

    /// <summary>The field is shown with five decimals.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class Double5FormatAttribute : Attribute
    {
    }

    /// <summary>The field is shown with no decimals.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class Double0FormatAttribute : Attribute
    {
    }
}

namespace Bestmix.Domain.Services
{
    /// <summary>
    /// The service ListProductMaster's DomainObject attribute names (typeof) as the one retrieving its list; nothing
    /// here runs it.
    /// </summary>
    public sealed class ProductMasterService
    {
    }
}

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// The filter of the product master list's advanced search, as ListProductMaster's BrowseCombination names it.
    /// </summary>
    public sealed class ListProductMasterAdvancedSearchFilter
    {
    }
}
