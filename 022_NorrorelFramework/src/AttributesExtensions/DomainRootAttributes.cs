// The class-level attributes the root domain classes carry (CustomerTemplate, DataLanguage, DeclarationCategory),
// written from those uses: each records what it is given. Nothing in the tree reads them yet.
using System;

namespace Norrorel.Framework.AttributesExtensions
{
    /// <summary>The class is a root entity.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RootAttribute : Attribute
    {
    }

    public enum ApplicationRootSubdomain
    {
        Values
    }

    /// <summary>The subdomain of the application the root entity belongs to.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SubdomainAttribute : Attribute
    {
        public SubdomainAttribute(ApplicationRootSubdomain subdomain)
        {
            Subdomain = subdomain;
        }

        public ApplicationRootSubdomain Subdomain { get; }
    }

    public enum HistoryType
    {
        CreatedModified
    }

    /// <summary>Which history the entity keeps.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HistoryAttribute : Attribute
    {
        public HistoryAttribute(HistoryType historyType)
        {
            HistoryType = historyType;
        }

        public HistoryType HistoryType { get; }
    }

    /// <summary>The entity can be cloned.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CloneAttribute : Attribute
    {
    }

    /// <summary>The entity can be compared.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CompareAttribute : Attribute
    {
    }

    /// <summary>The entity has a remark, with the key of its text where one is given.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RemarkAttribute : Attribute
    {
        public RemarkAttribute()
        {
        }

        public RemarkAttribute(string remark)
        {
            Remark = remark;
        }

        public string Remark { get; }
    }

    /// <summary>The token of the root entity's display name.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RootDisplayNameAttribute : Attribute
    {
        public RootDisplayNameAttribute(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; }
    }

    /// <summary>The role a user needs to edit the entity.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CredentialAttribute : Attribute
    {
        public CredentialAttribute(string role)
        {
            Role = role;
        }

        public string Role { get; }
    }

    public enum DomainObjectEnablementType
    {
        BeforeUserRoleDefinition
    }

    /// <summary>When the entity is enabled.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DomainObjectEnablementAttribute : Attribute
    {
        public DomainObjectEnablementAttribute(DomainObjectEnablementType enablement)
        {
            Enablement = enablement;
        }

        public DomainObjectEnablementType Enablement { get; }
    }

    /// <summary>The highest cluster order of the entity's properties.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PropertyMaxClusterOrderAttribute : Attribute
    {
        public PropertyMaxClusterOrderAttribute(int order)
        {
            Order = order;
        }

        public int Order { get; }
    }

    /// <summary>The property the entities are ordered by by default.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultOrderLegacyAttribute : Attribute
    {
        public DefaultOrderLegacyAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }

    /// <summary>The property whose entity is the realm of this one.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RealmAttribute : Attribute
    {
        public RealmAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }

    /// <summary>
    /// The remark keys, display-name tokens and edit roles the root classes name (the same forms as the literal ones,
    /// e.g. "Title_CustomerTemplate", "Role_CustomerTemplate_Edit").
    /// </summary>
    public static class Constants
    {
        public static class Remark
        {
            public const string DataLanguage = "Remark_DataLanguage";
            public const string DeclarationCategory = "Remark_DeclarationCategory";
        }

        public static class DomainKeys
        {
            public const string DataLanguage = "Title_DataLanguage";
            public const string DeclarationCategory = "Title_DeclarationCategory";
        }

        public static class Role
        {
            public const string DataLanguageEdit = "Role_DataLanguage_Edit";
            public const string DeclarationCategoryEdit = "Role_DeclarationCategory_Edit";
        }
    }
}
