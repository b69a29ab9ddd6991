/*
 * Builds the framework's metamodel by reflecting over types and then checks the result. The
 * framework assembly's concrete IMetaModelObject classes are registered first, then the domain
 * assembly's, then its row models, each becoming a MetaModelClassInfo with one MetaModelFieldInfo
 * per public instance property in NorrorelMetaModel.ClassInfos. Each field is filled from its
 * attributes by a fixed chain of Process_ steps, and FinalValidation then compares classes against
 * each other once all are registered. Failed checks do not throw where they occur: they append to
 * the shared Errors list and clear IsValid, and InitMetaModelFromAssembly raises one
 * ApplicationException listing all of them at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainClassAttributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Tracking;
using Newtonsoft.Json;

namespace Norrorel.Framework.DomainMetaModel
{
    /// <summary>
    /// Holds the shared validation state and the static entry point; every private helper reports
    /// into Errors and IsValid rather than throwing, so one run collects every problem it can
    /// detect.
    /// </summary>
    public static class NorrorelMetaModelInitializer
    {
        /// <summary>
        /// Starts true and is only ever set to false in this class; nothing here sets it back, so
        /// it reflects every check run since the type was loaded.
        /// </summary>
        internal static bool IsValid = true;
        /// <summary>
        /// Messages are appended in the order checks run and joined with "\n" into the final
        /// exception; nothing in this class clears the list.
        /// </summary>
        internal static List<string> Errors = new List<string>();
        /// <summary>
        /// Caches each list object type's public instance properties by name; Process_ForeignKeyId
        /// and FinalValidation both fill it lazily. An empty cached dictionary counts as missing,
        /// so a type with no public properties is reflected again on every lookup.
        /// </summary>
        internal static Dictionary<Type, Dictionary<string, PropertyInfo>> ListObjectPropertyInfoByName = new Dictionary<Type, Dictionary<string, PropertyInfo>>();

        /// <summary>
        /// The domain assembly must carry NorrorelDomainAttribute and must not be the framework
        /// assembly; a validation failure surfaces only as the ApplicationException thrown at the
        /// end, after all classes are registered.
        /// </summary>
        public static void InitMetaModelFromAssembly(Assembly domainAssembly)
        {
            // The framework's own classes are always processed by the first loop below, so passing
            // that assembly here is rejected outright.
            if (domainAssembly == typeof(IDomainObject).Assembly)
            {
                throw new ApplicationException("You should not pass the Framework assembly as the assembly containing the domain !");
            }

            // GetCustomAttributes returns an empty array rather than null when the attribute is
            // absent, so FirstOrDefault yields null in that case and the check below throws.
            var norrorelDomainAttribute = domainAssembly.GetCustomAttributes(typeof(NorrorelDomainAttribute), false)?.Cast<NorrorelDomainAttribute>().FirstOrDefault();
            if (norrorelDomainAttribute == null)
            {
                throw new ApplicationException($"The domainassembly '{domainAssembly.FullName}' should contain '[assembly: NorrorelDomain(nameof(NorrorelDomain.<domain_here>))]' in its assemblyinfo.cs !");
            }

            // Framework classes go first. Because InitializeClass skips any simple type name
            // already registered, a domain class that shares its name with a framework class is
            // silently skipped instead of replacing it.
            var frameworkAssemblyClasses = typeof(DomainObject).Assembly.ExportedTypes
                .Where(t => t.Is<IMetaModelObject>() && !t.IsInterface && !t.IsAbstract).ToList();
            foreach (var type in frameworkAssemblyClasses)
            {
                InitializeClass(type);
            }

            // Only exported, concrete types are taken; interfaces and abstract bases implementing
            // IMetaModelObject are never registered themselves.
            var domainAssemblyClasses = domainAssembly.ExportedTypes
                .Where(t => t.Is<IMetaModelObject>() && !t.IsInterface && !t.IsAbstract).ToList();
            foreach (var type in domainAssemblyClasses)
            {
                InitializeClass(type);
            }

            // Row models take the lighter InitializeRowModel path; a row model whose name was
            // already registered by the loops above is skipped by its name check.
            var dynamicRowModelInterfaces = domainAssembly.ExportedTypes
                .Where(t => t.Is<IFullRowModel>() && !t.IsInterface && !t.IsAbstract).ToList();
            foreach (var type in dynamicRowModelInterfaces)
            {
                InitializeRowModel(type);
            }

            // Must run after every class is registered, because it resolves class infos and list
            // object types across the whole model.
            FinalValidation();

            // Throwing only here means one exception carries every recorded message, one per line,
            // instead of stopping at the first failure.
            if (!IsValid)
            {
                throw new ApplicationException(string.Join("\n", Errors));
            }
        }

        /// <summary>
        /// Registers one class: verifies its attributes and default construction, creates the class
        /// info, then fills a field info per public instance property. Verification failures are
        /// only recorded, so registration and field processing still happen for a class that failed
        /// checks.
        /// </summary>
        private static void InitializeClass(Type classType)
        {
            // Keyed by Type.Name, not the full name: two types both named Foo in different
            // namespaces yield one entry, and the second is ignored without an error.
            if (NorrorelMetaModel.ClassInfos.ContainsKey(classType.Name))
            {
                return;
            }

            // Only records errors; it does not stop this class from being registered.
            VerifyAttributes(classType);

            // Actually constructs an instance, so any side effects of the default constructor run
            // during initialization.
            VerifyObjectInstantiaton(classType);

            var classInfo = new MetaModelClassInfo(classType);
            // DefaultPermission is changed only when the class carries the attribute; otherwise
            // whatever MetaModelClassInfo sets stays.
            var secForAllInstancesAttribute = classType.GetAttribute<SecurityForAllInstancesAttribute>();
            if (secForAllInstancesAttribute != null)
            {
                classInfo.DefaultPermission = secForAllInstancesAttribute.DefaultPermission;
            }

            // The class info is registered before its fields are processed. Process_ForeignKeyId
            // looks up the declaring class by name through NorrorelMetaModel.GetClassInfo, so the
            // entry has to exist by then.
            NorrorelMetaModel.ClassInfos.Add(classType.Name, classInfo);

            // May be null for classes that do not map to a domain type; the null-conditional calls
            // below rely on that, passing a null list object type to Process_ForeignKeyId.
            var domainType = NorrorelDomainType.GetByType(classType);

            // Decides both how MetaModelFieldInfo is constructed and whether custom caching is
            // looked up for the domain and list object types.
            var isDomainObject = classType.Is<DomainObject>();
            // Blob value collections get a class info but no field infos; FinalValidation reaches
            // such a collection's fields through its ChildBlobValueType instead.
            if (!classType.Is<IBlobValueCollection>())
            {
                //Make sure also class properties are initialized !
                foreach (var propInfo in classType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    // The field info is keyed by its FieldName; a second property yielding the
                    // same name would make Dictionary.Add throw.
                    var fieldInfo = new MetaModelFieldInfo(propInfo, isDomainObject);
                    classInfo.FieldInfos.Add(fieldInfo.FieldName, fieldInfo);
                    FillFieldInfo(fieldInfo, domainType);
                }
            }

            // Both the domain object type and its list object type are checked, so either one
            // carrying CustomGetByIdsAttribute gets its name recorded.
            if (isDomainObject && domainType != null)
            {
                SetCustomCachingForType(domainType.DomainObjectType);
                SetCustomCachingForType(domainType.ListObjectType);
            }
        }

        /// <summary>
        /// Registers a row model with plain field infos only: there is no instantiation check and
        /// no FillFieldInfo, so none of the attribute-derived field settings are read.
        /// </summary>
        private static void InitializeRowModel(Type classType)
        {
            if (NorrorelMetaModel.ClassInfos.ContainsKey(classType.Name))
            {
                return;
            }

            VerifyRowModelAttributes(classType);

            var classInfo = new MetaModelClassInfo(classType);
            // Registered under the simple name, sharing the same duplicate-name rule as
            // InitializeClass.
            NorrorelMetaModel.ClassInfos.Add(classType.Name, classInfo);

            foreach (var propInfo in classType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                // Row models are never treated as domain objects when building their field infos.
                var fieldInfo = new MetaModelFieldInfo(propInfo, false);
                classInfo.FieldInfos.Add(fieldInfo.FieldName, fieldInfo);
            }
        }

        /// <summary>
        /// Tolerates a null type through the null-conditional, which matters when a domain type has
        /// no list object type.
        /// </summary>
        private static void SetCustomCachingForType(Type classType)
        {
            if (classType?.GetAttribute<CustomGetByIdsAttribute>() != null)
            {
                NorrorelMetaModel.TypesWithCustomCashing.Add(classType.Name);
            }
        }

        /// <summary>
        /// A domain class can flag its fields in class-level attributes that name the property (as RationTemplate does
        /// for [ProtectedField("...")] and [AlwaysAvailableField("...")]); those count for the named property.
        /// </summary>
        private static bool IsNamedByClassAttribute<T>(PropertyInfo propInfo, Func<T, string> propertyName) where T : Attribute
        {
            // ReflectedType is the class the property was fetched from, and inherit true also
            // picks up attributes on its base classes; the name comparison is exact, so
            // [ProtectedField("Code")] flags property Code but not code. A null ReflectedType
            // makes the lookup null, which == true turns into false.
            return propInfo.ReflectedType?.GetCustomAttributes<T>(true).Any(x => propertyName(x) == propInfo.Name) == true;
        }

        /// <summary>
        /// Reads the simple flags first and then runs the Process_ steps in an order the later
        /// steps depend on: IsJsonIgnoredField, IsDatabaseField and IsAlwaysAvailableField are set
        /// before the checks that read them, and Process_ForeignKeyId must precede
        /// Process_SecurityProperties, which reads ForeignKeyType and ForeignObjectDomainType.
        /// </summary>
        private static void FillFieldInfo(MetaModelFieldInfo fieldInfo, NorrorelDomainType domainType)
        {
            fieldInfo.IsDomainKeyField = (fieldInfo.FieldPropInfo.GetAttribute<DomainKeyFieldAttribute>() != null);
            // A field is protected either by its own attribute or by a class-level attribute
            // naming it.
            fieldInfo.IsProtectedField = (fieldInfo.FieldPropInfo.GetAttribute<ProtectedFieldAttribute>() != null)
                || IsNamedByClassAttribute<ProtectedFieldAttribute>(fieldInfo.FieldPropInfo, x => x.PropertyName);
            fieldInfo.IsJsonIgnoredField = fieldInfo.FieldPropInfo.GetAttribute<JsonIgnoreAttribute>() != null;
            // JsonPropertyName stays unset for ignored fields; otherwise an explicit name wins, so
            // [JsonProperty("n")] on Name gives "n", and without it the field name Name is used.
            if (!fieldInfo.IsJsonIgnoredField)
            {
                fieldInfo.JsonPropertyName = fieldInfo.FieldPropInfo.GetAttribute<JsonPropertyAttribute>()?.PropertyName ?? fieldInfo.FieldName;
            }
            // Null unless the property carries EnumNameFieldAttribute.
            fieldInfo.ForEnumField = fieldInfo.FieldPropInfo.GetAttribute<EnumNameFieldAttribute>()?.ForEnumField;
            fieldInfo.IsDatabaseField = fieldInfo.FieldPropInfo.GetAttribute<DatabaseFieldAttribute>() != null;
            fieldInfo.IsNonDatabaseField = fieldInfo.FieldPropInfo.GetAttribute<NonDatabaseFieldAttribute>() != null;
            fieldInfo.IsAlwaysAvailableField = fieldInfo.FieldPropInfo.GetAttribute<AlwaysAvailableFieldAttribute>() != null
                || IsNamedByClassAttribute<AlwaysAvailableFieldAttribute>(fieldInfo.FieldPropInfo, x => x.PropertyName);
            fieldInfo.IgnoreWhenDiffPatching = fieldInfo.FieldPropInfo.GetAttribute<IgnoreWhenDiffPatchingAttribute>() != null;
            fieldInfo.ParticipatesInHasChanges = fieldInfo.FieldPropInfo.GetAttribute<ParticipatesInHasChangesAttribute>() != null;
            fieldInfo.IsDoNotSendToClientField = fieldInfo.FieldPropInfo.GetAttribute<DoNotSendToClientAttribute>() != null;
            fieldInfo.IsDoNotSendToServerField = fieldInfo.FieldPropInfo.GetAttribute<DoNotSendToServerAttribute>() != null;
            fieldInfo.IsRequiredField = fieldInfo.FieldPropInfo.GetAttribute<RequiredFieldAttribute>() != null;
            fieldInfo.IsReadOnlyForExistingEntity = fieldInfo.FieldPropInfo.GetAttribute<ReadOnlyForExistingEntityAttribute>() != null;

            // Null means no MaxLength attribute was applied.
            fieldInfo.MaxLength = fieldInfo.FieldPropInfo.GetAttribute<MaxLengthAttribute>()?.MaxLength;


            // -1 marks a field without RefMapIdAttribute.
            fieldInfo.RefMapId = fieldInfo.FieldPropInfo.GetAttribute<RefMapIdAttribute>()?.RefMapId ?? -1;

            fieldInfo.RefMapIgnore = fieldInfo.FieldPropInfo.GetAttribute<RefMapIgnoreAttribute>() != null;

            // Having both attributes records an error; both flags are still set above.
            VerifyCondition(!(fieldInfo.FieldPropInfo.GetAttribute<DatabaseFieldAttribute>() != null && fieldInfo.FieldPropInfo.GetAttribute<NonDatabaseFieldAttribute>() != null),
                    $"Field {fieldInfo.ClassName}.{fieldInfo.FieldName} can not have both [DatabaseField] and [NonDatabaseField] applied");

            // NorrorelEnum fields must be [JsonIgnore] and must not be [DatabaseField]. Both rules
            // are recorded as errors and do not stop processing.
            VerifyCondition(!(fieldInfo.Type.Is<NorrorelEnum>() && !fieldInfo.IsJsonIgnoredField), "Field '" + fieldInfo.FullName + "' of type NorrorelEnum must be [JsonIgnore] ");
            VerifyCondition(!(fieldInfo.Type.Is<NorrorelEnum>() && fieldInfo.IsDatabaseField), "Field '" + fieldInfo.FullName + "' of type NorrorelEnum cannot be [DatabaseField] ");

            // Sets how the value is classified for JSON, independent of the other steps.
            Process_JsonValueKind(fieldInfo);

            Process_DomainKeyFields(fieldInfo);

            Process_CheckBoxImages(fieldInfo);

            Process_LabelImage(fieldInfo);

            Process_DateTimeDisplay(fieldInfo);

            // Every field ends up with a token, either from the attribute or a generated
            // placeholder.
            Process_FieldTokens(fieldInfo);

            // Passes the list object type so the foreign object property's counterpart on the list
            // object can be resolved; it is null when the class has no domain type.
            Process_ForeignKeyId(fieldInfo, domainType?.ListObjectType);

            Process_ForeignKeyIdVariableType(fieldInfo);

            Process_ReportProperties(fieldInfo);

            Process_OverviewFields(fieldInfo);

            Process_LookupEditFields(fieldInfo);

            Process_ListviewFields(fieldInfo);

            // Runs after the foreign key steps because its checks read ForeignKeyType and
            // ForeignObjectDomainType set there.
            Process_SecurityProperties(fieldInfo, domainType);

            Process_SecurityPermissionVersionProperties(fieldInfo, domainType);
        }

        /// <summary>
        /// The order of tests matters: value types (including enums and nullable structs) and
        /// string are caught first, so string, though IEnumerable, is simple, and any struct is
        /// simple even if it implements IList.
        /// </summary>
        private static void Process_JsonValueKind(MetaModelFieldInfo fieldinfo)
        {
            if (fieldinfo.Type.IsValueType || fieldinfo.Type == typeof(string))
            {
                fieldinfo.JsonValueKind = MetaModelJsonValueKind.SimpleType;
            }
            else if (fieldinfo.Type.Is<System.Collections.IList>())
            {
                // For a generic list the first type argument is taken, so List<int> gives int; for
                // a non-generic list such as int[] the element type is found through the
                // IEnumerable<> it implements.
                fieldinfo.JsonListValueType = fieldinfo.Type.IsGenericType ? fieldinfo.Type.GetGenericArguments()[0] : fieldinfo.Type.GetGenericTypeArgumentFor(typeof(IEnumerable<>));

                // List<int> or List<string> becomes SimpleListType; List<SomeClass> becomes
                // ComplexListType.
                if (fieldinfo.JsonListValueType.IsValueType || fieldinfo.JsonListValueType == typeof(string))
                {
                    fieldinfo.JsonValueKind = MetaModelJsonValueKind.SimpleListType;
                } 
                else
                {
                    fieldinfo.JsonValueKind = MetaModelJsonValueKind.ComplexListType;
                }
            }
            else if (fieldinfo.Type.Is<System.Collections.IEnumerable>())
            {
                fieldinfo.JsonValueKind = MetaModelJsonValueKind.EnumerableType;
            }
            else
            {
                // Anything else, such as a plain reference type, counts as complex.
                fieldinfo.JsonValueKind = MetaModelJsonValueKind.ComplextType;
            }
        }

        private static void Process_DomainKeyFields(MetaModelFieldInfo fieldinfo)
        {
            // The attribute's Sequence becomes the field's position within the domain key.
            var domainKeyAttribute = fieldinfo.FieldPropInfo.GetAttribute<DomainKeyFieldAttribute>();
            if (domainKeyAttribute != null)
            {
                fieldinfo.IsDomainKeyField = true;
                fieldinfo.DomainKeySequence = domainKeyAttribute.Sequence;
            }
        }

        /// <summary>
        /// A missing attribute is not an error: the field receives a token built from a descriptive
        /// message instead, so FieldToken is never left unset.
        /// </summary>
        private static void Process_FieldTokens(MetaModelFieldInfo fieldinfo)
        {
            var fieldTokenAttribute = fieldinfo.FieldPropInfo.GetAttribute<FieldTokenAttribute>();
            if (fieldTokenAttribute != null)
            {
                fieldinfo.FieldToken = fieldTokenAttribute.FieldToken;
            }
            else
            {
                fieldinfo.FieldToken = ("No [FieldToken] defined for '" + fieldinfo.FullName + "'").AsToken();
            }
        }
            
        /// <summary>
        /// The type check only records an error; the true and false images are still resolved by
        /// name when it fails.
        /// </summary>
        private static void Process_CheckBoxImages(MetaModelFieldInfo fieldinfo)
        {
            var checkBoxImageAttribute = fieldinfo.FieldPropInfo.GetAttribute<CheckBoxImagesAttribute>();
            if (checkBoxImageAttribute != null)
            {
                VerifyCondition(fieldinfo.Type.Is<bool>(), "Can only apply [CheckBoxImages] on boolean properties !");
                fieldinfo.TrueImage = NorrorelImage.GetByName(checkBoxImageAttribute.TrueImageName);
                fieldinfo.FalseImage = NorrorelImage.GetByName(checkBoxImageAttribute.FalseImageName);
            }
        }

        /// <summary>
        /// Only string properties may carry a label image; the image field name is stored even when
        /// the check fails.
        /// </summary>
        private static void Process_LabelImage(MetaModelFieldInfo fieldInfo)
        {
            var labelImageAttribute = fieldInfo.FieldPropInfo.GetAttribute<LabelImageAttribute>();
            if (labelImageAttribute != null)
            {
                VerifyCondition(fieldInfo.Type.Is<string>(), "Can only apply [LabelImageAttribute] on string properties");
                fieldInfo.LabelImageField = labelImageAttribute.ImageField;
            }
        }

        /// <summary>
        /// Both DateTime and DateTime? are accepted.
        /// </summary>
        private static void Process_DateTimeDisplay(MetaModelFieldInfo fieldInfo)
        {
            var dateTimeDisplayAttribute = fieldInfo.FieldPropInfo.GetAttribute<DateTimeDisplayAttribute>();
            if (dateTimeDisplayAttribute != null)
            {
                VerifyCondition(fieldInfo.Type.Is<DateTime>() || fieldInfo.Type.Is<DateTime?>(), "Can only apply [DateTimeDisplayAttribute] on datetime properties");
                fieldInfo.DisplayFullDateTime = dateTimeDisplayAttribute.DisplayFullDateTime;
            }
        }

        /// <summary>
        /// Copies overview settings from the attribute and marks the field, then enforces that a
        /// database-backed overview field is also always available.
        /// </summary>
        private static void Process_OverviewFields(MetaModelFieldInfo fieldinfo)
        {
            var overviewFieldAttribute = fieldinfo.FieldPropInfo.GetAttribute<OverviewFieldAttribute>();
            if (overviewFieldAttribute != null)
            {
                fieldinfo.IsOverviewField = true;
                fieldinfo.OverviewFieldDisplaySequence = overviewFieldAttribute.DisplaySequence;
                // When the attribute has no sub-field names, the list stays null rather than
                // empty.
                fieldinfo.OverviewSubFieldNames = overviewFieldAttribute.SubFieldNames?.ToList();
                fieldinfo.NumericDecimals = overviewFieldAttribute.NumericDecimals;
            }
            else
            {
                fieldinfo.IsOverviewField = false;
            }

            // A field with [OverviewField] and [DatabaseField] but no [AlwaysAvailableField]
            // records an error; non-database overview fields are not checked.
            if (fieldinfo.IsOverviewField && fieldinfo.IsDatabaseField)
            {
                VerifyCondition(fieldinfo.IsAlwaysAvailableField, "If a databasefield is a [OverviewField], it must also be [AlwaysAvailableField]. (Violated by '" + fieldinfo.FullName + "')");
            }

            var overviewDisplayAttribute = fieldinfo.FieldPropInfo.GetAttribute<OverviewDisplayAttribute>();
            
            // Filter settings come from a separate attribute and are read whether or not the field
            // is an overview field.
            if (overviewDisplayAttribute != null)
            {
                //CritFilter:
                fieldinfo.FilterDisplayOption = overviewDisplayAttribute.FilterDisplayOption;
                fieldinfo.FilterOptions = overviewDisplayAttribute.FilterOptions.ToList();
                fieldinfo.FilterOptionsType = overviewDisplayAttribute.OptionsType;
            }
        }

        /// <summary>
        /// Same pattern as the overview fields, including the rule that a database-backed listview
        /// field must be always available.
        /// </summary>
        private static void Process_ListviewFields(MetaModelFieldInfo fieldinfo)
        {
            var listviewFieldAttribute = fieldinfo.FieldPropInfo.GetAttribute<ListviewFieldAttribute>();
            if (listviewFieldAttribute != null)
            {
                fieldinfo.IsListviewField = true;
                fieldinfo.ListviewFieldDisplaySequence = listviewFieldAttribute.DisplaySequence;
                // Stays null when the attribute gives no sub-field names.
                fieldinfo.ListviewSubFieldNames = listviewFieldAttribute.SubFieldNames?.ToList();
                fieldinfo.ListviewFormatSetting = listviewFieldAttribute.FormatSetting;
                fieldinfo.ShowOnlyAsSubfield = listviewFieldAttribute.ShowOnlyAsSubfield;
            }
            else
            {
                fieldinfo.IsListviewField = false;
            }

            if (fieldinfo.IsListviewField && fieldinfo.IsDatabaseField)
            {
                VerifyCondition(fieldinfo.IsAlwaysAvailableField, "If a databasefield is a [ListviewField], it must also be [AlwaysAvailableField]. (Violated by '" + fieldinfo.FullName + "')");
            }
        }

        /// <summary>
        /// Same pattern again for lookup edit fields and their always-available rule.
        /// </summary>
        private static void Process_LookupEditFields(MetaModelFieldInfo fieldinfo)
        {
            var lookupEditFieldAttribute = fieldinfo.FieldPropInfo.GetAttribute<LookupEditFieldAttribute>();
            if (lookupEditFieldAttribute != null)
            {
                fieldinfo.IsLookupEditField = true;
                fieldinfo.LookupEditFieldDisplaySequence = lookupEditFieldAttribute.DisplaySequence;
                fieldinfo.LookupEditSubFieldNames = lookupEditFieldAttribute.SubFieldNames?.ToList();
            }
            else
            {
                fieldinfo.IsLookupEditField = false;
            }

            if (fieldinfo.IsLookupEditField && fieldinfo.IsDatabaseField)
            {
                VerifyCondition(fieldinfo.IsAlwaysAvailableField, "If a databasefield is a [LookupField], it must also be [AlwaysAvailableField]. (Violated by '" + fieldinfo.FullName + "')");
            }
        }

        /// <summary>
        /// Copies report metadata and resolves the optional data source category, application
        /// setting key and feature attributes, each left null when absent.
        /// </summary>
        private static void Process_ReportProperties(MetaModelFieldInfo fieldinfo)
        {
            var reportPropertyAttribute = fieldinfo.FieldPropInfo.GetAttribute<ReportPropertyAttribute>();
            if (reportPropertyAttribute != null)
            {
                fieldinfo.IsReportProperty = true;
                fieldinfo.ReportPropertyName = reportPropertyAttribute.ReportPropertyName;
                fieldinfo.ShowProperty = reportPropertyAttribute.ShowProperty;
                // A null or empty name list means every domain type: with domain types Order and
                // Customer and no names given, the list becomes both names.
                fieldinfo.ReportPropertyOnlyForDomainTypeNames = reportPropertyAttribute.OnlyForDomainTypeNames.IsNullOrEmpty() ? NorrorelDomainType.GetAll2().Select(x => x.Name).ToList() : reportPropertyAttribute.OnlyForDomainTypeNames;

                var sourceCategoryAttr = fieldinfo.FieldPropInfo.GetAttribute<ReportDataSourceCategoryAttribute>();
                fieldinfo.ReportPropertyDataSourceCategory = sourceCategoryAttr?.DataSourceCategory;

                var appSettingKeyAttr = fieldinfo.FieldPropInfo.GetAttribute<ReportPropertyApplicationSettingKeyAttribute>();
                fieldinfo.ReportPropertyApplicationSettingKey = appSettingKeyAttr?.ApplicationSettingsKey;

                var reportFeaturesAttr = fieldinfo.FieldPropInfo.GetAttribute<ReportPropertyFeaturesAttribute>();
                fieldinfo.ReportPropertyFeatures = reportFeaturesAttr?.Features;
            }
            else
            {
                fieldinfo.IsReportProperty = false;
            }
        }

        /// <summary>
        /// Marks a field as the permission version property; both the domain object type and the
        /// list object type must implement IHasPermissionVersion.
        /// </summary>
        private static void Process_SecurityPermissionVersionProperties(MetaModelFieldInfo fieldInfo, NorrorelDomainType domainType)
        {
            var permVerPropAttr = fieldInfo.FieldPropInfo.GetAttribute<PermissionVersionPropertyAttribute>();
            if (permVerPropAttr != null)
            {
                VerifyCondition(domainType.DomainObjectType.Is<IHasPermissionVersion>(), $"{domainType.DomainObjectType} must implement {nameof(IHasPermissionVersion)} when {nameof(PermissionVersionPropertyAttribute)} is in use.");
                VerifyCondition(domainType.ListObjectType.Is<IHasPermissionVersion>(), $"{domainType.ListObjectType} must implement {nameof(IHasPermissionVersion)} when {nameof(PermissionVersionPropertyAttribute)} is in use.");

                fieldInfo.IsSecurityPermissionVersionProperty = true;
                fieldInfo.PermissionVersionPropertyLevel = permVerPropAttr.Level;

                // Only NorrorelEnum types are accepted as the version enum. The type is still
                // stored when the check fails, so the error is reported together with the others.
                VerifyCondition(permVerPropAttr.EnumType.Is<NorrorelEnum>(), "Permission versioning is only supported on NorrorelEnum types at the moment!");
                fieldInfo.PermissionVersionPropertyType = permVerPropAttr.EnumType;
            }
        }

        /// <summary>
        /// Handles three separate attributes: SecurityProperty itself, then version exclusions and
        /// authorized values, which are read whether or not SecurityProperty is present.
        /// </summary>
        private static void Process_SecurityProperties(MetaModelFieldInfo fieldInfo, NorrorelDomainType domainType)
        {
            var secPropAttr = fieldInfo.FieldPropInfo.GetAttribute<SecurityPropertyAttribute>();
            if (secPropAttr != null)
            {
                fieldInfo.IsSecurityProperty = true;
                fieldInfo.SecurityKeySequence = secPropAttr.Sequence;
                fieldInfo.SecurityPropertyDefaultMode = secPropAttr.DefaultMode;
                // This check reads ForeignObjectDomainType, which Process_ForeignKeyId set earlier
                // in FillFieldInfo.
                if (fieldInfo.SecurityPropertyDefaultMode == SecurityPropertyMode.DependsOnForeignObjectPermissions)
                {
                    VerifyCondition(fieldInfo.ForeignObjectDomainType.DataPermissionCanBeInherited, $"ForeignObjectDomainType must have {nameof(DataPermissionCanBeInheritedAttribute)} applied!");
                }
                fieldInfo.SecurityPropertyEnumType = secPropAttr.NorrorelEnumType;
                fieldInfo.DefaultPermission = secPropAttr.DefaultPermission;
                fieldInfo.ForDomainSubTypeName = secPropAttr.ForDomainSubTypeName;
                fieldInfo.SecurityTabDisplaySequence = secPropAttr.SecurityTabDisplaySequence;
                fieldInfo.DependsOnForeignObjectPermissionsDefault = secPropAttr.DependsOnForeignObjectPermissionsDefault;

                // Without an enum type the security property must sit on a ForeignKeyId and cannot
                // use PerEnumValue.
                if (fieldInfo.SecurityPropertyEnumType == null)
                {
                    VerifyCondition(fieldInfo.ForeignKeyType == NorrorelForeignKeyType.ForeignKeyId,
                        "[SecurityProperty] without NorrorelEnumType specified can only be set on [ForeignKeyId]s (Violated by '" +
                        fieldInfo.FullName + "')");
                    VerifyCondition(fieldInfo.SecurityPropertyDefaultMode != SecurityPropertyMode.PerEnumValue,
                        "[SecurityProperty] on ForeignKeyid's (without NorrorelEnumType) specified cannot have mode [PerEnumValue] (Violated by '" +
                        fieldInfo.FullName + "')");
                }

                // With an enum type the field must be a string, not a ForeignKeyId, and use only
                // PerEnumValue or ForAllInstances.
                if (fieldInfo.SecurityPropertyEnumType != null)
                {
                    VerifyCondition(
                        fieldInfo.SecurityPropertyDefaultMode == SecurityPropertyMode.PerEnumValue ||
                        fieldInfo.SecurityPropertyDefaultMode == SecurityPropertyMode.ForAllInstances,
                        "[SecurityProperty] on NorrorelEnum's can only have mode PerEnumValue or ForAllInstances (Violated by '" +
                        fieldInfo.FullName + "')");
                    VerifyCondition(fieldInfo.ForeignKeyType != NorrorelForeignKeyType.ForeignKeyId,
                        "[SecurityProperty] on NorrorelEnum's cannot be set on [ForeignKeyId]s (Violated by '" +
                        fieldInfo.FullName + "')");
                    VerifyCondition(fieldInfo.Type == typeof(string),
                        "[SecurityProperty] on NorrorelEnum must have propertytype string (Violated by '" +
                        fieldInfo.FullName + "')");
                }
            }

            var excludeForVersions = fieldInfo.FieldPropInfo.GetAttributes<ExcludeForPermissionVersionAttribute>();
            if (!excludeForVersions.IsNullOrEmpty())
            {
                // Each attribute adds its VersionName, so a field may be excluded for several
                // versions.
                excludeForVersions.ForEach(attr => fieldInfo.ExcludeForPermissionVersionNames.Add(attr.VersionName));

                VerifyCondition(domainType.DomainObjectType.Is<IHasPermissionVersion>(), $"{domainType.DomainObjectType} must implement {nameof(IHasPermissionVersion)} when {nameof(ExcludeForPermissionVersionAttribute)} is in use. Please double check your intentions.");
                VerifyCondition(domainType.ListObjectType.Is<IHasPermissionVersion>(), $"{domainType.ListObjectType} must implement {nameof(IHasPermissionVersion)} when {nameof(ExcludeForPermissionVersionAttribute)} is in use. Please double check your intentions.");
            }

            var authorizedValues = fieldInfo.FieldPropInfo.GetAttributes<AuthorizeValueForVersionExcludeAttribute>();
            if (!authorizedValues.IsNullOrEmpty())
            {
                // Stored through the indexer, so two attributes with the same VersionName do not
                // throw; the one applied later in the returned order overwrites the earlier value.
                authorizedValues.ForEach(attr => fieldInfo.AuthorizedValueForVersionExcludes[attr.VersionName] = attr.SecurityPropertyValue);

                VerifyCondition(domainType.DomainObjectType.Is<IHasPermissionVersion>(), $"{domainType.DomainObjectType} must implement {nameof(IHasPermissionVersion)} when {nameof(AuthorizeValueForVersionExcludeAttribute)} is in use. Please double check your intentions.");
                VerifyCondition(domainType.ListObjectType.Is<IHasPermissionVersion>(), $"{domainType.ListObjectType} must implement {nameof(IHasPermissionVersion)} when {nameof(AuthorizeValueForVersionExcludeAttribute)} is in use. Please double check your intentions.");
            }
        }

        /// <summary>
        /// Validates a [ForeignKeyId] field and the object property it names, then links the field
        /// to that property, its domain type and its counterpart on the list object type.
        /// </summary>
        private static void Process_ForeignKeyId(MetaModelFieldInfo fieldinfo, Type listObjectType)
        {
            var foreignKeyIdAttribute = fieldinfo.FieldPropInfo.GetAttribute<ForeignKeyIdAttribute>();
            if (foreignKeyIdAttribute == null)
            {
                return;
            }

            // VerifyObjectType unwraps Nullable, so both int and int? pass.
            VerifyObjectType(fieldinfo.FieldPropInfo, typeof(int), "ForeignKeyId");

            // The id itself must be serialized, so [JsonIgnore] on it is an error.
            VerifyAttributeExistence<JsonIgnoreAttribute>(fieldinfo.FieldPropInfo, false, "ForeignkeyId");

            VerifyAttributeExistence<ForeignKeyIdVariableTypeAttribute>(fieldinfo.FieldPropInfo, false, "cannot have both ForeignkeyId and ForeignkeyIdVariableType");

            fieldinfo.ForeignKeyType = NorrorelForeignKeyType.ForeignKeyId;
            fieldinfo.ForeignObjectPropertyName = foreignKeyIdAttribute.ForeignObjectPropertyName;
            fieldinfo.ForeignKeyDeleteAction = foreignKeyIdAttribute.ForeignKeyDeleteAction;

            // Custom delete handling is allowed only on blob values or classes implementing
            // IHasCustomBlobReferences; the declaring class is found by name, which works because
            // InitializeClass registers it before processing fields.
            if (fieldinfo.ForeignKeyDeleteAction == NorrorelForeignKeyDeleteAction.Custom)
            {
                var declaringType = NorrorelMetaModel.GetClassInfo(fieldinfo.ClassName).ClassType;
                VerifyCondition((declaringType.Is<IBlobValue>() || declaringType.Is<IHasCustomBlobReferences>()), "NorrorelForeignKeyDeleteAction.Custom can only be used if it's a BlobValue, or the containing class (" + fieldinfo.ClassName + ") implements 'IHasCustomBlobReferences'");
            }

            // The named object property is looked up on the id's declaring type; a missing one
            // records an error and ends processing here, leaving the link fields unset.
            var foreignKeyObjectPropInfo = GetRelatedTypeProperty(fieldinfo.FieldPropInfo, foreignKeyIdAttribute.ForeignObjectPropertyName);
            if (foreignKeyObjectPropInfo == null)
            {
                return;
            }
            // Returns the unwrapped property type even when the check fails, so the domain type
            // lookup below still runs.
            var foreignKeyObjectPropertyTye = VerifyObjectType(foreignKeyObjectPropInfo, typeof(IListObject), "ForeignkeyObject");
            // The object property must be [JsonIgnore] and have no public setter, because it is
            // resolved from the id rather than stored.
            VerifyAttributeExistence<JsonIgnoreAttribute>(foreignKeyObjectPropInfo, true, "ForeignkeyObject");

            VerifySetter(foreignKeyObjectPropInfo, false, "ForeignkeyObject should use the => Get<T>(id) method !");

            fieldinfo.ForeignObjectPropInfo = foreignKeyObjectPropInfo;
            fieldinfo.ForeignObjectDomainType = NorrorelDomainType.GetByType(foreignKeyObjectPropertyTye);

            // Example: a CustomerId field whose object property is Customer gets
            // ForeignPropInfoListObject set to the list object's Customer property, read through
            // the shared property cache.
            if (listObjectType != null)
            {
                var propCacheByName = ListObjectPropertyInfoByName.GetValueForKey(listObjectType);
                if (propCacheByName.IsNullOrEmpty())
                {
                    propCacheByName = listObjectType.GetProperties(BindingFlags.Instance | BindingFlags.Public).ToDictionary(x => x.Name, x => x);
                    ListObjectPropertyInfoByName[listObjectType] = propCacheByName;
                }

                fieldinfo.ForeignPropInfoListObject = propCacheByName.GetValueForKey(foreignKeyObjectPropInfo.Name);
            }
        }

        /// <summary>
        /// Like Process_ForeignKeyId but for ids whose target type is named at run time by a
        /// separate string property.
        /// </summary>
        private static void Process_ForeignKeyIdVariableType(MetaModelFieldInfo fieldinfo)
        {
            var foreignKeyVarTypeAttribute = fieldinfo.FieldPropInfo.GetAttribute<ForeignKeyIdVariableTypeAttribute>();
            if (foreignKeyVarTypeAttribute == null)
            {
                return;
            }
            VerifyObjectType(fieldinfo.FieldPropInfo, typeof(int), "ForeignkeyIdVariableType fkId");

            VerifyAttributeExistence<JsonIgnoreAttribute>(fieldinfo.FieldPropInfo, false, "ForeignkeyIdVariableType fkId");

            VerifyAttributeExistence<ForeignKeyIdAttribute>(fieldinfo.FieldPropInfo, false, "cannot have both ForeignkeyIdVariableType and ForeignkeyId");

            fieldinfo.ForeignKeyType = NorrorelForeignKeyType.ForeignKeyIdVariableType;
            fieldinfo.ForeignObjectPropertyName = foreignKeyVarTypeAttribute.ForeignObjectPropertyName;
            fieldinfo.ForeignTypeNamePropertyName = foreignKeyVarTypeAttribute.ForeignTypeNamePropertyName;
            fieldinfo.ForeignKeyDeleteAction = foreignKeyVarTypeAttribute.ForeignKeyDeleteAction;
            fieldinfo.ForeignObjectPossibleVariableTypes = foreignKeyVarTypeAttribute.PossibleTypes;
            // A null or empty PossibleTypes list widens the choice to every domain type's list
            // object type.
            if (fieldinfo.ForeignObjectPossibleVariableTypes.IsNullOrEmpty())
            {
                fieldinfo.ForeignObjectPossibleVariableTypes = NorrorelDomainType.GetAll2().Select(x => x.ListObjectType).ToList();
            }
            // A missing type-name property records an error; the string type check runs only when
            // the property exists.
            var foreignKeyTypeNamePropInfo = GetRelatedTypeProperty(fieldinfo.FieldPropInfo, foreignKeyVarTypeAttribute.ForeignTypeNamePropertyName);
            if (foreignKeyTypeNamePropInfo != null)
            {
                VerifyObjectType(foreignKeyTypeNamePropInfo, typeof(string), "ForeignkeyIdVariableType TypeNamePropertyName should be of type 'string' (and contains the name of an NorrorelDomainType)");
            }

            // Unlike the fixed-type case, the target object's property type is not checked, since
            // it varies with the stored type name.
            var foreignKeyObjectPropInfo = GetRelatedTypeProperty(fieldinfo.FieldPropInfo, foreignKeyVarTypeAttribute.ForeignObjectPropertyName);
            if (foreignKeyObjectPropInfo == null)
            {
                return;
            }
            VerifyAttributeExistence<JsonIgnoreAttribute>(foreignKeyObjectPropInfo, true, "ForeignkeyIdVariableType target object");
            VerifySetter(foreignKeyObjectPropInfo, false, "ForeignkeyIdVariableType target object");

            // ForeignTypeNamePropInfo may be null here when the type-name property was not found.
            fieldinfo.ForeignTypeNamePropInfo = foreignKeyTypeNamePropInfo;
            fieldinfo.ForeignObjectPropInfo = foreignKeyObjectPropInfo;
        }

        /// <summary>
        /// Cross-class checks that need the whole model: custom blob references, the presence and
        /// naming of list object types, list object properties and interfaces matching on both
        /// sides.
        /// </summary>
        private static void FinalValidation()
        {
            //Blobs that implement 'IHasCustomBlobReferences' are only allowed to have foreignkeys that do NorrorelForeignKeyDeleteAction.Custom
            var customBlobClasses = NorrorelMetaModel.GetAllClassInfos().Where(x => x.ClassType.Is<IHasCustomBlobReferences>());
            foreach (var classInfo in customBlobClasses)
            {
                // For a blob collection the foreign keys live on its child blob value type, so
                // that class's fields are checked instead.
                var relevantMemberInfo = classInfo;
                if (classInfo.IsBlobCollection)
                {
                    relevantMemberInfo = NorrorelMetaModel.GetClassInfo(classInfo.ChildBlobValueType);
                }
                foreach (var fieldinfo in relevantMemberInfo.FieldInfos.Values.Where(x => x.IsForeignKey))
                {
                    VerifyCondition(fieldinfo.ForeignKeyDeleteAction == NorrorelForeignKeyDeleteAction.Custom, "For 'IHasCustomBlobReferences', all foreignkey's must be of NorrorelForeignKeyDeleteAction.Custom (" + fieldinfo.FullName + " is not !) '");
                }
            }

            //Validate Entities that do not have listObjects
            foreach (var dmType in NorrorelDomainType.GetAll2().Where(x => x.Category != NorrorelDomainCategory.DomainOnly))
            {
                // Every domain type that is not DomainOnly needs a list object type.
                VerifyCondition((dmType.ListObjectType != null), "All (non domain-only)) DomainTypes should have a corresponding ListObjectType. This is not so for '" + dmType.Name + "' ");
                // Domain type Customer must pair with ListCustomer; a missing list object type
                // also fails this check, since null never equals the expected name.
                var hasCorrectListObjectName = (dmType.ListObjectType?.Name == ("List" + dmType.DomainObjectType.Name));
                VerifyCondition(hasCorrectListObjectName, $"ListObjectTypes should have the name of the DomainType, prefixed with 'List'. This is not so for '{dmType.ListObjectType?.Name}' vs '{dmType.DomainObjectType.Name}' ");
            }

            //Validate Listobject's containing all proper fields
            foreach (var dmType in NorrorelDomainType.GetAll2().Where(x => x.Category != NorrorelDomainCategory.DomainOnly))
            {
                // Collects the fields that must also appear on the list object; the message below
                // names always-available and security properties as those fields.
                var fieldInfhos = NorrorelMetaModel.GetClassInfo(dmType).GetAllFieldInfos().Where(x => x.IsFieldThatShouldBePresentInListObject).ToList();
                var listObjectType = dmType.ListObjectType;
                // A missing list object type was already reported above, so the type is skipped
                // here.
                if (listObjectType == null)
                {
                    continue;
                }
                // Shares the cache that Process_ForeignKeyId may have filled for the same list
                // object type.
                var cachedPropCache = ListObjectPropertyInfoByName.GetValueForKey(listObjectType);
                if (cachedPropCache.IsNullOrEmpty())
                {
                    cachedPropCache = listObjectType.GetProperties(BindingFlags.Instance | BindingFlags.Public).ToDictionary(x => x.Name, x => x);
                    ListObjectPropertyInfoByName[listObjectType] = cachedPropCache;
                }
                foreach (var fieldinfo in fieldInfhos)
                {
                    // Matched by exact property name; the result is stored on the domain field
                    // info even when no match is found.
                    fieldinfo.FieldPropInfoListObject = cachedPropCache.GetValueForKey(fieldinfo.FieldName);
                    VerifyCondition(fieldinfo.FieldPropInfoListObject != null, $"No corresponding property for {dmType.Name}.{fieldinfo.FieldName} was found (but must be) in {dmType.ListObjectType.Name}. All properties that are AlwaysAvailable or SecurityProperty must be in the listobject !");
                    // A list object property without a setter is treated as calculated and
                    // requires the domain field to be [JsonIgnore].
                    if (fieldinfo.FieldPropInfoListObject?.CanWrite == false)
                    {
                        VerifyCondition(fieldinfo.IsJsonIgnoredField, $"Properties that are readonly (calculated) should be [JsonIgnore]. (violated by '{dmType.Name}.{fieldinfo.FieldName}') ");
                    }
                }
            }

            //Validate Listobject's POCO properties
            foreach (var dmType in NorrorelDomainType.GetAll2().Where(x => x.Category != NorrorelDomainCategory.DomainOnly))
            {
                var domainObjectType = dmType.DomainObjectType;
                var listObjectType = dmType.ListObjectType;
                if (listObjectType == null)
                {
                    continue;
                }

                // Each interface must be implemented by both types or by neither; a domain object
                // implementing IHasFolderId whose list object does not records an error.
                VerifyCondition(domainObjectType.Is<IHasDomainSubType>() == listObjectType.Is<IHasDomainSubType>(), "If the DomainObjectType implements IHasDomainSubType, then so must its corresponding ListObjectType (violated by '" + dmType.Name + "')");
                VerifyCondition(domainObjectType.Is<IHasFolderId>() == listObjectType.Is<IHasFolderId>(), "If the DomainObjectType implements IHasFolderId, then so must its corresponding ListObjectType (violated by '" + dmType.Name + "')");
                VerifyCondition(domainObjectType.Is<ICanHavePassword>() == listObjectType.Is<ICanHavePassword>(), "If the DomainObjectType implements ICanHavePassword, then so must its corresponding ListObjectType (violated by '" + dmType.Name + "')");
                VerifyCondition(domainObjectType.Is<IHierarchical>() == listObjectType.Is<IHierarchical>(), "If the DomainObjectType implements IHierarchical, then so must its corresponding ListObjectType (violated by '" + dmType.Name + "')");
                VerifyCondition(domainObjectType.Is<IHasIsPrivate>() == listObjectType.Is<IHasIsPrivate>(), "If the DomainObjectType implements IHasIsPrivate, then so must its corresponding ListObjectType (violated by '" + dmType.Name + "')");
            }
        }
        /// <summary>
        /// Applies only to DomainObject, BlobValue and BlobObject subclasses; other
        /// IMetaModelObject classes pass without checks.
        /// </summary>
        private static void VerifyAttributes(Type domainType)
        {
            if (domainType.Is<DomainObject>() || domainType.Is<BlobValue>() || domainType.Is<BlobObject>())
            {
                // Both results are keyed by property name, which the loop uses for membership
                // tests.
                var jsonIgnoredProperties = domainType.GetPropertiesWithAttribute<JsonIgnoreAttribute>();
                var blobDatabaseProperties = domainType.GetPropertiesWithAttribute<DatabaseFieldAttribute>();

                foreach (var prop in domainType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (!jsonIgnoredProperties.ContainsKey(prop.Name))
                    {
                        // GetSetMethod() only finds public setters, so a non-ignored property with
                        // a private setter fails this check.
                        VerifySetter(prop, true, "Public properties that are NOT [JsonIgnore] should have a setter !");
                    }
                    // CanWrite is true for a private setter too, so only truly setter-less
                    // properties must be [JsonIgnore] here.
                    if (!prop.CanWrite)
                    {
                        VerifyAttributeExistence<JsonIgnoreAttribute>(prop, true, "A property that cannot be set, should have [JsonIgnore] !");
                    }
                    // Applies to blob types only: their [DatabaseField] properties also need an
                    // explicit [JsonProperty] name.
                    if (!domainType.Is<DomainObject>() && blobDatabaseProperties.ContainsKey(prop.Name))
                    {
                        VerifyAttributeExistence<JsonPropertyAttribute>(prop, true, "A blob property that has [DatabaseField], should also have [JsonProperty] applied !");
                    }
                }

                // Domain objects and blob values need at least one domain key field; blob objects
                // are exempt.
                if (domainType.GetPropertiesWithAttribute<DomainKeyFieldAttribute>().Count == 0 && !domainType.Is<BlobObject>())
                {
                    var errorMsg = domainType.Name + " should have at least 1 [DomainKeyFieldAttribute]";
                    Errors.Add(errorMsg);
                    NorrorelTracker.Debug.Log(NorrorelTrackCategory.Domain, errorMsg);
                    IsValid = false;
                }
            }
        }

        /// <summary>
        /// The setter and [JsonIgnore] rules from VerifyAttributes, without the blob and domain key
        /// rules.
        /// </summary>
        private static void VerifyRowModelAttributes(Type classType)
        {
            var jsonIgnoredProperties = classType.GetPropertiesWithAttribute<JsonIgnoreAttribute>();

            foreach (var prop in classType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!jsonIgnoredProperties.ContainsKey(prop.Name))
                {
                    VerifySetter(prop, true, "Public properties that are NOT [JsonIgnore] should have a setter !");
                }
                if (!prop.CanWrite)
                {
                    VerifyAttributeExistence<JsonIgnoreAttribute>(prop, true, "A property that cannot be set, should have [JsonIgnore] !");
                }
            }
        }

        /// <summary>
        /// Calls the default constructor of every non-abstract class to prove it can be created;
        /// for domain objects it also checks the constructor fills blob value collections.
        /// </summary>
        private static void VerifyObjectInstantiaton(Type domainType)
        {
            //Make sure one can instantiate this object (and that it contains all needed default field instantiations)
            if (!domainType.IsAbstract)
            {
                if (domainType.Is<IDomainObject>())
                {
                    try
                    {
                        // Any exception from the constructor, including a missing parameterless
                        // constructor, is caught below and recorded with a hint.
                        var instance = Activator.CreateInstance(domainType) as IDomainObject;
                        // MultiLanguageText properties are excluded; every other
                        // IBlobValueCollection<> property that is not [JsonIgnore] must be
                        // non-null right after construction.
                        foreach (var propInfo in domainType.GetProperties().Where(x => x.PropertyType.Is(typeof(IBlobValueCollection<>)) && !x.PropertyType.Is<MultiLanguageText>()))
                        {
                            if (propInfo.GetAttribute<JsonIgnoreAttribute>() == null && propInfo.GetValue(instance) == null)
                            {
                                const string error = @"The field '{0}' on DomainType '{1}' should be initialized to an empty '{2}' in constructor";
                                var errorMsg = string.Format(error, propInfo.Name, domainType.Name, propInfo.PropertyType.Name);
                                Errors.Add(errorMsg);
                                NorrorelTracker.Debug.Log(NorrorelTrackCategory.Domain, errorMsg);
                                IsValid = false;
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        Errors.Add(exc.Message + " (" + domainType.Name + " should have a default constructor ?)");
                        NorrorelTracker.TrackException(exc);
                        IsValid = false;
                    }
                }
                else
                {
                    try
                    {
                        // Open generic types cannot be instantiated, so they are skipped instead
                        // of reported.
                        if (!domainType.ContainsGenericParameters)
                        {
                            Activator.CreateInstance(domainType);
                        }
                    }
                    catch (Exception exc)
                    {
                        Errors.Add(exc.Message + " (" + domainType.Name + " should have a default constructor ?)");
                        NorrorelTracker.TrackException(exc);
                        IsValid = false;
                    }
                }
            }
        }
        /// <summary>
        /// Records an error when the presence of a public setter does not match mustHaveSetter; the
        /// throw and catch only build the message, so nothing escapes the method. Example: { get;
        /// private set; } counts as no setter.
        /// </summary>
        private static void VerifySetter(PropertyInfo prop, bool mustHaveSetter, string reason)
        {
            try
            {
                var declaringType = prop.DeclaringType;
                var hasSetter = prop.GetSetMethod() != null;
                if (!hasSetter && mustHaveSetter)
                {
                    var reasonInfo = string.Format("{0}.{1} must have a setter [Reason:{2}]", declaringType?.Name, prop.Name, reason);
                    throw new NorrorelException(NorrorelExceptionCode.DomainException, reasonInfo);
                }
                if (hasSetter && !mustHaveSetter)
                {
                    var reasonInfo = string.Format("{0}.{1} cannot have a setter [Reason:{2}] ", declaringType?.Name, prop.Name, reason);
                    throw new NorrorelException(NorrorelExceptionCode.DomainException, reasonInfo);
                }
            }
            catch (NorrorelException exc)
            {
                Errors.Add(exc.Message);
                NorrorelTracker.TrackException(exc);
                IsValid = false;
            }
        }


        /// <summary>
        /// Records an error when the attribute's presence does not match mustHaveAttribute; like
        /// VerifySetter, the exception never leaves the method.
        /// </summary>
        private static void VerifyAttributeExistence<T>(PropertyInfo prop, bool mustHaveAttribute, string reason)
            where T : Attribute
        {
            try
            {
                var declaringType = prop.DeclaringType;
                var hasAttribute = (prop.GetAttribute<T>() != null);
                if (!hasAttribute && mustHaveAttribute)
                {
                    var reasonInfo = String.Format("{0}.{1} MUST have [{2}] applied ! [Reason:{3}]", declaringType?.Name, prop.Name, typeof(T).Name, reason);
                    throw new NorrorelException(NorrorelExceptionCode.DomainException, reasonInfo);
                }
                if (hasAttribute && !mustHaveAttribute)
                {
                    var reasonInfo = String.Format("{0}.{1} should NOT have [{2}] applied ! [Reason:{3}]", declaringType?.Name, prop.Name, typeof(T).Name, reason);
                    throw new NorrorelException(NorrorelExceptionCode.DomainException, reasonInfo);
                }
            }
            catch (NorrorelException exc)
            {
                Errors.Add(exc.Message);
                NorrorelTracker.TrackException(exc);
                IsValid = false;
            }
        }

        /// <summary>
        /// Finds a sibling property by name on the declaring type, which only finds public
        /// properties; when it is missing the error is recorded and null is returned, so callers
        /// must stop on null.
        /// </summary>
        private static PropertyInfo GetRelatedTypeProperty(PropertyInfo prop, string relatedPropertyName)
        {
            try
            {
                var declaringType = prop.DeclaringType;
                var propInfoObject = declaringType.GetProperty(relatedPropertyName);
                if (propInfoObject == null)
                {
                    throw new NorrorelException(NorrorelExceptionCode.DomainException, $"{declaringType.Name}.{relatedPropertyName} should be an existing property !");
                }
                return propInfoObject;
            }
            catch (NorrorelException exc)
            {
                Errors.Add(exc.Message);
                NorrorelTracker.TrackException(exc);
                IsValid = false;
            }
            return null;
        }


        /// <summary>
        /// Compares the property type after unwrapping Nullable, so int? satisfies typeof(int); the
        /// unwrapped type is returned even on a mismatch so callers can continue.
        /// </summary>
        private static Type VerifyObjectType(PropertyInfo prop, Type requiredPropType, string reason)
        {
            Type propType = null;
            try
            {
                var declaringType = prop.DeclaringType;
                propType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                var isCorrectType = propType.Is(requiredPropType);
                if (!isCorrectType)
                {
                    var reasonInfo = $"{declaringType.Name}.{prop.Name} should be a property of type {requiredPropType.NameWithGeneric()}. [Reason:{reason}]";
                    throw new NorrorelException(NorrorelExceptionCode.DomainException, reasonInfo);
                }

            }
            catch (NorrorelException exc)
            {
                Errors.Add(exc.Message);
                NorrorelTracker.TrackException(exc);
                IsValid = false;
            }
            return propType;
        }

        /// <summary>
        /// Shared by all condition checks: a false condition appends the reason, logs it to the
        /// domain debug track and clears IsValid, without throwing.
        /// </summary>
        private static void VerifyCondition(bool condition, string reason)
        {
            if (condition)
            {
                return;
            }
            Errors.Add(reason);
            NorrorelTracker.Debug.Log(NorrorelTrackCategory.Domain, reason);
            IsValid = false;
        }
    }
}
