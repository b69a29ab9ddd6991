using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Newtonsoft.Json;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.DomainObjects.Multiblend
{
    /// <summary>
    /// Domain object for a multi-blend recipe project. Most settings follow one pattern: a stored
    /// value (usually marked [DatabaseField]) plus JSON-ignored properties derived from it. Each
    /// setter returns early when the value is unchanged. Otherwise it raises change notifications
    /// for every derived property, then for itself, so screens bound to either one refresh.
    /// </summary>
    public class RecipeMultiblend : DomainObjectWithCodeDescFolder,
      IHasParametersFromTemplate,
      IHasParameterValues,
      IHasCustomerParameterValues,
      IHasSecurityKey,
      IHasCustomer,
      IHasCustomerCheck,
      IHasDomainSubType<BestmixFormulaProjectType>,
      IHasProjectType,
      IHasEquation,
      IHasTemplate,
      IHasPermissionVersion,
      IHasBatchWeight,
      IHasMinimumForecast,
      IHasUseBinAllocation,
      IHasProductionFactor
    {
        #region CTor

        public RecipeMultiblend()
        {
            // All collections are created here, so a freshly built project never exposes a null
            // collection to the bindings or to FilledMissingNutrients.
            InitializeRecipeMultiblend();
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            get
            {
                // The key is rebuilt on every read from folder, customer and template. That is why
                // the CustomerId and ProjectTemplateId setters notify SecurityKey.
                return CreateSecurityKey(FolderId, CustomerId, ProjectTemplateId);
            }
        }

        /// <summary>
        /// Replaces every persisted collection with a new empty one. Calling it on a loaded project
        /// discards its formulas, materials and constraints. It is public, so it also serves as a
        /// reset, not only construction.
        /// </summary>
        public void InitializeRecipeMultiblend()
        {
            FormulaParameterValues = new ParameterValueCollection();
            Formulas = new FormulaProjectFormulaCollection();

            Materials = new FormulaProjectMaterialCollection();
            MaterialConstraints = new FormulaProjectMaterialConstraintCollection();
            MaterialMarketConstraints = new FormulaProjectMaterialMarketConstraintCollection();
            MaterialMarketTransferConstraints = new FormulaProjectMaterialMarketTransferConstraintCollection();
            MaterialStockConstraints = new FormulaProjectMaterialStockConstraintCollection();
            MaterialStockTransferConstraints = new FormulaProjectMaterialStockTransferConstraintCollection();
            ContractMaterialConstraints = new FormulaProjectContractMaterialConstraintCollection();
            ConsolidatedMaterialConstraints = new FormulaProjectConsolidatedMaterialConstraintCollection();
            InternalMaterialConstraints = new FormulaProjectInternalMaterialConstraintCollection();
            ExternalMaterialConstraints = new FormulaProjectExternalMaterialConstraintCollection();
            DimensionSelections = new BlockingEntityIdWithSequenceCollection();
            UserSetOptimizationTypes = new FormulaProjectUserSetOptimizationTypeCollection();
            MaterialAvailabilityOverlays = new FormulaProjectMaterialAvailabilityOverlayCollection();

            // Nutrients and the nutrient sequence carry no [DatabaseField] attribute. They are
            // reset here with the other lists, but can also be reset on their own through
            // InitializeInternalLists.
            InitializeInternalLists();
        }

        /// <summary>
        /// Resets only the in-memory nutrient data and leaves the persisted collections untouched.
        /// </summary>
        public void InitializeInternalLists()
        {
            Nutrients = new FormulaProjectNutrientCollection();
            NutrientSequenceFromConstraints = new List<int>();
        }

        #endregion

        #region DomainKey

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, CustomerId);

        #endregion

        #region Has Concentrates

        private bool oya;
        public bool HasConcentrates
        {
            get { return oya; }
            set
            {
                if (oya == value) return;
                oya = value;
                NotifyOfPropertyChange(nameof(HasConcentrates));
            }
        }

        #endregion

        #region ForecastList

        #region ForecastListId

        private int? oyb;

        [DatabaseField]
        [ProtectedField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_ForecastList))]
        public int? ForecastListId
        {
            get { return oyb; }
            set
            {
                if (oyb == value) return;
                oyb = value;
                // The list-object name is passed as a string literal here, while the sibling
                // properties use nameof. Renaming ForecastList without updating this string
                // silently stops its refresh.
                NotifyOfPropertyChange("ForecastList");
                NotifyOfPropertyChange(nameof(ForecastListId));
            }
        }

        #endregion

        #region ForecastList

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_ForecastList))]
        public ListForecastList ForecastList => GetListObject<ListForecastList>(ForecastListId);

        #endregion

        #endregion

        #region CalculateWithStock

        private bool oyc;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_CalculateWithStock))]
        public bool CalculateWithStock
        {
            get { return oyc; }
            set
            {
                if (oyc == value) return;
                oyc = value;
                NotifyOfPropertyChange(nameof(CalculateWithStock));
            }
        }
        #endregion

        #region Stocklist

        #region StocklistId

        private int? oyd;
        [DatabaseField, ProtectedField, FieldToken(nameof(BestmixToken.Field_StockList))]
        public int? StocklistId
        {
            get { return oyd; }
            set
            {
                if (oyd == value) return;
                oyd = value;
                NotifyOfPropertyChange(nameof(Stocklist));
                NotifyOfPropertyChange(nameof(StocklistId));
            }
        }

        #endregion

        #region Stocklist

        [JsonIgnore, FieldToken(nameof(BestmixToken.Field_StockList))]
        public ListStocklist Stocklist => GetListObject<ListStocklist>(StocklistId);

        #endregion

        #endregion


        #region StockPricelist
        #region StockPricelistId

        private int? oye;
        [DatabaseField, ProtectedField, FieldToken(nameof(BestmixToken.Field_StockPricelist))]
        public int? StockPricelistId
        {
            get { return oye; }
            set
            {
                if (oye == value) return;
                oye = value;
                NotifyOfPropertyChange(nameof(StockPricelist));
                NotifyOfPropertyChange(nameof(StockPricelistId));
            }
        }

        #endregion

        #region StockPricelist

        [JsonIgnore, FieldToken(nameof(BestmixToken.Field_StockPricelist))]
        public ListIngredientPricelist StockPricelist => GetListObject<ListIngredientPricelist>(StockPricelistId);

        #endregion

        #endregion


        #region CalculateWithContractStock

        private bool oyf;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_CalculateWithContractStock))]
        public bool CalculateWithContractStock
        {
            get { return oyf; }
            set
            {
                if (oyf == value) return;
                oyf = value;
                NotifyOfPropertyChange(nameof(CalculateWithContractStock));
            }
        }
        #endregion

        #region ContractStocklist

        #region ContractStocklistId

        private int? oyg;
        [DatabaseField, ProtectedField, FieldToken(nameof(BestmixToken.Field_ContractStockList))]
        public int? ContractStocklistId
        {
            get { return oyg; }
            set
            {
                if (oyg == value) return;
                oyg = value;
                NotifyOfPropertyChange(nameof(ContractStocklist));
                NotifyOfPropertyChange(nameof(ContractStocklistId));
            }
        }

        #endregion

        #region ContractStocklist

        [JsonIgnore, FieldToken(nameof(BestmixToken.Field_ContractStockList))]
        public ListStocklist ContractStocklist => GetListObject<ListStocklist>(ContractStocklistId);

        #endregion

        #endregion


        #region ContractStockPricelist

        #region ContractStockPricelistId

        private int? oyh;
        [DatabaseField, ProtectedField, FieldToken(nameof(BestmixToken.Field_ContractStockPricelist))]
        public int? ContractStockPricelistId
        {
            get { return oyh; }
            set
            {
                if (oyh == value) return;
                oyh = value;
                NotifyOfPropertyChange(nameof(ContractStockPricelist));
                NotifyOfPropertyChange(nameof(ContractStockPricelistId));
            }
        }

        #endregion

        #region ContractStockPricelist

        [JsonIgnore, FieldToken(nameof(BestmixToken.Field_ContractStockPricelist))]
        public ListIngredientPricelist ContractStockPricelist => GetListObject<ListIngredientPricelist>(ContractStockPricelistId);

        #endregion

        #endregion


        #region CalculateWithContract

        private bool oyi;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_CalculateWithContract))]
        public bool CalculateWithContract
        {
            get { return oyi; }
            set
            {
                if (oyi == value) return;
                oyi = value;
                NotifyOfPropertyChange(nameof(CalculateWithContract));
            }
        }
        #endregion


        #region CompareWithProduction

        private bool oyj;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_CompareWithProduction))]
        public bool CompareWithProduction
        {
            get { return oyj; }
            set
            {
                if (oyj == value) return;
                oyj = value;
                NotifyOfPropertyChange(nameof(CompareWithProduction));
            }
        }
        #endregion


        #region CompareAnalysis

        private bool oyk;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_CompareAnalysis))]
        public bool CompareAnalysis
        {
            get { return oyk; }
            set
            {
                if (oyk == value) return;
                oyk = value;
                NotifyOfPropertyChange(nameof(CompareAnalysis));
            }
        }
        #endregion


        #region UseLocalIntegerRestrictions

        private bool oyl;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_UseLocalIntegerRestrictions))]
        public bool UseLocalIntegerRestrictions
        {
            get { return oyl; }
            set
            {
                if (oyl == value) return;
                oyl = value;
                NotifyOfPropertyChange(nameof(UseLocalIntegerRestrictions));
            }
        }
        #endregion


        #region UseLocalLowerUpperLimits

        private bool oym;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_UseLocalLowerUpperLimits))]
        public bool UseLocalLowerUpperLimits
        {
            get { return oym; }
            set
            {
                if (oym == value) return;
                oym = value;
                NotifyOfPropertyChange(nameof(UseLocalLowerUpperLimits));
            }
        }
        #endregion


        #region ExecuteSingleBlendOptimization
        private bool oyn;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_ExecuteSingleblendOptimization))]
        public bool ExecuteSingleBlendOptimization
        {
            get { return oyn; }
            set
            {
                if (oyn == value) return;
                oyn = value;
                NotifyOfPropertyChange(nameof(ExecuteSingleBlendOptimization));
            }
        }
        #endregion


        #region UsePriorityRule

        private bool oyo;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_UsePriorityRule))]
        public bool UsePriorityRule
        {
            get { return oyo; }
            set
            {
                if (oyo == value) return;
                oyo = value;
                NotifyOfPropertyChange(nameof(UsePriorityRule));
            }
        }
        #endregion


        #region CalculateSensitivity

        private bool oyp;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_CalculateSensitivity))]
        public bool CalculateSensitivity
        {
            get { return oyp; }
            set
            {
                if (oyp == value) return;
                oyp = value;
                NotifyOfPropertyChange(nameof(CalculateSensitivity));
            }
        }
        #endregion


        #region MinimumForecast

        private double? oyq;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_MinimumForecast))]
        public double? MinimumForecast
        {
            get { return oyq; }
            set
            {
                if (oyq == value) return;
                oyq = value;
                // HasMinimumForecast is derived from this value, so it is notified first. Going
                // between null and a number flips it.
                NotifyOfPropertyChange(nameof(HasMinimumForecast));
                NotifyOfPropertyChange(nameof(MinimumForecast));
            }
        }

        #region Visual

        [JsonIgnore]
        public bool HasMinimumForecast => MinimumForecast.HasValue;

        /// <summary>
        /// Backing value for the editable copy below. It is not a [DatabaseField] and is never
        /// synchronised with MinimumForecast here, so whatever code fills it must copy it across
        /// explicitly.
        /// </summary>
        private double? oyr;


        [FieldToken(nameof(BestmixToken.Field_MinimumForecast))]
        public double? VisualMinimumForecast
        {
            get { return oyr; }
            set
            {
                if (oyr == value) return;
                oyr = value;
                NotifyOfPropertyChange(nameof(VisualMinimumForecast));
            }
        }

        #endregion

        #endregion


        #region MinimumForecastAction

        private string oys;
        [DatabaseField]
        [EnumNameField(nameof(MinimumForecastAction))]
        [FieldToken(nameof(BestmixToken.Field_MinimumForecastAction))]
        public string MinimumForecastActionName
        {
            get { return oys; }
            set
            {
                // The comparison ignores case. Changing only the letter case of the name leaves
                // the stored value as it was, and no notification is raised.
                if (string.Equals(oys, value, StringComparison.OrdinalIgnoreCase)) return;
                oys = value;
                NotifyOfPropertyChange(nameof(MinimumForecastAction));
                NotifyOfPropertyChange(nameof(MinimumForecastActionName));
            }
        }

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_MinimumForecastAction))]
        public BestmixMinimumForecastActionType MinimumForecastAction => BestmixMinimumForecastActionType.GetByName(MinimumForecastActionName);
        #endregion


        #region UseDimensionParameters

        private bool oyt;
        public bool UseDimensionParameters
        {
            get { return oyt; }
            set
            {
                if (oyt == value) return;
                oyt = value;
                // Switching dimension parameters changes which collection ParameterValues returns.
                // Every view of it must be told: the public property, the explicit interface
                // member, and TableParameters.
                NotifyOfPropertyChange(nameof(ParameterValues));
                // The explicit implementation of IHasParameterValues.ParameterValues is a separate
                // property for binding purposes. Its notification name is the fully qualified
                // interface member name, which nameof cannot produce. This string must follow any
                // rename or move of the interface.
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasParameterValues.ParameterValues");
                NotifyOfPropertyChange(nameof(TableParameters));
                NotifyOfPropertyChange(nameof(UseDimensionParameters));
            }
        }

        #endregion


        #region CustomerId

        /// <summary>
        /// CustomerId uses -1 for the general, customer-independent case and 0 for "not set".
        /// Several derived properties below rely on these two special values.
        /// </summary>
        private int oyu;
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [DomainKeyField(2)]
        [RequiredField]
        [ExcludeForPermissionVersion("General")]
        [AuthorizeValueForVersionExclude(-1, "General")]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Customer))]
        public int CustomerId
        {
            get { return oyu; }
            set
            {
                if (oyu == value) return;
                oyu = value;

                // Security key, domain key, display text, report customer and permission version
                // all derive from CustomerId. Leaving any of these notifications out leaves that
                // value stale on screen.
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(CustomerForReport));
                NotifyOfPropertyChange(nameof(HasCustomer));
                NotifyOfPropertyChange(nameof(CustomerPermissionVersionName));
                NotifyOfPropertyChange(nameof(CustomerPermissionVersion));
                NotifyOfPropertyChange(nameof(PermissionVersionName));
                NotifyOfPropertyChange(nameof(CustomerId));
            }
        }

        #endregion


        #region Customer
        [JsonIgnore]
        [LookupEditField(10, nameof(DescriptionOrNoDescription))]
        [OverviewField(10, nameof(DescriptionOrNoDescription))]
        [FieldToken(nameof(BestmixToken.Field_Customer))]
        public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);


        [JsonIgnore]
        public bool HasCustomer => CustomerId > 0;
        #endregion

        #region LocationCode
        private string oyv;
        [DatabaseField]
        [ProtectedField, AlwaysAvailableField]
        public string LocationCode
        {
            get { return oyv; }
            set
            {
                // The comparison ignores case, as with the other string properties here. A
                // case-only edit is not stored.
                if (string.Equals(oyv, value, StringComparison.OrdinalIgnoreCase)) return;
                oyv = value;
                NotifyOfPropertyChange(nameof(LocationCode));

            }
        }

        #endregion

        #region AnimalGroupCode

        private string oyw;
        [DatabaseField]
        [ProtectedField, AlwaysAvailableField]
        public string AnimalGroupCode
        {
            get { return oyw; }
            set
            {
                if (string.Equals(oyw, value, StringComparison.OrdinalIgnoreCase)) return;
                oyw = value;
                NotifyOfPropertyChange(nameof(AnimalGroupCode));
            }
        }

        #endregion
        #region ModelAnimalGroupName

        private string oyx;
        public string ModelAnimalGroupName
        {
            get
            {
                return oyx;
            }
            set
            {
                if (string.Equals(oyx, value, StringComparison.OrdinalIgnoreCase)) return;
                oyx = value;
                NotifyOfPropertyChange(nameof(ModelAnimalGroupName));
            }
        }

        #endregion



        #region AnimalTypeId

        private int? oyy;
        [DatabaseField]
        [ProtectedField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_AnimalType))]
        public int? AnimalTypeId
        {
            get { return oyy; }
            set
            {
                if (oyy == value) return;
                oyy = value;
                NotifyOfPropertyChange(nameof(AnimalType));
                NotifyOfPropertyChange(nameof(AnimalTypeId));
            }
        }
        #region AnimalType

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_AnimalType))]
        public ListAnimalType AnimalType => GetListObject<ListAnimalType>(AnimalTypeId);
        #endregion
        #endregion

        #region AnalysisSiteId
        private int? oyz;
        [DatabaseField]
        [ProtectedField]
        [FieldToken(nameof(BestmixToken.Field_AnalysisSite))]
        public int? AnalysisSiteId
        {
            get { return oyz; }
            set
            {
                if (oyz == value) return;
                oyz = value;
                NotifyOfPropertyChange(nameof(AnalysisSite));
                NotifyOfPropertyChange(nameof(AnalysisSiteId));
            }
        }

        #region AnalysisSite

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_AnalysisSite))]
        public ListSite AnalysisSite => GetListObject<ListSite>(AnalysisSiteId);

        #endregion
        #endregion


        #region CalculateWithTransfer

        private bool oza;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_TransferPricelist))]
        public bool CalculateWithTransfer
        {
            get { return oza; }
            set
            {
                if (oza == value) return;
                oza = value;
                NotifyOfPropertyChange(nameof(CalculateWithTransfer));
            }
        }
        #region TransferPricelistId

        private int? ozb;
        [DatabaseField]
        [ProtectedField]
        [FieldToken(nameof(BestmixToken.Field_TransferPricelist))]
        public int? TransferPricelistId
        {
            get { return ozb; }
            set
            {
                if (ozb == value) return;
                ozb = value;
                NotifyOfPropertyChange(nameof(TransferPricelist));
                NotifyOfPropertyChange(nameof(TransferPricelistId));
            }
        }

        #endregion

        #region TransferPricelist

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_TransferPricelist))]
        public ListIngredientPricelist TransferPricelist => GetListObject<ListIngredientPricelist>(TransferPricelistId);

        #endregion

        #endregion

        #region IngredientPricelistId

        private int? ozc;
        [DatabaseField]
        [ProtectedField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Pricelist))]
        public int? IngredientPricelistId
        {
            get { return ozc; }
            set
            {
                if (ozc == value) return;
                ozc = value;
                NotifyOfPropertyChange(nameof(IngredientPricelist));
                NotifyOfPropertyChange(nameof(IngredientPricelistId));
            }
        }

        #endregion

        #region IngredientPricelist

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Pricelist))]
        public ListIngredientPricelist IngredientPricelist => GetListObject<ListIngredientPricelist>(IngredientPricelistId);

        #endregion

        #region ProjectTemplateId

        private int ozd;
        [DatabaseField]
        [RequiredField]
        [ProtectedField, AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Template))]
        public int ProjectTemplateId
        {
            get { return ozd; }
            set
            {
                if (ozd == value) return;
                ozd = value;
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(RecipeProjectTemplate));
                NotifyOfPropertyChange(nameof(TemplateId));
                NotifyOfPropertyChange(nameof(ProjectTemplateId));
            }
        }

        #endregion

        #region BatchWeight

        private double? oze;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_BatchWeight))]
        [AlwaysAvailableField]
        public double? BatchWeight
        {
            get { return oze; }
            set
            {
                if (oze == value) return;
                oze = value;
                NotifyOfPropertyChange(nameof(BatchWeight));
            }
        }
        #endregion

        #region BatchWeightSourceName
        /// <summary>
        /// New projects take their batch weight from the recipe unless a different source name is
        /// stored.
        /// </summary>
        private string ozf = "Recipe";
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_UseBatchWeightFrom))]
        [EnumNameField(nameof(BatchWeightSource))]
        public string BatchWeightSourceName
        {
            get { return ozf; }
            set
            {
                if (string.Equals(ozf, value, StringComparison.OrdinalIgnoreCase)) return;
                ozf = value;
                NotifyOfPropertyChange(nameof(BatchWeightSource));
                NotifyOfPropertyChange(nameof(BatchWeightSourceName));
            }
        }
        #endregion

        #region BatchWeightSource
        [JsonIgnore]
        public BestmixBatchWeightSource BatchWeightSource => BestmixBatchWeightSource.GetByName(BatchWeightSourceName);


        #endregion
        #region VisualBatchWeight

        /// <summary>
        /// This is the display copy of BatchWeight. It is not persisted and is not kept in step
        /// with BatchWeight by this class.
        /// </summary>
        private double? ozg;
        [FieldToken(nameof(BestmixToken.Field_BatchWeight))]
        public double? VisualBatchWeight
        {
            get { return ozg; }
            set
            {
                if (ozg == value) return;
                ozg = value;
                NotifyOfPropertyChange(nameof(VisualBatchWeight));
            }
        }
        #endregion
        #region FormulaParameterValues
        private ParameterValueCollection ozh;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_InputResultParameters))]
        [RefMapId(31)]
        public ParameterValueCollection FormulaParameterValues
        {
            get { return ozh; }
            set
            {
                // Collections are compared with Equals, so assigning the same instance is a no-op.
                // Adding or removing items inside the collection raises nothing from this setter.
                if (Equals(ozh, value)) return;
                ozh = value;
                // FormulaParameterValues is the fallback source for ParameterValues, so replacing
                // it must refresh all three parameter views.
                NotifyOfPropertyChange(nameof(ParameterValues));
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasParameterValues.ParameterValues");
                NotifyOfPropertyChange(nameof(TableParameters));
                NotifyOfPropertyChange(nameof(FormulaParameterValues));
            }
        }
        #endregion

        #region ParameterValues
        [JsonIgnore]
        public ParameterValueCollection ParameterValues => UseDimensionParameters ? (RecipeProjectDimension?.ParameterValues) ?? FormulaParameterValues : FormulaParameterValues;
        [JsonIgnore] public bool ShowParameterUnitField => true;

        /// <summary>
        /// The explicit interface member forwards to the public property, so both always agree.
        /// Each still needs its own change notification.
        /// </summary>
        ParameterValueCollection IHasParameterValues.ParameterValues => ParameterValues;
        #endregion

        #region TableParameters

        [JsonIgnore]
        public ParameterValueCollection TableParameters => ParameterValues;
        #endregion


        #region Formulas
        private FormulaProjectFormulaCollection ozi;

        [DatabaseField]
        [RefMapId(67)]
        public FormulaProjectFormulaCollection Formulas
        {
            get { return ozi; }
            set
            {
                if (Equals(ozi, value)) return;
                ozi = value;
                NotifyOfPropertyChange(nameof(Formulas));
            }
        }
        #endregion
        #region UserSetOptimizationTypes

        private FormulaProjectUserSetOptimizationTypeCollection ozj;

        [DatabaseField]
        [RefMapId(187)]
        public FormulaProjectUserSetOptimizationTypeCollection UserSetOptimizationTypes
        {
            get { return ozj; }
            set
            {
                if (Equals(ozj, value)) return;
                ozj = value;
                NotifyOfPropertyChange(nameof(UserSetOptimizationTypes));
            }
        }
        #endregion
        #region MaterialAvailabilityOverlays

        private FormulaProjectMaterialAvailabilityOverlayCollection ozk;

        [DatabaseField]
        [RefMapId(206)]
        public FormulaProjectMaterialAvailabilityOverlayCollection MaterialAvailabilityOverlays
        {
            get { return ozk; }
            set
            {
                if (Equals(ozk, value)) return;
                ozk = value;
                NotifyOfPropertyChange(nameof(MaterialAvailabilityOverlays));
            }
        }
        #endregion
        #region Materials

        private FormulaProjectMaterialCollection ozl;

        [DatabaseField]
        [RefMapId(68)]
        public FormulaProjectMaterialCollection Materials
        {
            get { return ozl; }
            set
            {
                if (Equals(ozl, value)) return;
                ozl = value;
                NotifyOfPropertyChange(nameof(Materials));
            }
        }
        #endregion
        #region MaterialConstraints

        private FormulaProjectMaterialConstraintCollection ozm;

        [DatabaseField]
        [RefMapId(9)]
        public FormulaProjectMaterialConstraintCollection MaterialConstraints
        {
            get { return ozm; }
            set
            {
                if (Equals(ozm, value)) return;
                ozm = value;
                NotifyOfPropertyChange(nameof(MaterialConstraints));
            }
        }
        #endregion
        #region MaterialMarketConstraints

        private FormulaProjectMaterialMarketConstraintCollection ozn;

        [DatabaseField]
        [RefMapId(65)]
        public FormulaProjectMaterialMarketConstraintCollection MaterialMarketConstraints
        {
            get { return ozn; }
            set
            {
                if (Equals(ozn, value)) return;
                ozn = value;
                NotifyOfPropertyChange(nameof(MaterialMarketConstraints));
            }
        }
        #endregion
        #region MaterialMarketTransferConstraints

        private FormulaProjectMaterialMarketTransferConstraintCollection ozo;

        [DatabaseField]
        [RefMapId(218)]
        public FormulaProjectMaterialMarketTransferConstraintCollection MaterialMarketTransferConstraints
        {
            get { return ozo; }
            set
            {
                if (Equals(ozo, value)) return;
                ozo = value;
                NotifyOfPropertyChange(nameof(MaterialMarketTransferConstraints));
            }
        }
        #endregion
        #region MaterialStockConstraints

        private FormulaProjectMaterialStockConstraintCollection ozp;

        [DatabaseField]
        [RefMapId(66)]
        public FormulaProjectMaterialStockConstraintCollection MaterialStockConstraints
        {
            get { return ozp; }
            set
            {
                if (Equals(ozp, value)) return;
                ozp = value;
                NotifyOfPropertyChange(nameof(MaterialStockConstraints));
            }
        }
        #endregion
        #region MaterialStockTransferConstraints

        private FormulaProjectMaterialStockTransferConstraintCollection ozq;

        [DatabaseField]
        [RefMapId(219)]
        public FormulaProjectMaterialStockTransferConstraintCollection MaterialStockTransferConstraints
        {
            get { return ozq; }
            set
            {
                if (Equals(ozq, value)) return;
                ozq = value;
                NotifyOfPropertyChange(nameof(MaterialStockTransferConstraints));
            }
        }
        #endregion
        #region ContractMaterialConstraints

        private FormulaProjectContractMaterialConstraintCollection ozr;

        [DatabaseField]
        [RefMapId(231)]
        public FormulaProjectContractMaterialConstraintCollection ContractMaterialConstraints
        {
            get { return ozr; }
            set
            {
                if (Equals(ozr, value)) return;
                ozr = value;
                NotifyOfPropertyChange(nameof(ContractMaterialConstraints));
            }
        }
        #endregion
        #region ConsolidatedMaterialConstraints

        private FormulaProjectConsolidatedMaterialConstraintCollection ozs;

        [DatabaseField]
        [RefMapId(12)]
        public FormulaProjectConsolidatedMaterialConstraintCollection ConsolidatedMaterialConstraints
        {
            get { return ozs; }
            set
            {
                if (Equals(ozs, value)) return;
                ozs = value;
                NotifyOfPropertyChange(nameof(ConsolidatedMaterialConstraints));
            }
        }
        #endregion
        #region InternalMaterialConstraints

        private FormulaProjectInternalMaterialConstraintCollection ozt;

        [DatabaseField]
        [RefMapId(14)]
        public FormulaProjectInternalMaterialConstraintCollection InternalMaterialConstraints
        {
            get { return ozt; }
            set
            {
                if (Equals(ozt, value)) return;
                ozt = value;
                NotifyOfPropertyChange(nameof(InternalMaterialConstraints));
            }
        }
        #endregion
        #region ExternalMaterialConstraints

        private FormulaProjectExternalMaterialConstraintCollection ozu;

        [DatabaseField]
        [RefMapId(13)]
        public FormulaProjectExternalMaterialConstraintCollection ExternalMaterialConstraints
        {
            get { return ozu; }
            set
            {
                if (Equals(ozu, value)) return;
                ozu = value;
                NotifyOfPropertyChange(nameof(ExternalMaterialConstraints));
            }
        }
        #endregion
        #region Nutrients
        private FormulaProjectNutrientCollection ozv;
        public FormulaProjectNutrientCollection Nutrients
        {
            get { return ozv; }
            set
            {
                // Replacing the list notifies FilledMissingNutrients because that flag depends on
                // the count. Assigning null here makes FilledMissingNutrients throw when it is
                // read.
                if (Equals(ozv, value)) return;
                ozv = value;
                NotifyOfPropertyChange(nameof(FilledMissingNutrients));
                NotifyOfPropertyChange(nameof(Nutrients));
            }
        }

        [JsonIgnore]
        public bool FilledMissingNutrients => Nutrients.Count > 0;
        #endregion
        #region NutrientSequenceFromConstraints
        private List<int> ozw;
        public List<int> NutrientSequenceFromConstraints
        {
            get { return ozw; }
            set
            {
                // Lists are compared by reference, so assigning a new list with equal contents
                // still raises a notification.
                if (Equals(ozw, value)) return;
                ozw = value;
                NotifyOfPropertyChange(nameof(NutrientSequenceFromConstraints));
            }
        }
        #endregion

        #region OverviewParametersName
        private string ozx;
        /// <summary>
        /// The value is marked [JsonIgnore] and carries no [DatabaseField], so the overview choice
        /// lives only for the lifetime of this instance.
        /// </summary>
        [JsonIgnore]
        [EnumNameField(nameof(OverviewParameters))]
        public string OverviewParametersName
        {
            get { return ozx; }
            set
            {
                if (string.Equals(ozx, value, StringComparison.OrdinalIgnoreCase)) return;
                ozx = value;
                NotifyOfPropertyChange(nameof(OverviewParameters));
                NotifyOfPropertyChange(nameof(OverviewParametersName));
            }
        }

        [JsonIgnore]
        public BestmixFormulaProjectOverviewParameters OverviewParameters =>
            BestmixFormulaProjectOverviewParameters.GetByName(OverviewParametersName);
        #endregion
        #region DisplayValue

        [JsonIgnore]
        public override string DisplayValue =>
            Code + " - " + DescriptionOrNoDescription +
            (CustomerId == -1 ? "" : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription);
        #endregion
        #region DomainSubTypeName
        private string ozy;

        [DatabaseField]
        [RequiredField]
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [EnumNameField(nameof(DomainSubType))]
        [FieldToken(nameof(BestmixToken.Field_Type))]
        public string DomainSubTypeName
        {
            get { return ozy; }
            set
            {
                if (string.Equals(ozy, value, StringComparison.OrdinalIgnoreCase)) return;
                ozy = value;
                NotifyOfPropertyChange(nameof(DomainSubType));
                NotifyOfPropertyChange(nameof(DomainSubTypeName));
            }
        }
        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        #endregion
        #region OptimizationSolverOptions
        private string ozz;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_OptimizationSolverOptions))]
        public string OptimizationSolverOptions
        {
            get { return ozz; }
            set
            {
                if (string.Equals(ozz, value, StringComparison.OrdinalIgnoreCase)) return;
                ozz = value;
                NotifyOfPropertyChange(nameof(OptimizationSolverOptions));
            }
        }
        #endregion
        #region EquationId

        [JsonIgnore]
        public int? EquationId => null;
        #endregion

        #region Equation

        [JsonIgnore]
        public ListEquation Equation => null;
        #endregion

        #region MaterialsAreRefreshed

        private bool paa;
        public bool MaterialsAreRefreshed
        {
            get { return paa; }
            set
            {
                if (paa == value) return;
                paa = value;
                NotifyOfPropertyChange(nameof(MaterialsAreRefreshed));
            }
        }
        #endregion


        #region RecipeProjectTemplate

        [JsonIgnore]
        [OverviewField(13, nameof(DescriptionOrNoDescription))]
        [FieldToken(nameof(BestmixToken.Field_Template))]
        public ListRecipeProjectTemplate RecipeProjectTemplate => GetListObject<ListRecipeProjectTemplate>(ProjectTemplateId);

        public NorrorelTypedId GetTemplateTypedId()
        {
            // The typed id always names the RecipeProjectTemplate domain type, whatever kind of
            // template the id was stored for.
            return NorrorelTypedId.Create(BestmixDomainType.RecipeProjectTemplate, ProjectTemplateId);
        }

        #endregion

        [JsonIgnore]
        public NorrorelDomainType ForFormulaType => BestmixDomainType.Recipe;

        #region IHasTemplate Members

        [JsonIgnore]
        [ProtectedField]
        public int TemplateId
        {
            // TemplateId is a view of ProjectTemplateId and has no storage of its own. The
            // ProjectTemplateId setter already notifies TemplateId, so setting through here raises
            // that notification twice.
            get { return ProjectTemplateId; }
            set
            {
                if (TemplateId == value) return;
                ProjectTemplateId = value;
                NotifyOfPropertyChange(nameof(TemplateId));
            }
        }
        #endregion

        #region ProjectRelatedData

        /// <summary>
        /// Excluded from diff patching, so related data is not carried over when changes are
        /// patched between instances.
        /// </summary>
        [IgnoreWhenDiffPatching]
        public ProjectRelatedData<RecipeProjectTemplate> ProjectRelatedData
        {
            // RelatedData is shared with the base class. The direct cast throws an
            // InvalidCastException if it holds related data of another type. It returns null when
            // RelatedData is null.
            get { return (ProjectRelatedData<RecipeProjectTemplate>)RelatedData; }
            set
            {
                if (Equals(ProjectRelatedData, value)) return;
                RelatedData = value;
                NotifyOfPropertyChange(nameof(ProjectRelatedData));
            }
        }
        #endregion

        #region Report settings

        #region RecipeProjectDimension

        private RecipeProjectDimension pab;

        public RecipeProjectDimension RecipeProjectDimension
        {
            get { return pab; }
            set
            {
                if (Equals(pab, value)) return;
                pab = value;
                // The dimension is the preferred source for ParameterValues when
                // UseDimensionParameters is on. Replacing it must refresh every parameter view
                // even when the option is off, so that turning the option on later shows current
                // data.
                NotifyOfPropertyChange(nameof(ParameterValues));
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasParameterValues.ParameterValues");
                NotifyOfPropertyChange(nameof(TableParameters));
                NotifyOfPropertyChange(nameof(RecipeProjectDimension));
            }
        }

        #endregion
        #region Memo

        private string pac;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Memo))]
        public string Memo
        {
            get { return pac; }
            set
            {
                if (string.Equals(pac, value, StringComparison.Ordinal)) return;
                pac = value;
                NotifyOfPropertyChange(nameof(Memo));
            }
        }

        #endregion
        #region ReportCustomerId

        private int? pad;

        [DatabaseField]
        [ProtectedField]
        [FieldToken(nameof(BestmixToken.Field_ReportCustomer))]
        public int? ReportCustomerId
        {
            get { return pad; }
            set
            {
                if (pad == value) return;
                pad = value;
                // CustomerForReport prefers ReportCustomer, so changing this id refreshes it as
                // well.
                NotifyOfPropertyChange(nameof(ReportCustomer));
                NotifyOfPropertyChange(nameof(CustomerForReport));
                NotifyOfPropertyChange(nameof(ReportCustomerId));
            }
        }

        #endregion

        #region ReportCustomer

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_ReportCustomer))]
        public ListCustomer ReportCustomer => GetListObject<ListCustomer>(ReportCustomerId);

        #endregion

        #region CustomerForReport

        [JsonIgnore]
        public ListCustomer CustomerForReport => DomainReportHelper.GetCustomerForReport(ReportCustomer ?? Customer);
        #endregion

        #region CustomerPermissionVersionName

        [JsonIgnore]
        [PermissionVersionProperty(0, typeof(HasCustomerPermissionVersion))]
        [AlwaysAvailableField]
        public string CustomerPermissionVersionName
        {
            get
            {
                // 0 means no customer is chosen yet, so there is no permission version. -1 maps to
                // General, and any other id maps to Customer. For example, CustomerId 12 gives the
                // Customer version name.
                if (CustomerId == 0) return null;
                return CustomerId == -1
                    ? HasCustomerPermissionVersion.General.Name
                    : HasCustomerPermissionVersion.Customer.Name;
            }
        }

        #endregion

        #region CustomerPermissionVersion

        [JsonIgnore]
        public HasCustomerPermissionVersion CustomerPermissionVersion => HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);

        #endregion
        #region PermissionVersionName

        [JsonIgnore]
        public string PermissionVersionName => CustomerPermissionVersion?.Name;

        #endregion

        #endregion


        #region ProjectTypeName

        private string pae;

        [DatabaseField]
        [RequiredField]
        [ProtectedField]
        [AlwaysAvailableField]
        [ReadOnlyForExistingEntity]
        [EnumNameField(nameof(ProjectType))]
        public string ProjectTypeName
        {
            get { return pae; }
            set
            {
                // ProjectTypeName is read-only for existing entities. This setter does not enforce
                // that itself.
                if (string.Equals(pae, value, StringComparison.OrdinalIgnoreCase)) return;
                pae = value;
                // The three type flags are computed from the name on each read, so all of them are
                // notified whenever the name changes.
                NotifyOfPropertyChange(nameof(ProjectType));
                NotifyOfPropertyChange(nameof(IsBatchProject));
                NotifyOfPropertyChange(nameof(IsMultiSite));
                NotifyOfPropertyChange(nameof(IsMultiDimension));
                NotifyOfPropertyChange(nameof(ProjectTypeName));
            }
        }

        [JsonIgnore]
        public BestmixFormulaProjectSpecificType ProjectType => BestmixFormulaProjectSpecificType.GetByName(ProjectTypeName);

        [JsonIgnore]
        public bool IsBatchProject => BestmixFormulaProjectSpecificType.IsBatchProjectType(ProjectTypeName);

        [JsonIgnore]
        public bool IsMultiSite => BestmixFormulaProjectSpecificType.IsMultiSiteType(ProjectTypeName);

        [JsonIgnore]
        public bool IsMultiDimension => BestmixFormulaProjectSpecificType.IsMultiDimensionType(ProjectTypeName);

        #endregion

        #region SiteId

        private int? paf;

        [DatabaseField]
        [ProtectedField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Site))]
        public int? SiteId
        {
            get { return paf; }
            set
            {
                if (paf == value) return;
                paf = value;
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        #region Site

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Site))]
        public ListSite Site => GetListObject<ListSite>(SiteId);

        #endregion

        #endregion

        #region ListsSourceName

        private string pag;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_UseListsFrom))]
        [EnumNameField(nameof(ListsSource))]
        public string ListsSourceName
        {
            get { return pag; }
            set
            {
                if (string.Equals(pag, value, StringComparison.OrdinalIgnoreCase)) return;
                pag = value;
                NotifyOfPropertyChange(nameof(ListsSource));
                // The display text for multi-dimension lists comes from ListsSource, so it has to
                // be refreshed along with it.
                NotifyOfPropertyChange(nameof(MultiDimensionListSorceName));
                NotifyOfPropertyChange(nameof(ListsSourceName));
            }
        }

        [FieldToken(nameof(BestmixToken.Field_UseListsFrom))]
        [JsonIgnore]
        public BestmixMultiblendListsSource ListsSource => NorrorelEnum.GetByName<BestmixMultiblendListsSource>(ListsSourceName);

        #endregion

        #region DimensionId

        private int? pah;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Dimension))]
        public int? DimensionId
        {
            get { return pah; }
            set
            {
                if (pah == value) return;
                pah = value;
                NotifyOfPropertyChange(nameof(Dimension));
                NotifyOfPropertyChange(nameof(DimensionId));
            }
        }

        #region Dimension

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Dimension))]
        public ListDimension Dimension => GetListObject<ListDimension>(DimensionId);

        #endregion

        #endregion

        #region DimensionSelections

        /// <summary>
        /// The collection is compared by reference, as with the other collections. Reordering or
        /// editing selections inside it raises nothing here.
        /// </summary>
        private BlockingEntityIdWithSequenceCollection pai;

        [DatabaseField]
        [RefMapId(149)]
        public BlockingEntityIdWithSequenceCollection DimensionSelections
        {
            get { return pai; }
            set
            {
                if (Equals(pai, value)) return;
                pai = value;
                NotifyOfPropertyChange(nameof(DimensionSelections));
            }
        }

        #endregion
        #region MultiDimensionListSorceName

        [JsonIgnore]
        public string MultiDimensionListSorceName => ListsSource.TranslateTokenPlural.TokenTranslatedValue;

        #endregion

        #region OnlySaveDimensionChanges

        private bool paj;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_OnlySaveDimensionChanges))]
        public bool OnlySaveDimensionChanges
        {
            get { return paj; }
            set
            {
                if (paj == value) return;
                paj = value;
                NotifyOfPropertyChange(nameof(OnlySaveDimensionChanges));
            }
        }

        #endregion


        #region CalculateWithBinAllocation

        private bool pak;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_CalculateWithBinAllocation))]
        public bool CalculateWithBinAllocation
        {
            get { return pak; }
            set
            {
                if (pak == value) return;
                pak = value;
                NotifyOfPropertyChange(nameof(CalculateWithBinAllocation));
            }
        }

        #endregion


        #region CompareWithPreviousSolution

        private bool pal;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_CompareWithPreviousSolution))]
        public bool CompareWithPreviousSolution
        {
            get { return pal; }
            set
            {
                if (pal == value) return;
                pal = value;
                NotifyOfPropertyChange(nameof(CompareWithPreviousSolution));
            }
        }

        #endregion


        #region MinimumAmountForBinAllocation

        private double? pam;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_MinimumAmountForBinAllocation))]
        public double? MinimumAmountForBinAllocation
        {
            get { return pam; }
            set
            {
                if (pam == value) return;
                pam = value;
                NotifyOfPropertyChange(nameof(MinimumAmountForBinAllocation));
            }
        }

        #region Visual

        private double? pan;


        /// <summary>
        /// This is the display copy of MinimumAmountForBinAllocation. It is not persisted and is
        /// not synchronised with it here.
        /// </summary>
        public double? VisualMinimumAmountForBinAllocation
        {
            get { return pan; }
            set
            {
                if (pan == value) return;
                pan = value;
                NotifyOfPropertyChange(nameof(VisualMinimumAmountForBinAllocation));
            }
        }

        #endregion

        #endregion


        #region ShowAlternativeSolutions

        private bool pao;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_ShowAlternativeSolutions))]
        public bool ShowAlternativeSolutions
        {
            get { return pao; }
            set
            {
                if (pao == value) return;
                pao = value;
                NotifyOfPropertyChange(nameof(ShowAlternativeSolutions));
            }
        }

        #endregion



        #region ApplySwingConstraintsSettingName

        private string pap;

        [DatabaseField]
        [EnumNameField(nameof(ApplySwingConstraintsSetting))]
        [FieldToken(nameof(BestmixToken.Field_ApplySwingConstraints))]
        public string ApplySwingConstraintsSettingName
        {
            get { return pap; }
            set
            {
                if (string.Equals(pap, value, StringComparison.OrdinalIgnoreCase)) return;
                pap = value;
                NotifyOfPropertyChange(nameof(ApplySwingConstraintsSetting));
                NotifyOfPropertyChange(nameof(ApplySwingConstraintsSettingName));
            }
        }

        #endregion

        #region AutoLoadConstraintsBeforeOptimization

        private bool paq;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_AutoLoadConstraintsBeforeOptimization))]
        public bool AutoLoadConstraintsBeforeOptimization
        {
            get { return paq; }
            set
            {
                if (paq == value) return;
                paq = value;
                NotifyOfPropertyChange(nameof(AutoLoadConstraintsBeforeOptimization));
            }
        }
        #endregion
        #region EnforceSavingBeforePostProcessing
        private bool par;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_EnforceSavingBeforePostProcessing))]
        public bool EnforceSavingBeforePostProcessing
        {
            get { return par; }
            set
            {
                if (par == value) return;
                par = value;
                NotifyOfPropertyChange(nameof(EnforceSavingBeforePostProcessing));
            }
        }
        #endregion
        #region ApplySwingConstraintsSetting

        [JsonIgnore]
        public BestmixApplySwingConstraintsSetting ApplySwingConstraintsSetting => BestmixApplySwingConstraintsSetting.GetByName(ApplySwingConstraintsSettingName);
        #endregion
        #region CalculateWithSwingConstraints

        private bool pas;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_CalculateWithSwingConstraints))]
        public bool CalculateWithSwingConstraints
        {
            get { return pas; }
            set
            {
                if (pas == value) return;
                pas = value;
                NotifyOfPropertyChange(nameof(CalculateWithSwingConstraints));
            }
        }

        #endregion



        #region Production factor

        /// <summary>
        /// This is a non-nullable double, so a project without an explicit value has a factor of 0
        /// rather than "not set".
        /// </summary>
        private double pat;

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_ProductionFactor))]
        public double ProductionFactor
        {
            get { return pat; }
            set
            {
                if (pat == value) return;
                pat = value;
                NotifyOfPropertyChange(nameof(ProductionFactor));
            }
        }

        #region VisualProductionFactor

        /// <summary>
        /// The display copy is nullable, unlike ProductionFactor, so an empty field can be shown.
        /// Converting it back is left to other code.
        /// </summary>
        private double? pau;

        [FieldToken(nameof(BestmixToken.Field_ProductionFactor))]
        public double? VisualProductionFactor
        {
            get { return pau; }
            set
            {
                if (pau == value) return;
                pau = value;
                NotifyOfPropertyChange(nameof(VisualProductionFactor));
            }
        }

        #endregion

        #endregion
    }
}
