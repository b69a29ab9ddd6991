/*
 * Builds the static instances of the framework's custom enum classes at startup: public static
 * fields of enum classes are filled by reflection with new instances, each configured from the
 * attributes on its field. A caller passes a domain assembly to InitDomainEnumsForAssembly, or to
 * its UI test variant, which initialises the framework's own enum classes first, then each enum
 * base in a fixed order through RegisterEnums, and finally the remaining exported enum subclasses.
 * Every path ends in InitEnum, which records each scanned type in the shared InitializedTypes set,
 * names and registers each new instance through NorrorelEnum.AddEnum, and hands it to a per-kind
 * Process method. The order of calls matters because later kinds look up earlier ones by name:
 * images, user setting categories, domains, sub types and domain types.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.ColorAttributes;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Tracking;

namespace Norrorel.Framework.DomainObjects
{
    /// <summary>
    /// Has no per-call state: InitializedTypes is the only field, so initialisation is process-wide
    /// and a second call for an already scanned derived type returns at once without touching its
    /// fields.
    /// </summary>
    public static class NorrorelEnumInitializer
    {
        // All the NorrorelEnums that have been initialized ignoring the other interfaces applied on them; should only be initialized once.
        private static readonly HashSet<Type> InitializedTypes = new HashSet<Type>();

        /// <summary>
        /// Reduced start path that initialises and registers only six enum bases. The domain string
        /// is a fixed literal instead of the name from the assembly's NorrorelDomain attribute.
        /// Colours, setting keys, data types, sub types, function permissions and custom enums are
        /// not processed on this path.
        /// </summary>
        public static void InitDomainEnumsForUiTestFromAssembly(Assembly domainAssembly)
        {
            // The framework assembly is rejected because its enum classes are initialised by the
            // InitEnum calls with the "Framework" domain, not by scanning.
            if (domainAssembly == typeof(IDomainObject).Assembly)
                throw new ApplicationException("You should not pass the Framework assembly as the assembly containing the domain !");

            // Init Framework enums so we can register them in the NorrorelDomainType enums
            InitEnum<NorrorelUserSettingCategory, NorrorelUserSettingCategory>("Framework");
            InitEnum<NorrorelImage, NorrorelImage>("Framework");
            InitEnum<NorrorelTranslateToken, NorrorelTranslateToken>("Framework");
            InitEnum<NorrorelDomainCategory, NorrorelDomainCategory>("Framework");
            InitEnum<NorrorelDomainNavigationCategory, NorrorelDomainNavigationCategory>("Framework");
            // NorrorelDomainType comes after the category and navigation category bases because
            // ProcessNorrorelDomainType compares against NorrorelDomainCategory.DomainOnly and
            // defaults to NorrorelDomainNavigationCategory.NotSet.
            InitEnum<NorrorelDomainType, NorrorelDomainType>("Framework");

            // Init all our enums
            RegisterEnumsForUiTest<NorrorelUserSettingCategory>(domainAssembly, "Bestmix");
            // Each RegisterEnumsForUiTest call throws when the assembly exports no concrete
            // subclass of that base, so the domain assembly must define one for all six.
            RegisterEnumsForUiTest<NorrorelImage>(domainAssembly, "Bestmix");
            RegisterEnumsForUiTest<NorrorelTranslateToken>(domainAssembly, "Bestmix");
            RegisterEnumsForUiTest<NorrorelDomainCategory>(domainAssembly, "Bestmix");
            RegisterEnumsForUiTest<NorrorelDomainNavigationCategory>(domainAssembly, "Bestmix");
            RegisterEnumsForUiTest<NorrorelDomainType>(domainAssembly, "Bestmix");
        }

        /// <summary>
        /// Main start path, to be called with the assembly that holds the domain's enum subclasses.
        /// The sequence of calls below is the dependency order, and InitializedTypes makes
        /// repeating the framework steps a no-op.
        /// </summary>
        public static void InitDomainEnumsForAssembly(Assembly domainAssembly)
        {
            if (domainAssembly == typeof(IDomainObject).Assembly)
                throw new ApplicationException("You should not pass the Framework assembly as the assembly containing the domain !");

            // Framework enums come first because domain enums resolve framework instances by name
            // while they are built: images through NorrorelImage.GetByName, the token domain
            // through NorrorelDomain.GetByName, and categories through
            // NorrorelUserSettingCategory.GetByName.
            InitFrameworkEnums();

            // The domain assembly must carry exactly the NorrorelDomain assembly attribute. Its
            // name becomes the domain stamped on translate tokens created from this assembly.
            var domainAttr = domainAssembly.GetCustomAttributes(typeof(NorrorelDomainAttribute), false)?.Cast<NorrorelDomainAttribute>().FirstOrDefault();
            if (domainAttr == null)
                throw new ApplicationException($"The domainassembly '{domainAssembly.FullName}' should contain '[assembly: NorrorelDomain(nameof(NorrorelDomain.<domain_here>))]' in its assemblyinfo.cs !");
            var domain = domainAttr.Domain.Name;

            // Init colors so we can register them in the tenant themes
            RegisterEnums<NorrorelColor>(domainAssembly, domain);

            // Init color palette so we can register them in the tenant themes
            RegisterEnums<NorrorelColorPalette>(domainAssembly, domain);

            // and now init all other enums
            RegisterEnums<NorrorelUserSettingCategory>(domainAssembly, domain);
            // Setting keys follow the categories because any instance implementing
            // IHasUserSettingCategory looks up its category by name in InitEnum and throws when
            // the name is unknown.
            RegisterEnums<NorrorelUserSettingKey>(domainAssembly, domain);
            RegisterEnums<NorrorelApplicationSettingKey>(domainAssembly, domain);
            // Images are registered before translate tokens, data types, sub types and domain
            // types, whose instances look up their Image by name while they are built.
            RegisterEnums<NorrorelImage>(domainAssembly, domain);
            RegisterEnums<NorrorelTranslateToken>(domainAssembly, domain);
            // Data types come before the domain type bases. A data type marked as a field list
            // keeps the data type named in its attribute as its ValueDataType.
            RegisterEnums<NorrorelDataType>(domainAssembly, domain);
            RegisterEnums<NorrorelDomainCategory>(domainAssembly, domain);
            RegisterEnums<NorrorelDomainNavigationCategory>(domainAssembly, domain);
            // Sub types must exist before domain types, because a domain type collects its
            // possible sub types with NorrorelEnum.GetAll.
            RegisterEnums<NorrorelDomainSubType>(domainAssembly, domain);
            // Domain types follow categories, navigation categories and sub types. Each one reads
            // its category, defaults to the NotSet navigation category and collects the sub types
            // already registered.
            RegisterEnums<NorrorelDomainType>(domainAssembly, domain);
            RegisterEnums<NorrorelWorkingDatasetKey>(domainAssembly, domain);
            RegisterEnums<NorrorelLocalSettingsKey>(domainAssembly, domain);
            RegisterEnums<NorrorelDashboardTileType>(domainAssembly, domain);

            // Function permissions are initialised only after the domain types are registered,
            // because a FunctionPermissionAttribute with a DomainTypeName resolves it through
            // NorrorelDomainType.GetByName.
            InitEnum<NorrorelFunctionPermission, NorrorelFunctionPermission>("Framework");
            // The API function base is initialised after the function permission base because
            // ProcessApiFunction calls NorrorelFunctionPermission.CreateApiFunctionPermission for
            // each function that carries a RequiredPermissionAttribute.
            InitEnum<NorrorelApiFunction, NorrorelApiFunction>("Framework");
            InitEnum<NorrorelSharedFunction, NorrorelSharedFunction>("Framework");
            InitEnum<NorrorelTextStyle, NorrorelTextStyle>("Framework");

            // The domain's own function permissions are registered before its API functions, in
            // the same order the framework bases were initialised just above.
            RegisterEnums<NorrorelFunctionPermission>(domainAssembly, domain);
            RegisterEnums<NorrorelApiFunction>(domainAssembly, domain);
            RegisterEnums<NorrorelSharedFunction>(domainAssembly, domain);

            // Runs last. It also sweeps exported types already handled by the RegisterEnums calls,
            // and those return early through InitializedTypes, so only still-unscanned subclasses
            // are processed here, each as its own base.
            RegisterCustomEnums(domainAssembly, domain);
        }

        /// <summary>
        /// Each framework type serves as its own base and gets the "Framework" domain. So translate
        /// tokens declared here get the framework domain, resolved through
        /// NorrorelDomain.GetByName("Framework").
        /// </summary>
        private static void InitFrameworkEnums()
        {
            // Init framework enums
            InitEnum<NorrorelUserSettingCategory, NorrorelUserSettingCategory>("Framework");
            InitEnum<NorrorelUserSettingKey, NorrorelUserSettingKey>("Framework");
            // NorrorelDomain must exist before NorrorelTranslateToken, since
            // ProcessNorrorelTranslateToken sets each token's Domain through
            // NorrorelDomain.GetByName.
            InitEnum<NorrorelDomain, NorrorelDomain>("Framework");
            InitEnum<NorrorelApplication, NorrorelApplication>("Framework");
            InitEnum<NorrorelApplicationSettingKey, NorrorelApplicationSettingKey>("Framework");
            // Images are initialised early because InitEnum looks up an image for every new
            // instance, and the later kinds fall back to an image named after their field.
            InitEnum<NorrorelImage, NorrorelImage>("Framework");
            InitEnum<NorrorelTranslateToken, NorrorelTranslateToken>("Framework");
            InitEnum<NorrorelExceptionCode, NorrorelExceptionCode>("Framework");
            InitEnum<NorrorelDataType, NorrorelDataType>("Framework");
            InitEnum<NorrorelDomainCategory, NorrorelDomainCategory>("Framework");
            InitEnum<NorrorelDomainNavigationCategory, NorrorelDomainNavigationCategory>("Framework");
            // Sub types precede domain types here for the same reason as in
            // InitDomainEnumsForAssembly: domain types collect their possible sub types through
            // NorrorelEnum.GetAll.
            InitEnum<NorrorelDomainSubType, NorrorelDomainSubType>("Framework");
            InitEnum<NorrorelDomainType, NorrorelDomainType>("Framework");
            InitEnum<NorrorelWorkingDatasetKey, NorrorelWorkingDatasetKey>("Framework");
            InitEnum<NorrorelLocalSettingsKey, NorrorelLocalSettingsKey>("Framework");
            InitEnum<NorrorelReportSortingDirection, NorrorelReportSortingDirection>("Framework");
            InitEnum<NorrorelDeleteRelationType, NorrorelDeleteRelationType>("Framework");
            InitEnum<NorrorelSecurityRolePermissionOption, NorrorelSecurityRolePermissionOption>("Framework");
            InitEnum<NorrorelModel, NorrorelModel>("Framework");
            InitEnum<NorrorelAlignment, NorrorelAlignment>("Framework");
            InitEnum<NorrorelViewEmptyState, NorrorelViewEmptyState>("Framework");
            InitEnum<NorrorelReplaceDialogOption, NorrorelReplaceDialogOption>("Framework");
            InitEnum<BestmixFileLayoutType, BestmixFileLayoutType>("Framework");
            InitEnum<NorrorelReplaceRowSelection, NorrorelReplaceRowSelection>("Framework");
        }

        /// <summary>
        /// Registers the exported types of the given assembly whose base type is an adifoenum,
        /// each as its own enum type.
        /// </summary>
        private static void RegisterCustomEnums(Assembly assembly, string domain)
        {
            // Only the direct base type is tested. The null-conditional plus == true turns a
            // missing base type (for example an interface) into false instead of null. Example:
            // class MyStatus : NorrorelEnum qualifies, and so does class MyImages : NorrorelImage,
            // because NorrorelImage itself derives from NorrorelEnum.
            var registeredTypes = assembly.ExportedTypes
                .Where(t => t.BaseType?.Is<NorrorelEnum>() == true)
                .ToList();

            // Each type is passed as both derived and base type, so its token prefix comes from
            // its own name with "Norrorel" removed.
            registeredTypes.ForEach(t => InitEnum(t, t, domain));
        }

        private static void RegisterEnums<T>(Assembly assembly, string domain) where T : NorrorelEnum
        {
            // Abstract subclasses are excluded because a concrete derived type is what InitEnum
            // instantiates when the base is abstract.
            IList<Type> registeredTypes = assembly.ExportedTypes
                .Where(t => t.Is<T>() && !t.IsAbstract)
                .ToList();
            // Logs the number of concrete subclasses found per base, which shows in the trace
            // which bases the domain assembly actually extends.
            NorrorelTracker.Debug.Log(NorrorelTrackCategory.Enums, $"NorrorelEnumInitializer.InitFromAssembly('{assembly.FullName}') found {registeredTypes.Count} classes for type {typeof(T).Name}");
            // An empty result stops startup. Every base listed in InitDomainEnumsForAssembly
            // therefore needs at least one concrete exported subclass in the domain assembly; for
            // example, a domain without a NorrorelDashboardTileType subclass fails here.
            if (registeredTypes.Count == 0)
                throw new ApplicationException($"NorrorelEnumInitializer.InitFromAssembly('{assembly.FullName}') didn't detect an {nameof(NorrorelEnum)} derived from type {typeof(T).Name}  !");
            foreach (var type in registeredTypes)
                InitEnum(type, typeof(T), domain);
        }

        /// <summary>
        /// Same selection and empty-result rule as RegisterEnums, but without the debug log line.
        /// </summary>
        private static void RegisterEnumsForUiTest<T>(Assembly assembly, string domain) where T : NorrorelEnum
        {
            var registeredTypes = assembly.ExportedTypes
                .Where(t => t.Is<T>() && !t.IsAbstract)
                .ToList();
            if (registeredTypes.Count == 0)
                throw new ApplicationException($"NorrorelEnumInitializer.InitFromAssembly('{assembly.FullName}') didn't detect an {nameof(NorrorelEnum)} derived from type {typeof(T).Name}  !");
            foreach (var type in registeredTypes)
                InitEnum(type, typeof(T), domain);
        }

        /// <summary>
        /// Generic convenience wrapper. The constraints guarantee at compile time that TDerived
        /// derives from TBase, and every call in this class passes the same type twice.
        /// </summary>
        public static void InitEnum<TBase, TDerived>(string domain)
            where TBase : NorrorelEnum
            where TDerived : TBase
        {
            InitEnum(typeof(TDerived), typeof(TBase), domain);
        }

        /// <summary>
        /// derivedtype is the class whose static fields are scanned. basetype gives the token
        /// prefix, decides which class is instantiated and is the type checked for forbidden
        /// properties. domain is used only for translate tokens.
        /// </summary>
        public static void InitEnum(
            Type derivedtype,
            Type basetype,
            string domain)
        {
            // Token prefix taken from the base name. For example NorrorelColorPalette becomes
            // "ColorPalette", so a field Dark gets the token "ColorPalette_Dark".
            var typename = basetype.Name.Replace("Norrorel", string.Empty);
            // This runs before the InitializedTypes check, so the relation between the two types
            // is evaluated on every call, including calls that return early.
            derivedtype.Is(basetype, true);

            // Not possible in the NorrorelEnum base class because it would also init the derived classes
            // and some are not loaded yet.
            if (!InitializedTypes.Add(derivedtype))
                return;

            // FlattenHierarchy adds public static fields declared on base classes. A subclass scan
            // therefore also meets fields of its bases; those already hold registered instances
            // from earlier calls.
            var flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;

            foreach (var field in derivedtype.GetFields(flags))
            {

                // Readonly fields are skipped as well as constants, so enum values must be
                // declared as plain mutable public static fields for them to be filled.
                if (field.IsLiteral || field.IsInitOnly) // skip consts
                    continue;
                // The direction of the type check depends on which class gets instantiated. With
                // an abstract base the instance is of derivedtype, so the field's type is checked
                // against derivedtype. With a concrete base the instance is of basetype, so
                // basetype is checked against the field's type.
                if (!(basetype.IsAbstract ? field.FieldType.Is(derivedtype, true) : basetype.Is(field.FieldType, true)))
                    continue;
                // The as cast yields null both for an empty field and for a field holding
                // something that is not a NorrorelEnum, and both lead to creating a new instance.
                NorrorelEnum adifoenum = field.GetValue(null) as NorrorelEnum;
                // A field that already holds an instance with a positive EnumInternalEnumId is
                // left untouched and gets no further processing; this is the normal case for
                // fields inherited through FlattenHierarchy. An id of zero or below throws.
                if (adifoenum != null)
                {
                    // This happens most probably because the NORROREL enum initialization gets called multiple times in Norrorel.Windows
                    if (adifoenum.EnumInternalEnumId <= 0)
                        throw new ApplicationException($"Initial value found for '{basetype.Name}.{field.Name}'. Assigned in code or initialized multiple times ?");
                }
                else
                {
                    // Create enum instance
                    adifoenum = (NorrorelEnum)(basetype.IsAbstract ? Activator.CreateInstance(derivedtype) : Activator.CreateInstance(basetype));
                    // The name is exactly the field name. Lookups further down, such as
                    // NorrorelImage.GetByName(field.Name), rely on enum names matching field
                    // names.
                    adifoenum.Name = field.Name;
                    // Every new instance gets an image here, with a null name when the field has
                    // no ImageNameAttribute. Sub types, domain types and explicitly granted API
                    // functions later replace it with a lookup that falls back to the field name.
                    adifoenum.Image = NorrorelImage.GetByName(field.GetAttribute<ImageNameAttribute>()?.ImageName);
                    // DisplaySequence stays null when the attribute is absent. Sub types and
                    // domain types overwrite it later with 0 as the default.
                    if (adifoenum is IHasDisplaySequence hasDisplaySequence)
                        hasDisplaySequence.DisplaySequence = field.GetAttribute<DisplaySequenceAttribute>()?.DisplaySequence;

                    if (adifoenum is NorrorelDataType norrorelDataType)
                    {
                        norrorelDataType.IsParameterDataType = field.GetAttribute<IsParameterDataTypeAttribute>() != null;

                        // We will update these further when we detect FieldsListAttributes or if the parent is a parameter
                        norrorelDataType.ValueDataType = norrorelDataType;
                        // A field list's ValueDataType becomes the data type named in the
                        // attribute; any other data type's ValueDataType stays itself. Example: a
                        // field carrying IsFieldList(X) ends with IsFieldList true and
                        // ValueDataType X.
                        var fieldsListAttribute = field.GetAttribute<IsFieldListAttribute>();
                        if (fieldsListAttribute != null)
                        {
                            norrorelDataType.IsFieldList = true;
                            norrorelDataType.ValueDataType = fieldsListAttribute.DataType;
                        }
                    }

                    // USER SETTING
                    if (adifoenum is IHasUserSettingKey hasUserSettingkey)
                    {
                        // The key attribute is mandatory for IHasUserSettingKey instances. A
                        // missing one throws with the base type and field name, which stops the
                        // whole initialisation.
                        var userSettingKeyAttribute = field.GetAttribute<UserSettingKeyAttribute>();
                        if (userSettingKeyAttribute == null)
                            throw new ApplicationException($"{nameof(IHasUserSettingKey)} '{basetype.Name}.{field.Name}' does not have an {nameof(UserSettingKeyAttribute)} defined. This is required.");
                        hasUserSettingkey.UserSettingKeyName = userSettingKeyAttribute.KeyName;
                    }

                    // FUNCTION PERMISSION
                    if (adifoenum is IHasFunctionPermission permissionCategory)
                    {
                        // Mandatory for IHasFunctionPermission instances. Parent and required
                        // permission names are stored only as names here.
                        var functionPermissionAttribute = field.GetAttribute<FunctionPermissionAttribute>();
                        if (functionPermissionAttribute == null)
                            throw new ApplicationException($"IHasPermissionCategory '{basetype.Name}.{field.Name}' does not have PermissionCategoryAttribute defined. This is required.");
                        permissionCategory.PermissionCategory = functionPermissionAttribute.PermissionCategory;
                        permissionCategory.ParentFunctionPermissionName = functionPermissionAttribute.ParentFunctionPermissionName;
                        permissionCategory.RequiresFunctionPermissionName = functionPermissionAttribute.RequiresFunctionPermissionName;
                        // if the domaintypename is set, convert it to the enum
                        if (functionPermissionAttribute.DomainTypeName != null)
                            permissionCategory.DomainType = NorrorelDomainType.GetByName(functionPermissionAttribute.DomainTypeName);
                        // All RequiredFeatureAttributes on the field are merged, and a null
                        // FeatureNames counts as empty. Example: attributes listing ["A"] and
                        // ["B","C"] give FeatureNames ["A","B","C"].
                        if (adifoenum is NorrorelFunctionPermission functionPermission)
                            functionPermission.FeatureNames = field.GetAttributes<RequiredFeatureAttribute>(false)?.SelectMany(x => x.FeatureNames ?? new List<string>()).ToList();
                    }

                    // USER SETTING CATEGORY
                    if (adifoenum is IHasUserSettingCategory hasUserSettingCategory)
                    {
                        // The category must name an already initialised
                        // NorrorelUserSettingCategory. Otherwise startup stops.
                        var userSettingCategoryAttribute = field.GetAttribute<UserSettingCategoryAttribute>();
                        if (userSettingCategoryAttribute == null)
                            throw new ApplicationException($"IHasUserSettingCategory '{basetype.Name}.{field.Name}' does not have an {nameof(UserSettingCategoryAttribute)} defined. This is required.");
                        // The category must already be registered, so category subclasses have to
                        // be initialised before any enum that refers to them.
                        var category = NorrorelUserSettingCategory.GetByName(userSettingCategoryAttribute.CategoryName);
                        if (category == null)
                            throw new ApplicationException($"'{basetype.Name}.{field.Name}' has an invalid {nameof(UserSettingCategoryAttribute)}. Could not find the category.");
                        hasUserSettingCategory.UserSettingCategory = category;
                    }

                    // SPECIAL CASE - TRANSLATE TOKEN
                    if (adifoenum is NorrorelTranslateToken translateToken)
                        ProcessNorrorelTranslateToken(field, translateToken, domain);
                    else if (adifoenum is NorrorelApiFunction apiFunction)
                        ProcessApiFunction(field, apiFunction);
                    else if (adifoenum is NorrorelDomainSubType domainSubType)
                        ProcessNorrorelDomainSubType(field, domainSubType);
                    else if (adifoenum is NorrorelDomainType norrorelDomain)
                        ProcessNorrorelDomainType(field, norrorelDomain);
                    else if (adifoenum is NorrorelColorPalette norrorelColorPalette)
                        ProcessNorrorelColorPalette(field, norrorelColorPalette, typename);
                    else if (adifoenum is NorrorelImage norrorelImage)
                        ProcessNorrorelImage(field, norrorelImage);
                    else if (adifoenum is NorrorelEnumWithPluralName norrorelEnumWithPluralName)
                        ProcessNorrorelEnumWithPluralName(field, norrorelEnumWithPluralName);
                    else if (adifoenum is NorrorelColor norrorelColor)
                        ProcessNorrorelColor(field, norrorelColor);
                    else
                    {
                        // Reached only when none of the kinds checked above matched, since only
                        // the first matching case of the chain runs. Here an IHasTranslateToken
                        // gets a token named prefix_field; for example, field Left of
                        // NorrorelAlignment gets "Alignment_Left".
                        if (adifoenum is IHasTranslateToken)
                            ApplyTranslateToken(adifoenum, field, typename);

                        // EXCEPTION CODE TYPE
                        if (adifoenum is IHasExceptionCodeType ect)
                        {
                            // The exception code type comes from the field's
                            // ExceptionCodeTypeAttribute, looked up with inheritance.
                            var attrs = field.GetAttribute<ExceptionCodeTypeAttribute>(true); // inherit = true
                            ect.ExceptionCodeType = attrs.ExceptioncodeType;
                        }
                        if (adifoenum is IHasDataType ht)
                        {
                            // Only the data type's name is stored, not the data type instance
                            // itself.
                            var hasdatatypeattrs = field.GetAttribute<DataTypeAttribute>(true); // inherit = true
                            ht.DataTypeName = hasdatatypeattrs.DataTypeName;
                        }
                        if (adifoenum is IHasCustomBlobDataType hb)
                        {
                            // Optional: BlobDataType stays null when the field has no
                            // BlobDataTypeAttribute.
                            hb.BlobDataType = field.GetAttribute<BlobDataTypeAttribute>()?.BlobDataType;
                        }
                        if (adifoenum is IHasDeleteRelationId sg)
                        {
                            // The source type, target type and referencing field are stored as
                            // names taken from the field's DeleteRelationIdAttribute.
                            var attrs = field.GetAttribute<DeleteRelationIdAttribute>(true); // inherit = true
                            sg.SourceTypeName = attrs.SourceTypeName;
                            sg.TargetTypeName = attrs.TargetTypeName;
                            sg.ReferencedByFieldName = attrs.ReferencedByFieldName;
                        }
                    }

                    // The instance enters the global registry only after all attribute processing
                    // above is done. Tokens and permissions created by the Process methods
                    // therefore exist before their owner is registered.
                    NorrorelEnum.AddEnum(adifoenum);
                    // Storing the instance in the static field makes any later scan of this field
                    // see a non-null value and take the existing-value path above.
                    field.SetValue(null, adifoenum);
                    adifoenum.Initialize(field); // call after data being added fully initialized
                }
            }

            // PROPERTIES ARE NO LONGER ALLOWED, SO WE WILL THROW IF THEY ARE FOUND
            var propertiesWithBlockingFlags = basetype.GetProperties(flags)
                .Where(x => typeof(NorrorelEnum).IsAssignableFrom(x.PropertyType))
                .ToList();
            // Checked only on the first call for a derived type and only after its fields are
            // registered. Any public static property on the base whose type is a NorrorelEnum
            // makes the call throw, and the message lists those property names.
            if (propertiesWithBlockingFlags.Any())
                throw new ApplicationException("NorrorelEnum should be defined as fields, not properties. Check " +
                    string.Join(" ", propertiesWithBlockingFlags.Select(x => x.Name)));
        }

        /// <summary>
        /// Fills a translate token from the field's DefaultTranslationAttribute and stamps it with
        /// the domain passed down from the start method.
        /// </summary>
        private static void ProcessNorrorelTranslateToken(FieldInfo field, NorrorelTranslateToken token, string domain)
        {
            // Placeholder texts that stay in place until translated values are supplied to the
            // token.
            token.TokenTranslatedValue = "NO PROVIDER SET";
            token.TokenTranslatedTooltip = "NO PROVIDER SET";
            token.TokenDefaultValue = token.Name;
            var defaultTranslationAttribute = field.GetAttribute<DefaultTranslationAttribute>(true); // inherit = true but should almost never be used that way
            // The default value, tooltip and remark all come from the same attribute, looked up
            // with inheritance.
            token.TokenDefaultValue = defaultTranslationAttribute.DefaultValue;
            token.TokenDefaultTooltip = defaultTranslationAttribute.DefaultTooltip;
            token.TokenRemark = defaultTranslationAttribute.Remark;
            // The domain string is "Framework" for framework tokens and the NorrorelDomain name of
            // the domain assembly for domain tokens.
            token.Domain = NorrorelDomain.GetByName(domain);
        }

        /// <summary>
        /// Configures an API function from its attributes and creates its function permission when
        /// a RequiredPermissionAttribute is present.
        /// </summary>
        private static void ProcessApiFunction(FieldInfo field, NorrorelApiFunction function)
        {
            // ExecutesOnDomainType is required for every API function. A null domain type stops
            // initialisation with the message below.
            var execDomainType = field.GetAttribute<ExecutesOnDomainTypeAttribute>(true);
            function.ForDomainType = execDomainType.DomainType;
            if (function.ForDomainType == null)
                throw new ApplicationException("[ExecutesOnDomainTypeAttribute] on ApiFunction must have valid type !");
            function.NoWorkingCopy = field.GetAttribute<NoWorkingCopyAttribute>() != null;
            // The queued flag and its concurrency come from one attribute, and Concurrency stays
            // null for functions that are not queued.
            var queuedFunctionAttribute = field.GetAttribute<QueuedFunctionAttribute>();
            function.IsQueuedFunction = queuedFunctionAttribute != null;
            function.QueuedFunctionConcurrency = queuedFunctionAttribute?.Concurrency;
            function.RequiresValidEntity = field.GetAttribute<RequiresValidEntityAttribute>() != null;
            // Without a RequiredPermissionAttribute no function permission is created for this
            // function.
            var requiredPermissionAttribute = field.GetAttribute<RequiredPermissionAttribute>();
            if (requiredPermissionAttribute != null)
            {
                // An explicitly granted function gets its own token "ApiFunction_<Name>" and an image
                // that falls back to the field name. A null token is reported as a duplicate name.
                if (requiredPermissionAttribute.Mode == ApiFunctionPermissionMode.ExplicitGrantedInSecurityRole)
                {
                    var defaultTranslationAttribute = field.GetAttribute<DefaultTranslationAttribute>(true); // inherit = true but should almost never be used that way
                    function.TranslateToken = NorrorelTranslateToken.CreateRuntimeToken($"ApiFunction_{function.Name}", defaultTranslationAttribute?.DefaultValue, defaultTranslationAttribute?.DefaultTooltip, defaultTranslationAttribute?.Remark);
                    if (function.TranslateToken == null)
                        throw new ApplicationException($"Could not create token for '{function.Name}'. Name was not unique ?");
                    function.Image = NorrorelImage.GetByName(field.GetAttribute<ImageNameAttribute>()?.ImageName ?? field.Name);
                }
                // Created for every function that has the attribute, whatever its mode. Only
                // explicitly granted functions also get their own token and image above.
                NorrorelFunctionPermission.CreateApiFunctionPermission(
                    function: function,
                    dependsOnEntityPermission: requiredPermissionAttribute.DependsOnEntityPermission,
                    mode: requiredPermissionAttribute.Mode,
                    onlyForDomainTypeNames: requiredPermissionAttribute.OnlyForDomainTypeNames,
                    requiresFunctionPermissionName: requiredPermissionAttribute.RequiresFunctionPermissionName);
            }

            // Reads a single RequiredFeatureAttribute. FeatureNames keeps its previous value when
            // the field has none.
            var requiredFeatureAttribute = field.GetAttribute<RequiredFeatureAttribute>();
            if (requiredFeatureAttribute != null)
                function.FeatureNames = requiredFeatureAttribute.FeatureNames;
        }

        /// <summary>
        /// Builds a sub type's sequence, image, singular and plural tokens, and required features.
        /// </summary>
        private static void ProcessNorrorelDomainSubType(FieldInfo field, NorrorelDomainSubType domainsubtype)
        {
            domainsubtype.DisplaySequence = field.GetAttribute<DisplaySequenceAttribute>()?.DisplaySequence ?? 0;
            domainsubtype.Image = NorrorelImage.GetByName(field.GetAttribute<ImageNameAttribute>()?.ImageName ?? field.Name);
            var defaultTranslationAttribute = field.GetAttribute<DefaultTranslationAttribute>(true); // inherit = true but should almost never be used that way
            // Token names use the runtime class name. Example: class MixerSubTypes with field
            // Batch gives "MixerSubTypes_Batch" and, by appending s, plural
            // "MixerSubTypes_Batchs".
            domainsubtype.TranslateToken = NorrorelTranslateToken.CreateRuntimeToken($"{domainsubtype.GetType().Name}_{domainsubtype.Name}", defaultTranslationAttribute?.DefaultValue, defaultTranslationAttribute?.DefaultTooltip, defaultTranslationAttribute?.Remark);
            if (domainsubtype.TranslateToken == null)
                throw new ApplicationException($"Could not create token for '{domainsubtype.Name}'. Name was not unique ?");

            var pluralTranslationAttribute = field.GetAttribute<DefaultTranslationPluralAttribute>(false);
            domainsubtype.TranslateTokenPlural = NorrorelTranslateToken.CreateRuntimeToken($"{domainsubtype.GetType().Name}_{domainsubtype.Name}s", pluralTranslationAttribute?.DefaultValue, pluralTranslationAttribute?.DefaultTooltip, pluralTranslationAttribute?.Remark);
            if (domainsubtype.TranslateTokenPlural == null)
                throw new ApplicationException($"Could not create token for '{domainsubtype.Name}'. Name was not unique ?");

            // Feature names from all RequiredFeatureAttributes are merged into one list.
            domainsubtype.RequiredFeatures = field.GetAttributes<RequiredFeatureAttribute>(false)?.SelectMany(x => x.FeatureNames).ToList();
        }

        /// <summary>
        /// The singular token is made only for classes that also implement IHasTranslateToken, and
        /// the plural token is always made. The plural attribute is looked up without inheritance.
        /// </summary>
        private static void ProcessNorrorelEnumWithPluralName(FieldInfo field, NorrorelEnumWithPluralName enumWithPluralName)
        {
            if (enumWithPluralName is IHasTranslateToken hasTranslateToken)
            {
                var defaultTranslationAttribute = field.GetAttribute<DefaultTranslationAttribute>(true); // inherit = true but should almost never be used that way
                hasTranslateToken.TranslateToken = NorrorelTranslateToken.CreateRuntimeToken($"{enumWithPluralName.GetType().Name}_{enumWithPluralName.Name}", defaultTranslationAttribute?.DefaultValue, defaultTranslationAttribute?.DefaultTooltip, defaultTranslationAttribute?.Remark);
                if (hasTranslateToken.TranslateToken == null)
                    throw new ApplicationException($"Could not create token for '{enumWithPluralName.Name}'. Name was not unique ?");
            }

            // we will fill this token with a default nosuchtoken value if we can not find it in the domains.
            var pluralTranslationAttribute = field.GetAttribute<DefaultTranslationPluralAttribute>(false);
            // The plural token name appends s to the singular name, for example "Units_Meter" and
            // "Units_Meters". It throws when the name is already taken.
            enumWithPluralName.TranslateTokenPlural = NorrorelTranslateToken.CreateRuntimeToken($"{enumWithPluralName.GetType().Name}_{enumWithPluralName.Name}s", pluralTranslationAttribute?.DefaultValue, pluralTranslationAttribute?.DefaultTooltip, pluralTranslationAttribute?.Remark);
            if (enumWithPluralName.TranslateTokenPlural == null)
                throw new ApplicationException($"Could not create token for '{enumWithPluralName.GetType().Name}'. Name was not unique ?");
        }

        /// <summary>
        /// Maps a NorrorelDomainType field to its domain object and list object classes, validates
        /// naming, reads security and navigation flags, creates tokens and permissions, and links
        /// sub types.
        /// </summary>
        private static void ProcessNorrorelDomainType(FieldInfo field, NorrorelDomainType domainType)
        {
            // Mandatory attribute that gives the domain object class and the class mapped to the
            // database.
            var domainTypeAttribute = field.GetAttribute<MapsToDomainObjectAttribute>(true); // inherit = true
            domainType.SetDomainObjectType(domainTypeAttribute.DomainObjectType, domainTypeAttribute.DomainObjectTypeMappedToDatabase);
            domainType.DomainObjectType.Is<IDomainObject>(true);
            // Example: a field named Recipe must map to a domain object class named exactly
            // Recipe, or startup throws.
            if (domainType.DomainObjectType.Name != field.Name)
                throw new ApplicationException($"You MUST name the {nameof(NorrorelDomainType)} enum field ('{field.Name}') the EXACT same (lower/uppercase!) as the Domain Type ('{domainType.DomainObjectType.Name}') !");

            // set category
            domainType.CategoryName = field.GetAttribute<DomainCategoryAttribute>(true).DomainCategoryName; // inherit = true
            // The navigation category is optional and defaults to the NotSet instance's name.
            domainType.NavigationCategoryName = field.GetAttribute<DomainNavigationCategoryAttribute>()?.DomainNavigationCategoryName ?? NorrorelDomainNavigationCategory.NotSet.Name;

            // MapsToListObject attribute required unless DomainOnly
            if (domainType.Category != NorrorelDomainCategory.DomainOnly)
            {
                // Types not in the DomainOnly category must name a list object class. Example:
                // field Recipe requires ListRecipe, and any other name throws.
                var listObjectTypeAttribute = field.GetAttribute<MapsToListObjectAttribute>(true); // inherit = true
                domainType.SetListObjectType(listObjectTypeAttribute.ListObjectType);
                domainType.ListObjectType.Is<IListObject>(true);
                if (domainType.ListObjectType.Name != "List" + field.Name)
                    throw new ApplicationException($"Required the {nameof(domainType.ListObjectType)} for {nameof(NorrorelDomainType)} ('{field.Name}') to be 'List{field.Name}', but detected '{domainType.ListObjectType.Name}' instead !");
            }

            {
                var representsTypeAttribute = field.GetAttribute<RepresentsDomainTypeAttribute>();
                // The represented type is recorded together with the domain object class from
                // MapsToDomainObject.
                if (representsTypeAttribute != null)
                    domainType.SetRepresentedType(domainTypeAttribute.DomainObjectType, representsTypeAttribute.DomainObjectType);
            }

            {
                // When an attribute below is absent its default applies: sequence 0, shown in
                // navigation and security, SecurityProperty permission modes, RefMapId -1, and
                // AutomationIDName equal to Name.
                domainType.DisplaySequence = field.GetAttribute<DisplaySequenceAttribute>()?.DisplaySequence ?? 0;
                domainType.ShowInNavigation = field.GetAttribute<ShowInNavigationAttribute>()?.Show ?? true; // default is true, otherwise we should use false
                domainType.ShowInSecurity = field.GetAttribute<ShowInSecurityAttribute>()?.Show ?? true; // default is true, otherwise we should use false
                domainType.PossibleDataPermissionModes = field.GetAttribute<DataPermissionModeAttribute>()?.PossibleDataPermissionModes ?? SecurityDataPermissionMode.SecurityProperty;
                domainType.DefaultDataPermissionMode = field.GetAttribute<DataPermissionModeAttribute>()?.DefaultDataPermissionMode ?? SecurityDataPermissionMode.SecurityProperty;
                domainType.ExcludeSystemEntitiesForPermissionPerId = field.GetAttribute<DataPermissionModeAttribute>()?.ExcludeSystemEntitiesForPermissionPerId ?? false;
                domainType.IgnoreDataPermission = field.GetAttribute<IgnoreDataPermissionAttribute>()?.IgnoreDataPermission ?? false;
                // Because ShowInSecurity defaults to true, a type that ignores data permission
                // must also carry a ShowInSecurityAttribute with Show false, or this throws.
                if (domainType.IgnoreDataPermission && domainType.ShowInSecurity)
                    throw new NorrorelException(NorrorelExceptionCode.Enums, $"{nameof(domainType.IgnoreDataPermission)} for {domainType.Name} is set to true while {nameof(domainType.ShowInSecurity)} is also true. Only one of the 2 options can be true. Please check the intended behavior.");
                domainType.DataPermissionCanBeInherited = (field.GetAttribute<DataPermissionCanBeInheritedAttribute>() != null);
                domainType.RefMapId = field.GetAttribute<RefMapIdAttribute>()?.RefMapId ?? -1;
                domainType.RefMapIgnore = (field.GetAttribute<RefMapIgnoreAttribute>() != null);
                domainType.AutomationIDName = field.GetAttribute<AutomationIDNameOverrideAttribute>()?.OverridenName ?? domainType.Name;
                domainType.AllowDeleteEntityReferenceInPrivateEntities = field.GetAttribute<DeleteEntityBehaviourAttribute>()?.AllowDeleteEntityReferenceInPrivateEntities ?? false;
            }

            // LINKED TO DOMAIN
            var linkedDomainType = field.GetAttribute<LinkedDomainTypeAttribute>();
            if (linkedDomainType != null)
            {
                // Four values copied from one attribute, which tie this type to a primary domain
                // type by name.
                domainType.LinkedToPrimaryDomainTypeName = linkedDomainType.LinkedToPrimaryDomainTypeName;
                domainType.PermissionsManagedByPrimaryDomainType = linkedDomainType.PermissionsManagedByPrimaryDomainType;
                domainType.PermissionsTokenName = linkedDomainType.PermissionsTokenName;
                domainType.PermissionsImageName = linkedDomainType.PermissionsImageName;
            }

            // Set by the presence of SystemGrantedCreateDeletePermissionsAttribute alone.
            domainType.HasSystemGrantedCreateDeletePermissions = field.GetAttribute<SystemGrantedCreateDeletePermissionsAttribute>() != null;

            // if more ManagesLinkedDomainTypePermissions exist; just add them in a collection
            var managesLinkedDomainTypePermissionsAttributes = field.GetAttributes<ManagesLinkedDomainTypePermissionsAttribute>();
            if (!managesLinkedDomainTypePermissionsAttributes.IsNullOrEmpty())
            {
                // The dictionary exists only when the field has at least one such attribute. It
                // maps linked type name to sequence, and a repeated name keeps the last sequence.
                domainType.ManagesLinkedDomainTypePermissionsDict = new Dictionary<string, int>();
                managesLinkedDomainTypePermissionsAttributes.ForEach(kvp => domainType.ManagesLinkedDomainTypePermissionsDict[kvp.LinkedToDomainTypeName] = kvp.LinkSequence);
            }

            // Maps each feature name to the RequiredPermission of the attribute that lists it. A
            // feature name appearing in two attributes makes ToDictionary throw an
            // ArgumentException.
            domainType.Features = field.GetAttributes<RequiredFeatureAttribute>(false)?.SelectMany(x => x.FeatureNames, (feature, featureName) => new { feature, featureName }).ToDictionary(feature => feature.featureName, feature => feature.feature.RequiredPermission);

            // image
            domainType.Image = NorrorelImage.GetByName(field.GetAttribute<ImageNameAttribute>()?.ImageName ?? field.Name);

            {
                // Translation singular token
                var translationAttribute = field.GetAttribute<DefaultTranslationAttribute>(true); // inherit = true but should almost never be used that way
                // Token names follow the field name. Example: Recipe gives "DomainObject_Recipe"
                // and plural "DomainObject_Recipes".
                domainType.TranslateToken = NorrorelTranslateToken.CreateRuntimeToken($"DomainObject_{domainType.Name}", translationAttribute?.DefaultValue, translationAttribute?.DefaultTooltip, translationAttribute?.Remark);
                if (domainType.TranslateToken == null)
                    throw new ApplicationException($"Could not create token for '{domainType.Name}'. Name was not unique ?");
                // Translation plural token
                var pluralTranslationAttribute = field.GetAttribute<DefaultTranslationPluralAttribute>(true); // inherit = true but should almost never be used that way
                domainType.TranslateTokenPlural = NorrorelTranslateToken.CreateRuntimeToken($"DomainObject_{domainType.Name}s", pluralTranslationAttribute?.DefaultValue, pluralTranslationAttribute?.DefaultTooltip, pluralTranslationAttribute?.Remark);
                if (domainType.TranslateTokenPlural == null)
                    throw new ApplicationException($"Could not create token for '{domainType.Name}'. Name was not unique ?");

                // ShowInNavigation is passed as the second argument of this attribute lookup. A
                // missing attribute or token yields a null token name or token.
                var allEntitiesToken = NorrorelTranslateToken.GetByName(field.GetAttribute<DomainTypeTranslationAttribute>(domainType.ShowInNavigation)?.AllEntitiesTokenName);

                // A type shown in navigation must resolve its all-entities token. Other types fall
                // back to MissingToken.
                if (domainType.ShowInNavigation && allEntitiesToken == null)
                    throw new NorrorelException(NorrorelExceptionCode.Enums, $"Could not find required <all entities token> for domain type {domainType.Name}. A token must be defined for {nameof(domainType.AllEntitiesToken)} when ShowInNavigation is true.");
                domainType.AllEntitiesToken = allEntitiesToken ?? NorrorelTranslateToken.MissingToken; // We assume allentities to token is missing, we don't add token ?
            }

            // DomainSubTypes
            if (domainType.DomainObjectType.Is<IHasDomainSubType>())
            {
                // The sub type enum class is the generic argument of IHasDomainSubType<> on the
                // domain object class and must be a NorrorelDomainSubType subclass.
                var norrorelEnumType = domainType.DomainObjectType.GetGenericTypeArgumentFor(typeof(IHasDomainSubType<>));
                Ensure.That(norrorelEnumType.Is<NorrorelDomainSubType>(), $"The parameter of a {nameof(IHasDomainSubType)}<> interface should be the type of an {nameof(NorrorelDomainSubType)} subclass for '{domainType.Name}'");

                // Returns every registered instance of that sub type class, which works only
                // because sub types are registered before domain types.
                var subtypes = NorrorelEnum.GetAll(norrorelEnumType); // This call requires that both base enums NorrorelDomainType and NorrorelDomainSubType are loaded! This is the case as NorrorelDomainSubType.DomainType is loaded earlier, but the reference domaintype is not resolved. This has to be done once everything is loaded.
                domainType.PossibleDomainSubTypes.AddRange(subtypes.Cast<NorrorelDomainSubType>());
                // Sub types without a DomainTypeName take this domain type's name. Example: sub
                // types of Recipe with no name set end with DomainTypeName "Recipe".
                domainType.PossibleDomainSubTypes.ForEach(x => x.DomainTypeName = x.DomainTypeName ?? domainType.Name);
            }

            // Empty string, not null, when the attribute is absent.
            domainType.RequiresFunctionPermissionName = field.GetAttribute<RequiredFunctionPermissionAttribute>()?.RequiredPermission ?? string.Empty;

            // If used only in the configuration UI, no navigation permission is required or created.
            if (domainType.ShowInNavigation)
                NorrorelFunctionPermission.CreateNavigatePermissions(domainType);
        }

        /// <summary>
        /// Reads type and category from a ColorPaletteAttribute, looked up with inheritance, and
        /// then gives the palette a token with the prefix from the base name.
        /// </summary>
        private static void ProcessNorrorelColorPalette(FieldInfo field, NorrorelColorPalette colorPalette, string tokenPrefix)
        {
            var colorPaletteAttribute = field.GetAttribute<ColorPaletteAttribute>(true); // inherit = true should always be used
            colorPalette.Type = colorPaletteAttribute.Type;
            colorPalette.Category = colorPaletteAttribute.Category;
            var colorNamesAttribute = field.GetAttribute<ColorNamesAttribute>();
            if (colorNamesAttribute != null)
            {
                // Predefined palettes reject explicit colour names. Only other palette types copy
                // ColorNames from the attribute.
                if (colorPalette.Type == NorrorelColorPaletteType.Predefined)
                    throw new NotSupportedException(colorPalette.Name + " should not have manually set its colornames. Colornames for predefined palettes are auto initialized.");

                colorPalette.ColorNames = colorNamesAttribute.ColorNames;
            }
            ApplyTranslateToken(colorPalette, field, tokenPrefix);
        }

        /// <summary>
        /// Marks an image as custom only when the field carries CustomImageAttribute.
        /// </summary>
        private static void ProcessNorrorelImage(FieldInfo field, NorrorelImage norrorelImage)
        {
            var customImageAttribute = field.GetAttribute<CustomImageAttribute>();
            norrorelImage.IsCustom = customImageAttribute != null;
        }

        private static void ProcessNorrorelColor(FieldInfo field, NorrorelColor norrorelColor)
        {
            // The colour value comes from the field's ArgbColorAttribute.
            var argbColor = field.GetAttribute<ArgbColorAttribute>();
            norrorelColor.ArgbColor = argbColor.ArgbColor;
        }

        /// <summary>
        /// Gives an enum its translate token, named from the prefix and the enum name, with default
        /// texts taken from the field.
        /// </summary>
        private static void ApplyTranslateToken(
            NorrorelEnum adifoenum,
            FieldInfo field,
            string tokenPrefix)
        {
            var translateToken = (IHasTranslateToken)adifoenum;
            // we don't fill the token info, this is done when we connect to the UI.
            var defaultTranslationAttribute = field.GetAttribute<DefaultTranslationAttribute>(true); // inherit = true but should almost never be used that way
            // Two base types with the same prefix produce the same token name. Example: field Left
            // in two NorrorelAlignment subclasses maps to "Alignment_Left" both times, and the
            // second throws.
            translateToken.TranslateToken = NorrorelTranslateToken.CreateRuntimeToken($"{tokenPrefix}_{adifoenum.Name}", defaultTranslationAttribute?.DefaultValue, defaultTranslationAttribute?.DefaultTooltip, defaultTranslationAttribute?.Remark);
            if (translateToken.TranslateToken == null)
                throw new ApplicationException($"Could not create token '{tokenPrefix}_{adifoenum.Name}' for '{adifoenum.Name}'. Name not unique ?");
        }
    }
}
