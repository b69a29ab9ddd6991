/*
 * Holds the stored configuration of one communication route: export and label file settings,
 * number formatting, selection tables, data language, and per-entity cross-reference tables with
 * their expressions, plus three nested settings objects created in the constructor. Every setter
 * first compares the incoming value with the stored one and returns early when they match;
 * otherwise it stores the value and raises change notifications. Settings kept as an integer id or
 * a name string have a companion read-only property, excluded from JSON, that resolves the id to a
 * list object or the name to an enumeration entry on each read. The setter notifies that companion
 * before the raw property, so views bound to either refresh. The sub-type name drives two derived
 * flags that say whether product fields, label fields or both apply.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// Sealed, so no subclass can override these setters and skip their notifications; the generic
    /// interface is parameterised on the route-type enumeration whose entries HasProductFields and
    /// HasLabelFields compare against.
    /// </summary>
    public sealed class CommunicationRoute : DomainObjectWithCodeDescFolder,IHasDomainSubType<BestmixCommunicationRouteType>
    {
        #region Fields
        /// <summary>
        /// The three nested settings objects; the constructor assigns a fresh instance of each, so
        /// a new route starts with none of them null, although the setters still accept null later.
        /// </summary>
        private CommunicationRouteProductConditions _productConditions;
        private CommunicationRouteSelections _selections;
        private CommunicationRouteSettings _communicationRouteSettings;
        /// <summary>
        /// Name strings are the stored form of enumeration choices; each has a companion property
        /// that looks the entry up by this exact name on every read.
        /// </summary>
        private string _fileLayoutName;
        private string _exportFilePath;
        private string _fileActionName;
        /// <summary>
        /// Nullable ids compare with lifted ==, so null against null counts as equal and raises
        /// nothing, while null against 5 counts as a change.
        /// </summary>
        private int? _unitSystemId;
        /// <summary>
        /// Bool flags are not set by the constructor, so each starts false on a new instance.
        /// </summary>
        private bool _composition;
        private int? _numberOfDecimals;
        private int? _numberOfPriceDecimals;
        private bool _splitIntoDosingPlaces;
        private bool _analysis;
        private int? _nutrientSelectionTableId;
        private int? _animalTypeId;
        private bool _materialPrices;
        private string _endpointCode;
        private string _labelEndpointCode;
        private string _delimiterName;
        private string _decimalSignName;
        private string _thousandSeparatorName;
        private bool _allergen;
        private int? _allergenSelectionTableId;
        private bool _roundConsolidatedComposition;
        private bool _sendSubProducts;
        private bool _consolidateOnArticle;
        private int? _dataLanguageId;
        private bool _onlyExportWithReferences;
        private int? _productMasterCrossReferenceTableId;
        private int? _productMasterExpressionId;
        private int? _customerCrossReferenceTableId;
        private int? _nutrientCrossReferenceTableId;
        private int? _nutrientExpressionId;
        private int? _parameterCrossReferenceTableId;
        private int? _parameterExpressionId;
        private int? _unitCrossReferenceTableId;
        private int? _siteCrossReferenceTableId;
        private int? _siteExpressionId;
        private int? _languageCrossReferenceTableId;
        private int? _ingredientPricelistCrossReferenceTableId;
        private int? _ingredientCrossReferenceTableId;
        private int? _ingredientExpressionId;
        private int? _dosingPlaceCrossReferenceTableId;
        private int? _animalTypeCrossReferenceTableId;
        private int? _animalTypeExpressionId;
        private int? _allergenCrossReferenceTableId;
        /// <summary>
        /// Backs DomainSubTypeName rather than a property of its own name; HasProductFields and
        /// HasLabelFields compare this stored string.
        /// </summary>
        private string _communicationRouteType;
        private string _labelLayoutName;
        private string _labelActionName;
        private string _exportLabelFilePath;
        private string _productCrossReferenceTypeName;
        private string _ingredientCrossReferenceTypeName;
        private string _siteCrossReferenceTypeName;
        private string _animalTypeCrossReferenceTypeName;
        private string _nutrientCrossReferenceTypeName;
        private string _parameterCrossReferenceTypeName;
        #endregion Fields
        
        #region .ctor
        
        /// <summary>
        /// Runs before any data is loaded into the object, so the nested settings exist before
        /// anything reads or fills them.
        /// </summary>
        public CommunicationRoute()
        {
            // Assigns through the properties rather than the fields: the Equals check compares the
            // null field with a new instance, finds them different, and raises each notification.
            ProductConditions = new CommunicationRouteProductConditions();
            Selections = new CommunicationRouteSelections();
            CommunicationRouteSettings = new CommunicationRouteSettings();
        }
        #endregion .ctor
        
        #region Properties
        /// <summary>
        /// Rebuilt from Code on every read, with no stored copy; JsonIgnore keeps it out of
        /// Json.NET output, so only Code itself is serialized.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(Code);
        
        /// <summary>
        /// Rebuilt from FolderId on every read; the FolderId setter below raises the notification
        /// for this property because nothing else in the class does.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => OverwritableObject.CreateSecurityKey(FolderId);
        
        /// <summary>
        /// Browsable(false) from System.ComponentModel hides the property from designers and
        /// property grids that honour the attribute; the other attributes come from the framework
        /// and are applied as listed.
        /// </summary>
        [Browsable(false)]
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Folder")]
        public override int FolderId {
            // Reads straight through to the base class; this override holds no folder field of its
            // own.
            get
            {
                return base.FolderId;
            }
            set
            {
                // Compares through this property's getter, which returns base.FolderId, so
                // assigning the current folder id exits before any notification is raised.
                if (FolderId == value)
                { return; }
                // The base setter stores the value; this override adds only the SecurityKey
                // notification that follows.
                base.FolderId = value;
                // SecurityKey is derived from FolderId, so it is raised after base.FolderId holds
                // the new id; listeners that re-read SecurityKey at that point get the key for the
                // new folder, for example folder 3 to 7 yields the key built from 7.
                NotifyOfPropertyChange("SecurityKey");
            }
        }
        
        #region Blob Properties
        
        /// <summary>
        /// The blob setters use static object.Equals, which returns true for the same reference and
        /// otherwise defers to the instance's Equals; a distinct instance is stored unless that
        /// type's Equals reports it equal.
        /// </summary>
        [DatabaseField]
        [RefMapId(121)]
        public CommunicationRouteProductConditions ProductConditions
        {
            get => _productConditions;
            set {
                // The same instance assigned again returns here, so replacing the object is what
                // raises ProductConditions; changes made inside the existing instance pass through
                // this setter without raising it.
                if(Equals(_productConditions, value)) { return; }
                _productConditions = value;
                NotifyOfPropertyChange(nameof(ProductConditions));
            }
        }
        
        [DatabaseField]
        [RefMapId(71)]
        public CommunicationRouteSelections Selections
        {
            get => _selections;
            set {
                // Same early return as ProductConditions: only a different Selections object, by
                // object.Equals, is stored and announced.
                if(Equals(_selections, value)) { return; }
                _selections = value;
                NotifyOfPropertyChange(nameof(Selections));
            }
        }
        
        /// <summary>
        /// The property shares its name with its type, so nameof in the setter yields the property
        /// name, which is what listeners receive.
        /// </summary>
        [DatabaseField]
        [RefMapId(227)]
        public CommunicationRouteSettings CommunicationRouteSettings
        {
            get => _communicationRouteSettings;
            set {
                if(Equals(_communicationRouteSettings, value)) { return; }
                _communicationRouteSettings = value;
                NotifyOfPropertyChange(nameof(CommunicationRouteSettings));
            }
        }
        #endregion Blob Properties
        
        #region File Properties
        
        /// <summary>
        /// Stores the layout choice as a name; FileLayout resolves it through the import/export
        /// layout enumeration.
        /// </summary>
        [DatabaseField]
        [EnumNameField("FileLayout")]
        [AlwaysAvailableField]
        
        public string FileLayoutName {
            get => _fileLayoutName;
            set {
                // Ordinal comparison is case-sensitive, so changing "x" to "X" stores and
                // notifies, while null assigned over null returns early because String.Equals
                // treats two nulls as equal.
                if(String.Equals(_fileLayoutName, value,StringComparison.Ordinal )) { return; }
                _fileLayoutName = value;
                // The field is already updated, so a listener reacting to FileLayout here resolves
                // the new name; FileLayoutName is announced second.
                NotifyOfPropertyChange(nameof(FileLayout));
                base.NotifyOfPropertyChange(nameof(FileLayoutName));
            }
        }
        
        /// <summary>
        /// Looked up by name on each read rather than cached, so there is no copy to fall out of
        /// step with FileLayoutName; JsonIgnore keeps only the name in serialized output.
        /// </summary>
        [JsonIgnore]
        public BestmixImportExportFileLayoutType FileLayout => BestmixImportExportFileLayoutType.GetByName(FileLayoutName);

        /// <summary>
        /// Plain path string with no companion property; the setter stores whatever is given, empty
        /// string included, and only an ordinally identical string is skipped.
        /// </summary>
        [DatabaseField]
        [FieldToken("UiLabel_ExportFile")]
        [AlwaysAvailableField]
        public string ExportFilePath
        {
            get => _exportFilePath;
            set
            {
                if(String.Equals(_exportFilePath, value,StringComparison.Ordinal )) { return; }
                _exportFilePath = value;
                NotifyOfPropertyChange(nameof(ExportFilePath));
            }
        }
        
        /// <summary>
        /// Name form of the file action; FileAction resolves it, and the setter notifies FileAction
        /// before FileActionName.
        /// </summary>
        [DatabaseField]
        [EnumNameField("FileAction")]
        [AlwaysAvailableField]
        public string FileActionName {
            get => _fileActionName;
            set {
                if(String.Equals(_fileActionName, value,StringComparison.Ordinal )) { return; }
                _fileActionName = value;
                NotifyOfPropertyChange(nameof(FileAction));
                base.NotifyOfPropertyChange(nameof(FileActionName));
            }
        }
        
        /// <summary>
        /// Resolved on every read from FileActionName, so it changes as soon as that name is set.
        /// </summary>
        [JsonIgnore]
        public BestmixFileActionType FileAction => BestmixFileActionType.GetByName(FileActionName);
        #endregion File Properties
        
        #region Product Properties

        /// <summary>
        /// Fetches the list object for UnitSystemId on every access; nothing is cached here, so
        /// after UnitSystemId changes the next read fetches the entry for the new id.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_UnitSystem")]
        public ListUnitSystem UnitSystem =>
            GetListObject<ListUnitSystem>(UnitSystemId, true);
        
        /// <summary>
        /// Setting the id notifies UnitSystem first, because that property is computed from this id
        /// and bindings to it would otherwise keep the old entry.
        /// </summary>
        [DatabaseField]
        [ProtectedField]
        public int? UnitSystemId {
            get => _unitSystemId;
            set {
                if(value == _unitSystemId) {return; }
                _unitSystemId = value;
                NotifyOfPropertyChange(nameof(UnitSystem));
                base.NotifyOfPropertyChange(nameof(UnitSystemId));
            }
        }

        /// <summary>
        /// Plain flag with no dependent properties, so only its own name is announced.
        /// </summary>
        [DatabaseField]
        public bool Composition
        {
            get => _composition;
            set
            {
                if(_composition == value) { return; }
                _composition = value;
                NotifyOfPropertyChange(nameof(Composition));
            }
        }
        
        /// <summary>
        /// No range check: any int or null is stored as given, so a negative count reaches whatever
        /// reads this value unchanged.
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        public int? NumberOfDecimals {
            get => _numberOfDecimals;
            set {
                if(value == _numberOfDecimals) { return; }
                _numberOfDecimals = value;
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
            }
        }
        
        /// <summary>
        /// Kept separately from NumberOfDecimals; changing one never raises a notification for the
        /// other.
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        public int? NumberOfPriceDecimals {
            get => _numberOfPriceDecimals;
            set {
                if(value == _numberOfPriceDecimals) { return; }
                _numberOfPriceDecimals = value;
                NotifyOfPropertyChange(nameof(NumberOfPriceDecimals));
            }
        }
        
        /// <summary>
        /// A bool always holds a value, false on a new instance, whatever the RequiredField
        /// attribute adds.
        /// </summary>
        [DatabaseField]
        [RequiredField]
        public bool SplitIntoDosingPlaces
        {
            get => _splitIntoDosingPlaces;
            set
            {
                if(_splitIntoDosingPlaces == value) { return; }
                _splitIntoDosingPlaces = value;
                NotifyOfPropertyChange(nameof(SplitIntoDosingPlaces));
            }
        }
        
        /// <summary>
        /// Independent of NutrientSelectionTableId: turning this flag off leaves the selected table
        /// id in place.
        /// </summary>
        [DatabaseField]
        public bool Analysis
        {
            get => _analysis;
            set
            {
                if(_analysis == value) { return; }
                _analysis = value;
                NotifyOfPropertyChange(nameof(Analysis));
            }
        }
        
        /// <summary>
        /// Resolves NutrientSelectionTableId on every read, so it follows the id immediately after
        /// the setter below runs.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_NutrientSelectionTable")]
        public ListNutrientSelectionTable NutrientSelectionTable =>
            GetListObject<ListNutrientSelectionTable>(NutrientSelectionTableId, true);
        
        [DatabaseField]
        [ProtectedField]
        public int? NutrientSelectionTableId {
            get => _nutrientSelectionTableId;
            set {
                // Lifted comparison: 4 over 4 returns early, while 4 over null stores the value
                // and announces the table before the id.
                if(value == _nutrientSelectionTableId) {return; }
                _nutrientSelectionTableId = value;
                NotifyOfPropertyChange(nameof(NutrientSelectionTable));
                base.NotifyOfPropertyChange(nameof(NutrientSelectionTableId));
            }
        }
       
        #endregion Product Properties
        
        /// <summary>
        /// Sits outside the product region but follows the same pattern: the list object is fetched
        /// from AnimalTypeId on each read.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_AnimalType")]
        public ListAnimalType AnimalType =>
            GetListObject<ListAnimalType>(AnimalTypeId, true);
        
        /// <summary>
        /// Notifies AnimalType before AnimalTypeId, so both reflect the new id for any listener.
        /// </summary>
        [DatabaseField]
        [ProtectedField]
        public int? AnimalTypeId {
            get => _animalTypeId;
            set {
                if(value == _animalTypeId) {return; }
                _animalTypeId = value;
                NotifyOfPropertyChange(nameof(AnimalType));
                base.NotifyOfPropertyChange(nameof(AnimalTypeId));
            }
        }
        
        /// <summary>
        /// Plain flag; setting it does not touch the ingredient price list cross-reference id
        /// further down.
        /// </summary>
        [DatabaseField]
        public bool MaterialPrices
        {
            get => _materialPrices;
            set
            {
                if(_materialPrices == value) { return; }
                _materialPrices = value;
                NotifyOfPropertyChange(nameof(MaterialPrices));
            }
        }
        
        /// <summary>
        /// Stored as a raw code string with no companion property and no lookup; only an ordinal
        /// change is announced.
        /// </summary>
        [DatabaseField]
        public string EndpointCode
        {
            get => _endpointCode;
            set
            {
                if(String.Equals(_endpointCode, value,StringComparison.Ordinal )) { return; }
                _endpointCode = value;
                NotifyOfPropertyChange(nameof(EndpointCode));
            }
        }
        
        /// <summary>
        /// Kept apart from EndpointCode, so the label endpoint and the product endpoint can be set
        /// independently.
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        public string LabelEndpointCode
        {
            get => _labelEndpointCode;
            set
            {
                if(String.Equals(_labelEndpointCode, value,StringComparison.Ordinal )) { return; }
                _labelEndpointCode = value;
                NotifyOfPropertyChange(nameof(LabelEndpointCode));
            }
        }
        
        /// <summary>
        /// Delimiter, DecimalSign and ThousandSeparator each follow the same name-plus-companion
        /// pattern: the name is stored and the companion is notified first.
        /// </summary>
        [DatabaseField]
        [EnumNameField("Delimiter")]
        [AlwaysAvailableField]
        public string DelimiterName {
            get => _delimiterName;
            set {
                // Ordinal comparison, so names differing only in case count as different and are
                // stored.
                if(String.Equals(_delimiterName, value,StringComparison.Ordinal )) { return; }
                _delimiterName = value;
                NotifyOfPropertyChange(nameof(Delimiter));
                base.NotifyOfPropertyChange(nameof(DelimiterName));
            }
        }
        
        [JsonIgnore]
        public BestmixFileActionType Delimiter => BestmixFileActionType.GetByName(DelimiterName);

        [DatabaseField]
        [EnumNameField("DecimalSign")]
        [AlwaysAvailableField]
        public string DecimalSignName {
            get => _decimalSignName;
            set {
                // Same early return as DelimiterName; the DecimalSign companion is announced
                // before the name.
                if(String.Equals(_decimalSignName, value,StringComparison.Ordinal )) { return; }
                _decimalSignName = value;
                NotifyOfPropertyChange(nameof(DecimalSign));
                base.NotifyOfPropertyChange(nameof(DecimalSignName));
            }
        }
        
        [JsonIgnore]
        public BestmixFileActionType DecimalSign => BestmixFileActionType.GetByName(DecimalSignName);
        
        [DatabaseField]
        [EnumNameField("ThousandSeparator")]
        [AlwaysAvailableField]
        public string ThousandSeparatorName {
            get => _thousandSeparatorName;
            set {
                // Same early return; ThousandSeparator is announced before ThousandSeparatorName,
                // and neither touches the other two formatting names.
                if(String.Equals(_thousandSeparatorName, value,StringComparison.Ordinal )) { return; }
                _thousandSeparatorName = value;
                NotifyOfPropertyChange(nameof(ThousandSeparator));
                base.NotifyOfPropertyChange(nameof(ThousandSeparatorName));
            }
        }
        
        [JsonIgnore]
        public BestmixFileActionType ThousandSeparator => BestmixFileActionType.GetByName(ThousandSeparatorName); 
        
        /// <summary>
        /// Independent of AllergenSelectionTableId; clearing the flag keeps the chosen table.
        /// </summary>
        [DatabaseField]
        public bool Allergen
        {
            get => _allergen;
            set
            {
                if(_allergen == value) { return; }
                _allergen = value;
                NotifyOfPropertyChange(nameof(Allergen));
            }
        }
        
        /// <summary>
        /// Fetched from AllergenSelectionTableId on each read, like the other list-object
        /// companions.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_AllergenSelectionTable")]
        public ListAllergenSelectionTable AllergenSelectionTable =>
            GetListObject<ListAllergenSelectionTable>(AllergenSelectionTableId, true);
        
        [DatabaseField]
        [ProtectedField]
        public int? AllergenSelectionTableId {
            get => _allergenSelectionTableId;
            set {
                if(value == _allergenSelectionTableId) {return; }
                _allergenSelectionTableId = value;
                NotifyOfPropertyChange(nameof(AllergenSelectionTable));
                base.NotifyOfPropertyChange(nameof(AllergenSelectionTableId));
            }
        }
        
        /// <summary>
        /// A bool cannot be null, so it is always defined; false is its state on a new instance.
        /// </summary>
        [DatabaseField]
        [RequiredField]
        public bool RoundConsolidatedComposition
        {
            get => _roundConsolidatedComposition;
            set
            {
                if(_roundConsolidatedComposition == value) { return; }
                _roundConsolidatedComposition = value;
                NotifyOfPropertyChange(nameof(RoundConsolidatedComposition));
            }
        }
        
        /// <summary>
        /// Plain flag with a single notification for its own name.
        /// </summary>
        [DatabaseField]
        public bool SendSubProducts
        {
            get => _sendSubProducts;
            set
            {
                if(_sendSubProducts == value) { return; }
                _sendSubProducts = value;
                NotifyOfPropertyChange(nameof(SendSubProducts));
            }
        }
        
        /// <summary>
        /// Plain flag; it is not tied to RoundConsolidatedComposition, so each must be set on its
        /// own.
        /// </summary>
        [DatabaseField]
        public bool ConsolidateOnArticle
        {
            get => _consolidateOnArticle;
            set
            {
                if(_consolidateOnArticle == value) { return; }
                _consolidateOnArticle = value;
                NotifyOfPropertyChange(nameof(ConsolidateOnArticle));
            }
        }
        
        /// <summary>
        /// Resolves DataLanguageId on every read; no FieldToken is applied here, unlike UnitSystem
        /// and AnimalType.
        /// </summary>
        [JsonIgnore]
        public ListDataLanguage DataLanguage => GetListObject<ListDataLanguage>(DataLanguageId, true);
        
        /// <summary>
        /// Notifies DataLanguage before DataLanguageId, so both agree for listeners.
        /// </summary>
        [DatabaseField]
        [ProtectedField]
        [AlwaysAvailableField]
        public int? DataLanguageId {
            get => _dataLanguageId;
            set {
                if(value == _dataLanguageId) {return; }
                _dataLanguageId = value;
                NotifyOfPropertyChange(nameof(DataLanguage));
                base.NotifyOfPropertyChange(nameof(DataLanguageId));
            }
        }
        
        /// <summary>
        /// Plain flag stored beside the cross-reference ids that follow; setting it neither checks
        /// nor changes those ids.
        /// </summary>
        [DatabaseField]
        public bool OnlyExportWithReferences
        {
            get => _onlyExportWithReferences;
            set
            {
                if(_onlyExportWithReferences == value) { return; }
                _onlyExportWithReferences = value;
                NotifyOfPropertyChange(nameof(OnlyExportWithReferences));
            }
        }
        
        /// <summary>
        /// Each cross-reference table id below has a companion of the same list type, so the
        /// companions differ only in which id they pass to the lookup.
        /// </summary>
        [JsonIgnore]
        public ListCrossReferenceTable ProductMasterCrossReferenceTable =>
            GetListObject<ListCrossReferenceTable>(ProductMasterCrossReferenceTableId, true);
        
        [DatabaseField]
        public int? ProductMasterCrossReferenceTableId {
            get => _productMasterCrossReferenceTableId;
            set {
                if(value == _productMasterCrossReferenceTableId) {return; }
                _productMasterCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(ProductMasterCrossReferenceTable));
                base.NotifyOfPropertyChange(nameof(ProductMasterCrossReferenceTableId));
            }
        }
        
        /// <summary>
        /// Expression ids pair with cross-reference table ids for product master, nutrient,
        /// parameter, site, ingredient and animal type; customer, unit, language, price list,
        /// dosing place and allergen have a table id only.
        /// </summary>
        [JsonIgnore]
        public ListExpression ProductMasterExpression =>
            GetListObject<ListExpression>(ProductMasterExpressionId, true);
        
        [DatabaseField]
        public int? ProductMasterExpressionId {
            get => _productMasterExpressionId;
            set {
                // Changing the expression id leaves ProductMasterCrossReferenceTableId untouched;
                // each half of the pair must be set separately.
                if(value == _productMasterExpressionId) {return; }
                _productMasterExpressionId = value;
                NotifyOfPropertyChange(nameof(ProductMasterExpression));
                base.NotifyOfPropertyChange(nameof(ProductMasterExpressionId));
            }
        }
        
        /// <summary>
        /// Customer cross-reference table with no matching expression id.
        /// </summary>
        [JsonIgnore]
        public ListCrossReferenceTable CustomerCrossReferenceTable =>
            GetListObject<ListCrossReferenceTable>(CustomerCrossReferenceTableId, true);
        
        [DatabaseField]
        [ProtectedField]
        public int? CustomerCrossReferenceTableId {
            get => _customerCrossReferenceTableId;
            set {
                if(value == _customerCrossReferenceTableId) {return; }
                _customerCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(CustomerCrossReferenceTable));
                base.NotifyOfPropertyChange(nameof(CustomerCrossReferenceTableId));
            }
        }
        
        [JsonIgnore]
        public ListCrossReferenceTable NutrientCrossReferenceTable =>
            GetListObject<ListCrossReferenceTable>(NutrientCrossReferenceTableId, true);
        
        /// <summary>
        /// Same lifted comparison as the other ids: null over null returns early, anything else
        /// stores and notifies the companion first.
        /// </summary>
        [DatabaseField]
        public int? NutrientCrossReferenceTableId {
            get => _nutrientCrossReferenceTableId;
            set {
                if(value == _nutrientCrossReferenceTableId) {return; }
                _nutrientCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(NutrientCrossReferenceTable));
                base.NotifyOfPropertyChange(nameof(NutrientCrossReferenceTableId));
            }
        }
        
        /// <summary>
        /// Fetched from NutrientExpressionId on each read, so it never holds a resolved entry from
        /// a previous id.
        /// </summary>
        [JsonIgnore]
        public ListExpression NutrientExpression =>
            GetListObject<ListExpression>(NutrientExpressionId, true);
        
        [DatabaseField]
        public int? NutrientExpressionId {
            get => _nutrientExpressionId;
            set {
                if(value == _nutrientExpressionId) {return; }
                _nutrientExpressionId = value;
                NotifyOfPropertyChange(nameof(NutrientExpression));
                base.NotifyOfPropertyChange(nameof(NutrientExpressionId));
            }
        }
        
        [JsonIgnore]
        public ListCrossReferenceTable ParameterCrossReferenceTable =>
            GetListObject<ListCrossReferenceTable>(ParameterCrossReferenceTableId, true);
        
        /// <summary>
        /// Paired with ParameterExpressionId below; setting one raises nothing for the other.
        /// </summary>
        [DatabaseField]
        public int? ParameterCrossReferenceTableId {
            get => _parameterCrossReferenceTableId;
            set {
                if(value == _parameterCrossReferenceTableId) {return; }
                _parameterCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(ParameterCrossReferenceTable));
                base.NotifyOfPropertyChange(nameof(ParameterCrossReferenceTableId));
            }
        }
        
        [JsonIgnore]
        public ListExpression ParameterExpression =>
            GetListObject<ListExpression>(ParameterExpressionId, true);
        
        [DatabaseField]
        public int? ParameterExpressionId {
            get => _parameterExpressionId;
            set {
                if(value == _parameterExpressionId) {return; }
                _parameterExpressionId = value;
                NotifyOfPropertyChange(nameof(ParameterExpression));
                base.NotifyOfPropertyChange(nameof(ParameterExpressionId));
            }
        }
        
        /// <summary>
        /// Unit cross-reference table with no matching expression id.
        /// </summary>
        [JsonIgnore]
        public ListCrossReferenceTable UnitCrossReferenceTable =>
            GetListObject<ListCrossReferenceTable>(UnitCrossReferenceTableId, true);
        
        [DatabaseField]
        [ProtectedField]
        public int? UnitCrossReferenceTableId {
            get => _unitCrossReferenceTableId;
            set {
                if(value == _unitCrossReferenceTableId) {return; }
                _unitCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(UnitCrossReferenceTable));
                base.NotifyOfPropertyChange(nameof(UnitCrossReferenceTableId));
            }
        }
        
        /// <summary>
        /// Paired with SiteExpressionId and with SiteCrossReferenceTypeName further down; each is
        /// stored and announced on its own.
        /// </summary>
        [JsonIgnore]
        public ListCrossReferenceTable SiteCrossReferenceTable =>
            GetListObject<ListCrossReferenceTable>(SiteCrossReferenceTableId, true);
        
        [DatabaseField]
        public int? SiteCrossReferenceTableId {
            get => _siteCrossReferenceTableId;
            set {
                if(value == _siteCrossReferenceTableId) {return; }
                _siteCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(SiteCrossReferenceTable));
                base.NotifyOfPropertyChange(nameof(SiteCrossReferenceTableId));
            }
        }
        
        [JsonIgnore]
        public ListExpression SiteExpression =>
            GetListObject<ListExpression>(SiteExpressionId, true);
        
        [DatabaseField]
        public int? SiteExpressionId {
            get => _siteExpressionId;
            set {
                if(value == _siteExpressionId) {return; }
                _siteExpressionId = value;
                NotifyOfPropertyChange(nameof(SiteExpression));
                base.NotifyOfPropertyChange(nameof(SiteExpressionId));
            }
        }
        
        /// <summary>
        /// Language cross-reference table with no expression id, kept apart from DataLanguageId.
        /// </summary>
        [JsonIgnore]
        public ListCrossReferenceTable LanguageCrossReferenceTable =>
            GetListObject<ListCrossReferenceTable>(LanguageCrossReferenceTableId, true);
        
        [DatabaseField]
        [ProtectedField]
        [AlwaysAvailableField]
        public int? LanguageCrossReferenceTableId {
            get => _languageCrossReferenceTableId;
            set {
                if(value == _languageCrossReferenceTableId) {return; }
                _languageCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(LanguageCrossReferenceTable));
                base.NotifyOfPropertyChange(nameof(LanguageCrossReferenceTableId));
            }
        }

        /// <summary>
        /// Resolves the price list cross-reference table; it has no matching expression id.
        /// </summary>
        [JsonIgnore]
        public ListCrossReferenceTable IngredientPricelistCrossReferenceTable =>
            GetListObject<ListCrossReferenceTable>(IngredientPricelistCrossReferenceTableId, true);
        
        [DatabaseField]
        [ProtectedField]
        public int? IngredientPricelistCrossReferenceTableId {
            get => _ingredientPricelistCrossReferenceTableId;
            set {
                if(value == _ingredientPricelistCrossReferenceTableId) {return; }
                _ingredientPricelistCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(IngredientPricelistCrossReferenceTable));
                base.NotifyOfPropertyChange(nameof(IngredientPricelistCrossReferenceTableId));
            }
        }
        
        /// <summary>
        /// Paired with IngredientExpressionId below and with IngredientCrossReferenceTypeName
        /// further down.
        /// </summary>
        [JsonIgnore]
        public ListCrossReferenceTable IngredientCrossReferenceTable =>
            GetListObject<ListCrossReferenceTable>(IngredientCrossReferenceTableId, true);
        
        [DatabaseField]
        public int? IngredientCrossReferenceTableId {
            get => _ingredientCrossReferenceTableId;
            set {
                if(value == _ingredientCrossReferenceTableId) {return; }
                _ingredientCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(IngredientCrossReferenceTable));
                base.NotifyOfPropertyChange(nameof(IngredientCrossReferenceTableId));
            }
        }
        
        [JsonIgnore]
        public ListExpression IngredientExpression =>
            GetListObject<ListExpression>(IngredientExpressionId, true);
        
        [DatabaseField]
        public int? IngredientExpressionId {
            get => _ingredientExpressionId;
            set {
                if(value == _ingredientExpressionId) {return; }
                _ingredientExpressionId = value;
                NotifyOfPropertyChange(nameof(IngredientExpression));
                base.NotifyOfPropertyChange(nameof(IngredientExpressionId));
            }
        }
        
        /// <summary>
        /// Dosing place cross-reference table; the SplitIntoDosingPlaces flag does not read or set
        /// it.
        /// </summary>
        [JsonIgnore]
        public ListCrossReferenceTable DosingPlaceCrossReferenceTable =>
            GetListObject<ListCrossReferenceTable>(DosingPlaceCrossReferenceTableId, true);
        
        [DatabaseField]
        [ProtectedField]
        public int? DosingPlaceCrossReferenceTableId {
            get => _dosingPlaceCrossReferenceTableId;
            set {
                if(value == _dosingPlaceCrossReferenceTableId) {return; }
                _dosingPlaceCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(DosingPlaceCrossReferenceTable));
                base.NotifyOfPropertyChange(nameof(DosingPlaceCrossReferenceTableId));
            }
        }
        
        /// <summary>
        /// Paired with AnimalTypeExpressionId, and separate from AnimalTypeId, which selects the
        /// animal type itself.
        /// </summary>
        [JsonIgnore]
        public ListCrossReferenceTable AnimalTypeCrossReferenceTable =>
            GetListObject<ListCrossReferenceTable>(AnimalTypeCrossReferenceTableId, true);
        
        [DatabaseField]
        public int? AnimalTypeCrossReferenceTableId {
            get => _animalTypeCrossReferenceTableId;
            set {
                if(value == _animalTypeCrossReferenceTableId) {return; }
                _animalTypeCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(AnimalTypeCrossReferenceTable));
                base.NotifyOfPropertyChange(nameof(AnimalTypeCrossReferenceTableId));
            }
        }
        
        [JsonIgnore]
        public ListExpression AnimalTypeExpression =>
            GetListObject<ListExpression>(AnimalTypeExpressionId, true);
        
        [DatabaseField]
        public int? AnimalTypeExpressionId {
            get => _animalTypeExpressionId;
            set {
                if(value == _animalTypeExpressionId) {return; }
                _animalTypeExpressionId = value;
                NotifyOfPropertyChange(nameof(AnimalTypeExpression));
                base.NotifyOfPropertyChange(nameof(AnimalTypeExpressionId));
            }
        }
        
        /// <summary>
        /// Allergen cross-reference table, separate from AllergenSelectionTableId and the Allergen
        /// flag.
        /// </summary>
        [JsonIgnore]
        public ListCrossReferenceTable AllergenCrossReferenceTable =>
            GetListObject<ListCrossReferenceTable>(AllergenCrossReferenceTableId, true);
        
        [DatabaseField]
        [ProtectedField]
        public int? AllergenCrossReferenceTableId {
            get => _allergenCrossReferenceTableId;
            set {
                if(value == _allergenCrossReferenceTableId) {return; }
                _allergenCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(AllergenCrossReferenceTable));
                base.NotifyOfPropertyChange(nameof(AllergenCrossReferenceTableId));
            }
        }
        #region DomainSubType Properties
        
        /// <summary>
        /// The sub-type name that HasProductFields and HasLabelFields read; it carries the same
        /// Field_Type token as the DomainSubType property below.
        /// </summary>
        [ProtectedField]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [ReadOnlyForExistingEntity]
        [EnumNameField("DomainSubType")]
        [FieldToken("Field_Type")]
        public string DomainSubTypeName {
            get => _communicationRouteType;
            set {
                // Ordinal check, so only an exact match skips; "Labels" replaced by "labels" would
                // be stored and would turn HasLabelFields false.
                if(String.Equals(_communicationRouteType, value,StringComparison.Ordinal )) { return; }
                _communicationRouteType = value;
                // The three derived members are raised because each is computed from this name;
                // without them a view would keep showing or hiding product and label fields for
                // the old type.
                NotifyOfPropertyChange(nameof(DomainSubType));
                // Example: Products to Labels turns HasProductFields from true to false and
                // HasLabelFields from false to true, so both flags are announced.
                NotifyOfPropertyChange(nameof(HasProductFields));
                NotifyOfPropertyChange(nameof(HasLabelFields));
                base.NotifyOfPropertyChange(nameof(DomainSubTypeName));
            }
        }
        
        /// <summary>
        /// Resolved from DomainSubTypeName on every read through the general sub-type lookup;
        /// JsonIgnore keeps only the name in JSON.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Type")]
        [OverviewField(10)]
        [LookupEditField(10)]
        
        public NorrorelDomainSubType DomainSubType =>
            NorrorelDomainSubType.GetByName(DomainSubTypeName);
        #endregion DomainSubType Properties
        
        #region Label Properties
        
        /// <summary>
        /// Label layout name; LabelLayout resolves it through the file layout enumeration and is
        /// announced first.
        /// </summary>
        [DatabaseField]
        [EnumNameField("LabelLayout")]
        [AlwaysAvailableField]
        public string LabelLayoutName {
            get => _labelLayoutName;
            set {
                if(String.Equals(_labelLayoutName, value,StringComparison.Ordinal )) { return; }
                _labelLayoutName = value;
                NotifyOfPropertyChange(nameof(LabelLayout));
                base.NotifyOfPropertyChange(nameof(LabelLayoutName));
            }
        }
        
        /// <summary>
        /// Looked up on every read, so it follows LabelLayoutName without any cached copy.
        /// </summary>
        [JsonIgnore]
        public BestmixFileLayoutType LabelLayout => BestmixFileLayoutType.GetByName(LabelLayoutName);
        
        [DatabaseField]
        [EnumNameField("LabelAction")]
        [AlwaysAvailableField]
        public string LabelActionName {
            // Same name-plus-companion pattern: LabelAction is announced before LabelActionName.
            get => _labelActionName;
            set {
                if(String.Equals(_labelActionName, value,StringComparison.Ordinal )) { return; }
                _labelActionName = value;
                NotifyOfPropertyChange(nameof(LabelAction));
                base.NotifyOfPropertyChange(nameof(LabelActionName));
            }
        }
        
        [JsonIgnore]
        public BestmixFileActionType LabelAction => BestmixFileActionType.GetByName(LabelActionName);

        /// <summary>
        /// Label export path, stored independently of ExportFilePath; a route can carry both.
        /// </summary>
        [DatabaseField]
        [FieldToken("UiLabel_ExportLabelFile")]
        [AlwaysAvailableField]
        public string ExportLabelFilePath
        {
            get => _exportLabelFilePath;
            set
            {
                if(String.Equals(_exportLabelFilePath, value,StringComparison.Ordinal )) { return; }
                _exportLabelFilePath = value;
                NotifyOfPropertyChange(nameof(ExportLabelFilePath));
            }
        }
        #endregion Label Properties

        #region Cross Reference Table Property Types
        
        /// <summary>
        /// The cross-reference type names below each resolve through the cross-reference type
        /// enumeration; each setter announces the resolved type before its name.
        /// </summary>
        [DatabaseField]
        public string ProductCrossReferenceTypeName {
            get => _productCrossReferenceTypeName;
            set {
                if(String.Equals(_productCrossReferenceTypeName, value,StringComparison.Ordinal )) { return; }
                _productCrossReferenceTypeName = value;
                NotifyOfPropertyChange(nameof(ProductCrossReferenceType));
                base.NotifyOfPropertyChange(nameof(ProductCrossReferenceTypeName));
            }
        }

        /// <summary>
        /// Looked up by name on each read; a null name is passed to GetByName as it stands.
        /// </summary>
        [JsonIgnore]
        public BestmixCrossReferenceType ProductCrossReferenceType =>
            BestmixCrossReferenceType.GetByName(ProductCrossReferenceTypeName);
        
        [DatabaseField]
        public string IngredientCrossReferenceTypeName {
            get => _ingredientCrossReferenceTypeName;
            set {
                if(String.Equals(_ingredientCrossReferenceTypeName, value,StringComparison.Ordinal )) { return; }
                _ingredientCrossReferenceTypeName = value;
                NotifyOfPropertyChange(nameof(IngredientCrossReferenceType));
                base.NotifyOfPropertyChange(nameof(IngredientCrossReferenceTypeName));
            }
        }
        
        [JsonIgnore]
        public BestmixCrossReferenceType IngredientCrossReferenceType =>
            BestmixCrossReferenceType.GetByName(IngredientCrossReferenceTypeName);
        
        /// <summary>
        /// Stored separately from SiteCrossReferenceTableId; setting the type name raises nothing
        /// for the table.
        /// </summary>
        [DatabaseField]
        public string SiteCrossReferenceTypeName {
            get => _siteCrossReferenceTypeName;
            set {
                if(String.Equals(_siteCrossReferenceTypeName, value,StringComparison.Ordinal )) { return; }
                _siteCrossReferenceTypeName = value;
                NotifyOfPropertyChange(nameof(SiteCrossReferenceType));
                base.NotifyOfPropertyChange(nameof(SiteCrossReferenceTypeName));
            }
        }
        
        [JsonIgnore]
        public BestmixCrossReferenceType SiteCrossReferenceType =>
            BestmixCrossReferenceType.GetByName(SiteCrossReferenceTypeName);
        
        /// <summary>
        /// Type name for the animal type cross-reference, announced along with
        /// AnimalTypeCrossReferenceType.
        /// </summary>
        [DatabaseField]
        public string AnimalTypeCrossReferenceTypeName {
            get => _animalTypeCrossReferenceTypeName;
            set {
                if(String.Equals(_animalTypeCrossReferenceTypeName, value,StringComparison.Ordinal )) { return; }
                _animalTypeCrossReferenceTypeName = value;
                NotifyOfPropertyChange(nameof(AnimalTypeCrossReferenceType));
                base.NotifyOfPropertyChange(nameof(AnimalTypeCrossReferenceTypeName));
            }
        }
        
        [JsonIgnore]
        public BestmixCrossReferenceType AnimalTypeCrossReferenceType =>
            BestmixCrossReferenceType.GetByName(AnimalTypeCrossReferenceTypeName);
        
        /// <summary>
        /// Type name for the nutrient cross-reference; its table and expression ids are set through
        /// their own properties above.
        /// </summary>
        [DatabaseField]
        public string NutrientCrossReferenceTypeName {
            get => _nutrientCrossReferenceTypeName;
            set {
                if(String.Equals(_nutrientCrossReferenceTypeName, value,StringComparison.Ordinal )) { return; }
                _nutrientCrossReferenceTypeName = value;
                NotifyOfPropertyChange(nameof(NutrientCrossReferenceType));
                base.NotifyOfPropertyChange(nameof(NutrientCrossReferenceTypeName));
            }
        }
        
        [JsonIgnore]
        public BestmixCrossReferenceType NutrientCrossReferenceType =>
            BestmixCrossReferenceType.GetByName(NutrientCrossReferenceTypeName);
        
        /// <summary>
        /// Type name for the parameter cross-reference, stored and announced like the other five
        /// type names.
        /// </summary>
        [DatabaseField]
        public string ParameterCrossReferenceTypeName {
            get => _parameterCrossReferenceTypeName;
            set {
                if(String.Equals(_parameterCrossReferenceTypeName, value,StringComparison.Ordinal )) { return; }
                _parameterCrossReferenceTypeName = value;
                NotifyOfPropertyChange(nameof(ParameterCrossReferenceType));
                base.NotifyOfPropertyChange(nameof(ParameterCrossReferenceTypeName));
            }
        }
        
        [JsonIgnore]
        public BestmixCrossReferenceType ParameterCrossReferenceType =>
            BestmixCrossReferenceType.GetByName(ParameterCrossReferenceTypeName);
        #endregion Cross Reference Table Property Types
        #endregion Properties
        
        #region Derived Properties

        /// <summary>
        /// True when the sub-type name equals the Products or ProductsAndLabels entry name; string
        /// == is ordinal, so a null or differently cased name gives false, and DomainSubTypeName's
        /// setter raises this flag on every change.
        /// </summary>
        [JsonIgnore]
        public bool HasProductFields => this?.DomainSubTypeName == BestmixCommunicationRouteType.Products.Name||
                                        this?.DomainSubTypeName == BestmixCommunicationRouteType.ProductsAndLabels.Name;

        /// <summary>
        /// True for Labels or ProductsAndLabels, so a ProductsAndLabels route has both flags true,
        /// a Products route has only HasProductFields, and a null name leaves both false.
        /// </summary>
        [JsonIgnore]
        public bool HasLabelFields => this?.DomainSubTypeName == BestmixCommunicationRouteType.Labels.Name||
                                      this?.DomainSubTypeName == BestmixCommunicationRouteType.ProductsAndLabels.Name;
        
        #endregion Derived Properties
    }
}
