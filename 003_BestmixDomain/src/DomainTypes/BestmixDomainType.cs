/*
 * Declares the application's domain types as public static NorrorelDomainType fields on a partial
 * subclass of NorrorelDomainType. None of the fields has an initializer here; each is described
 * only by its attributes. The attributes tie each field to its domain object and list object
 * types, category, navigation group, display order, image, user-setting category, default singular
 * and plural texts, feature and function-permission gates, and a RefMapId. Entries are grouped by
 * category: DomainOnly entries first, then Hidden metadata, Main user types, the linked overlay,
 * origin and production-property types, Management types and Procision types. A parent's
 * ManagesLinkedDomainTypePermissions list and each child's LinkedDomainType attribute name each
 * other through nameof, so the two sides have to be edited together.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using ListRecipeProject = Bestmix.Domain.ListObjects.Formulas.ListRecipeProject;
using Norrorel.Framework.Attributes;

namespace Bestmix.Domain.DomainTypes
{
    public partial class BestmixDomainType : NorrorelDomainType
    {
        /// <summary>
        /// First of eight DomainOnly entries at the top. Each of the eight is marked RefMapIgnore
        /// and has no RefMapId. typeof only binds to type names, so typeof(SideBySide) names the
        /// domain object class even though this field has the same name. This entry and
        /// ActiveProduct map a domain object but no list object. The plural text is an empty string
        /// while the singular is set.
        /// </summary>
        [MapsToDomainObject(typeof(SideBySide))]
        [DomainCategory("DomainOnly")]
        [RefMapIgnore]
        [ShowInNavigation(false)]
        [ImageName("SideBySide")]
        [UserSettingCategory("RecipeProject")]
        [DefaultTranslation("Side by side")]
        [DefaultTranslationPlural("")]
        public static NorrorelDomainType SideBySide;

        /// <summary>
        /// Uses one class as both domain and list object and points at Ingredient through
        /// RepresentsDomainType. Its image, user-setting category and both texts copy the
        /// Ingredient entry's values, so a change there means editing this entry and
        /// FormulaListIngredientWrapper as well.
        /// </summary>
        [MapsToDomainObject(typeof(IngredientWithCustomerOverlay))]
        [MapsToListObject(typeof(IngredientWithCustomerOverlay))]
        [RepresentsDomainType(typeof(Ingredient))]
        [DomainCategory("DomainOnly")]
        [RefMapIgnore]
        [ShowInNavigation(false)]
        [ImageName("Ingredient")]
        [UserSettingCategory("Ingredient")]
        [DefaultTranslation("Ingredient")]
        [DefaultTranslationPlural("Ingredients")]
        public static NorrorelDomainType IngredientWithCustomerOverlay;

        /// <summary>
        /// Second entry that represents Ingredient. Apart from the mapped class, every attribute
        /// value matches IngredientWithCustomerOverlay, so in this file the two differ only in the
        /// type they map to.
        /// </summary>
        [MapsToDomainObject(typeof(FormulaListIngredientWrapper))]
        [MapsToListObject(typeof(FormulaListIngredientWrapper))]
        [RepresentsDomainType(typeof(Ingredient))]
        [DomainCategory("DomainOnly")]
        [RefMapIgnore]
        [ShowInNavigation(false)]
        [ImageName("Ingredient")]
        [UserSettingCategory("Ingredient")]
        [DefaultTranslation("Ingredient")]
        [DefaultTranslationPlural("Ingredients")]
        public static NorrorelDomainType FormulaListIngredientWrapper;

        /// <summary>
        /// Represents Recipe and reuses the Recipe image, user-setting category and texts. Apart
        /// from the mapped class, it shares every attribute value with
        /// RecipeMultiblendListRecipeWrapper.
        /// </summary>
        [MapsToDomainObject(typeof(FormulaListRecipeWrapper))]
        [MapsToListObject(typeof(FormulaListRecipeWrapper))]
        [RepresentsDomainType(typeof(Recipe))]
        [DomainCategory("DomainOnly")]
        [RefMapIgnore]
        [ShowInNavigation(false)]
        [ImageName("Recipe")]
        [UserSettingCategory("Recipe")]
        [DefaultTranslation("Recipe")]
        [DefaultTranslationPlural("Recipes")]
        public static NorrorelDomainType FormulaListRecipeWrapper;

        /// <summary>
        /// Another entry that represents Recipe. Like every entry above it, it keeps the DomainOnly
        /// category, RefMapIgnore and ShowInNavigation(false) together. Adding a new wrapper means
        /// copying that trio along with the represented type's image, user-setting category and
        /// texts.
        /// </summary>
        [MapsToDomainObject(typeof(RecipeMultiblendListRecipeWrapper))]
        [MapsToListObject(typeof(RecipeMultiblendListRecipeWrapper))]
        [RepresentsDomainType(typeof(Recipe))]
        [DomainCategory("DomainOnly")]
        [RefMapIgnore]
        [ShowInNavigation(false)]
        [ImageName("Recipe")]
        [UserSettingCategory("Recipe")]
        [DefaultTranslation("Recipe")]
        [DefaultTranslationPlural("Recipes")]
        public static NorrorelDomainType RecipeMultiblendListRecipeWrapper;

        /// <summary>
        /// Represents Ration with the same image, category key and texts. The Ration entry it
        /// mirrors is gated by the Feed feature; this entry has no RequiredFeature of its own.
        /// </summary>
        [MapsToDomainObject(typeof(FormulaListRationWrapper))]
        [MapsToListObject(typeof(FormulaListRationWrapper))]
        [RepresentsDomainType(typeof(Ration))]
        [DomainCategory("DomainOnly")]
        [RefMapIgnore]
        [ShowInNavigation(false)]
        [ImageName("Ration")]
        [UserSettingCategory("Ration")]
        [DefaultTranslation("Ration")]
        [DefaultTranslationPlural("Rations")]
        public static NorrorelDomainType FormulaListRationWrapper;

        /// <summary>
        /// Represents ProductMaster with the same image, user-setting category and texts. The
        /// ProductMaster entry requires UseProducts, a gate this entry does not repeat.
        /// </summary>
        [MapsToDomainObject(typeof(FormulaListProductMasterWrapper))]
        [MapsToListObject(typeof(FormulaListProductMasterWrapper))]
        [RepresentsDomainType(typeof(ProductMaster))]
        [DomainCategory("DomainOnly")]
        [RefMapIgnore]
        [ShowInNavigation(false)]
        [ImageName("ProductMaster")]
        [UserSettingCategory("ProductMaster")]
        [DefaultTranslation("Product master")]
        [DefaultTranslationPlural("Product masters")]
        public static NorrorelDomainType FormulaListProductMasterWrapper;

        /// <summary>
        /// Last DomainOnly entry. It maps only a domain object and has its own image while using
        /// the Product user-setting category. It passes three arguments to
        /// DefaultTranslationPlural, where the other DomainOnly entries pass one.
        /// </summary>
        [MapsToDomainObject(typeof(ActiveProduct))]
        [DomainCategory("DomainOnly")]
        [RefMapIgnore]
        [ShowInNavigation(false)]
        [ImageName("ActiveProduct")]
        [UserSettingCategory("Product")]
        [DefaultTranslation("Active product")]
        [DefaultTranslationPlural("Active products", "Active products", null)]
        public static NorrorelDomainType ActiveProduct;


        #region Metadata domain type

        /// <summary>
        /// Starts the Hidden metadata entries, which take RefMapIds 1 to 6. The aggregated types
        /// use 7 to 18, and Recipe starts the Main user types at 19. The IgnoreDataPermission(true)
        /// and ShowInSecurity(false) pair set here recurs on UserSetting, Parametrics,
        /// StocklistSiteValues and EquationModel, but not on Snapshot or SharedCustomer.
        /// </summary>
        [MapsToDomainObject(typeof(ApplicationSetting))]
        [MapsToListObject(typeof(ListObjects.ListApplicationSetting))]
        [DomainCategory("Hidden")]
        [ShowInNavigation(false)]
        [ImageName("ApplicationSettings")]
        [UserSettingCategory("ApplicationSettings")]
        [DefaultTranslation("Application setting", "Application setting", null)]
        [DefaultTranslationPlural("Application settings", "Application settings", null)]
        [IgnoreDataPermission(true)]
        [ShowInSecurity(false)]
        [RefMapId(1)]
        public static NorrorelDomainType ApplicationSetting;


        /// <summary>
        /// RefMapId 2. Its UserSettingCategory and ImageName are both UserSettingsProfile, the same
        /// two keys the UserSettingsProfile management entry uses. Changing either string here
        /// therefore separates it from that entry.
        /// </summary>
        [MapsToDomainObject(typeof(UserSetting))]
        [MapsToListObject(typeof(ListObjects.ListUserSetting))]
        [DomainCategory("Hidden")]
        [ShowInNavigation(false)]
        [UserSettingCategory("UserSettingsProfile")]
        [ImageName("UserSettingsProfile")]
        [DefaultTranslation("User setting")]
        [DefaultTranslationPlural("User settings")]
        [IgnoreDataPermission(true)]
        [ShowInSecurity(false)]
        [RefMapId(2)]
        public static NorrorelDomainType UserSetting;

        /// <summary>
        /// RefMapId 3. Unlike most Hidden neighbours, it sets neither IgnoreDataPermission nor
        /// ShowInSecurity. It is therefore left with whatever applies when those attributes are
        /// absent.
        /// </summary>
        [MapsToDomainObject(typeof(Snapshot))]
        [MapsToListObject(typeof(ListObjects.ListSnapshot))]
        [DomainCategory("Hidden")]
        [ShowInNavigation(false)]
        [UserSettingCategory("Snapshot")]
        [ImageName("Snapshot")]
        [DefaultTranslation("Snapshot")]
        [DefaultTranslationPlural("Snapshots")]
        [RefMapId(3)]
        public static NorrorelDomainType Snapshot;

        /// <summary>
        /// RefMapId 4. Its image name, EvaluationParametrics, does not follow the field name, while
        /// its user-setting category does. The singular and plural texts are the same word, so both
        /// forms read alike.
        /// </summary>
        [MapsToDomainObject(typeof(Parametrics))]
        [MapsToListObject(typeof(ListObjects.ListParametrics))]
        [DomainCategory("Hidden")]
        [ShowInNavigation(false)]
        [UserSettingCategory("Parametrics")]
        [ImageName("EvaluationParametrics")]
        [DefaultTranslation("Parametrics")]
        [DefaultTranslationPlural("Parametrics")]
        [IgnoreDataPermission(true)]
        [ShowInSecurity(false)]
        [RefMapId(4)]
        public static NorrorelDomainType Parametrics;

        /// <summary>
        /// RefMapId 5. Reuses the Customer image and the Customer user-setting category of the main
        /// Customer entry. Like Snapshot, it carries neither data-permission nor security
        /// attributes.
        /// </summary>
        [MapsToDomainObject(typeof(SharedCustomer))]
        [MapsToListObject(typeof(ListObjects.ListSharedCustomer))]
        [DomainCategory("Hidden")]
        [ShowInNavigation(false)]
        [UserSettingCategory("Customer")]
        [ImageName("Customer")]
        [DefaultTranslation("Shared customer")]
        [DefaultTranslationPlural("Shared customers")]
        [RefMapId(5)]
        public static NorrorelDomainType SharedCustomer;

        /// <summary>
        /// RefMapId 6, the last of the consecutive Hidden ids. It shares the StockList user-setting
        /// category with the Stocklist entry, uses the NotSet image, and has an empty plural text.
        /// </summary>
        [MapsToDomainObject(typeof(StocklistSiteValues))] // Site values
        [IgnoreDataPermission(true)]
        [MapsToListObject(typeof(ListObjects.ListStocklistSiteValues))]
        [DomainCategory("Hidden")]
        [ShowInSecurity(false)]
        [ShowInNavigation(false)]
        [UserSettingCategory("StockList")]
        [ImageName("NotSet")]
        [DefaultTranslation("Stock list site values")]
        [DefaultTranslationPlural("")]
        [RefMapId(6)]
        public static NorrorelDomainType StocklistSiteValues;

        /// <summary>
        /// A Hidden entry numbered 104, far from the other Hidden ids 1 to 6, which shows that
        /// RefMapIds are not ordered by category. No two fields in this file share a RefMapId, so a
        /// new entry needs a value none of them uses. Its image name is None.
        /// </summary>
        [MapsToDomainObject(typeof(EquationModel))]
        [MapsToListObject(typeof(ListObjects.ListEquationModel))]
        [DomainCategory("Hidden")]
        [ShowInNavigation(false)]
        [UserSettingCategory("EquationModel")]
        [ImageName("None")]
        [DefaultTranslation("Equation model", "Equation model", null)]
        [DefaultTranslationPlural("Equation models", "Equation models", null)]
        [IgnoreDataPermission(true)]
        [ShowInSecurity(false)]
        [RefMapId(104)]
        public static NorrorelDomainType EquationModel;

        /// <summary>
        /// Hidden entry 113. It shares the Label user-setting category with the main Label entry.
        /// It has ShowInSecurity(false) but, unlike most Hidden entries, no IgnoreDataPermission.
        /// </summary>
        [MapsToDomainObject(typeof(RecipeLabel))]
        [MapsToListObject(typeof(ListObjects.ListRecipeLabel))]
        [DomainCategory("Hidden")]
        [ShowInNavigation(false)]
        [UserSettingCategory("Label")]
        [ImageName("None")]
        [DefaultTranslation("Recipe label", "Recipe label", null)]
        [DefaultTranslationPlural("Recipe labels", "Recipe labels", null)]
        [ShowInSecurity(false)]
        [RefMapId(113)]
        public static NorrorelDomainType RecipeLabel;

        #endregion Metadata domain type

        #region User domain types

        /// <summary>
        /// First Main user type; DisplaySequence 01 is the integer 1, since the leading zero has no
        /// effect. Index 0 of its managed list names RecipeProductionProperty, whose
        /// LinkedDomainType names Recipe back. nameof keeps both strings equal to the field names,
        /// so a rename updates the text, but both sides must stay paired. It is the only entry with
        /// DeleteEntityBehaviour.
        /// </summary>
        [MapsToDomainObject(typeof(Bestmix.Domain.DomainObjects.Formulas.Recipe))]
        [MapsToListObject(typeof(ListObjects.Formulas.ListRecipe))]
        [DomainCategory("Main")]
        [UserSettingCategory("Recipe")]
        [DisplaySequence(01)]
        [ImageName("Recipe")]
        [DefaultTranslation("Recipe", "Recipe", null)]
        [DefaultTranslationPlural("Recipes", "Recipes", null)]
        [ManagesLinkedDomainTypePermissions(nameof(RecipeProductionProperty), 0)]
        [DomainTypeTranslation("Navigation_All_Recipes")]
        [RefMapId(19)]
        [DeleteEntityBehaviour(true)]
        public static NorrorelDomainType Recipe;

        /// <summary>
        /// DisplaySequence 02 and RefMapId 20. It is gated by the Feed feature, as are
        /// RationDimension, RationProjectDimension, RationProject, RationTemplate,
        /// RationProjectTemplate and LivestockStage. FormulaListRationWrapper represents this type
        /// without that gate.
        /// </summary>
        [MapsToDomainObject(typeof(Ration))]
        [MapsToListObject(typeof(ListObjects.Formulas.ListRation))]
        [DomainCategory("Main")]
        [UserSettingCategory("Ration")]
        [DisplaySequence(02)]
        [ImageName("Ration")]
        [DefaultTranslation("Ration", "Ration", null)]
        [DefaultTranslationPlural("Rations", "Rations", null)]
        [DomainTypeTranslation("Navigation_All_Rations")]
        [RequiredFeature("Feed")]
        [RefMapId(20)]
        public static NorrorelDomainType Ration;

        /// <summary>
        /// One of five entries with DataPermissionCanBeInherited; the others are DeclarationSet,
        /// LabelDefinition, Site and AnimalType. ImageName is listed first here. Reordering
        /// attribute lines does not change which attributes a field carries, so this layout differs
        /// from its neighbours in form only.
        /// </summary>
        [ImageName("Customer")]
        [MapsToDomainObject(typeof(Customer))]
        [MapsToListObject(typeof(ListObjects.ListCustomer))]
        [DomainCategory("Main")]
        [UserSettingCategory("Customer")]
        [DisplaySequence(03)]
        [DefaultTranslation("Customer", "Customer", null)]
        [DefaultTranslationPlural("Customers", "Customers", null)]
        [DataPermissionCanBeInherited]
        [DomainTypeTranslation("Navigation_All_Customers")]
        [RefMapId(21)]
        public static NorrorelDomainType Customer;

        /// <summary>
        /// Gated by the ShowHidden feature, the same gate as NutrientLossTable. DisplaySequence 04
        /// places it between Customer at 03 and Ingredient at 05.
        /// </summary>
        [ImageName("Suppliers")]
        [MapsToDomainObject(typeof(Supplier))]
        [MapsToListObject(typeof(ListObjects.ListSupplier))]
        [DomainCategory("Main")]
        [UserSettingCategory("Supplier")]
        [DisplaySequence(04)]
        [DefaultTranslation("Supplier", "Supplier", null)]
        [DefaultTranslationPlural("Suppliers", "Suppliers", null)]
        [DomainTypeTranslation("Navigation_All_Suppliers")]
        [RefMapId(22)]
        [RequiredFeature("ShowHidden")]
        public static NorrorelDomainType Supplier;

        /// <summary>
        /// Manages five linked types at indices 0 to 4: IngredientSiteOverlay,
        /// IngredientCustomerOverlay, IngredientSiteOrigin, IngredientCustomerOrigin and
        /// IngredientProductionProperty. Each of them carries LinkedDomainType(nameof(Ingredient),
        /// ...). A new linked type therefore needs both a LinkedDomainType on the child and a line
        /// here with the next index, 5. Two DomainOnly entries represent this type.
        /// </summary>
        [MapsToDomainObject(typeof(Ingredient))]
        [MapsToListObject(typeof(ListObjects.ListIngredient))]
        [DomainCategory("Main")]
        [UserSettingCategory("Ingredient")]
        [DisplaySequence(05)]
        [ImageName("Ingredient")]
        [DefaultTranslation("Ingredient", "Ingredient", null)]
        [DefaultTranslationPlural("Ingredients", "Ingredients", null)]
        [ManagesLinkedDomainTypePermissions(nameof(IngredientSiteOverlay), 0)]
        [ManagesLinkedDomainTypePermissions(nameof(IngredientCustomerOverlay), 1)]
        [ManagesLinkedDomainTypePermissions(nameof(IngredientSiteOrigin), 2)]
        [ManagesLinkedDomainTypePermissions(nameof(IngredientCustomerOrigin), 3)]
        [ManagesLinkedDomainTypePermissions(nameof(IngredientProductionProperty), 4)]
        [DomainTypeTranslation("Navigation_All_Ingredients")]
        [RefMapId(23)]
        public static NorrorelDomainType Ingredient;

        /// <summary>
        /// DisplaySequence 5.1 is a double. It places this entry between Ingredient at 5 and
        /// PackagingGroup at 5.2 without renumbering either. Its RefMapId 125 sits next to 124 for
        /// PackagingMaterialTemplate and 126 for PackagingProperty.
        /// </summary>
        [MapsToDomainObject(typeof(Bestmix.Domain.DomainObjects.Packaging.PackagingMaterial))]
        [MapsToListObject(typeof(ListObjects.Packaging.ListPackagingMaterial))]
        [DomainCategory("Main")]
        [UserSettingCategory("PackagingMaterial")]
        [DisplaySequence(5.1)]
        [ImageName("PackagingMaterial")]
        [DefaultTranslation("Packaging material", "Packaging material", null)]
        [DefaultTranslationPlural("Packaging materials", "Packaging materials", null)]
        [DomainTypeTranslation("Navigation_All_PackagingMaterials")]
        [RefMapId(125)]
        public static NorrorelDomainType PackagingMaterial;

        /// <summary>
        /// Sequence 5.2 keeps it after PackagingMaterial and before ProductMaster at 06. Like
        /// PackagingMaterial, its domain object is named through the full Packaging namespace and
        /// its list object comes from ListObjects.Packaging.
        /// </summary>
        [MapsToDomainObject(typeof(Bestmix.Domain.DomainObjects.Packaging.PackagingGroup))]
        [MapsToListObject(typeof(ListObjects.Packaging.ListPackagingGroup))]
        [DomainCategory("Main")]
        [UserSettingCategory("PackagingGroup")]
        [DisplaySequence(5.2)]
        [ImageName("PackagingGroup")]
        [DefaultTranslation("Packaging group", "Packaging group", null)]
        [DefaultTranslationPlural("Packaging groups", "Packaging groups", null)]
        [DomainTypeTranslation("Navigation_All_PackagingGroups")]
        [RefMapId(127)]
        public static NorrorelDomainType PackagingGroup;

        /// <summary>
        /// A Main entry kept out of navigation and security, with data permissions ignored. It
        /// still carries a DisplaySequence and a navigation translation key. Its image name,
        /// Packaging, is shorter than the field name.
        /// </summary>
        [MapsToDomainObject(typeof(PackagingSet))]
        [MapsToListObject(typeof(ListObjects.ListPackagingSet))]
        [DomainCategory("Main")]
        [ShowInNavigation(false)]
        [UserSettingCategory("PackagingSet")]
        [DisplaySequence(16)]
        [ImageName("Packaging")]
        [DefaultTranslation("Packaging set", "Packaging set", null)]
        [DefaultTranslationPlural("Packaging sets", "Packaging sets", null)]
        [DomainTypeTranslation("Navigation_All_PackagingSets")]
        [ShowInSecurity(false)]
        [IgnoreDataPermission(true)]
        [RefMapId(132)]
        public static NorrorelDomainType PackagingSet;

        /// <summary>
        /// Requires UseProducts, the feature also required by Product, ProductionOrder and
        /// ProductionOrderProject. ProductMasterTemplate is gated by a different feature,
        /// ManageProductMasters, so the template can be enabled independently.
        /// </summary>
        [MapsToDomainObject(typeof(ProductMaster))]
        [MapsToListObject(typeof(ListObjects.ListProductMaster))]
        [DomainCategory("Main")]
        [UserSettingCategory("ProductMaster")]
        [DisplaySequence(06)]
        [ImageName("ProductMaster")]
        [DefaultTranslation("Product master", "Product master", null)]
        [DefaultTranslationPlural("Product masters", "Product masters", null)]
        [RequiredFeature("UseProducts")]
        [DomainTypeTranslation("Navigation_All_ProductMasters")]
        [RefMapId(24)]
        public static NorrorelDomainType ProductMaster;

        /// <summary>
        /// Manages ProductProductionProperty at index 0, and that child links back here by nameof.
        /// The list object is named with its full namespace rather than through the imported
        /// Formulas namespace. It shares the UseProducts gate with ProductMaster.
        /// </summary>
        [MapsToDomainObject(typeof(Product))]
        [MapsToListObject(typeof(Bestmix.Domain.ListObjects.Formulas.ListProduct))]
        [DomainCategory("Main")]
        [UserSettingCategory("Product")]
        [DisplaySequence(07)]
        [ImageName("Product")]
        [DefaultTranslation("Product", "Product", null)]
        [DefaultTranslationPlural("Products", "Products", null)]
        [RequiredFeature("UseProducts")]
        [ManagesLinkedDomainTypePermissions(nameof(ProductProductionProperty), 0)]
        [DomainTypeTranslation("Navigation_All_Products")]
        [RefMapId(25)]
        public static NorrorelDomainType Product;

        /// <summary>
        /// DisplaySequence 07.1 is the double 7.1 and sorts right after Product at 07. It is gated
        /// by UseDeclaration, like DeclarationCategory, DeclarationIngredient, DeclarationMethod,
        /// DeclarationSet, AlternativeSet and LabelDefinition.
        /// </summary>
        [MapsToDomainObject(typeof(Label))]
        [MapsToListObject(typeof(ListObjects.ListLabel))]
        [DomainCategory("Main")]
        [UserSettingCategory("Label")]
        [DisplaySequence(07.1)]
        [ImageName("Label")]
        [DefaultTranslation("Label", "Label", null)]
        [DefaultTranslationPlural("Labels", "Labels", null)]
        [RequiredFeature("UseDeclaration")]
        [DomainTypeTranslation("Navigation_All_Labels")]
        [RefMapId(26)]
        public static NorrorelDomainType Label;

        /// <summary>
        /// Requires ManageProducts, a gate shared with CommunicationRoute. It is hidden from
        /// security and ignores data permissions while still shown in navigation. Its image name,
        /// ExportProduct, does not follow the field name.
        /// </summary>
        [MapsToDomainObject(typeof(ProductCommunication))]
        [MapsToListObject(typeof(Bestmix.Domain.ListObjects.ListProductCommunication))]
        [DomainCategory("Main")]
        [UserSettingCategory("ProductCommunication")]
        [DisplaySequence(08)]
        [ImageName("ExportProduct")]
        [DefaultTranslation("Product communication", "Product communication", null)]
        [DefaultTranslationPlural("Product communications", "Product communications", null)]
        [RequiredFeature("ManageProducts")]
        [ShowInSecurity(false)]
        [IgnoreDataPermission(true)]
        [DomainTypeTranslation("Navigation_All_ProductCommunications")]
        [RefMapId(27)]
        public static NorrorelDomainType ProductCommunication;

        /// <summary>
        /// Gated by FoodOrPetFood, as is NutrientReferenceTable. The Portion management entry
        /// reuses this entry's Serving image, so changing the image string here does not change
        /// Portion.
        /// </summary>
        [MapsToDomainObject(typeof(Serving))]
        [MapsToListObject(typeof(ListObjects.ListServing))]
        [DomainCategory("Main")]
        [UserSettingCategory("Serving")]
        [DisplaySequence(09)]
        [ImageName("Serving")]
        [DefaultTranslation("Serving", "Serving", null)]
        [DefaultTranslationPlural("Servings", "Servings", null)]
        [RefMapId(112)]
        [RequiredFeature("FoodOrPetFood")]
        [DomainTypeTranslation("Navigation_All_Servings")]
        public static NorrorelDomainType Serving;

        /// <summary>
        /// Has no feature gate and no permission attributes. It carries only the common mapping,
        /// category, ordering, image and text attributes. The Coefficient management entry is a
        /// separate domain type with its own RefMapId of 54.
        /// </summary>
        [MapsToDomainObject(typeof(CoefficientSet))]
        [MapsToListObject(typeof(ListObjects.ListCoefficientSet))]
        [DomainCategory("Main")]
        [UserSettingCategory("CoefficientSet")]
        [DisplaySequence(11)]
        [ImageName("CoefficientSet")]
        [DefaultTranslation("Coefficient set", "Coefficient set", null)]
        [DefaultTranslationPlural("Coefficient sets", "Coefficient sets", null)]
        [DomainTypeTranslation("Navigation_All_CoefficientSets")]
        [RefMapId(29)]
        public static NorrorelDomainType CoefficientSet;

        /// <summary>
        /// Gated by SampleProcessing, and it is the only entry in this file with that feature.
        /// Sequence 12 places it between CoefficientSet at 11 and IngredientPricelist at 13.
        /// </summary>
        [MapsToDomainObject(typeof(Sample))]
        [MapsToListObject(typeof(ListObjects.ListSample))]
        [DomainCategory("Main")]
        [UserSettingCategory("Sample")]
        [DisplaySequence(12)]
        [ImageName("Sample")]
        [DefaultTranslation("Sample", "Sample", null)]
        [DefaultTranslationPlural("Samples", "Samples", null)]
        [RefMapId(30)]
        [RequiredFeature("SampleProcessing")]
        [DomainTypeTranslation("Navigation_All_Samples")]
        public static NorrorelDomainType Sample;

        /// <summary>
        /// Requires the ShowPrices function permission, which its linked site and customer overlays
        /// do not carry themselves. It manages IngredientPricelistSiteOverlay at index 0 and
        /// IngredientPricelistCustomerOverlay at index 1. Each of those links back here by nameof.
        /// </summary>
        [MapsToDomainObject(typeof(IngredientPricelist))]
        [MapsToListObject(typeof(ListObjects.ListIngredientPricelist))]
        [DomainCategory("Main")]
        [UserSettingCategory("IngredientPricelist")]
        [DisplaySequence(13)]
        [ImageName("IngredientPriceList")]
        [DefaultTranslation("Ingredient price list", "Ingredient price list", null)]
        [DefaultTranslationPlural("Ingredient price lists", "Ingredient price lists", null)]
        [ManagesLinkedDomainTypePermissions(nameof(IngredientPricelistSiteOverlay), 0)]
        [ManagesLinkedDomainTypePermissions(nameof(IngredientPricelistCustomerOverlay), 1)]
        [DomainTypeTranslation("Navigation_All_IngredientPricelists")]
        [RefMapId(31)]
        [RequiredFunctionPermission("ShowPrices")]
        public static NorrorelDomainType IngredientPricelist;

        /// <summary>
        /// Follows the same shape as IngredientPricelist: the ShowPrices permission and two managed
        /// overlays, site at 0 and customer at 1. Sequence 13.5 sits between IngredientPricelist at
        /// 13 and RecipePricelist at 14. Its texts and image speak of packaging material prices,
        /// while the field, types and user-setting key use MaterialPriceList.
        /// </summary>
        [MapsToDomainObject(typeof(MaterialPriceList))]
        [MapsToListObject(typeof(ListObjects.ListMaterialPriceList))]
        [DomainCategory("Main")]
        [UserSettingCategory("MaterialPriceList")]
        [DisplaySequence(13.5)]
        [ImageName("PackagingPriceList")]
        [DefaultTranslation("Packaging material price list", "Packaging material price list", null)]
        [DefaultTranslationPlural("Packaging material price lists", "Packaging material price lists", null)]
        [ManagesLinkedDomainTypePermissions(nameof(MaterialPriceListSiteOverlay), 0)]
        [ManagesLinkedDomainTypePermissions(nameof(MaterialPriceListCustomerOverlay), 1)]
        [DomainTypeTranslation("Navigation_All_PackagingMaterialPriceLists")]
        [RefMapId(121)]
        [RequiredFunctionPermission("ShowPrices")]
        public static NorrorelDomainType MaterialPriceList;

        /// <summary>
        /// Linked child of MaterialPriceList. LinkedDomainType passes the parent's name, true, a
        /// permission label key, and an image name equal to this entry's own ImageName. Like every
        /// linked entry here, it also has SystemGrantedCreateDeletePermissions and
        /// ShowInNavigation(false). MapsToDomainObject passes MaterialPriceListOverlay as its
        /// second type, which the customer variant also passes.
        /// </summary>
        [MapsToDomainObject(typeof(MaterialPriceListSiteOverlay), typeof(MaterialPriceListOverlay))]
        [MapsToListObject(typeof(ListObjects.ListMaterialPriceListSiteOverlay))]
        [DomainCategory("Main")]
        [ShowInNavigation(false)]
        [UserSettingCategory("MaterialPriceList")]
        [ImageName("SitePrice")]
        [DefaultTranslation("Material price list site prices")]
        [DefaultTranslationPlural("Material price list site prices")]
        [LinkedDomainType(nameof(MaterialPriceList), true, "Ui_label_PermissionsMaterialPriceListSitePrices", "SitePrice")]
        [SystemGrantedCreateDeletePermissions]
        [RefMapId(128)]
        public static NorrorelDomainType MaterialPriceListSiteOverlay;

        /// <summary>
        /// Customer counterpart of the site entry above, at index 1 in MaterialPriceList's managed
        /// list. It shares the second MapsToDomainObject type and the MaterialPriceList
        /// user-setting category with the site variant. It differs in list type, image, texts,
        /// label key and RefMapId.
        /// </summary>
        [MapsToDomainObject(typeof(MaterialPriceListCustomerOverlay), typeof(MaterialPriceListOverlay))]
        [MapsToListObject(typeof(ListObjects.ListMaterialPriceListCustomerOverlay))]
        [DomainCategory("Main")]
        [ShowInNavigation(false)]
        [UserSettingCategory("MaterialPriceList")]
        [ImageName("CustomerPrice")]
        [DefaultTranslation("Material price list customer prices")]
        [DefaultTranslationPlural("Material price list customer prices")]
        [LinkedDomainType(nameof(MaterialPriceList), true, "Ui_label_PermissionsMaterialPriceListCustomerPrices", "CustomerPrice")]
        [SystemGrantedCreateDeletePermissions]
        [RefMapId(129)]
        public static NorrorelDomainType MaterialPriceListCustomerOverlay;

        /// <summary>
        /// Gated twice, by RequiredFeature("RecipePricelist") and by the ShowPrices function
        /// permission. Unlike the ingredient and material price lists, it manages no linked overlay
        /// types.
        /// </summary>
        [MapsToDomainObject(typeof(RecipePricelist))]
        [MapsToListObject(typeof(ListObjects.ListRecipePricelist))]
        [DomainCategory("Main")]
        [UserSettingCategory("RecipePricelist")]
        [DisplaySequence(14)]
        [ImageName("RecipePricelist")]
        [RequiredFeature("RecipePricelist")]
        [DefaultTranslation("Recipe price list", "Recipe price list", null)]
        [DefaultTranslationPlural("Recipe price lists", "Recipe price lists", null)]
        [DomainTypeTranslation("Navigation_All_RecipePricelists")]
        [RefMapId(32)]
        [RequiredFunctionPermission("ShowPrices")]
        public static NorrorelDomainType RecipePricelist;

        /// <summary>
        /// Shares the StockList user-setting category, spelled with a capital L, with the Hidden
        /// StocklistSiteValues entry. Its image name is Stock rather than the field name.
        /// </summary>
        [MapsToDomainObject(typeof(Stocklist))]
        [MapsToListObject(typeof(ListObjects.ListStocklist))]
        [DomainCategory("Main")]
        [UserSettingCategory("StockList")]
        [DisplaySequence(15)]
        [ImageName("Stock")]
        [DefaultTranslation("Stock list", "Stock list", null)]
        [DefaultTranslationPlural("Stock lists", "Stock lists", null)]
        [DomainTypeTranslation("Navigation_All_Stocklists")]
        [RefMapId(33)]
        public static NorrorelDomainType Stocklist;

        /// <summary>
        /// Has no feature or permission gates. Sequence 16 places it after Stocklist at 15 and
        /// before Contract at 16.5.
        /// </summary>
        [MapsToDomainObject(typeof(ForecastList))]
        [MapsToListObject(typeof(ListObjects.ListForecastList))]
        [DomainCategory("Main")]
        [UserSettingCategory("ForecastList")]
        [DisplaySequence(16)]
        [ImageName("ForecastList")]
        [DefaultTranslation("Forecast list", "Forecast list", null)]
        [DefaultTranslationPlural("Forecast lists", "Forecast lists", null)]
        [DomainTypeTranslation("Navigation_All_ForecastLists")]
        [RefMapId(34)]
        public static NorrorelDomainType ForecastList;

        /// <summary>
        /// Sequence 16.5 is a double that places it before RecipeProject at 17. Its RefMapId 131
        /// sits next to ContractTemplate at 130.
        /// </summary>
        [MapsToDomainObject(typeof(Contract))]
        [MapsToListObject(typeof(ListObjects.ListContract))]
        [DomainCategory("Main")]
        [UserSettingCategory("Contract")]
        [DisplaySequence(16.5)]
        [ImageName("Contract")]
        [DefaultTranslation("Contract", "Contract", null)]
        [DefaultTranslationPlural("Contracts", "Contracts", null)]
        [DomainTypeTranslation("Navigation_All_Contracts")]
        [RefMapId(131)]
        public static NorrorelDomainType Contract;

        /// <summary>
        /// Requires ManageLargeProjects and the ShowPrices permission, the same pair that
        /// RecipeMultiblend and RationProject carry. Its domain object type is also passed as the
        /// second type to MapsToDomainObject on RecipeMultiblend, so changing that class affects
        /// both entries.
        /// </summary>
        [MapsToDomainObject(typeof(Bestmix.Domain.DomainObjects.Formulas.RecipeProject))]
        [MapsToListObject(typeof(ListObjects.Formulas.ListRecipeProject))]
        [DomainCategory("Main")]
        [UserSettingCategory("RecipeProject")]
        [DisplaySequence(17)]
        [ImageName("RecipeProject")]
        [DefaultTranslation("Recipe project", "Recipe project", null)]
        [DefaultTranslationPlural("Recipe projects", "Recipe projects", null)]
        [RequiredFeature("ManageLargeProjects")]
        [DomainTypeTranslation("Navigation_All_RecipeProjects")]
        [RefMapId(35)]
        [RequiredFunctionPermission("ShowPrices")]
        public static NorrorelDomainType RecipeProject;

        /// <summary>
        /// MapsToDomainObject takes the multiblend class followed by RecipeProject's domain object
        /// class. AutomationIDNameOverride supplies MultiblendProject, a name that differs from the
        /// field and matches the Multiblend project display text.
        /// </summary>
        [MapsToDomainObject(typeof(Bestmix.Domain.DomainObjects.Multiblend.RecipeMultiblend), typeof(Bestmix.Domain.DomainObjects.Formulas.RecipeProject))]
        [MapsToListObject(typeof(ListObjects.Multiblend.ListRecipeMultiblend))]
        [DomainCategory("Main")]
        [UserSettingCategory("RecipeMultiblend")]
        [DisplaySequence(18)]
        [ImageName("RecipeMultiblend")]
        [DefaultTranslation("Multiblend project", "Multiblend project", null)]
        [DefaultTranslationPlural("Multiblend projects", "Multiblend projects", null)]
        [RequiredFeature("ManageLargeProjects")]
        [DomainTypeTranslation("Navigation_All_RecipeMultiblends")]
        [AutomationIDNameOverride("MultiblendProject")]
        [RefMapId(36)]
        [RequiredFunctionPermission("ShowPrices")]
        public static NorrorelDomainType RecipeMultiblend;

        /// <summary>
        /// RequiredFeature appears twice, with ManageLargeProjects and Feed, beside the ShowPrices
        /// function permission. RationProjectTemplate carries the same two features, and
        /// RationProjectDimension carries only Feed.
        /// </summary>
        [MapsToDomainObject(typeof(Bestmix.Domain.DomainObjects.Formulas.RationProject))]
        [MapsToListObject(typeof(ListObjects.Formulas.ListRationProject))]
        [DomainCategory("Main")]
        [UserSettingCategory("RationProject")]
        [DisplaySequence(19)]
        [ImageName("RationProject")]
        [DefaultTranslation("Ration project", "Ration project", null)]
        [DefaultTranslationPlural("Ration projects", "Ration projects", null)]
        [RequiredFeature("ManageLargeProjects")]
        [DomainTypeTranslation("Navigation_All_RationProjects")]
        [RequiredFeature("Feed")]
        [RefMapId(37)]
        [RequiredFunctionPermission("ShowPrices")]
        public static NorrorelDomainType RationProject;


        /// <summary>
        /// A plain Main entry at sequence 20. AllergenSelectionTable and ClaimSelectionTable are
        /// separate Management entries with similar names and their own ids, 53 and 115.
        /// </summary>
        [MapsToDomainObject(typeof(NutrientSelectionTable))]
        [MapsToListObject(typeof(ListObjects.ListNutrientSelectionTable))]
        [DomainCategory("Main")]
        [UserSettingCategory("NutrientSelectionTable")]
        [DisplaySequence(20)]
        [ImageName("NutrientSelectionTable")]
        [DefaultTranslation("Nutrient selection table", "Nutrient selection table", null)]
        [DefaultTranslationPlural("Nutrient selection tables", "Nutrient selection tables", null)]
        [DomainTypeTranslation("Navigation_All_NutrientSelectionTables")]
        [RefMapId(38)]
        public static NorrorelDomainType NutrientSelectionTable;

        /// <summary>
        /// Sequence 21, RefMapId 39. Like the Main entries from NutrientSelectionTable to
        /// Configuration, it has no gates and uses the field name for its user-setting category and
        /// image.
        /// </summary>
        [MapsToDomainObject(typeof(ExternalConstraint))]
        [MapsToListObject(typeof(ListObjects.ListExternalConstraint))]
        [DomainCategory("Main")]
        [UserSettingCategory("ExternalConstraint")]
        [DisplaySequence(21)]
        [ImageName("ExternalConstraint")]
        [DefaultTranslation("External constraint", "External constraint", null)]
        [DefaultTranslationPlural("External constraints", "External constraints", null)]
        [DomainTypeTranslation("Navigation_All_ExternalConstraints")]
        [RefMapId(39)]
        public static NorrorelDomainType ExternalConstraint;

        /// <summary>
        /// Sequence 22, RefMapId 40. It follows the plain Main template: domain and list object,
        /// Main category, matching user-setting and image names, sequence, texts, a Navigation_All_
        /// key and a RefMapId.
        /// </summary>
        [MapsToDomainObject(typeof(Selection))]
        [MapsToListObject(typeof(ListObjects.ListSelection))]
        [DomainCategory("Main")]
        [UserSettingCategory("Selection")]
        [DisplaySequence(22)]
        [ImageName("Selection")]
        [DefaultTranslation("Selection", "Selection", null)]
        [DefaultTranslationPlural("Selections", "Selections", null)]
        [DomainTypeTranslation("Navigation_All_Selections")]
        [RefMapId(40)]
        public static NorrorelDomainType Selection;

        /// <summary>
        /// Sequence 23, RefMapId 41. Its DomainTypeTranslation key is Navigation_All_ followed by
        /// the plural of the field name, the pattern most entries follow.
        /// </summary>
        [MapsToDomainObject(typeof(QueryDefinition))]
        [MapsToListObject(typeof(ListObjects.ListQueryDefinition))]
        [DomainCategory("Main")]
        [UserSettingCategory("QueryDefinition")]
        [DisplaySequence(23)]
        [ImageName("QueryDefinition")]
        [DefaultTranslation("Query definition", "Query definition", null)]
        [DefaultTranslationPlural("Query definitions", "Query definitions", null)]
        [DomainTypeTranslation("Navigation_All_QueryDefinitions")]
        [RefMapId(41)]
        public static NorrorelDomainType QueryDefinition;

        /// <summary>
        /// The list object is written with its full namespace, while the domain object is found
        /// through the imported namespaces. Sequence 24 places it just before TaskDefinition at
        /// 24.1.
        /// </summary>
        [MapsToDomainObject(typeof(Configuration))]
        [MapsToListObject(typeof(Bestmix.Domain.ListObjects.ListConfiguration))]
        [DomainCategory("Main")]
        [UserSettingCategory("Configuration")]
        [DisplaySequence(24)]
        [ImageName("Configuration")]
        [DefaultTranslation("Configuration", "Configuration", null)]
        [DefaultTranslationPlural("Configurations", "Configurations", null)]
        [DomainTypeTranslation("Navigation_All_Configurations")]
        [RefMapId(42)]
        public static NorrorelDomainType Configuration;

        /// <summary>
        /// The texts say Task and the key is Navigation_All_Tasks, while the field, types and
        /// user-setting category use TaskDefinition. The image is CombinedWidget. Sequence 24.1
        /// places it after Configuration at 24 and before Dimension at 25.
        /// </summary>
        [MapsToDomainObject(typeof(TaskDefinition))]
        [MapsToListObject(typeof(ListObjects.ListTaskDefinition))]
        [DomainCategory("Main")]
        [UserSettingCategory("TaskDefinition")]
        [DisplaySequence(24.1)]
        [ImageName("CombinedWidget")]
        [DefaultTranslation("Task", "Task", null)]
        [DefaultTranslationPlural("Tasks", "Tasks", null)]
        [DomainTypeTranslation("Navigation_All_Tasks")]
        [RefMapId(103)]
        public static NorrorelDomainType TaskDefinition;

        /// <summary>
        /// Gated by the Dimension feature. The four aggregated dimension entries below reuse its
        /// Dimension image, but none of them carries this feature gate.
        /// </summary>
        [MapsToDomainObject(typeof(Dimension))]
        [MapsToListObject(typeof(ListObjects.ListDimension))]
        [DomainCategory("Main")]
        [UserSettingCategory("Dimension")]
        [DisplaySequence(25)]
        [ImageName("Dimension")]
        [DefaultTranslation("Dimension", "Dimension", null)]
        [DefaultTranslationPlural("Dimensions", "Dimensions", null)]
        [RefMapId(43)]
        [RequiredFeature("Dimension")]
        [DomainTypeTranslation("Navigation_All_Dimensions")]
        public static NorrorelDomainType Dimension;

        #endregion User domain types

        #region Aggragated user domain types

        /// <summary>
        /// Opens the aggregated types, which stay in Main but out of navigation. The four dimension
        /// entries also drop security display and ignore data permissions. RefMapId 07 is the
        /// integer 7. Ids 7 to 10 go to the four dimension types, and 11 to 18 go to the origin,
        /// overlay and production-property entries that follow.
        /// </summary>
        [MapsToDomainObject(typeof(RecipeDimension))]
        [MapsToListObject(typeof(ListObjects.Formulas.ListRecipeDimension))]
        [DomainCategory("Main")]
        [ShowInNavigation(false)]
        [UserSettingCategory("Recipe")]
        [ImageName("Dimension")]
        [DefaultTranslation("Recipe dimension")]
        [DefaultTranslationPlural("Recipe dimensions")]
        [ShowInSecurity(false)]
        [IgnoreDataPermission(true)]
        [RefMapId(07)]
        public static NorrorelDomainType RecipeDimension;

        /// <summary>
        /// Same shape as RecipeDimension plus RequiredFeature("Feed"). Its user-setting category is
        /// Ration, matching the Ration entry rather than its own name.
        /// </summary>
        [MapsToDomainObject(typeof(RationDimension))]
        [MapsToListObject(typeof(ListObjects.Formulas.ListRationDimension))]
        [DomainCategory("Main")]
        [ShowInNavigation(false)]
        [UserSettingCategory("Ration")]
        [ImageName("Dimension")]
        [DefaultTranslation("Ration dimension")]
        [DefaultTranslationPlural("Ration dimensions")]
        [ShowInSecurity(false)]
        [IgnoreDataPermission(true)]
        [RequiredFeature("Feed")]
        [RefMapId(08)]
        public static NorrorelDomainType RationDimension;

        /// <summary>
        /// Like RecipeDimension, it has no feature gate, although the RecipeProject entry it is
        /// named after requires ManageLargeProjects and ShowPrices. RefMapId 09 is the integer 9.
        /// </summary>
        [MapsToDomainObject(typeof(RecipeProjectDimension))]
        [MapsToListObject(typeof(ListObjects.Formulas.ListRecipeProjectDimension))]
        [DomainCategory("Main")]
        [ShowInNavigation(false)]
        [UserSettingCategory("RecipeProject")]
        [ImageName("Dimension")]
        [DefaultTranslation("Recipe project dimension")]
        [DefaultTranslationPlural("Recipe project dimensions")]
        [ShowInSecurity(false)]
        [IgnoreDataPermission(true)]
        [RefMapId(09)]
        public static NorrorelDomainType RecipeProjectDimension;

        /// <summary>
        /// Carries Feed but not ManageLargeProjects. RefMapId 10 closes the 7 to 10 dimension
        /// range.
        /// </summary>
        [MapsToDomainObject(typeof(RationProjectDimension))]
        [MapsToListObject(typeof(ListObjects.Formulas.ListRationProjectDimension))]
        [DomainCategory("Main")]
        [ShowInNavigation(false)]
        [UserSettingCategory("RationProject")]
        [ImageName("Dimension")]
        [DefaultTranslation("Ration project dimension")]
        [DefaultTranslationPlural("Ration project dimensions")]
        [ShowInSecurity(false)]
        [IgnoreDataPermission(true)]
        [RequiredFeature("Feed")]
        [RefMapId(10)]
        public static NorrorelDomainType RationProjectDimension;

        /// <summary>
        /// Index 2 in Ingredient's managed list. MapsToDomainObject names the site origin class and
        /// then the shared IngredientOrigin class, which the customer origin also passes.
        /// RequiredFeature takes three feature names in a single attribute rather than as stacked
        /// attributes.
        /// </summary>
        [MapsToDomainObject(typeof(Bestmix.Domain.DomainObjects.Ingredients.IngredientSiteOrigin), typeof(Bestmix.Domain.DomainObjects.Ingredients.IngredientOrigin))]
        [MapsToListObject(typeof(ListObjects.Ingredients.ListIngredientSiteOrigin))]
        [DomainCategory("Main")]
        [ShowInNavigation(false)]
        [UserSettingCategory("Ingredient")]
        [ImageName("SiteOrigin")]
        [DefaultTranslation("Ingredient site origin")]
        [DefaultTranslationPlural("Ingredient site origin")]
        [RequiredFeature("CalveTixLCIAPigs", "CalveTixLCIAPoultry", "CalveTixLCIADairy")]
        [LinkedDomainType(nameof(Ingredient), true, "Ui_label_PermissionsIngredientSiteOrigin", "SiteOrigin")]
        [SystemGrantedCreateDeletePermissions]
        [RefMapId(11)]
        public static NorrorelDomainType IngredientSiteOrigin;

        /// <summary>
        /// Index 3 in Ingredient's managed list. It has the same feature list and second domain
        /// type as IngredientSiteOrigin, with its own list type, image, texts, label key and
        /// RefMapId. The singular and plural texts are identical.
        /// </summary>
        [MapsToDomainObject(typeof(Bestmix.Domain.DomainObjects.Ingredients.IngredientCustomerOrigin), typeof(Bestmix.Domain.DomainObjects.Ingredients.IngredientOrigin))]
        [MapsToListObject(typeof(ListObjects.Ingredients.ListIngredientCustomerOrigin))]
        [DomainCategory("Main")]
        [ShowInNavigation(false)]
        [UserSettingCategory("Ingredient")]
        [ImageName("CustomerOrigin")]
        [DefaultTranslation("Ingredient customer origin")]
        [DefaultTranslationPlural("Ingredient customer origin")]
        [RequiredFeature("CalveTixLCIAPigs", "CalveTixLCIAPoultry", "CalveTixLCIADairy")]
        [LinkedDomainType(nameof(Ingredient), true, "Ui_label_PermissionsIngredientCustomerOrigin", "CustomerOrigin")]
        [SystemGrantedCreateDeletePermissions]
        [RefMapId(12)]
        public static NorrorelDomainType IngredientCustomerOrigin;


        /// <summary>
        /// Index 0 in Ingredient's managed list. Its second domain type, IngredientOverlay, is
        /// shared with IngredientCustomerOverlay. The DomainOnly IngredientWithCustomerOverlay
        /// entry is a different field and represents Ingredient, not this type.
        /// </summary>
        [MapsToDomainObject(typeof(IngredientSiteOverlay), typeof(IngredientOverlay))]
        [MapsToListObject(typeof(ListObjects.ListIngredientSiteOverlay))]
        [DomainCategory("Main")]
        [ShowInNavigation(false)]
        [UserSettingCategory("Ingredient")]
        [ImageName("SiteAnalysis")]
        [DefaultTranslation("Ingredient site analysis")]
        [DefaultTranslationPlural("Ingredient site analysis")]
        [LinkedDomainType(nameof(Ingredient), true, "Ui_label_PermissionsIngredientSiteOverlay", "SiteAnalysis")]
        [SystemGrantedCreateDeletePermissions]
        [RefMapId(13)]
        public static NorrorelDomainType IngredientSiteOverlay;

        /// <summary>
        /// Index 1 in Ingredient's managed list. The CustomerAnalysis image is also passed as
        /// LinkedDomainType's last argument, matching ImageName, as on every linked entry in this
        /// file.
        /// </summary>
        [MapsToDomainObject(typeof(IngredientCustomerOverlay), typeof(IngredientOverlay))]
        [MapsToListObject(typeof(ListObjects.ListIngredientCustomerOverlay))]
        [DomainCategory("Main")]
        [ShowInNavigation(false)]
        [UserSettingCategory("Ingredient")]
        [ImageName("CustomerAnalysis")]
        [DefaultTranslation("Ingredient customer analysis")]
        [DefaultTranslationPlural("Ingredient customer analysis")]
        [LinkedDomainType(nameof(Ingredient), true, "Ui_label_PermissionsIngredientCustomerOverlay", "CustomerAnalysis")]
        [SystemGrantedCreateDeletePermissions]
        [RefMapId(14)]
        public static NorrorelDomainType IngredientCustomerOverlay;

        /// <summary>
        /// Linked to IngredientPricelist at index 0, with IngredientPricelistOverlay as its second
        /// domain type. Its user-setting category is Ingredient, while the material price list
        /// overlays use MaterialPriceList.
        /// </summary>
        [MapsToDomainObject(typeof(IngredientPricelistSiteOverlay), typeof(IngredientPricelistOverlay))]
        [MapsToListObject(typeof(ListObjects.ListIngredientPricelistSiteOverlay))]
        [DomainCategory("Main")]
        [ShowInNavigation(false)]
        [UserSettingCategory("Ingredient")]
        [ImageName("SitePrice")]
        [DefaultTranslation("Ingredient price list site prices")]
        [DefaultTranslationPlural("Ingredient price list site prices")]
        [LinkedDomainType(nameof(IngredientPricelist), true, "Ui_label_PermissionsIngredientPriceListSitePrices", "SitePrice")]
        [SystemGrantedCreateDeletePermissions]
        [RefMapId(15)]
        public static NorrorelDomainType IngredientPricelistSiteOverlay;

        /// <summary>
        /// Index 1 under IngredientPricelist. It shares its second domain type and the Ingredient
        /// user-setting category with the site variant. RefMapId 16 follows the site variant's 15.
        /// </summary>
        [MapsToDomainObject(typeof(IngredientPricelistCustomerOverlay), typeof(IngredientPricelistOverlay))]
        [MapsToListObject(typeof(ListObjects.ListIngredientPricelistCustomerOverlay))]
        [DomainCategory("Main")]
        [ShowInNavigation(false)]
        [UserSettingCategory("Ingredient")]
        [ImageName("CustomerPrice")]
        [DefaultTranslation("Ingredient price list customer prices")]
        [DefaultTranslationPlural("Ingredient price list customer prices")]
        [LinkedDomainType(nameof(IngredientPricelist), true, "Ui_label_PermissionsIngredientPriceListCustomerPrices", "CustomerPrice")]
        [SystemGrantedCreateDeletePermissions]
        [RefMapId(16)]
        public static NorrorelDomainType IngredientPricelistCustomerOverlay;


        /// <summary>
        /// Index 4, the last, in Ingredient's managed list. The three production-property entries
        /// share the ProductionParameters image and the Production parameter texts. They differ in
        /// mapped types, user-setting category, linked parent, label key and RefMapId.
        /// </summary>
        [MapsToDomainObject(typeof(IngredientProductionProperty))]
        [MapsToListObject(typeof(ListObjects.ListIngredientProductionProperty))]
        [DomainCategory("Main")]
        [ShowInNavigation(false)]
        [UserSettingCategory("Ingredient")]
        [ImageName("ProductionParameters")]
        [DefaultTranslation("Production parameter")]
        [DefaultTranslationPlural("Production parameters")]
        [LinkedDomainType(nameof(Ingredient), true, "Ui_label_PermissionsIngredientProdProp", "ProductionParameters")]
        [SystemGrantedCreateDeletePermissions]
        [RefMapId(17)]
        public static NorrorelDomainType IngredientProductionProperty;

        /// <summary>
        /// The only linked child of Recipe, at index 0 of its managed list. RefMapId 18 ends the 11
        /// to 18 run used by the linked entries.
        /// </summary>
        [MapsToDomainObject(typeof(RecipeProductionProperty))]
        [MapsToListObject(typeof(ListObjects.ListRecipeProductionProperty))]
        [DomainCategory("Main")]
        [ShowInNavigation(false)]
        [UserSettingCategory("Recipe")]
        [ImageName("ProductionParameters")]
        [DefaultTranslation("Production parameter")]
        [DefaultTranslationPlural("Production parameters")]
        [LinkedDomainType(nameof(Recipe), true, "Ui_label_PermissionsRecipeProdProp", "ProductionParameters")]
        [SystemGrantedCreateDeletePermissions]
        [RefMapId(18)]
        public static NorrorelDomainType RecipeProductionProperty;

        /// <summary>
        /// The only linked child of Product, at index 0. Its RefMapId 134 does not continue the 11
        /// to 18 run, so a parent and its child need not have neighbouring ids.
        /// </summary>
        [MapsToDomainObject(typeof(ProductProductionProperty))]
        [MapsToListObject(typeof(ListObjects.ListProductProductionProperty))]
        [DomainCategory("Main")]
        [ShowInNavigation(false)]
        [UserSettingCategory("Product")]
        [ImageName("ProductionParameters")]
        [DefaultTranslation("Production parameter")]
        [DefaultTranslationPlural("Production parameters")]
        [LinkedDomainType(nameof(Product), true, "Ui_label_PermissionsProductProdProp", "ProductionParameters")]
        [SystemGrantedCreateDeletePermissions]
        [RefMapId(134)]
        public static NorrorelDomainType ProductProductionProperty;


        #endregion Aggragated user domain types

        #region User DomainType management

        /// <summary>
        /// Opens the Management entries grouped under UserManagement: User, UserSettingsProfile,
        /// SecurityRole, ApprovalRole and UserSettingsTable. Folder follows with no navigation
        /// category. DisplaySequence restarts at 01, the same value Recipe uses in Main.
        /// </summary>
        [ImageName("User")]
        [MapsToDomainObject(typeof(User))]
        [MapsToListObject(typeof(Bestmix.Domain.ListObjects.ListUser))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("UserManagement")]
        [UserSettingCategory("User")]
        [DisplaySequence(01)]
        [DefaultTranslation("User", "User", null)]
        [DefaultTranslationPlural("Users", "Users", null)]
        [DomainTypeTranslation("Navigation_All_Users")]
        [RefMapId(44)]
        public static NorrorelDomainType User;

        /// <summary>
        /// Passes two arguments to DefaultTranslation and DefaultTranslationPlural, where most
        /// entries pass three with a trailing null. Sequence 2 is written without a leading zero,
        /// which makes no difference to the value.
        /// </summary>
        [ImageName("UserSettingsProfile")]
        [MapsToDomainObject(typeof(UserSettingsProfile))]
        [MapsToListObject(typeof(Bestmix.Domain.ListObjects.ListUserSettingsProfile))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("UserManagement")]
        [UserSettingCategory("UserSettingsProfile")]
        [DisplaySequence(2)]
        [DefaultTranslation("User settings profile", "User settings profile")]
        [DefaultTranslationPlural("User settings profiles", "User settings profiles")]
        [DomainTypeTranslation("Navigation_All_UserSettingsProfiles")]
        [RefMapId(45)]
        public static NorrorelDomainType UserSettingsProfile;

        /// <summary>
        /// Sequence 03, RefMapId 46. A plain UserManagement entry with no feature or permission
        /// gates.
        /// </summary>
        [ImageName("SecurityRole")]
        [MapsToDomainObject(typeof(SecurityRole))]
        [MapsToListObject(typeof(Bestmix.Domain.ListObjects.ListSecurityRole))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("UserManagement")]
        [UserSettingCategory("SecurityRole")]
        [DisplaySequence(03)]
        [DefaultTranslation("Security role", "Security role", null)]
        [DefaultTranslationPlural("Security roles", "Security roles", null)]
        [DomainTypeTranslation("Navigation_All_SecurityRoles")]
        [RefMapId(46)]
        public static NorrorelDomainType SecurityRole;

        /// <summary>
        /// Sequence 03.1 is the double 3.1 and sorts after SecurityRole at 3. RefMapId 102. The
        /// image name, ApprovalRoles, is plural while the field name is singular.
        /// </summary>
        [ImageName("ApprovalRoles")]
        [MapsToDomainObject(typeof(ApprovalRole))]
        [MapsToListObject(typeof(Bestmix.Domain.ListObjects.ListApprovalRole))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("UserManagement")]
        [UserSettingCategory("ApprovalRole")]
        [DisplaySequence(03.1)]
        [DefaultTranslation("Approval role", "Approval role", null)]
        [DefaultTranslationPlural("Approval roles", "Approval roles", null)]
        [DomainTypeTranslation("Navigation_All_ApprovalRoles")]
        [RefMapId(102)]
        public static NorrorelDomainType ApprovalRole;

        /// <summary>
        /// Sequence 03.5 falls between ApprovalRole at 3.1 and Folder at 04. RefMapId 47 continues
        /// from SecurityRole's 46.
        /// </summary>
        [ImageName("UserSettingsTable")]
        [MapsToDomainObject(typeof(UserSettingsTable))]
        [MapsToListObject(typeof(Bestmix.Domain.ListObjects.ListUserSettingsTable))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("UserManagement")]
        [UserSettingCategory("UserSettingsTable")]
        [DisplaySequence(03.5)]
        [DefaultTranslation("User settings table", "User settings table", null)]
        [DefaultTranslationPlural("User settings tables", "User settings tables", null)]
        [DomainTypeTranslation("Navigation_All_UserSettingsTables")]
        [RefMapId(47)]
        public static NorrorelDomainType UserSettingsTable;

        /// <summary>
        /// In Management but with no DomainNavigationCategory, unlike the user entries above it.
        /// Sequence 04, RefMapId 48.
        /// </summary>
        [ImageName("Folder")]
        [MapsToDomainObject(typeof(Folder))]
        [MapsToListObject(typeof(ListObjects.ListFolder))]
        [DomainCategory("Management")]
        [UserSettingCategory("Folder")]
        [DisplaySequence(04)]
        [DefaultTranslation("Folder", "Folder", null)]
        [DefaultTranslationPlural("Folders", "Folders", null)]
        [DomainTypeTranslation("Navigation_All_Folders")]
        [RefMapId(48)]
        public static NorrorelDomainType Folder;

        #endregion User DomainType management

        #region DomainType management

        /// <summary>
        /// Starts the NutrientManagement group, in order: Nutrient at 05, NutrientToleranceTable at
        /// 05.5, NutrientReferenceTable at 05.6, NutrientLossTable at 05.7 and AnalysisMethod at
        /// 06. The sequence continues from Folder at 04 rather than restarting.
        /// </summary>
        [MapsToDomainObject(typeof(Nutrient))]
        [MapsToListObject(typeof(ListObjects.ListNutrient))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("NutrientManagement")]
        [UserSettingCategory("Nutrient")]
        [DisplaySequence(05)]
        [ImageName("Nutrient")]
        [DefaultTranslation("Nutrient", "Nutrient", null)]
        [DefaultTranslationPlural("Nutrients", "Nutrients", null)]
        [DomainTypeTranslation("Navigation_All_Nutrients")]
        [RefMapId(49)]
        public static NorrorelDomainType Nutrient;

        /// <summary>
        /// Sequence 05.5 is the double 5.5. It has no gates and sits between Nutrient and
        /// NutrientReferenceTable.
        /// </summary>
        [MapsToDomainObject(typeof(NutrientToleranceTable))]
        [MapsToListObject(typeof(ListObjects.ListNutrientToleranceTable))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("NutrientManagement")]
        [UserSettingCategory("NutrientToleranceTable")]
        [DisplaySequence(05.5)]
        [ImageName("NutrientToleranceTable")]
        [DefaultTranslation("Nutrient tolerance table", "Nutrient tolerance table", null)]
        [DefaultTranslationPlural("Nutrient tolerance tables", "Nutrient tolerance tables", null)]
        [DomainTypeTranslation("Navigation_All_NutrientToleranceTables")]
        [RefMapId(50)]
        public static NorrorelDomainType NutrientToleranceTable;

        /// <summary>
        /// Gated by FoodOrPetFood, like Serving. RequiredFeature appears before DisplaySequence
        /// here, which does not change the set of attributes the field carries.
        /// </summary>
        [MapsToDomainObject(typeof(NutrientReferenceTable))]
        [MapsToListObject(typeof(ListObjects.ListNutrientReferenceTable))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("NutrientManagement")]
        [UserSettingCategory("NutrientReferenceTable")]
        [RequiredFeature("FoodOrPetFood")]
        [DisplaySequence(05.6)]
        [ImageName("NutrientReferenceTable")]
        [DefaultTranslation("Nutrient reference table", "Nutrient reference table", null)]
        [DefaultTranslationPlural("Nutrient reference tables", "Nutrient reference tables", null)]
        [DomainTypeTranslation("Navigation_All_NutrientReferenceTables")]
        [RefMapId(111)]
        public static NorrorelDomainType NutrientReferenceTable;

        /// <summary>
        /// Gated by ShowHidden, like Supplier, with RequiredFeature written first. RefMapId 123
        /// sits between Expression at 122 and PackagingMaterialTemplate at 124.
        /// </summary>
        [RequiredFeature("ShowHidden")]
        [MapsToDomainObject(typeof(NutrientLossTable))]
        [MapsToListObject(typeof(ListObjects.ListNutrientLossTable))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("NutrientManagement")]
        [UserSettingCategory("NutrientLossTable")]
        [DisplaySequence(05.7)]
        [ImageName("NutrientLossTable")]
        [DefaultTranslation("Nutrient loss table", "Nutrient loss table", null)]
        [DefaultTranslationPlural("Nutrient loss tables", "Nutrient loss tables", null)]
        [DomainTypeTranslation("Navigation_All_NutrientLossTables")]
        [RefMapId(123)]
        public static NorrorelDomainType NutrientLossTable;

        /// <summary>
        /// The last NutrientManagement entry, at sequence 06, with RefMapId 51. It has no gates.
        /// </summary>
        [MapsToDomainObject(typeof(AnalysisMethod))]
        [MapsToListObject(typeof(ListObjects.ListAnalysisMethod))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("NutrientManagement")]
        [UserSettingCategory("AnalysisMethod")]
        [DisplaySequence(06)]
        [ImageName("AnalysisMethod")]
        [DefaultTranslation("Analysis method", "Analysis method", null)]
        [DefaultTranslationPlural("Analysis methods", "Analysis methods", null)]
        [DomainTypeTranslation("Navigation_All_AnalysisMethods")]
        [RefMapId(51)]
        public static NorrorelDomainType AnalysisMethod;

        /// <summary>
        /// A Management entry with no navigation category. Its sequence 6.1 follows AnalysisMethod
        /// at 06. The domain object is named through the full Packaging namespace.
        /// </summary>
        [MapsToDomainObject(typeof(Bestmix.Domain.DomainObjects.Packaging.PackagingProperty))]
        [MapsToListObject(typeof(ListObjects.Packaging.ListPackagingProperty))]
        [DomainCategory("Management")]
        [UserSettingCategory("PackagingProperty")]
        [DisplaySequence(6.1)]
        [ImageName("PackagingProperty")]
        [DefaultTranslation("Packaging property", "Packaging property", null)]
        [DefaultTranslationPlural("Packaging properties", "Packaging properties", null)]
        [DomainTypeTranslation("Navigation_All_PackagingProperties")]
        [RefMapId(126)]
        public static NorrorelDomainType PackagingProperty;

        /// <summary>
        /// Opens AllergenManagement, with Allergen at 7 and AllergenSelectionTable at 08. The
        /// AllergenSet entry is grouped under LabelManagement instead.
        /// </summary>
        [MapsToDomainObject(typeof(Allergen))]
        [MapsToListObject(typeof(ListObjects.ListAllergen))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("AllergenManagement")]
        [UserSettingCategory("Allergen")]
        [DisplaySequence(7)]
        [ImageName("Allergen")]
        [DefaultTranslation("Allergen", "Allergen", null)]
        [DefaultTranslationPlural("Allergens", "Allergens", null)]
        [DomainTypeTranslation("Navigation_All_Allergens")]
        [RefMapId(52)]
        public static NorrorelDomainType Allergen;

        /// <summary>
        /// Sequence 08, RefMapId 53. The second and last AllergenManagement entry, with no gates.
        /// </summary>
        [MapsToDomainObject(typeof(AllergenSelectionTable))]
        [MapsToListObject(typeof(ListObjects.ListAllergenSelectionTable))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("AllergenManagement")]
        [UserSettingCategory("AllergenSelectionTable")]
        [DisplaySequence(08)]
        [ImageName("AllergenSelectionTable")]
        [DefaultTranslation("Allergen selection table", "Allergen selection table", null)]
        [DefaultTranslationPlural("Allergen selection tables", "Allergen selection tables", null)]
        [DomainTypeTranslation("Navigation_All_AllergenSelectionTables")]
        [RefMapId(53)]
        public static NorrorelDomainType AllergenSelectionTable;

        /// <summary>
        /// Opens ClaimManagement, with Claim at 8.1 and ClaimSelectionTable at 8.2. Their ids, 114
        /// and 115, are consecutive. ClaimSet, with id 116, is grouped under LabelManagement.
        /// </summary>
        [MapsToDomainObject(typeof(Claim))]
        [MapsToListObject(typeof(ListObjects.ListClaim))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("ClaimManagement")]
        [UserSettingCategory("Claim")]
        [DisplaySequence(08.1)]
        [ImageName("Claim")]
        [DefaultTranslation("Claim", "Claim", null)]
        [DefaultTranslationPlural("Claims", "Claims", null)]
        [DomainTypeTranslation("Navigation_All_Claims")]
        [RefMapId(114)]
        public static NorrorelDomainType Claim;

        /// <summary>
        /// Sequence 08.2, RefMapId 115. The second and last ClaimManagement entry.
        /// </summary>
        [MapsToDomainObject(typeof(ClaimSelectionTable))]
        [MapsToListObject(typeof(ListObjects.ListClaimSelectionTable))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("ClaimManagement")]
        [UserSettingCategory("ClaimSelectionTable")]
        [DisplaySequence(08.2)]
        [ImageName("ClaimSelectionTable")]
        [DefaultTranslation("Claim selection table", "Claim selection table", null)]
        [DefaultTranslationPlural("Claim selection tables", "Claim selection tables", null)]
        [DomainTypeTranslation("Navigation_All_ClaimSelectionTables")]
        [RefMapId(115)]
        public static NorrorelDomainType ClaimSelectionTable;

        /// <summary>
        /// A Management entry with no navigation category, at sequence 09. The CoefficientSet entry
        /// in Main is a separate type with id 29.
        /// </summary>
        [MapsToDomainObject(typeof(Coefficient))]
        [MapsToListObject(typeof(ListObjects.ListCoefficient))]
        [DomainCategory("Management")]
        [UserSettingCategory("Coefficient")]
        [DisplaySequence(09)]
        [ImageName("Coefficient")]
        [DefaultTranslation("Coefficient", "Coefficient", null)]
        [DefaultTranslationPlural("Coefficients", "Coefficients", null)]
        [DomainTypeTranslation("Navigation_All_Coefficients")]
        [RefMapId(54)]
        public static NorrorelDomainType Coefficient;

        /// <summary>
        /// Sequence 10, RefMapId 55. It has no navigation category and no gates.
        /// </summary>
        [MapsToDomainObject(typeof(Parameter))]
        [MapsToListObject(typeof(ListObjects.ListParameter))]
        [DomainCategory("Management")]
        [UserSettingCategory("Parameter")]
        [DisplaySequence(10)]
        [ImageName("Parameter")]
        [DefaultTranslation("Parameter", "Parameter", null)]
        [DefaultTranslationPlural("Parameters", "Parameters", null)]
        [DomainTypeTranslation("Navigation_All_Parameters")]
        [RefMapId(55)]
        public static NorrorelDomainType Parameter;

        /// <summary>
        /// Gated by UseEquations, the only entry with that feature. The Hidden EquationModel entry
        /// carries no such gate.
        /// </summary>
        [MapsToDomainObject(typeof(Equation))]
        [MapsToListObject(typeof(ListObjects.ListEquation))]
        [DomainCategory("Management")]
        [UserSettingCategory("Equation")]
        [DisplaySequence(11)]
        [ImageName("Equation")]
        [DefaultTranslation("Equation", "Equation", null)]
        [DefaultTranslationPlural("Equations", "Equations", null)]
        [RequiredFeature("UseEquations")]
        [DomainTypeTranslation("Navigation_All_Equations")]
        [RefMapId(56)]
        public static NorrorelDomainType Equation;

        /// <summary>
        /// The singular and plural texts are both Library, while the navigation key uses Libraries.
        /// Sequence 12, RefMapId 57.
        /// </summary>
        [MapsToDomainObject(typeof(Library))]
        [MapsToListObject(typeof(ListObjects.ListLibrary))]
        [DomainCategory("Management")]
        [UserSettingCategory("Library")]
        [DisplaySequence(12)]
        [ImageName("Library")]
        [DefaultTranslation("Library", "Library", null)]
        [DefaultTranslationPlural("Library", "Library", null)]
        [DomainTypeTranslation("Navigation_All_Libraries")]
        [RefMapId(57)]
        public static NorrorelDomainType Library;

        /// <summary>
        /// Opens the Reporting group: ReportDefinition at 13 and FlashReportDefinition at 13.1,
        /// both gated by ManageReports, then SpreadsheetDefinition at 14 with no gate.
        /// </summary>
        [MapsToDomainObject(typeof(ReportDefinition))]
        [MapsToListObject(typeof(ListObjects.ListReportDefinition))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("Reporting")]
        [UserSettingCategory("ReportDefinition")]
        [DisplaySequence(13)]
        [ImageName("ReportDefinition")]
        [DefaultTranslation("Report definition", "Report definition", null)]
        [DefaultTranslationPlural("Report definitions", "Report definitions", null)]
        [RequiredFeature("ManageReports")]
        [DomainTypeTranslation("Navigation_All_ReportDefinitions")]
        [RefMapId(58)]
        public static NorrorelDomainType ReportDefinition;

        /// <summary>
        /// Reuses the ReportDefinition image. Its RefMapId 135 is the highest in this file, so a
        /// new entry placed above it needs a number not already taken.
        /// </summary>
        [MapsToDomainObject(typeof(FlashReportDefinition))]
        [MapsToListObject(typeof(ListObjects.ListFlashReportDefinition))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("Reporting")]
        [UserSettingCategory("FlashReportDefinition")]
        [DisplaySequence(13.1)]
        [ImageName("ReportDefinition")]
        [DefaultTranslation("Flash report definition", "Flash report definition", null)]
        [DefaultTranslationPlural("Flash report definitions", "Flash report definitions", null)]
        [RequiredFeature("ManageReports")]
        [DomainTypeTranslation("Navigation_All_FlashReportDefinitions")]
        [RefMapId(135)]
        public static NorrorelDomainType FlashReportDefinition;

        /// <summary>
        /// The third Reporting entry, at sequence 14. Unlike the two report definitions, it has no
        /// feature gate.
        /// </summary>
        [MapsToDomainObject(typeof(SpreadsheetDefinition))]
        [MapsToListObject(typeof(ListObjects.ListSpreadsheetDefinition))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("Reporting")]
        [UserSettingCategory("SpreadsheetDefinition")]
        [DisplaySequence(14)]
        [ImageName("SpreadsheetDefinition")]
        [DefaultTranslation("Spreadsheet definition", "Spreadsheet definition", null)]
        [DefaultTranslationPlural("Spreadsheet definitions", "Spreadsheet definitions", null)]
        [DomainTypeTranslation("Navigation_All_SpreadsheetDefinitions")]
        [RefMapId(59)]
        public static NorrorelDomainType SpreadsheetDefinition;

        /// <summary>
        /// One of three declaration entries, with DeclarationIngredient and DeclarationMethod, that
        /// share the DeclarationSet image and user-setting category. All three are removed from
        /// navigation and security but keep a sequence and a navigation key. It is gated by
        /// UseDeclaration.
        /// </summary>
        [ImageName("DeclarationSet")]
        [MapsToDomainObject(typeof(DeclarationCategory))]
        [MapsToListObject(typeof(ListObjects.ListDeclarationCategory))]
        [DomainCategory("Management")]
        [ShowInSecurity(false)]
        [ShowInNavigation(false)]
        [UserSettingCategory("DeclarationSet")]
        [DisplaySequence(15)]
        [DefaultTranslation("Declaration category", "Declaration category", null)]
        [DefaultTranslationPlural("Declaration categories", "Declaration categories", null)]
        [RequiredFeature("UseDeclaration")]
        [DomainTypeTranslation("Navigation_All_DeclarationCategories")]
        [RefMapId(60)]
        public static NorrorelDomainType DeclarationCategory;

        /// <summary>
        /// Sequence 16, RefMapId 61. It follows DeclarationCategory's shape exactly apart from its
        /// types, texts and key.
        /// </summary>
        [ImageName("DeclarationSet")]
        [MapsToDomainObject(typeof(DeclarationIngredient))]
        [MapsToListObject(typeof(ListObjects.ListDeclarationIngredient))]
        [DomainCategory("Management")]
        [ShowInSecurity(false)]
        [ShowInNavigation(false)]
        [UserSettingCategory("DeclarationSet")]
        [DisplaySequence(16)]
        [DefaultTranslation("Declaration ingredient", "Declaration ingredient", null)]
        [DefaultTranslationPlural("Declaration ingredients", "Declaration ingredients", null)]
        [RequiredFeature("UseDeclaration")]
        [DomainTypeTranslation("Navigation_All_DeclarationIngredients")]
        [RefMapId(61)]
        public static NorrorelDomainType DeclarationIngredient;

        /// <summary>
        /// Sequence 16.1 is a double that places it after DeclarationIngredient. Its RefMapId, 107,
        /// is not adjacent to the 60 and 61 of its two siblings.
        /// </summary>
        [ImageName("DeclarationSet")]
        [MapsToDomainObject(typeof(DeclarationMethod))]
        [MapsToListObject(typeof(ListObjects.ListDeclarationMethod))]
        [DomainCategory("Management")]
        [ShowInSecurity(false)]
        [ShowInNavigation(false)]
        [UserSettingCategory("DeclarationSet")]
        [DisplaySequence(16.1)]
        [DefaultTranslation("Declaration method", "Declaration method", null)]
        [DefaultTranslationPlural("Declaration methods", "Declaration methods", null)]
        [RequiredFeature("UseDeclaration")]
        [DomainTypeTranslation("Navigation_All_DeclarationMethods")]
        [RefMapId(107)]
        public static NorrorelDomainType DeclarationMethod;

        /// <summary>
        /// Opens the LabelManagement group. It is gated by UseDeclaration and is one of the five
        /// entries that allow inherited data permissions.
        /// </summary>
        [ImageName("DeclarationSet")]
        [MapsToDomainObject(typeof(DeclarationSet))]
        [MapsToListObject(typeof(ListObjects.ListDeclarationSet))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("LabelManagement")]
        [UserSettingCategory("DeclarationSet")]
        [DisplaySequence(17)]
        [DefaultTranslation("Declaration set", "Declaration set", null)]
        [DefaultTranslationPlural("Declaration sets", "Declaration sets", null)]
        [RequiredFeature("UseDeclaration")]
        [DataPermissionCanBeInherited]
        [DomainTypeTranslation("Navigation_All_DeclarationSets")]
        [RefMapId(62)]
        public static NorrorelDomainType DeclarationSet;

        /// <summary>
        /// LabelManagement entry at sequence 18, gated by UseDeclaration, with RefMapId 63.
        /// </summary>
        [ImageName("AlternativeSet")]
        [MapsToDomainObject(typeof(AlternativeSet))]
        [MapsToListObject(typeof(ListObjects.ListAlternativeSet))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("LabelManagement")]
        [UserSettingCategory("AlternativeSet")]
        [DisplaySequence(18)]
        [DefaultTranslation("Alternative set", "Alternative set", null)]
        [DefaultTranslationPlural("Alternative sets", "Alternative sets", null)]
        [RequiredFeature("UseDeclaration")]
        [DomainTypeTranslation("Navigation_All_AlternativeSets")]
        [RefMapId(63)]
        public static NorrorelDomainType AlternativeSet;

        /// <summary>
        /// Sequence 19.1. It is gated by ManageDeclaration, a different feature from
        /// UseDeclaration, which NutrientSet, AllergenSet, ClaimSet, LayoutComponent and
        /// CompendiumRule all carry.
        /// </summary>
        [ImageName("NutrientSet")]
        [MapsToDomainObject(typeof(NutrientSet))]
        [MapsToListObject(typeof(ListObjects.ListNutrientSet))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("LabelManagement")]
        [UserSettingCategory("NutrientSet")]
        [DisplaySequence(19.1)]
        [DefaultTranslation("Nutrient set", "Nutrient set", null)]
        [DefaultTranslationPlural("Nutrient sets", "Nutrient sets", null)]
        [RequiredFeature("ManageDeclaration")]
        [DomainTypeTranslation("Navigation_All_NutrientSets")]
        [RefMapId(64)]
        public static NorrorelDomainType NutrientSet;

        /// <summary>
        /// Sequence 19.2, RefMapId 109. It sits in LabelManagement although Allergen and
        /// AllergenSelectionTable use AllergenManagement.
        /// </summary>
        [ImageName("AllergenSet")]
        [MapsToDomainObject(typeof(AllergenSet))]
        [MapsToListObject(typeof(ListObjects.ListAllergenSet))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("LabelManagement")]
        [UserSettingCategory("AllergenSet")]
        [DisplaySequence(19.2)]
        [DefaultTranslation("Allergen set", "Allergen set", null)]
        [DefaultTranslationPlural("Allergen sets", "Allergen sets", null)]
        [RequiredFeature("ManageDeclaration")]
        [DomainTypeTranslation("Navigation_All_AllergenSets")]
        [RefMapId(109)]
        public static NorrorelDomainType AllergenSet;

        /// <summary>
        /// Sequence 19.3, RefMapId 116, following ClaimSelectionTable's 115. It is gated by
        /// ManageDeclaration.
        /// </summary>
        [ImageName("ClaimSet")]
        [MapsToDomainObject(typeof(ClaimSet))]
        [MapsToListObject(typeof(ListObjects.ListClaimSet))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("LabelManagement")]
        [UserSettingCategory("ClaimSet")]
        [DisplaySequence(19.3)]
        [DefaultTranslation("Claim set", "Claim set", null)]
        [DefaultTranslationPlural("Claim sets", "Claim sets", null)]
        [RequiredFeature("ManageDeclaration")]
        [DomainTypeTranslation("Navigation_All_ClaimSets")]
        [RefMapId(116)]
        public static NorrorelDomainType ClaimSet;

        /// <summary>
        /// Sequence 19.4, RefMapId 65. It is gated by ManageDeclaration, and its user-setting
        /// category is shared with LabelDefinition.
        /// </summary>
        [ImageName("LayoutComponent")]
        [MapsToDomainObject(typeof(LayoutComponent))]
        [MapsToListObject(typeof(ListObjects.ListLayoutComponent))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("LabelManagement")]
        [UserSettingCategory("LayoutComponent")]
        [DisplaySequence(19.4)]
        [DefaultTranslation("Layout component", "Layout component", null)]
        [DefaultTranslationPlural("Layout components", "Layout components", null)]
        [RequiredFeature("ManageDeclaration")]
        [DomainTypeTranslation("Navigation_All_LayoutComponents")]
        [RefMapId(65)]
        public static NorrorelDomainType LayoutComponent;

        /// <summary>
        /// Sequence 19.5. It is gated by UseDeclaration and allows inherited data permissions. Its
        /// user-setting category is LayoutComponent, the same key the entry above uses.
        /// </summary>
        [ImageName("LabelDefinition")]
        [MapsToDomainObject(typeof(LabelDefinition))]
        [MapsToListObject(typeof(ListObjects.ListLabelDefinition))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("LabelManagement")]
        [UserSettingCategory("LayoutComponent")]
        [DisplaySequence(19.5)]
        [DefaultTranslation("Label definition", "Label definition", null)]
        [DefaultTranslationPlural("Label definitions", "Label definitions", null)]
        [RequiredFeature("UseDeclaration")]
        [DataPermissionCanBeInherited]
        [DomainTypeTranslation("Navigation_All_LabelDefinitions")]
        [RefMapId(66)]
        public static NorrorelDomainType LabelDefinition;

        /// <summary>
        /// Opens the Templates group, which runs from RecipeTemplate at 20 to
        /// ProductionOrderProjectTemplate at 29. Several templates carry the feature gate of the
        /// type they are named after.
        /// </summary>
        [MapsToDomainObject(typeof(RecipeTemplate))]
        [MapsToListObject(typeof(ListObjects.Formulas.ListRecipeTemplate))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("Templates")]
        [UserSettingCategory("RecipeTemplate")]
        [DisplaySequence(20)]
        [ImageName("RecipeTemplate")]
        [DefaultTranslation("Recipe template", "Recipe template", null)]
        [DefaultTranslationPlural("Recipe templates", "Recipe templates", null)]
        [DomainTypeTranslation("Navigation_All_RecipeTemplates")]
        [RefMapId(67)]
        public static NorrorelDomainType RecipeTemplate;

        /// <summary>
        /// Gated by Feed, like the Ration entry it is named after. Sequence 21, RefMapId 68.
        /// </summary>
        [MapsToDomainObject(typeof(RationTemplate))]
        [MapsToListObject(typeof(ListObjects.Formulas.ListRationTemplate))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("Templates")]
        [UserSettingCategory("RationTemplate")]
        [DisplaySequence(21)]
        [ImageName("RationTemplate")]
        [DefaultTranslation("Ration template", "Ration template", null)]
        [DefaultTranslationPlural("Ration templates", "Ration templates", null)]
        [RequiredFeature("Feed")]
        [DomainTypeTranslation("Navigation_All_RationTemplates")]
        [RefMapId(68)]
        public static NorrorelDomainType RationTemplate;

        /// <summary>
        /// Gated by Procision only. The ProductionOrder entry in the Procision category requires
        /// both UseProducts and Procision.
        /// </summary>
        [MapsToDomainObject(typeof(ProductionOrderTemplate))]
        [MapsToListObject(typeof(ListObjects.ListProductionOrderTemplate))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("Templates")]
        [UserSettingCategory("ProductionOrderTemplate")]
        [DisplaySequence(22)]
        [ImageName("ProductionOrderTemplate")]
        [DefaultTranslation("Production order template", "Production order template", null)]
        [DefaultTranslationPlural("Production order templates", "Production order templates", null)]
        [RequiredFeature("Procision")]
        [DomainTypeTranslation("Navigation_All_ProductionOrderTemplates")]
        [RefMapId(69)]
        public static NorrorelDomainType ProductionOrderTemplate;

        /// <summary>
        /// Template entry at sequence 23 with no gate. The Customer entry it is named after has no
        /// gate either.
        /// </summary>
        [MapsToDomainObject(typeof(CustomerTemplate))]
        [MapsToListObject(typeof(ListObjects.ListCustomerTemplate))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("Templates")]
        [UserSettingCategory("CustomerTemplate")]
        [DisplaySequence(23)]
        [ImageName("CustomerTemplate")]
        [DefaultTranslation("Customer template", "Customer template", null)]
        [DefaultTranslationPlural("Customer templates", "Customer templates", null)]
        [DomainTypeTranslation("Navigation_All_CustomerTemplates")]
        [RefMapId(70)]
        public static NorrorelDomainType CustomerTemplate;

        /// <summary>
        /// Template entry at sequence 24 with no gate, and RefMapId 71.
        /// </summary>
        [MapsToDomainObject(typeof(IngredientTemplate))]
        [MapsToListObject(typeof(ListObjects.ListIngredientTemplate))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("Templates")]
        [UserSettingCategory("IngredientTemplate")]
        [DisplaySequence(24)]
        [ImageName("IngredientTemplate")]
        [DefaultTranslation("Ingredient template", "Ingredient template", null)]
        [DefaultTranslationPlural("Ingredient templates", "Ingredient templates", null)]
        [DomainTypeTranslation("Navigation_All_IngredientTemplates")]
        [RefMapId(71)]
        public static NorrorelDomainType IngredientTemplate;

        /// <summary>
        /// Sequence 24.1 places it after IngredientTemplate. Its domain object is named through the
        /// full Packaging namespace, and RefMapId 124 is next to PackagingMaterial's 125.
        /// </summary>
        [MapsToDomainObject(typeof(Bestmix.Domain.DomainObjects.Packaging.PackagingMaterialTemplate))]
        [MapsToListObject(typeof(ListObjects.Packaging.ListPackagingMaterialTemplate))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("Templates")]
        [UserSettingCategory("PackagingMaterialTemplate")]
        [DisplaySequence(24.1)]
        [ImageName("PackagingMaterialTemplate")]
        [DefaultTranslation("Packaging material template", "Packaging material template", null)]
        [DefaultTranslationPlural("Packaging material templates", "Packaging material templates", null)]
        [DomainTypeTranslation("Navigation_All_PackagingMaterialTemplates")]
        [RefMapId(124)]
        public static NorrorelDomainType PackagingMaterialTemplate;

        /// <summary>
        /// Gated by Procision, like StorageBin, LotPackaging and the three Procision-category
        /// entries. Sequence 25.
        /// </summary>
        [MapsToDomainObject(typeof(LotTemplate))]
        [MapsToListObject(typeof(ListObjects.ListLotTemplate))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("Templates")]
        [UserSettingCategory("LotTemplate")]
        [DisplaySequence(25)]
        [ImageName("LotTemplate")]
        [DefaultTranslation("Lot template", "Lot template", null)]
        [DefaultTranslationPlural("Lot templates", "Lot templates", null)]
        [RequiredFeature("Procision")]
        [DomainTypeTranslation("Navigation_All_LotTemplates")]
        [RefMapId(72)]
        public static NorrorelDomainType LotTemplate;

        /// <summary>
        /// Sequence 25.5 places it between LotTemplate and ProductMasterTemplate. RefMapId 130 sits
        /// next to Contract's 131.
        /// </summary>
        [MapsToDomainObject(typeof(ContractTemplate))]
        [MapsToListObject(typeof(ListObjects.ListContractTemplate))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("Templates")]
        [UserSettingCategory("ContractTemplate")]
        [DisplaySequence(25.5)]
        [ImageName("ContractTemplate")]
        [DefaultTranslation("Contract template", "Contract template", null)]
        [DefaultTranslationPlural("Contract templates", "Contract templates", null)]
        [DomainTypeTranslation("Navigation_All_ContractTemplates")]
        [RefMapId(130)]
        public static NorrorelDomainType ContractTemplate;

        /// <summary>
        /// Gated by ManageProductMasters, while the ProductMaster entry itself uses UseProducts.
        /// </summary>
        [MapsToDomainObject(typeof(ProductMasterTemplate))]
        [MapsToListObject(typeof(ListObjects.ListProductMasterTemplate))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("Templates")]
        [UserSettingCategory("ProductMasterTemplate")]
        [DisplaySequence(26)]
        [ImageName("ProductMasterTemplate")]
        [DefaultTranslation("Product master template", "Product master template", null)]
        [DefaultTranslationPlural("Product master templates", "Product master templates", null)]
        [RequiredFeature("ManageProductMasters")]
        [DomainTypeTranslation("Navigation_All_ProductMasterTemplates")]
        [RefMapId(73)]
        public static NorrorelDomainType ProductMasterTemplate;

        /// <summary>
        /// Gated by ManageLargeProjects, the same feature as the RecipeProject entry. It has no
        /// ShowPrices permission requirement.
        /// </summary>
        [MapsToDomainObject(typeof(RecipeProjectTemplate))]
        [MapsToListObject(typeof(ListObjects.Formulas.ListRecipeProjectTemplate))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("Templates")]
        [UserSettingCategory("RecipeProjectTemplate")]
        [DisplaySequence(27)]
        [ImageName("RecipeProjectTemplate")]
        [DefaultTranslation("Recipe project template", "Recipe project template", null)]
        [DefaultTranslationPlural("Recipe project templates", "Recipe project templates", null)]
        [RequiredFeature("ManageLargeProjects")]
        [DomainTypeTranslation("Navigation_All_RecipeProjectTemplates")]
        [RefMapId(74)]
        public static NorrorelDomainType RecipeProjectTemplate;

        /// <summary>
        /// Carries two RequiredFeature attributes, ManageLargeProjects and Feed, the same pair as
        /// RationProject.
        /// </summary>
        [MapsToDomainObject(typeof(RationProjectTemplate))]
        [MapsToListObject(typeof(ListObjects.Formulas.ListRationProjectTemplate))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("Templates")]
        [UserSettingCategory("RationProjectTemplate")]
        [DisplaySequence(28)]
        [ImageName("RationProjectTemplate")]
        [DefaultTranslation("Ration project template", "Ration project template", null)]
        [DefaultTranslationPlural("Ration project templates", "Ration project templates", null)]
        [RequiredFeature("ManageLargeProjects")]
        [RequiredFeature("Feed")]
        [DomainTypeTranslation("Navigation_All_RationProjectTemplates")]
        [RefMapId(75)]
        public static NorrorelDomainType RationProjectTemplate;

        /// <summary>
        /// The last template entry, at sequence 29. It is gated by Procision, while the
        /// ProductionOrderProject entry also requires UseProducts.
        /// </summary>
        [MapsToDomainObject(typeof(ProductionOrderProjectTemplate))]
        [MapsToListObject(typeof(ListObjects.ListProductionOrderProjectTemplate))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("Templates")]
        [UserSettingCategory("ProductionOrderProjectTemplate")]
        [DisplaySequence(29)]
        [ImageName("ProductionOrderProjectTemplate")]
        [DefaultTranslation("Production order project template", "Production order project template", null)]
        [DefaultTranslationPlural("Production order project templates", "Production order project templates", null)]
        [RequiredFeature("Procision")]
        [DomainTypeTranslation("Navigation_All_ProductionOrderProjectTemplates")]
        [RefMapId(76)]
        public static NorrorelDomainType ProductionOrderProjectTemplate;

        /// <summary>
        /// A Management entry with no navigation category. It shares the ManageProducts gate with
        /// ProductCommunication. Sequence 30.
        /// </summary>
        [MapsToDomainObject(typeof(CommunicationRoute))]
        [MapsToListObject(typeof(ListObjects.ListCommunicationRoute))]
        [DomainCategory("Management")]
        [UserSettingCategory("CommunicationRoute")]
        [DisplaySequence(30)]
        [ImageName("CommunicationRoute")]
        [DefaultTranslation("Communication route", "Communication route", null)]
        [DefaultTranslationPlural("Communication routes", "Communication routes", null)]
        [RequiredFeature("ManageProducts")]
        [DomainTypeTranslation("Navigation_All_CommunicationRoutes")]
        [RefMapId(77)]
        public static NorrorelDomainType CommunicationRoute;

        /// <summary>
        /// Sequence 30.1 places it after CommunicationRoute. It has no gate, and its RefMapId is
        /// 122.
        /// </summary>
        [MapsToDomainObject(typeof(Expression))]
        [MapsToListObject(typeof(ListObjects.ListExpression))]
        [DomainCategory("Management")]
        [UserSettingCategory("Expression")]
        [DisplaySequence(30.1)]
        [ImageName("Expression")]
        [DefaultTranslation("Expression", "Expression", null)]
        [DefaultTranslationPlural("Expressions", "Expressions", null)]
        [DomainTypeTranslation("Navigation_All_Expressions")]
        [RefMapId(122)]
        public static NorrorelDomainType Expression;

        /// <summary>
        /// Opens FrameworkManagement with ComplianceFramework. Both entries are gated by
        /// ManageFrameworks and take ids 99 and 100.
        /// </summary>
        [MapsToDomainObject(typeof(PushPullFramework))]
        [MapsToListObject(typeof(ListObjects.ListPushPullFramework))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("FrameworkManagement")]
        [UserSettingCategory("PushPullFramework")]
        [DisplaySequence(31)]
        [ImageName("PushPullFramework")]
        [DefaultTranslation("Push / Pull framework", "Push / Pull framework", null)]
        [DefaultTranslationPlural("Push / Pull frameworks", "Push / Pull frameworks", null)]
        [RequiredFeature("ManageFrameworks")]
        [DomainTypeTranslation("Navigation_All_PushPullFrameworks")]
        [RefMapId(99)]
        public static NorrorelDomainType PushPullFramework;

        /// <summary>
        /// The second FrameworkManagement entry, at sequence 32, with RefMapId 100 following
        /// PushPullFramework's 99.
        /// </summary>
        [MapsToDomainObject(typeof(ComplianceFramework))]
        [MapsToListObject(typeof(ListObjects.ListComplianceFramework))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("FrameworkManagement")]
        [UserSettingCategory("ComplianceFramework")]
        [DisplaySequence(32)]
        [ImageName("ComplianceFramework")]
        [DefaultTranslation("Compliance framework", "Compliance framework", null)]
        [DefaultTranslationPlural("Compliance frameworks", "Compliance frameworks", null)]
        [RequiredFeature("ManageFrameworks")]
        [DomainTypeTranslation("Navigation_All_ComplianceFrameworks")]
        [RefMapId(100)]
        public static NorrorelDomainType ComplianceFramework;

        /// <summary>
        /// Opens the SystemSettings group: Unit at 33, UnitSystem at 34 and DataLanguage at 35,
        /// none with a gate.
        /// </summary>
        [MapsToDomainObject(typeof(Unit))]
        [MapsToListObject(typeof(ListObjects.ListUnit))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("SystemSettings")]
        [UserSettingCategory("Unit")]
        [DisplaySequence(33)]
        [ImageName("Unit")]
        [DefaultTranslation("Unit", "Unit", null)]
        [DefaultTranslationPlural("Units", "Units", null)]
        [DomainTypeTranslation("Navigation_All_Units")]
        [RefMapId(78)]
        public static NorrorelDomainType Unit;

        /// <summary>
        /// Sequence 34, RefMapId 79, continuing from Unit's 78.
        /// </summary>
        [MapsToDomainObject(typeof(UnitSystem))]
        [MapsToListObject(typeof(ListObjects.ListUnitSystem))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("SystemSettings")]
        [UserSettingCategory("UnitSystem")]
        [DisplaySequence(34)]
        [ImageName("UnitSystem")]
        [DefaultTranslation("Unit system", "Unit system", null)]
        [DefaultTranslationPlural("Unit systems", "Unit systems", null)]
        [DomainTypeTranslation("Navigation_All_UnitSystems")]
        [RefMapId(79)]
        public static NorrorelDomainType UnitSystem;


        /// <summary>
        /// The field, types and user-setting category use DataLanguage, but the image name is
        /// Language. ImageName is written first.
        /// </summary>
        [ImageName("Language")]
        [MapsToDomainObject(typeof(DataLanguage))]
        [MapsToListObject(typeof(ListObjects.ListDataLanguage))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("SystemSettings")]
        [UserSettingCategory("DataLanguage")]
        [DisplaySequence(35)]
        [DefaultTranslation("Data language", "Data language", null)]
        [DefaultTranslationPlural("Data languages", "Data languages", null)]
        [DomainTypeTranslation("Navigation_All_DataLanguages")]
        [RefMapId(80)]
        public static NorrorelDomainType DataLanguage;

        /// <summary>
        /// Opens SiteManagement, running from Site at 36 to ProductionLine at 41. Site is one of
        /// the five entries that allow inherited data permissions.
        /// </summary>
        [MapsToDomainObject(typeof(Site))]
        [MapsToListObject(typeof(ListObjects.ListSite))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("SiteManagement")]
        [UserSettingCategory("Site")]
        [DisplaySequence(36)]
        [ImageName("Site")]
        [DefaultTranslation("Site", "Site", null)]
        [DefaultTranslationPlural("Sites", "Sites", null)]
        [DataPermissionCanBeInherited]
        [DomainTypeTranslation("Navigation_All_Sites")]
        [RefMapId(81)]
        public static NorrorelDomainType Site;

        /// <summary>
        /// Gated by FilterOnSite, the only entry in this file with that feature.
        /// </summary>
        [MapsToDomainObject(typeof(NameSystem))]
        [MapsToListObject(typeof(ListObjects.ListNameSystem))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("SiteManagement")]
        [UserSettingCategory("NameSystem")]
        [DisplaySequence(37)]
        [ImageName("NameSystem")]
        [RequiredFeature("FilterOnSite")]
        [DefaultTranslation("Name system", "Name system", null)]
        [DefaultTranslationPlural("Name systems", "Name systems", null)]
        [DomainTypeTranslation("Navigation_All_NameSystems")]
        [RefMapId(82)]
        public static NorrorelDomainType NameSystem;

        /// <summary>
        /// Gated by Procision. Sequence 38, RefMapId 83.
        /// </summary>
        [MapsToDomainObject(typeof(StorageBin))]
        [MapsToListObject(typeof(ListObjects.ListStorageBin))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("SiteManagement")]
        [UserSettingCategory("StorageBin")]
        [DisplaySequence(38)]
        [ImageName("StorageBin")]
        [DefaultTranslation("Storage bin", "Storage bin", null)]
        [DefaultTranslationPlural("Storage bins", "Storage bins", null)]
        [RequiredFeature("Procision")]
        [DomainTypeTranslation("Navigation_All_StorageBins")]
        [RefMapId(83)]
        public static NorrorelDomainType StorageBin;

        /// <summary>
        /// A SiteManagement entry with no feature gate, unlike StorageBin, ProductionRule and
        /// ProductionLine around it.
        /// </summary>
        [MapsToDomainObject(typeof(DosingPlace))]
        [MapsToListObject(typeof(ListObjects.ListDosingPlace))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("SiteManagement")]
        [UserSettingCategory("DosingPlace")]
        [DisplaySequence(39)]
        [ImageName("DosingPlace")]
        [DefaultTranslation("Dosing place", "Dosing place", null)]
        [DefaultTranslationPlural("Dosing places", "Dosing places", null)]
        [DomainTypeTranslation("Navigation_All_DosingPlaces")]
        [RefMapId(84)]
        public static NorrorelDomainType DosingPlace;

        /// <summary>
        /// The domain object is named through its full Procision namespace, and the list object
        /// comes from ListObjects.Procision. It is gated by Procision.
        /// </summary>
        [MapsToDomainObject(typeof(Bestmix.Domain.DomainObjects.Procision.ProductionRule))]
        [MapsToListObject(typeof(ListObjects.Procision.ListProductionRule))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("SiteManagement")]
        [UserSettingCategory("ProductionRule")]
        [DisplaySequence(40)]
        [ImageName("ProductionRule")]
        [DefaultTranslation("Production rule", "Production rule", null)]
        [DefaultTranslationPlural("Production rules", "Production rules", null)]
        [RequiredFeature("Procision")]
        [DomainTypeTranslation("Navigation_All_ProductionRules")]
        [RefMapId(85)]
        public static NorrorelDomainType ProductionRule;

        /// <summary>
        /// The last SiteManagement entry, at sequence 41. It is gated by Procision.
        /// </summary>
        [MapsToDomainObject(typeof(ProductionLine))]
        [MapsToListObject(typeof(ListObjects.ListProductionLine))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("SiteManagement")]
        [UserSettingCategory("ProductionLine")]
        [DisplaySequence(41)]
        [ImageName("ProductionLine")]
        [DefaultTranslation("Production line", "Production line", null)]
        [DefaultTranslationPlural("Production lines", "Production lines", null)]
        [RequiredFeature("Procision")]
        [DomainTypeTranslation("Navigation_All_ProductionLines")]
        [RefMapId(86)]
        public static NorrorelDomainType ProductionLine;

        /// <summary>
        /// Gated by ManageWorkflow, the only entry with that feature. It has no navigation
        /// category, and its RefMapId is 118.
        /// </summary>
        [MapsToDomainObject(typeof(Workflow))]
        [MapsToListObject(typeof(ListObjects.ListWorkflow))]
        [DomainCategory("Management")]
        [UserSettingCategory("Workflow")]
        [DisplaySequence(42)]
        [ImageName("Workflow")]
        [DefaultTranslation("Workflow", "Workflow", null)]
        [DefaultTranslationPlural("Workflows", "Workflows", null)]
        [DomainTypeTranslation("Navigation_All_Workflows")]
        [RefMapId(118)]
        [RequiredFeature("ManageWorkflow")]
        public static NorrorelDomainType Workflow;

        /// <summary>
        /// Reuses the Serving image, so both entries share one image string. Sequence 43, RefMapId
        /// 110.
        /// </summary>
        [MapsToDomainObject(typeof(Portion))]
        [MapsToListObject(typeof(ListObjects.ListPortion))]
        [DomainCategory("Management")]
        [ImageName("Serving")]
        [UserSettingCategory("Portion")]
        [DisplaySequence(43)]
        [DefaultTranslation("Portion", "Portion", null)]
        [DefaultTranslationPlural("Portions", "Portions", null)]
        [DomainTypeTranslation("Navigation_All_Portions")]
        [RefMapId(110)]
        public static NorrorelDomainType Portion;

        /// <summary>
        /// Gated by Procision. Its RefMapId 28 is among the low numbers used by Main entries,
        /// although this entry is in Management.
        /// </summary>
        [MapsToDomainObject(typeof(LotPackaging))]
        [MapsToListObject(typeof(ListObjects.ListLotPackaging))]
        [DomainCategory("Management")]
        [ImageName("LotPackaging")]
        [UserSettingCategory("LotPackaging")]
        [DisplaySequence(43.5)]
        [DefaultTranslation("Lot packaging", "Lot packaging", null)]
        [DefaultTranslationPlural("Lot packagings", "Lot packagings", null)]
        [RequiredFeature("Procision")]
        [DomainTypeTranslation("Navigation_All_LotPackagings")]
        [RefMapId(28)]
        public static NorrorelDomainType LotPackaging;

        /// <summary>
        /// A plain Management entry. IngredientSiteOrigin and IngredientCustomerOrigin map to their
        /// own origin classes and do not use this type.
        /// </summary>
        [MapsToDomainObject(typeof(Origin))]
        [MapsToListObject(typeof(ListObjects.ListOrigin))]
        [DomainCategory("Management")]
        [ImageName("Origin")]
        [UserSettingCategory("Origin")]
        [DisplaySequence(44)]
        [DefaultTranslation("Origin", "Origin", null)]
        [DefaultTranslationPlural("Origins", "Origins", null)]
        [DomainTypeTranslation("Navigation_All_Origins")]
        [RefMapId(87)]
        public static NorrorelDomainType Origin;

        /// <summary>
        /// A plain Management entry at sequence 45 with no gates, RefMapId 88.
        /// </summary>
        [MapsToDomainObject(typeof(Lab))]
        [MapsToListObject(typeof(ListObjects.ListLab))]
        [DomainCategory("Management")]
        [ImageName("Lab")]
        [UserSettingCategory("Lab")]
        [DisplaySequence(45)]
        [DefaultTranslation("Lab", "Lab", null)]
        [DefaultTranslationPlural("Labs", "Labs", null)]
        [DomainTypeTranslation("Navigation_All_Labs")]
        [RefMapId(88)]
        public static NorrorelDomainType Lab;

        /// <summary>
        /// Allows inherited data permissions, the last of the five entries in this file that do.
        /// </summary>
        [MapsToDomainObject(typeof(AnimalType))]
        [MapsToListObject(typeof(ListObjects.ListAnimalType))]
        [DomainCategory("Management")]
        [ImageName("AnimalType")]
        [UserSettingCategory("AnimalType")]
        [DisplaySequence(46)]
        [DefaultTranslation("Animal type", "Animal type", null)]
        [DefaultTranslationPlural("Animal types", "Animal types", null)]
        [DataPermissionCanBeInherited]
        [DomainTypeTranslation("Navigation_All_AnimalTypes")]
        [RefMapId(89)]
        public static NorrorelDomainType AnimalType;

        /// <summary>
        /// Gated by Feed, one of the seven entries in this file with that gate.
        /// </summary>
        [MapsToDomainObject(typeof(LivestockStage))]
        [MapsToListObject(typeof(ListObjects.ListLivestockStage))]
        [DomainCategory("Management")]
        [ImageName("LivestockStage")]
        [UserSettingCategory("LivestockStage")]
        [DisplaySequence(47)]
        [DefaultTranslation("Livestock stage", "Livestock stage", null)]
        [DefaultTranslationPlural("Livestock stages", "Livestock stages", null)]
        [DomainTypeTranslation("Navigation_All_LivestockStages")]
        [RequiredFeature("Feed")]
        [RefMapId(90)]
        public static NorrorelDomainType LivestockStage;

        /// <summary>
        /// The plural text, Statuses, and the navigation key Navigation_All_Statuses use the same
        /// plural form.
        /// </summary>
        [MapsToDomainObject(typeof(Status))]
        [MapsToListObject(typeof(ListObjects.ListStatus))]
        [DomainCategory("Management")]
        [ImageName("Status")]
        [UserSettingCategory("Status")]
        [DisplaySequence(48)]
        [DefaultTranslation("Status", "Status", null)]
        [DefaultTranslationPlural("Statuses", "Statuses", null)]
        [DomainTypeTranslation("Navigation_All_Statuses")]
        [RefMapId(91)]
        public static NorrorelDomainType Status;

        /// <summary>
        /// The image name is Constraints rather than the field name. Sequence 49, RefMapId 119.
        /// </summary>
        [MapsToDomainObject(typeof(LimitType))]
        [MapsToListObject(typeof(ListObjects.ListLimitType))]
        [DomainCategory("Management")]
        [ImageName("Constraints")]
        [UserSettingCategory("LimitType")]
        [DisplaySequence(49)]
        [DefaultTranslation("Limit type", "Limit type", null)]
        [DefaultTranslationPlural("Limit types", "Limit types", null)]
        [DomainTypeTranslation("Navigation_All_LimitTypes")]
        [RefMapId(119)]
        public static NorrorelDomainType LimitType;

        /// <summary>
        /// A plain Management entry at sequence 50, RefMapId 117.
        /// </summary>
        [MapsToDomainObject(typeof(Measure))]
        [MapsToListObject(typeof(ListObjects.ListMeasure))]
        [DomainCategory("Management")]
        [ImageName("Measure")]
        [UserSettingCategory("Measure")]
        [DisplaySequence(50)]
        [DefaultTranslation("Measure", "Measure", null)]
        [DefaultTranslationPlural("Measures", "Measures", null)]
        [DomainTypeTranslation("Navigation_All_Measures")]
        [RefMapId(117)]
        public static NorrorelDomainType Measure;

        /// <summary>
        /// Gated by Enzymes, the only entry in this file with that feature.
        /// </summary>
        [MapsToDomainObject(typeof(EnzymeModel))]
        [MapsToListObject(typeof(ListObjects.ListEnzymeModel))]
        [DomainCategory("Management")]
        [ImageName("EnzymeModel")]
        [UserSettingCategory("EnzymeModel")]
        [DisplaySequence(51)]
        [DefaultTranslation("Enzyme model", "Enzyme model", null)]
        [DefaultTranslationPlural("Enzyme models", "Enzyme models", null)]
        [RequiredFeature("Enzymes")]
        [DomainTypeTranslation("Navigation_All_EnzymeModels")]
        [RefMapId(92)]
        public static NorrorelDomainType EnzymeModel;

        /// <summary>
        /// A plain Management entry at sequence 52 with no gates, RefMapId 93.
        /// </summary>
        [MapsToDomainObject(typeof(LookupTable))]
        [MapsToListObject(typeof(ListObjects.ListLookupTable))]
        [DomainCategory("Management")]
        [ImageName("LookupTable")]
        [UserSettingCategory("LookupTable")]
        [DisplaySequence(52)]
        [DefaultTranslation("Lookup table", "Lookup table", null)]
        [DefaultTranslationPlural("Lookup tables", "Lookup tables", null)]
        [DomainTypeTranslation("Navigation_All_LookupTables")]
        [RefMapId(93)]
        public static NorrorelDomainType LookupTable;

        /// <summary>
        /// Sequence 53, RefMapId 94, following LookupTable's 93.
        /// </summary>
        [MapsToDomainObject(typeof(CrossReferenceTable))]
        [MapsToListObject(typeof(ListObjects.ListCrossReferenceTable))]
        [DomainCategory("Management")]
        [ImageName("CrossReferenceTable")]
        [UserSettingCategory("CrossReferenceTable")]
        [DisplaySequence(53)]
        [DefaultTranslation("Cross reference table", "Cross reference table", null)]
        [DefaultTranslationPlural("Cross reference tables", "Cross reference tables", null)]
        [DomainTypeTranslation("Navigation_All_CrossReferenceTables")]
        [RefMapId(94)]
        public static NorrorelDomainType CrossReferenceTable;

        /// <summary>
        /// Sequence 54, RefMapId 98. It has no navigation category.
        /// </summary>
        [MapsToDomainObject(typeof(Article))]
        [MapsToListObject(typeof(ListObjects.ListArticle))]
        [DomainCategory("Management")]
        [ImageName("Article")]
        [UserSettingCategory("Article")]
        [DisplaySequence(54)]
        [DefaultTranslation("Article", "Article", null)]
        [DefaultTranslationPlural("Articles", "Articles", null)]
        [DomainTypeTranslation("Navigation_All_Articles")]
        [RefMapId(98)]
        public static NorrorelDomainType Article;

        /// <summary>
        /// Declared among the later Management entries but grouped under LabelManagement with
        /// sequence 19.3. Its position in the file therefore does not follow its navigation group.
        /// It is gated by ManageDeclaration.
        /// </summary>
        [MapsToDomainObject(typeof(CompendiumRule))]
        [MapsToListObject(typeof(ListObjects.ListCompendiumRule))]
        [DomainCategory("Management")]
        [DomainNavigationCategory("LabelManagement")]
        [UserSettingCategory("CompendiumRule")]
        [DisplaySequence(19.3)]
        [ImageName("CompendiumRules")]
        [DefaultTranslation("Compendium rule", "Compendium rule", null)]
        [DefaultTranslationPlural("Compendium rules", "Compendium rules", null)]
        [RequiredFeature("ManageDeclaration")]
        [DomainTypeTranslation("Navigation_All_CompendiumRules")]
        [RefMapId(101)]
        public static NorrorelDomainType CompendiumRule;

        /// <summary>
        /// A plain Management entry at sequence 55 with RefMapId 108.
        /// </summary>
        [MapsToDomainObject(typeof(Tag))]
        [MapsToListObject(typeof(ListObjects.ListTag))]
        [DomainCategory("Management")]
        [UserSettingCategory("Tag")]
        [DisplaySequence(55)]
        [ImageName("Tag")]
        [DefaultTranslation("Tag", "Tag", null)]
        [DefaultTranslationPlural("Tags", "Tags", null)]
        [DomainTypeTranslation("Navigation_All_Tags")]
        [RefMapId(108)]
        public static NorrorelDomainType Tag;
        /// <summary>
        /// Gated by a feature with the same name as the field. Its types come from the SyncTenants
        /// namespaces, and RefMapId 133 is one of the highest in this file.
        /// </summary>
        [MapsToDomainObject(typeof(Bestmix.Domain.DomainObjects.SyncTenants.SyncConfiguration))]
        [MapsToListObject(typeof(ListObjects.SyncTenants.ListSyncConfiguration))]
        [DomainCategory("Management")]
        [UserSettingCategory("SyncConfiguration")]
        [DisplaySequence(56)]
        [ImageName("SyncSettings")]
        [DefaultTranslation("Sync configuration", "Sync configuration", null)]
        [DefaultTranslationPlural("Sync configurations", "Sync configurations", null)]
        [DomainTypeTranslation("Navigation_All_SyncConfigurations")]
        [RequiredFeature("SyncConfiguration")]
        [RefMapId(133)]
        public static NorrorelDomainType SyncConfiguration;

        #endregion

        #region Procision domain types

        /// <summary>
        /// Opens the Procision category, where DisplaySequence restarts at 1. All three entries in
        /// this category require the Procision feature. The image name is IngredientLot.
        /// </summary>
        [MapsToDomainObject(typeof(Bestmix.Domain.DomainObjects.Procision.Lot))]
        [MapsToListObject(typeof(ListObjects.Procision.ListLot))]
        [DomainCategory("Procision")]
        [UserSettingCategory("Lot")]
        [DisplaySequence(1)]
        [ImageName("IngredientLot")]
        [DefaultTranslation("Lot", "Lot", null)]
        [DefaultTranslationPlural("Lots", "Lots", null)]
        [RequiredFeature("Procision")]
        [DomainTypeTranslation("Navigation_All__Lots")]
        [RefMapId(95)]
        public static NorrorelDomainType Lot;

        /// <summary>
        /// Requires both UseProducts and Procision through two stacked RequiredFeature attributes.
        /// Sequence 02, RefMapId 96.
        /// </summary>
        [MapsToDomainObject(typeof(Bestmix.Domain.DomainObjects.Procision.ProductionOrder))]
        [MapsToListObject(typeof(ListObjects.Procision.ListProductionOrder))]
        [DomainCategory("Procision")]
        [UserSettingCategory("ProductionOrder")]
        [DisplaySequence(02)]
        [ImageName("ProductionOrder")]
        [DefaultTranslation("Production order", "Production order", null)]
        [DefaultTranslationPlural("Production orders", "Production orders", null)]
        [RequiredFeature("UseProducts")]
        [RequiredFeature("Procision")]
        [DomainTypeTranslation("Navigation_All_ProductionOrders")]
        [RefMapId(96)]
        public static NorrorelDomainType ProductionOrder;

        /// <summary>
        /// Same gates as ProductionOrder, UseProducts and Procision. Sequence 03, RefMapId 97.
        /// </summary>
        [MapsToDomainObject(typeof(Bestmix.Domain.DomainObjects.Procision.ProductionOrderProject))]
        [MapsToListObject(typeof(ListObjects.Procision.ListProductionOrderProject))]
        [DomainCategory("Procision")]
        [UserSettingCategory("ProductionOrderProject")]
        [DisplaySequence(03)]
        [ImageName("ProductionOrderProject")]
        [DefaultTranslation("Production order project", "Production order project", null)]
        [DefaultTranslationPlural("Production order projects", "Production order projects", null)]
        [RequiredFeature("UseProducts")]
        [RequiredFeature("Procision")]
        [DomainTypeTranslation("Navigation_All_ProductionOrderProjects")]
        [RefMapId(97)]
        public static NorrorelDomainType ProductionOrderProject;

        #endregion
    }
}
