// Class-level attributes the domain classes carry (CompendiumRule, ComplianceFramework, User), written from those uses:
// each records what it is given. Nothing in the tree reads them yet.
using System;

namespace Norrorel.Framework.Attributes
{
    /// <summary>The name of the domain type the class is the domain object of.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DomainTypeAttribute : Attribute
    {
        public DomainTypeAttribute(string domainTypeName)
        {
            DomainTypeName = domainTypeName;
        }

        public string DomainTypeName { get; }
    }

    /// <summary>A database driver (or driver interface) whose generic operations leave the class out.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ExcludeOfGenericDbOperationsAttribute : Attribute
    {
        public ExcludeOfGenericDbOperationsAttribute(Type driverType)
        {
            DriverType = driverType;
        }

        public Type DriverType { get; }
    }

    public enum NorrorelSite
    {
        Supply
    }

    public enum DatabaseBundle
    {
        Secondary
    }

    public enum AuditType
    {
        ForeignKeyForCreatedAndModified
    }

    /// <summary>Where the class is stored: table, site, bundle, the domain type's ref id, list object and audit.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DatabaseTableAttribute : Attribute
    {
        public DatabaseTableAttribute(string tableName, NorrorelSite site, DatabaseBundle bundle, object refType, string listObjectName, AuditType auditType)
        {
            TableName = tableName;
            Site = site;
            Bundle = bundle;
            RefType = refType;
            ListObjectName = listObjectName;
            AuditType = auditType;
        }

        public string TableName { get; }
        public NorrorelSite Site { get; }
        public DatabaseBundle Bundle { get; }
        public object RefType { get; }
        public string ListObjectName { get; }
        public AuditType AuditType { get; }
    }

    /// <summary>The class's texts are translated.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TranslateAttribute : Attribute
    {
    }
}

namespace Norrorel.Framework.Core
{
    /// <summary>
    /// The data-structure database driver, as ExcludeOfGenericDbOperations names it (typeof); nothing here runs it.
    /// </summary>
    public abstract class NorrorelDataStructureDbDriver
    {
    }
}
