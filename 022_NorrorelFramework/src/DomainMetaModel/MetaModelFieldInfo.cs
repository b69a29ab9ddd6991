/*
 * Holds the meta data of one property of a domain class. Name, type and class come from the
 * wrapped PropertyInfo, and everything else is a settable flag or value for JSON, database, grid,
 * security, foreign-key, BLOB and report handling. A few members are computed from others:
 * IsForeignKey from ForeignKeyType, IsBlobCollection from BlobValueType, and the grid methods pick
 * the matching set of Overview, LookupEdit or Listview properties. MetaModelClassInfo queries
 * these flags to build its field lists, and its grid flattening writes IsSubfield back onto
 * instances of this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Security;

namespace Norrorel.Framework.DomainMetaModel
{
    /// <summary>
    /// The debugger shows e.g. "Name, (Class=Customer,Type=String)".
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{" + nameof(FieldName) + "}, (Class={" + nameof(ClassName) + "},Type={" + nameof(Type) + ".Name})")]
    public class MetaModelFieldInfo
    {
        /// <summary>
        /// Only the PropertyInfo and IsDomainObjectField are set here; all other flags keep their
        /// defaults (false, 0, null) until assigned.
        /// </summary>
        public MetaModelFieldInfo(PropertyInfo fieldPropInfo, bool isDomainObjectField)
        {
            FieldPropInfo = fieldPropInfo;
            IsDomainObjectField = isDomainObjectField;
        }
        public PropertyInfo                 FieldPropInfo         { get; }
        /// <summary>
        /// Set separately from FieldPropInfo and not used by any member here.
        /// </summary>
        public PropertyInfo                 FieldPropInfoListObject { get; set; }
        /// <summary>
        /// Resolved by name from ClassName on every read, not cached.
        /// </summary>
        public NorrorelDomainType              DomainType            => NorrorelDomainType.GetByName(ClassName);
        public bool                         IsDomainObjectField   { get; set; }
        /// <summary>
        /// ReflectedType is the type the PropertyInfo was obtained from, so an inherited property
        /// reports the derived class. It is null only when there is none, which gives a null
        /// ClassName.
        /// </summary>
        public string                       ClassName             => FieldPropInfo.ReflectedType?.NameWithGeneric();
        public string                       FieldName             => FieldPropInfo.Name;
        /// <summary>
        /// Example: "Customer.Name". With a null ClassName the result is ".Name".
        /// </summary>
        public string                       FullName              => ClassName + "." + FieldName;
        public Type                         Type                  => FieldPropInfo.PropertyType;
        public NorrorelTranslateToken          FieldToken            { get; set; }
        public bool                         IsReadOnlyForExistingEntity { get; set; }
        
        
        public bool                         IsDomainKeyField      { get; set; }
        public int                          DomainKeySequence     { get; set; }
        
        /// <summary>
        /// GetByRefMapId in MetaModelClassInfo skips fields with this flag when matching a
        /// RefMapId.
        /// </summary>
        public bool IsJsonIgnoredField                            { get; set; }
        public bool IsDoNotSendToClientField                      { get; set; }
        public bool IsDoNotSendToServerField                      { get; set; }
        public bool IsRequiredField                               { get; set; }
        public bool IsProtectedField                              { get; set; }
        
        public bool IsDatabaseField                               { get; set; }
        public bool IsNonDatabaseField                            { get; set; }
        public bool IsAlwaysAvailableField                        { get; set; }
        
        public bool ParticipatesInHasChanges                      { get; set; }
        
        public bool IgnoreWhenDiffPatching                        { get; set; }
        
        /// <summary>
        /// -1 is treated as "no ref map" by MetaModelClassInfo.GetByRefMapId.
        /// </summary>
        public short  RefMapId                                    { get; set; }
        public bool   RefMapIgnore                                { get; set; }

        /// <summary>
        /// True when the field is marked always-available, overview, lookup-edit, security or
        /// domain key. Listview and delete-confirmation marks alone do not qualify.
        /// </summary>
        public bool IsFieldThatShouldBePresentInListObject => IsAlwaysAvailableField || IsOverviewField || IsLookupEditField || IsSecurityProperty || IsDomainKeyField;

        public string JsonPropertyName                            { get; set; }
        public MetaModelJsonValueKind JsonValueKind               { get; set; }
        public Type JsonListValueType                             { get; set; }
        
        /// <summary>
        /// IsGridField, GridFieldDisplaySequence and GridFieldSubfieldNames switch over the same
        /// enum. A new MetaModelGridFieldType member needs a case in all three, or they throw an
        /// Internal NorrorelException.
        /// </summary>
        public bool IsGridField(MetaModelGridFieldType fieldtype)
        {
            switch (fieldtype)
            {
                case MetaModelGridFieldType.OverviewField: return IsOverviewField;
                case MetaModelGridFieldType.LookupEditField: return IsLookupEditField;
                case MetaModelGridFieldType.ListviewField: return IsListviewField;
            }
            throw new NorrorelException(NorrorelExceptionCode.Internal, $"Unhandled {nameof(MetaModelGridFieldType)} : {fieldtype} ");
        }

        /// <summary>
        /// Used by MetaModelClassInfo.GetGridFieldInfos as the sort key for top-level grid fields.
        /// Subfields keep their list order instead.
        /// </summary>
        public double GridFieldDisplaySequence(MetaModelGridFieldType fieldtype)
        {
            switch (fieldtype)
            {
                case MetaModelGridFieldType.OverviewField: return OverviewFieldDisplaySequence;
                case MetaModelGridFieldType.LookupEditField: return LookupEditFieldDisplaySequence;
                case MetaModelGridFieldType.ListviewField: return ListviewFieldDisplaySequence;
            }
            throw new NorrorelException(NorrorelExceptionCode.Internal, $"Unhandled {nameof(MetaModelGridFieldType)} : {fieldtype} ");
        }
        
        /// <summary>
        /// A null or empty result makes the field a leaf in GetGridFieldInfos; any names make it
        /// expand into subfields of its own property type.
        /// </summary>
        public List<string> GridFieldSubfieldNames(MetaModelGridFieldType fieldtype)
        {
            switch (fieldtype)
            {
                case MetaModelGridFieldType.OverviewField: return OverviewSubFieldNames;
                case MetaModelGridFieldType.LookupEditField: return LookupEditSubFieldNames;
                case MetaModelGridFieldType.ListviewField: return ListviewSubFieldNames;
            }
            throw new NorrorelException(NorrorelExceptionCode.Internal, $"Unhandled {nameof(MetaModelGridFieldType)} : {fieldtype} ");
        }

        /// <summary>
        /// The delete-confirmation trio has no case in the grid switches, so GetGridFieldInfos
        /// never reaches it.
        /// </summary>
        public bool                                                IsDeleteConfirmationField           { get; set; }
        
        public double                                              DeleteConfirmationFieldDisplaySequence   { get; set; }
        
        public List<string>                                        DeleteConfirmationSubFieldNames          { get; set; }
        
        public bool                                                IsLookupEditField               { get; set; }
        
        public double                                              LookupEditFieldDisplaySequence  { get; set; }
        
        public List<string>                                       LookupEditSubFieldNames         { get; set; }
        
        public bool                                                IsOverviewField                 { get; set; }
        
        public double                                              OverviewFieldDisplaySequence    { get; set; }
        
        public List<string>                                       OverviewSubFieldNames           { get; set; }

        public NorrorelFilterDisplayOption                             FilterDisplayOption             { get; set; }
        
        public List<string>                                        FilterOptions                       { get; set; }
        
        public Type                                                FilterOptionsType                   { get; set; }

        public int?                                                NumericDecimals                     { get; set; }

        
        public bool                                                IsListviewField               { get; set; }
        
        public double                                              ListviewFieldDisplaySequence  { get; set; }
        
        public List<string>                                        ListviewSubFieldNames         { get; set; }
        
        public ListViewFormatSetting                               ListviewFormatSetting         { get; set; }

        /// <summary>
        /// Written by MetaModelClassInfo.GetGridFieldInfos: false for top-level leaves, true for
        /// leaves reached through a parent.
        /// </summary>
        public bool                                                IsSubfield                    { get; set; }
        public bool                                                ShowOnlyAsSubfield            { get; set; }
        
        public NorrorelImage                                          TrueImage                     { get; set; }
        public NorrorelImage                                          FalseImage                    { get; set; }
        public string                                              LabelImageField               { get; set; }

        /// <summary>
        /// Reflects whether the property has a set accessor; a property with only a getter is not
        /// settable.
        /// </summary>
        public bool IsSettable => FieldPropInfo.CanWrite;

        
        public int? MaxLength                                           { get; set; }
        
        public string ForEnumField                                      { get; set; }

        public bool                                                IsSecurityProperty                            { get; set; }

        public int                                                 SecurityKeySequence                           { get; set; }
        
        public int                                                 SecurityTabDisplaySequence                    { get; set; }
        
        
        public bool                                                IsSecurityPermissionVersionProperty           { get; set; }
        
        public int                                                 PermissionVersionPropertyLevel                { get; set; }
        
        public Type                                                PermissionVersionPropertyType                 { get; set; }
        
        public SecurityPropertyMode                                SecurityPropertyDefaultMode                   { get; set; }
        
        public Type                                                SecurityPropertyEnumType                      { get; set; }
        /// <summary>
        /// Derived only from whether SecurityPropertyEnumType is set.
        /// </summary>
        public bool                                                IsSecurityPropertyForEnum                     => SecurityPropertyEnumType != null;
        /// <summary>
        /// A plain version name is excluded only by an exact entry. A name containing the separator
        /// is excluded when any entry occurs inside it as a substring. Example with excludes
        /// {"Basic"}: "Basic" gives false and "Pro" gives true, while "Basic"+separator+"Pro" gives
        /// false because it contains "Basic". An empty exclude set returns true on both paths.
        /// </summary>
        public bool    IsSecurityPropertyForVersion(string versionName) 
        {
            if (!versionName.Contains(SecurityPropertyPermission.VersionSeparator))
            {
                return !ExcludeForPermissionVersionNames.Contains(versionName);
            }
            
            return ExcludeForPermissionVersionNames.All(vn => !versionName.Contains(vn));
        }
        
        /// <summary>
        /// Starts as an empty set so IsSecurityPropertyForVersion can read it without setup.
        /// Assigning null would make that method throw.
        /// </summary>
        public HashSet<string>                                     ExcludeForPermissionVersionNames              { get; set; } = new HashSet<string>();
        public Dictionary<string,string>                           AuthorizedValueForVersionExcludes             { get; set; } = new Dictionary<string, string>();

        public EntityPermission                                    DefaultPermission                               { get; set; }
        public DependsOnForeignObjectPermissionsMatrix             DependsOnForeignObjectPermissionsDefault        { get; set; }
        public string                                              ForDomainSubTypeName                            { get; set; }
        
        public bool                                                IsBlobField               => Type.Is<IBlob>();
        /// <summary>
        /// Depends only on BlobValueType being assigned, not on the property's declared Type.
        /// </summary>
        public bool                                                IsBlobCollection          => BlobValueType != null;
        public Type                                                BlobValueType             { get; set; }

        
        /// <summary>
        /// Any ForeignKeyType other than None counts, which covers both ForeignKeyId and
        /// ForeignKeyIdVariableType. MetaModelClassInfo splits these into regular and variable
        /// keys.
        /// </summary>
        public bool                                                IsForeignKey                       => ForeignKeyType != NorrorelForeignKeyType.None; 
        public NorrorelForeignKeyType                                 ForeignKeyType                     { get; set; }
        public NorrorelForeignKeyDeleteAction                         ForeignKeyDeleteAction             { get; set; }
        /// <summary>
        /// MetaModelClassInfo.GetFkIdInfoForFkObject matches on this name to find the id field
        /// behind a foreign object property.
        /// </summary>
        public string                                              ForeignObjectPropertyName          { get; set; }
        public PropertyInfo                                        ForeignObjectPropInfo              { get; set; }
        public NorrorelDomainType                                     ForeignObjectDomainType            { get; set; }
        /// <summary>
        /// Null until ForeignObjectPropInfo is assigned.
        /// </summary>
        public Type                                                ForeignObjectType                  => ForeignObjectPropInfo?.PropertyType;
        public List<Type>                                          ForeignObjectPossibleVariableTypes { get; set; }
        public PropertyInfo                                        ForeignPropInfoListObject          { get; set; }
        
        public string                                              ForeignTypeNamePropertyName          { get; set; }
        public PropertyInfo                                        ForeignTypeNamePropInfo              { get; set; }
        
        public bool                                                IsReportProperty                     { get; set; }
        public string                                              ReportPropertyName                   { get; set; }
        /// <summary>
        /// Flag set tested with HasFlag by MetaModelClassInfo.GetReportProperties; the field must
        /// contain every requested flag.
        /// </summary>
        public ReportPropertyAttribute.ShowReportProperty          ShowProperty                         { get; set; }
        public int                                                 ReportPropertyDisplaySequence        { get; set; }
        /// <summary>
        /// GetReportProperties calls Contains on this list, so a report property needs it assigned.
        /// </summary>
        public List<string>                                        ReportPropertyOnlyForDomainTypeNames { get; set; }
        public string                                              ReportPropertyDataSourceCategory     { get; set; }
        
        /// <summary>
        /// The setter is internal, so only code in this assembly can set the key and the feature
        /// list.
        /// </summary>
        public string                                              ReportPropertyApplicationSettingKey   { get; internal set; }
        public string[]                                            ReportPropertyFeatures                { get; internal set; }
        /// <summary>
        /// Defaults to true; only an explicit false turns it off.
        /// </summary>
        public bool    DisplayFullDateTime { get; set; } = true;
        
       
    }
}
