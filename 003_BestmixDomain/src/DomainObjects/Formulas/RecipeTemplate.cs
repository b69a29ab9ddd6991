/*
 * A recipe template domain object that keeps its settings in private fields behind properties.
 * Every setter returns early when the new value equals the stored one, using ordinal matching for
 * strings, Nullable.Equals for doubles, == for other value types and static Equals for
 * collections. Otherwise it stores the value and passes to NotifyOfPropertyChange both its own
 * name and the name of any property computed from it. Name properties are resolved to typed values
 * on each read, and Id properties are turned into list objects through GetListObject on each read.
 * Only the allowed-status list is cached, on the first call to GetAllowedStatuses.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using System;
using Norrorel.Framework.Security;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    public sealed class RecipeTemplate : FormulaTemplate,
        IHasDomainSubType<BestmixRecipeSubType>,
        IHasSetCompositionState,
        IHasEvaporation,
        IHasAllergenSelectionTableSelection,
        IHasStatuses,
        IHasClaimSelectionTableSelection
    {
        /// <summary>
        /// This single id feeds both UndefinedParameterValueRecipe and
        /// UndefinedParameterValueFormula, which have no storage of their own.
        /// </summary>
        private int? _undefinedParameterValueFormulaId;
        /// <summary>
        /// The four name fields keep only the raw string, and the matching typed properties look it
        /// up on every read, so nothing derived can go stale.
        /// </summary>
        private string _compositionStateName;
        private string _compositionStateIncName;
        private string _whenUsedInMultiblendName;
        private string _evaporationMethodName;
        /// <summary>
        /// Only Evaporation and EvaporationTill carry DatabaseField; the two Visual fields have no
        /// attributes on their properties.
        /// </summary>
        private double? _evaporation;
        private double? _visualEvaporation;
        private double? _evaporationTill;
        private double? _visualEvaporationTill;
        private bool _blockedRecipe;
        private bool _swingUseConstraints;
        private int? _swingPeriod;
        private bool _useProduct;
        private bool _liquidRecipe;
        private bool _premix;
        private AllergenSelectionTableSelectionValueCollection _allowedAllergenSelectionTables;
        private bool _mandatoryAllergenSelectionTable;
        private ClaimSelectionTableSelectionValueCollection _allowedClaimSelectionTables;
        private bool _mandatoryClaimSelectionTable;
        private StatusSelectionValueCollection _statuses;
        /// <summary>
        /// This cache is filled on the first GetAllowedStatuses call and is never reset anywhere in
        /// this class, so later calls get that first list.
        /// </summary>
        private List<ListStatus> _allowedStatuses;
        private string _pricelistSourceName;
        private int? _pushPullFrameworkId;
        private int? _referenceRecipeId;
        private bool _useProductFromReferenceRecipe;
        private int? _statusId;
        private bool _allowManualAnalysis;
        private int? _materialPriceListId;
        /// <summary>
        /// This starts as false rather than null, so a new template reads false until something
        /// assigns another value, null included.
        /// </summary>
        private bool? _ignoreIngredientRehydrationFactor = false;
        /// <summary>
        /// This starts as true, so a new template allows the update until it is set otherwise.
        /// </summary>
        private bool? _allowUpdateAsSubRecipeDuringCopy = true;

        /// <summary>
        /// Base initialisation runs first, then the three collections are assigned. Each field is
        /// still null, so Equals fails, the setter stores the new collection and notifies, and all
        /// three properties are non-null after construction.
        /// </summary>
        public RecipeTemplate()
        {
            InitializeFormulaTemplate();

            AllergenSelectionTables = new AllergenSelectionTableSelectionValueCollection();
            ClaimSelectionTables = new ClaimSelectionTableSelectionValueCollection();
            Statuses = new StatusSelectionValueCollection();
        }
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        [Browsable(false)]
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Folder")]
        public override int FolderId
        {
            get => base.FolderId;
            set
            {
                if (FolderId == value)
                    return;

                base.FolderId = value;
                // Without this call, anything that shows SecurityKey would keep the key of the old
                // folder after a move.
                NotifyOfPropertyChange("SecurityKey");
            }
        }

        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Parameter")]
        public override int? UndefinedParameterValueFormulaId
        {
            get => _undefinedParameterValueFormulaId;
            set
            {
                if (_undefinedParameterValueFormulaId == value)
                    return;

                _undefinedParameterValueFormulaId = value;
                NotifyOfPropertyChange("UndefinedParameterValueRecipe");
                NotifyOfPropertyChange("UndefinedParameterValueFormula");
                NotifyOfPropertyChange("UndefinedParameterValueFormulaId");
            }
        }

        [JsonIgnore]
        public ListRecipe UndefinedParameterValueRecipe =>
            GetListObject<ListRecipe>(UndefinedParameterValueFormulaId, true);

        [JsonIgnore]
        public override IListFormula UndefinedParameterValueFormula => UndefinedParameterValueRecipe;

        /// <summary>
        /// This and RelatedDomainType both return BestmixDomainType.Recipe.
        /// </summary>
        [JsonIgnore]
        public override NorrorelDomainType ForDomainType => BestmixDomainType.Recipe;

        [DatabaseField]
        [FieldToken("Field_CompositionState")]
        [RequiredField]
        [EnumNameField("CompositionState")]
        public string CompositionStateName
        {
            get => _compositionStateName;
            set
            {
                if (string.Equals(_compositionStateName, value, StringComparison.Ordinal))
                    return;

                _compositionStateName = value;
                NotifyOfPropertyChange("CompositionState");
                NotifyOfPropertyChange("CompositionStateName");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_CompositionState")]
        public BestmixFormulaCompositionState CompositionState
        {
            // GetByName runs on each read with the current name, so a new name shows here at once.
            get => BestmixFormulaCompositionState.GetByName(CompositionStateName);
        }

        [DatabaseField]
        [FieldToken("Field_CompositionStateInc")]
        [RequiredField]
        [EnumNameField("CompositionStateInc")]
        public string CompositionStateIncName
        {
            get => _compositionStateIncName;
            set
            {
                if (string.Equals(_compositionStateIncName, value, StringComparison.Ordinal))
                    return;

                _compositionStateIncName = value;
                NotifyOfPropertyChange("CompositionStateInc");
                NotifyOfPropertyChange("CompositionStateIncName");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_CompositionStateInc")]
        public BestmixFormulaCompositionState CompositionStateInc
        {
            get => BestmixFormulaCompositionState.GetByName(CompositionStateIncName);
        }

        [DatabaseField]
        [FieldToken("Field_TypeWhenUsedInMultiblend")]
        [EnumNameField("WhenUsedInMultiblend")]
        public string WhenUsedInMultiblendName
        {
            get => _whenUsedInMultiblendName;
            set
            {
                if (string.Equals(_whenUsedInMultiblendName, value, StringComparison.Ordinal))
                    return;

                _whenUsedInMultiblendName = value;
                // WhenUsedInMultiblend is read from this name, so it is notified together with it.
                NotifyOfPropertyChange("WhenUsedInMultiblend");
                NotifyOfPropertyChange("WhenUsedInMultiblendName");
            }
        }

        [JsonIgnore]
        public BestmixMultiblendOptimizationType WhenUsedInMultiblend
        {
            // The lookup uses WhenUsedInMultiblendName.
            get => BestmixMultiblendOptimizationType.GetByName(WhenUsedInMultiblendName);
        }

        [DatabaseField]
        [FieldToken("Field_EvaporationMethod")]
        [RequiredField]
        [EnumNameField("EvaporationMethod")]
        public string EvaporationMethodName
        {
            get => _evaporationMethodName;
            set
            {
                if (string.Equals(_evaporationMethodName, value, StringComparison.Ordinal))
                    return;

                _evaporationMethodName = value;
                NotifyOfPropertyChange("EvaporationMethod");
                NotifyOfPropertyChange("EvaporationMethodName");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_EvaporationMethod")]
        public BestmixFormulaEvaporationMethod EvaporationMethod
        {
            get => BestmixFormulaEvaporationMethod.GetByName(EvaporationMethodName);
        }

        [DatabaseField]
        [FieldToken("Field_Evaporation")]
        public double? Evaporation
        {
            get => _evaporation;
            set
            {
                // With Nullable.Equals, two nulls match, but null against 0.0 does not, so
                // clearing a stored 0 to null still notifies.
                if (Nullable.Equals(_evaporation, value))
                    return;

                _evaporation = value;
                NotifyOfPropertyChange("Evaporation");
            }
        }

        /// <summary>
        /// This property mirrors Evaporation but carries none of its attributes. Its setter touches
        /// only its own field and never Evaporation.
        /// </summary>
        public double? VisualEvaporation
        {
            get => _visualEvaporation;
            set
            {
                if (Nullable.Equals(_visualEvaporation, value))
                    return;

                _visualEvaporation = value;
                NotifyOfPropertyChange("VisualEvaporation");
            }
        }

        [DatabaseField]
        [FieldToken("Field_EvaporationTill")]
        public double? EvaporationTill
        {
            get => _evaporationTill;
            set
            {
                if (Nullable.Equals(_evaporationTill, value))
                    return;

                _evaporationTill = value;
                NotifyOfPropertyChange("EvaporationTill");
            }
        }

        /// <summary>
        /// This is the counterpart of EvaporationTill and likewise changes only its own field.
        /// </summary>
        public double? VisualEvaporationTill
        {
            get => _visualEvaporationTill;
            set
            {
                if (Nullable.Equals(_visualEvaporationTill, value))
                    return;

                _visualEvaporationTill = value;
                NotifyOfPropertyChange("VisualEvaporationTill");
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_BlockedRecipe")]
        public bool BlockedRecipe
        {
            get => _blockedRecipe;
            set
            {
                if (_blockedRecipe == value)
                    return;

                _blockedRecipe = value;
                NotifyOfPropertyChange("BlockedRecipe");
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_UseSwingConstraints")]
        public bool SwingUseConstraints
        {
            get => _swingUseConstraints;
            set
            {
                if (_swingUseConstraints == value)
                    return;

                _swingUseConstraints = value;
                NotifyOfPropertyChange("SwingUseConstraints");
            }
        }

        [DatabaseField]
        [FieldToken("Field_SwingPeriod")]
        public int? SwingPeriod
        {
            get => _swingPeriod;
            set
            {
                if (_swingPeriod == value)
                    return;

                _swingPeriod = value;
                NotifyOfPropertyChange("SwingPeriod");
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_UseProductRecipe")]
        public override bool UseProduct
        {
            get => _useProduct;
            set
            {
                if (_useProduct == value)
                    return;

                _useProduct = value;
                NotifyOfPropertyChange("UseProduct");
            }
        }

        [DatabaseField]
        [FieldToken("Field_LiquidRecipe")]
        public override bool LiquidRecipe
        {
            get => _liquidRecipe;
            set
            {
                if (_liquidRecipe == value)
                    return;

                _liquidRecipe = value;
                NotifyOfPropertyChange("LiquidRecipe");
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [RequiredField]
        [FieldToken("Field_Premix")]
        public override bool Premix
        {
            get => _premix;
            set
            {
                if (_premix == value)
                    return;

                _premix = value;
                NotifyOfPropertyChange("Premix");
            }
        }

        [DatabaseField]
        [RefMapId(173)]
        public AllergenSelectionTableSelectionValueCollection AllergenSelectionTables
        {
            get => _allowedAllergenSelectionTables;
            set
            {
                if (Equals(_allowedAllergenSelectionTables, value))
                    return;

                _allowedAllergenSelectionTables = value;
                NotifyOfPropertyChange("AllergenSelectionTables");
            }
        }

        [DatabaseField]
        public bool MandatoryAllergenSelectionTable
        {
            get => _mandatoryAllergenSelectionTable;
            set
            {
                if (_mandatoryAllergenSelectionTable == value)
                    return;

                _mandatoryAllergenSelectionTable = value;
                NotifyOfPropertyChange("MandatoryAllergenSelectionTable");
            }
        }

        [DatabaseField]
        [RefMapId(200)]
        public ClaimSelectionTableSelectionValueCollection ClaimSelectionTables
        {
            get => _allowedClaimSelectionTables;
            set
            {
                if (Equals(_allowedClaimSelectionTables, value))
                    return;

                _allowedClaimSelectionTables = value;
                NotifyOfPropertyChange("ClaimSelectionTables");
            }
        }

        [DatabaseField]
        public bool MandatoryClaimSelectionTable
        {
            get => _mandatoryClaimSelectionTable;
            set
            {
                if (_mandatoryClaimSelectionTable == value)
                    return;

                _mandatoryClaimSelectionTable = value;
                NotifyOfPropertyChange("MandatoryClaimSelectionTable");
            }
        }

        [DatabaseField]
        [RefMapId(184)]
        public StatusSelectionValueCollection Statuses
        {
            get => _statuses;
            set
            {
                if (Equals(_statuses, value))
                    return;

                _statuses = value;
                NotifyOfPropertyChange("Statuses");
            }
        }

        /// <summary>
        /// The ?? operator with an assignment computes the list once. For example, a first call
        /// with one permission set stores that list, and a later call with different permissions
        /// returns the stored list unchanged. Only a null result from DetermineAllowedStatuses
        /// makes the next call compute again.
        /// </summary>
        public override List<ListStatus> GetAllowedStatuses(PermissionSet permissions, bool isCustomerSpecific,
            EntityPermission minimumRequiredPermission)
        {
            return _allowedStatuses ??
                   (_allowedStatuses = this.DetermineAllowedStatuses(permissions, isCustomerSpecific, minimumRequiredPermission));
        }

        [JsonIgnore]
        public override NorrorelDomainType RelatedDomainType => BestmixDomainType.Recipe;

        [DatabaseField]
        [FieldToken("Field_UsePricelistFrom")]
        [EnumNameField("PricelistSource")]
        public string PricelistSourceName
        {
            get { return _pricelistSourceName; }
            set
            {
                if (string.Equals(_pricelistSourceName, value, StringComparison.Ordinal))
                    return;

                _pricelistSourceName = value;
                NotifyOfPropertyChange("PricelistSource");
                NotifyOfPropertyChange("PricelistSourceName");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_UsePricelistFrom")]
        public BestmixPricelistSource PricelistSource
        {
            get { return NorrorelEnum.GetByName<BestmixPricelistSource>(PricelistSourceName); }
        }

        [DatabaseField]
        [FieldToken("Field_PushPullFramework")]
        public int? PushPullFrameworkId
        {
            get => _pushPullFrameworkId;
            set
            {
                if (_pushPullFrameworkId == value)
                    return;

                _pushPullFrameworkId = value;
                NotifyOfPropertyChange("PushPullFramework");
                NotifyOfPropertyChange("PushPullFrameworkId");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_PushPullFramework")]
        public ListPushPullFramework PushPullFramework =>
            GetListObject<ListPushPullFramework>(PushPullFrameworkId, true);

        [DatabaseField]
        [FieldToken("Field_ReferenceRecipe")]
        public int? ReferenceRecipeId
        {
            get => _referenceRecipeId;
            set
            {
                if (_referenceRecipeId == value)
                    return;

                _referenceRecipeId = value;
                NotifyOfPropertyChange("ReferenceRecipe");
                NotifyOfPropertyChange("ReferenceRecipeId");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_ReferenceRecipe")]
        public ListRecipe ReferenceRecipe =>
            GetListObject<ListRecipe>(ReferenceRecipeId, true);

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_UseProductFromReferenceRecipe")]
        public bool UseProductFromReferenceRecipe
        {
            get => _useProductFromReferenceRecipe;
            set
            {
                if (_useProductFromReferenceRecipe == value)
                    return;

                _useProductFromReferenceRecipe = value;
                NotifyOfPropertyChange("UseProductFromReferenceRecipe");
            }
        }

        [DatabaseField]
        [FieldToken("Field_Status")]
        public int? StatusId
        {
            get => _statusId;
            set
            {
                if (_statusId == value)
                    return;

                _statusId = value;
                NotifyOfPropertyChange("Status");
                NotifyOfPropertyChange("StatusId");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Status")]
        public ListStatus Status =>
            GetListObject<ListStatus>(StatusId, true);

        [DatabaseField]
        [FieldToken("Field_IgnoreIngredientRehydrationFactor")]
        public bool? IgnoreIngredientRehydrationFactor
        {
            get => _ignoreIngredientRehydrationFactor;
            set
            {
                if (_ignoreIngredientRehydrationFactor == value)
                    return;

                _ignoreIngredientRehydrationFactor = value;
                NotifyOfPropertyChange("IgnoreIngredientRehydrationFactor");
            }
        }

        [DatabaseField]
        [FieldToken("Field_AllowManualAnalysis")]
        public bool AllowManualAnalysis
        {
            get => _allowManualAnalysis;
            set
            {
                if (_allowManualAnalysis == value)
                    return;

                _allowManualAnalysis = value;
                NotifyOfPropertyChange("AllowManualAnalysis");
            }

        }

        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_MaterialPricelist")]
        public int? MaterialPriceListId
        {
            get => _materialPriceListId;
            set
            {
                if (_materialPriceListId == value)
                    return;

                _materialPriceListId = value;
                NotifyOfPropertyChange("MaterialPriceList");
                NotifyOfPropertyChange("MaterialPriceListId");
            }
        }

        [JsonIgnore]
        public ListMaterialPriceList MaterialPriceList =>
            GetListObject<ListMaterialPriceList>(MaterialPriceListId, true);

        [DatabaseField]
        [FieldToken("Field_AllowUpdateAsSubRecipeWhenCopying")]
        public bool? AllowUpdateAsSubDuringCopy
        {
            get => _allowUpdateAsSubRecipeDuringCopy;
            set
            {
                if (_allowUpdateAsSubRecipeDuringCopy == value)
                    return;

                _allowUpdateAsSubRecipeDuringCopy = value;
                NotifyOfPropertyChange("AllowUpdateAsSubDuringCopy");
            }
        }
    }
}
