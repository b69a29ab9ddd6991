/*
 * Holds the editable state of a formula project: customer, location, animal group, animal type,
 * pricelist and batch weight, parameter values, formulas, materials, nutrients, report selections,
 * permission version and change tracking. Derived classes supply the template, dimension, formula
 * type and concentrate flag through the abstract members. Each concrete setter returns early when
 * the value is unchanged, then raises a notification for itself and for the computed properties
 * that read it. Many getters therefore compute from the stored fields, such as ParameterValues,
 * the report parameter filters and the permission version, rather than keeping their own state.
 * InitializeFormulaProject has to run after factory creation because the report filters call
 * Contains on the id lists and IsLarge counts Formulas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Projects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.WorkingCopies;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.DomainConstants;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    /// <summary>
    /// Abstract base for formula projects that implements the working-copy, customer, parameter,
    /// report and permission interfaces in one place. Concrete subclasses decide where the template
    /// and dimension come from.
    /// </summary>
    public abstract class FormulaProject : DomainObjectWithCodeDescFolder,
        IHasSubWorkingCopies,
        IHasBatchWeightOnTop,
        IHasBatchWeight,
        IHasParametersFromTemplate,
        IHasParameterValues,
        IHasCustomerParameterValues,
        IHasCustomer,
        IHasCustomerCheck,
        IHasInputResultOnTopParameters,
        IHasReportCustomer,
        IHasDomainSubType<BestmixFormulaProjectType>,
        IHasReportData,
        IHasEquation,
        IHasTemplate,
        IHasPermissionVersion
    {

        #region Initialize

        /// <summary>
        /// Method to initialize the domain object when created from factory.
        /// </summary>
        public void InitializeFormulaProject()
        {
            // Each assignment goes through its property setter, so it raises change notifications
            // as well as replacing any existing collection with an empty one.
            FormulaParameterValues = new ParameterValueCollection();
            Formulas = new FormulaProjectFormulaCollection();
            Materials = new FormulaProjectMaterialCollection();

            // The lists that are not database fields are reset here. They are also reset whenever
            // InitializeInternalLists is called on its own, without touching the stored parameter
            // values, formulas or materials.
            InitializeInternalLists();
        }

        /// <summary>
        /// Replaces the report id lists, nutrients, nutrient sequence and report data with fresh
        /// empty instances. Every report-filter getter relies on the id lists being non-null,
        /// because it calls Contains on them.
        /// </summary>
        public void InitializeInternalLists()
        {
            // An empty id list makes the matching report filter return an empty collection. For
            // example, with no ids in ReportParameterIds, ReportParameterValues selects nothing.
            ReportParameterIds = new List<int>();
            ReportInputParameterIds = new List<int>();
            ReportResultParameterIds = new List<int>();
            ReportParameterOnTopIds = new List<int>();
            Nutrients = new FormulaProjectNutrientCollection();
            NutrientSequenceFromConstraints = new List<int>();
            ReportData = new ReportFormulaProjectData();
        }

        #endregion Initialize

        #region Dimension

        /// <summary>
        /// Implemented by subclasses. ProjectTemplateId and TemplateId are separate abstract
        /// members, so each subclass defines how they relate.
        /// </summary>
        public abstract int ProjectTemplateId { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public abstract IListFormulaProjectTemplate FormulaProjectTemplate { get; }

        public abstract NorrorelTypedId GetTemplateTypedId();

        [Newtonsoft.Json.JsonIgnore]
        public abstract NorrorelDomainType ForFormulaType { get; }

        public abstract bool HasConcentrates { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public abstract FormulaProjectDimension FormulaProjectDimension { get; }

        /// <summary>
        /// Subclasses decide how the given dimension is stored. FormulaProjectDimension is
        /// read-only here, so this method is the only way to change it that is declared in this
        /// class.
        /// </summary>
        public abstract void SetDimension(FormulaProjectDimension formulaProjectDimension);

        [Newtonsoft.Json.JsonIgnore]
        public abstract int TemplateId { get; set; }

        /// <summary>
        /// Backing field for the switch that decides whether ParameterValues reads from the
        /// dimension or from FormulaParameterValues.
        /// </summary>
        bool useDimensionParameters;
        /// <summary>
        /// Use a specifc values for Dimension parameters or the Combined values
        /// </summary>
        public bool UseDimensionParameters
        {
            get => useDimensionParameters;
            set
            {
                if (useDimensionParameters == value) return;
                // ParameterValues, TableParameters and the four report filters all read from the
                // source chosen by this flag, so each of them has to be re-announced when it
                // flips.
                useDimensionParameters = value; NotifyOfPropertyChange(nameof(ParameterValues));
                // Bindings that go through the explicit IHasParameterValues implementation listen
                // under the interface-qualified name, so that name is raised as a separate string.
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasParameterValues.ParameterValues");
                NotifyOfPropertyChange(nameof(TableParameters));
                NotifyOfPropertyChange(nameof(ReportParameterValues));
                NotifyOfPropertyChange(nameof(ReportInputParameterValues));
                NotifyOfPropertyChange(nameof(ReportResultParameterValues));
                NotifyOfPropertyChange(nameof(ReportParameterOnTopValues));
                NotifyOfPropertyChange();
            }
        }

        #endregion Dimension

        #region IHasCustomer

        /// <summary>
        /// The sign of this value carries meaning. A positive id is a real customer and makes
        /// HasCustomer true. Minus one makes the permission version General and leaves the customer
        /// out of DisplayValue. Zero gives no permission version at all.
        /// </summary>
        int customerId;
        /// <summary>
        /// Id of <see cref="ListCustomer"/> that relates to this <see cref="FormulaProject"/> object
        /// </summary>
        [ProtectedField]
        [DomainKeyField(2)]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [ExcludeForPermissionVersion("General")]
        [AuthorizeValueForVersionExclude(-1, "General")]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Customer))]
        [AlwaysAvailableField]
        public int CustomerId
        {
            get => customerId;
            set
            {
                if (customerId == value) return;
                // Location and AnimalGroup are looked up inside the customer's own collections,
                // and the permission properties are derived from this id. Each of them changes
                // with it, so all are announced here.
                customerId = value; NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(Location));
                NotifyOfPropertyChange(nameof(AnimalGroup));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(CustomerForReport));
                NotifyOfPropertyChange(nameof(HasCustomer));
                NotifyOfPropertyChange(nameof(CustomerPermissionVersionName));
                NotifyOfPropertyChange(nameof(CustomerPermissionVersion));
                NotifyOfPropertyChange(nameof(PermissionVersionName));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Foreign key <see cref="ListCustomer"/>
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [LookupEditField(10, nameof(ListCustomer.DescriptionOrNoDescription))]
        [OverviewField(11, nameof(ListCustomer.DescriptionOrNoDescription))]
        [FieldToken(nameof(BestmixToken.Field_Customer))]
        public ListCustomer Customer
        {
            // Resolved on every read from the current CustomerId, so no cached customer object can
            // drift out of step with the id.
            get => GetListObject<ListCustomer>(CustomerId);
        }

        /// <summary>
        /// Returns true when a customer is connected
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool HasCustomer => CustomerId > 0;

        #endregion IHasCustomer

        #region IHasLocation

        string locationCode;
        [DatabaseField]
        [ProtectedField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Location))]
        public string LocationCode
        {
            get => locationCode;
            set
            {
                // The comparison is ordinal and treats null and the empty string as different.
                // Changing null to "" therefore stores the value and raises a notification.
                if (string.Equals(locationCode, value, StringComparison.Ordinal)) return;
                locationCode = value; NotifyOfPropertyChange(nameof(Location));
                NotifyOfPropertyChange();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public BlobValueWithCodeDesc Location
        {
            get
            {
                // Returns null when no customer is connected, when the customer has no locations,
                // or when no location matches LocationCode.
                return Customer?.Locations?.GetByDomainKey(LocationCode);
            }
        }
        #endregion IHasLocation

        #region IHasAnimalGroup

        string animalGroupCode;
        [DatabaseField]
        [ProtectedField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_AnimalGroup))]
        public string AnimalGroupCode
        {
            get => animalGroupCode;
            set
            {
                if (string.Equals(animalGroupCode, value, StringComparison.Ordinal)) return;
                animalGroupCode = value; NotifyOfPropertyChange(nameof(AnimalGroup));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Used together with AnimalGroupCode to build the key for the customer's animal group
        /// lookup.
        /// </summary>
        string modelAnimalGroupName;
        public string ModelAnimalGroupName
        {
            get => modelAnimalGroupName;
            set
            {
                if (string.Equals(modelAnimalGroupName, value, StringComparison.Ordinal)) return;
                modelAnimalGroupName = value;
                // AnimalGroup takes this name into its lookup key, so it is re-announced together
                // with ModelAnimalGroup.
                NotifyOfPropertyChange(nameof(AnimalGroup));
                NotifyOfPropertyChange(nameof(ModelAnimalGroup));
                NotifyOfPropertyChange();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public BlobValueWithCodeDesc AnimalGroup
        {
            get
            {
                // First tries an exact match on the key built from both the code and the model
                // animal group name.
                var result = Customer?.AnimalGroups?.GetByDomainKey(OverwritableObject.CreateDomainKey(AnimalGroupCode, ModelAnimalGroupName));
                if (result == null)
                {
                    // Fallback when no key matches: the first group with the same code wins,
                    // whatever its model name. If two groups share code "A", the one listed first
                    // is returned.
                    result = Customer?.AnimalGroups?.FirstOrDefault(x => x.Code == AnimalGroupCode);
                }
                return result;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public BestmixModelAnimalGroup ModelAnimalGroup => BestmixModelAnimalGroup.GetByName(ModelAnimalGroupName); 

        #endregion IHasAnimalGroup

        #region IHasAnimalType

        int? animalTypeId;
        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_AnimalType))]
        public int? AnimalTypeId
        {
            get => animalTypeId;
            set
            {
                // Nullable.Equals treats two nulls as equal, so setting null over null raises
                // nothing.
                if (Nullable.Equals(animalTypeId, value)) return;
                animalTypeId = value; NotifyOfPropertyChange(nameof(AnimalType));
                NotifyOfPropertyChange();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_AnimalType))]
        public ListAnimalType AnimalType
        {
            // The nullable id is passed straight to the lookup, and the result is recomputed on
            // every read.
            get => GetListObject<ListAnimalType>(AnimalTypeId);
        }

        #endregion IHasAnimalType

        #region IHasIngredientPricelist

        int? ingredientPricelistId;

        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Pricelist))]
        public int? IngredientPricelistId
        {
            get => ingredientPricelistId;
            set
            {
                if (Nullable.Equals(ingredientPricelistId, value)) return;
                ingredientPricelistId = value; NotifyOfPropertyChange(nameof(IngredientPricelist));
                NotifyOfPropertyChange();
            }
        }

        [FieldToken(nameof(BestmixToken.Field_Pricelist))]
        [Newtonsoft.Json.JsonIgnore]
        public ListIngredientPricelist IngredientPricelist
        {
            // Recomputed from IngredientPricelistId on every read, so a new id is reflected
            // without further steps.
            get => GetListObject<ListIngredientPricelist>(IngredientPricelistId);
        }

        #endregion IHasIngredientPricelist

        #region IHasBatchWeight

        /// <summary>
        /// Stored value that may be null. Nothing in this class links it to VisualBatchWeight.
        /// </summary>
        double? batchWeight;
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_BatchWeight))]
        public double? BatchWeight
        {
            get => batchWeight;
            set
            {
                if (Nullable.Equals(batchWeight, value)) return;
                batchWeight = value; NotifyOfPropertyChange();
            }

        }

        /// <summary>
        /// Marked JsonIgnore and not a database field, so it is left out of JSON serialization and
        /// holds only in-memory state.
        /// </summary>
        BestmixBatchWeightSource batchWeightSource;
        [Newtonsoft.Json.JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_UseBatchWeightFrom))]
        public BestmixBatchWeightSource BatchWeightSource
        {
            get => batchWeightSource;
            set
            {
                if (object.Equals(batchWeightSource, value)) return;
                batchWeightSource = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Separate from BatchWeight and not marked as a database field. Changing one of them does
        /// not change or announce the other.
        /// </summary>
        double? visualBatchWeight;
        /// <summary>
        /// The VisualBatchWeight can be used in the report and storage
        /// </summary>
        [FieldToken(nameof(BestmixToken.Field_BatchWeight))]
        public double? VisualBatchWeight
        {
            get => visualBatchWeight;
            set 
            {
                if (Nullable.Equals(visualBatchWeight, value)) return;
                visualBatchWeight = value; NotifyOfPropertyChange();
            }
        }

        #endregion IHasBatchWeight

        #region IHasParameterValues

        /// <summary>
        /// Stored parameter values of the project itself. ParameterValues falls back to this
        /// collection when no dimension values apply.
        /// </summary>
        ParameterValueCollection formulaParameterValues;
        [DatabaseField]
        [RefMapId(RefMappingIdentifier.FormulaProjectFormulaParameterValue)]
        [FieldToken(nameof(BestmixToken.Field_InputResultParameters))]
        public ParameterValueCollection FormulaParameterValues 
        {
            get => formulaParameterValues;
            set {
                // Only a new collection instance triggers the notifications. Adding or removing
                // entries inside the existing collection does not pass through this setter.
                if (object.Equals(formulaParameterValues, value)) return;
                formulaParameterValues = value; 
                NotifyOfPropertyChange(nameof(ParameterValues));
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasParameterValues.ParameterValues");
                NotifyOfPropertyChange(nameof(TableParameters));
                NotifyOfPropertyChange(nameof(ReportParameterValues));
                NotifyOfPropertyChange(nameof(ReportInputParameterValues));
                NotifyOfPropertyChange(nameof(ReportResultParameterValues));
                NotifyOfPropertyChange(nameof(ReportParameterOnTopValues));
                NotifyOfPropertyChange();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public ParameterValueCollection ParameterValues => UseDimensionParameters ? (FormulaProjectDimension?.ParameterValues ?? FormulaParameterValues) : FormulaParameterValues;

        [Newtonsoft.Json.JsonIgnore]
        public bool ShowParameterUnitField => true;

        /// <summary>
        /// Explicit interface member that forwards to the public ParameterValues, so both routes
        /// return the same collection.
        /// </summary>
        ParameterValueCollection IHasParameterValues.ParameterValues => ParameterValues;

        [Newtonsoft.Json.JsonIgnore]
        public ParameterValueCollection TableParameters => ParameterValues;

        #endregion IHasParameterValues

        #region IHasCustomerParameterValues

        [Newtonsoft.Json.JsonIgnore]
        public bool IsLarge => Formulas.Count > 30;

        List<int> reportParameterIds;
        /// <summary>
        /// Holds parameter ids, not values. ReportParameterValues picks the values from
        /// ParameterValues by these ids. Adding ids to the existing list raises no notification;
        /// only assigning a new list does.
        /// </summary>
        public List<int> ReportParameterIds
        {
            get => reportParameterIds;
            set
            {
                if (object.Equals(reportParameterIds, value)) return;
                reportParameterIds = value;
                NotifyOfPropertyChange(nameof(ReportParameterValues));
                NotifyOfPropertyChange();
            }
        }

        List<int> reportInputParameterIds;
        /// <summary>
        /// Selects which parameters ReportInputParameterValues returns.
        /// </summary>
        [FieldToken(nameof(BestmixToken.Field_InputResultParameters))]
        public List<int> ReportInputParameterIds
        {
            get => reportInputParameterIds;
            set
            {
                if (object.Equals(reportInputParameterIds, value)) return;
                reportInputParameterIds = value;
                NotifyOfPropertyChange(nameof(ReportInputParameterValues));
                NotifyOfPropertyChange();
            }
        }

        List<int> reportResultParameterIds;
        /// <summary>
        /// Selects which parameters ReportResultParameterValues returns.
        /// </summary>
        public List<int> ReportResultParameterIds
        {
            get => reportResultParameterIds;
            set
            {
                if (object.Equals(reportResultParameterIds, value)) return;
                reportResultParameterIds = value;
                NotifyOfPropertyChange(nameof(ReportResultParameterValues));
                NotifyOfPropertyChange();
            }
        }

        List<int> reportParameterOnTopIds;
        /// <summary>
        /// Selects which parameters ReportParameterOnTopValues returns.
        /// </summary>
        public List<int> ReportParameterOnTopIds
        {
            get => reportParameterOnTopIds;
            set
            {
                if (object.Equals(reportParameterOnTopIds, value)) return;
                reportParameterOnTopIds = value;
                NotifyOfPropertyChange(nameof(ReportParameterOnTopValues));
                NotifyOfPropertyChange();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public ParameterValueCollection ReportParameterValues => new ParameterValueCollection(ParameterValues?.Where(x => ReportParameterIds.Contains(x.ParameterId)));

        [Newtonsoft.Json.JsonIgnore]
        public ParameterValueCollection ReportInputParameterValues => new ParameterValueCollection(ParameterValues?.Where(x => ReportInputParameterIds.Contains(x.ParameterId)));

        [Newtonsoft.Json.JsonIgnore]
        public ParameterValueCollection ReportResultParameterValues => new ParameterValueCollection(ParameterValues?.Where(x => ReportResultParameterIds.Contains(x.ParameterId)));

        [Newtonsoft.Json.JsonIgnore]
        public ParameterValueCollection ReportParameterOnTopValues => new ParameterValueCollection(ParameterValues?.Where(x => ReportParameterOnTopIds.Contains(x.ParameterId)));

        #endregion IHasCustomerParameterValues

        #region IHasInputResultOnTopParameters

        FormulaProjectFormulaCollection formulas;
        [DatabaseField]
        [RefMapId(RefMappingIdentifier.FormulaProjectFormula)]
        public FormulaProjectFormulaCollection Formulas
        {
            get => formulas;
            set
            {
                if (object.Equals(formulas, value)) return;
                // IsLarge and UsedFormulas both read this collection. They are re-announced only
                // when the collection instance is replaced, not when items inside it change.
                formulas = value; NotifyOfPropertyChange(nameof(IsLarge));
                NotifyOfPropertyChange(nameof(UsedFormulas));
                NotifyOfPropertyChange();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public IEnumerable<FormulaProjectFormula> UsedFormulas => Formulas.Where(x => x.Use);

        /// <summary>
        /// Delegate supplied from outside and excluded from JSON. This class only stores it and
        /// never invokes it.
        /// </summary>
        Func<IScriptFormulaProjectFormulas> getScriptFormulas;
        [Newtonsoft.Json.JsonIgnore]
        public Func<IScriptFormulaProjectFormulas> GetScriptFormulas
        {
            get => getScriptFormulas;
            set
            {
                if (object.Equals(getScriptFormulas, value)) return;
                getScriptFormulas = value; NotifyOfPropertyChange();
            }
        }

        FormulaProjectMaterialCollection materials;
        /// <summary>
        /// Stored materials. A new instance only raises its own notification, because nothing else
        /// here depends on it.
        /// </summary>
        [DatabaseField]
        [RefMapId(RefMappingIdentifier.FormulaProjectMaterial)]
        public FormulaProjectMaterialCollection Materials
        {
            get => materials;
            set
            {
                if (object.Equals(materials, value)) return;
                materials = value; NotifyOfPropertyChange();
            }
        }

        FormulaProjectNutrientCollection nutrients;
        /// <summary>
        /// Not a database field and reset by InitializeInternalLists, so it holds only in-memory
        /// state.
        /// </summary>
        public FormulaProjectNutrientCollection Nutrients
        {
            get => nutrients;
            set
            {
                if (object.Equals(nutrients, value)) return;
                nutrients = value; NotifyOfPropertyChange();
            }
        }

        List<int> nutrientSequenceFromConstraints;
        /// <summary>
        /// Reset to an empty list by InitializeInternalLists. It is only stored and announced here.
        /// </summary>
        public List<int> NutrientSequenceFromConstraints
        {
            get => nutrientSequenceFromConstraints;
            set
            {
                if (object.Equals(nutrientSequenceFromConstraints, value)) return;
                nutrientSequenceFromConstraints = value; NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Created along with the object, so it is non-null even before InitializeFormulaProject
        /// runs.
        /// </summary>
        OverwritableCollection<SubWorkingCopy> subWorkingCopies = new OverwritableCollection<SubWorkingCopy>();
        public OverwritableCollection<SubWorkingCopy> SubWorkingCopies
        {
            get => subWorkingCopies;
            set
            {
                if (object.Equals(subWorkingCopies, value)) return;
                subWorkingCopies = value;
                // Also raised under the IHasSubWorkingCopies-qualified name, because the explicit
                // interface member below exposes the same collection.
                NotifyOfPropertyChange("Norrorel.Framework.WorkingCopies.IHasSubWorkingCopies.SubWorkingCopies");
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Implementation of SubWorkingCopies. 
        /// In this way is not available in the model and UI.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        IEnumerable<SubWorkingCopy> IHasSubWorkingCopies.SubWorkingCopies => SubWorkingCopies;


        /// <summary>
        /// Information field for Pricelist.
        /// </summary>
        ExtraInformationTypedValue pricelistOnTop = new ExtraInformationTypedValue
        {
            DataTypeName = NorrorelDataType.Text.Name,
            ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.PriceList.TranslateToken.Name,
            InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.PriceList
        };
        /// <summary>
        /// information field for Pricelist.
        /// </summary>
        public ExtraInformationTypedValue PricelistOnTop
        {
            // Starts as a text-typed value whose description token and on-top property both come
            // from FormulaTemplateInformationOnTopProperty.PriceList.
            get => pricelistOnTop;
            set
            {
                if (object.Equals(pricelistOnTop, value)) return;
                pricelistOnTop = value; NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Information field for PricelistConcenrate.
        /// </summary>
        ExtraInformationTypedValue pricelistConcentrateOnTop = new ExtraInformationTypedValue
        {
            DataTypeName = NorrorelDataType.Text.Name,
            ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.PriceListConcentrate.TranslateToken.Name,
            InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.PriceListConcentrate
        };
        public ExtraInformationTypedValue PricelistConcentrateOnTop
        {
            // Starts as a text-typed value tied to the PriceListConcentrate on-top property.
            get => pricelistConcentrateOnTop;
            set
            {
                if (object.Equals(pricelistConcentrateOnTop, value)) return;
                pricelistConcentrateOnTop = value; NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Information field for BatchWeight
        /// </summary>
        ExtraInformationTypedValue visualBatchWeightOnTop = new ExtraInformationTypedValue
        {
            DataTypeName = NorrorelDataType.Numeric.Name,
            NumberOfDecimals = 2,
            ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.BatchWeight.TranslateToken.Name,
            InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.BatchWeight
        };
        public ExtraInformationTypedValue VisualBatchWeightOnTop
        {
            // Starts as a numeric value with two decimals, tied to the BatchWeight on-top
            // property.
            get => visualBatchWeightOnTop;
            set
            {
                if (object.Equals(visualBatchWeightOnTop, value)) return;
                visualBatchWeightOnTop = value; NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The name is stored and OverviewParameters is looked up from it, so only this string has
        /// to be set.
        /// </summary>
        string overviewParametersName;
        [Newtonsoft.Json.JsonIgnore]
        [EnumNameField(nameof(OverviewParameters))]
        public string OverviewParametersName
        {
            get => overviewParametersName;
            set
            {
                if (string.Equals(overviewParametersName, value, StringComparison.Ordinal)) return;
                overviewParametersName = value;
                NotifyOfPropertyChange(nameof(OverviewParameters));
                NotifyOfPropertyChange();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public BestmixFormulaProjectOverviewParameters OverviewParameters => BestmixFormulaProjectOverviewParameters.GetByName(OverviewParametersName);

        string memo;
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Memo))]
        public string Memo
        {
            get => memo;
            set
            {
                // The comparison is case sensitive, so a memo that differs only in letter case is
                // stored and raises a notification.
                if (string.Equals(memo, value, StringComparison.Ordinal)) return;
                memo = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Plain nullable id, only stored and announced by this class.
        /// </summary>
        int? nutrientSelectionTableId;
        /// <summary>
        /// The selectButton for this table is only available in non material select mode.
        /// </summary>
        public int? NutrientSelectionTableId
        {
            get => nutrientSelectionTableId;
            set
            {
                if (Nullable.Equals(nutrientSelectionTableId, value))
                    return;

                nutrientSelectionTableId = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Report rows that this class only stores. It never fills or reads them.
        /// </summary>
        List<ReportMaterialCompositionConsumptionRow> reportMaterialCompositionConsumption;
        public List<ReportMaterialCompositionConsumptionRow> ReportMaterialCompositionConsumption
        {
            get => reportMaterialCompositionConsumption;
            set
            {
                if (object.Equals(reportMaterialCompositionConsumption, value))
                    return;
                reportMaterialCompositionConsumption = value;
                NotifyOfPropertyChange();
            }
        }

        #endregion IHasInputResultOnTopParameters

        #region IHasReportCustomer

        /// <summary>
        /// Set to a fresh instance by InitializeInternalLists. The explicit IHasReportData member
        /// returns this same object.
        /// </summary>
        ReportFormulaProjectData reportData;
        public ReportFormulaProjectData ReportData
        {
            get => reportData;
            set
            {
                if (object.Equals(reportData, value)) return;
                reportData = value;
                // Raised under the interface-qualified name as well, so bindings made through
                // IHasReportData refresh too.
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasReportData.ReportData");
                NotifyOfPropertyChange();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string ReportFormulaProjectType => DomainSubType.TranslateToken.TokenTranslatedValue;

        [Newtonsoft.Json.JsonIgnore]
        public override string DisplayValue => Code + " - " + DescriptionOrNoDescription + (CustomerId == -1 ? "" : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription);

        /// <summary>
        /// Optional override of which customer appears on reports. CustomerForReport prefers it
        /// over CustomerId.
        /// </summary>
        int? reportCustomerId;
        [ProtectedField]
        [FieldToken(nameof(BestmixToken.Field_ReportCustomer))]
        [DatabaseField]
        [AlwaysAvailableField]
        public int? ReportCustomerId
        {
            get => reportCustomerId;
            set
            {
                if (Nullable.Equals(reportCustomerId, value)) return;
                // CustomerForReport reads ReportCustomer first, so it has to be re-announced with
                // it.
                reportCustomerId = value; NotifyOfPropertyChange(nameof(ReportCustomer));
                NotifyOfPropertyChange(nameof(CustomerForReport));
                NotifyOfPropertyChange();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_ReportCustomer))]
        [OverviewField(11, nameof(ListCustomer.DescriptionOrNoDescription))]
        public ListCustomer ReportCustomer
        {
            // Resolved from the nullable id on every read.
            get => GetListObject<ListCustomer>(ReportCustomerId);
        }

        /// <summary>
        /// Helper function to give back the customer that needs to be used on a report. <see cref="ReportCustomer"/> is used when filled in.
        /// When not filled in <see cref="IHasCustomer.Customer"/> is used, when this is also not available the <see cref="Customer"/> is asked from DefaultCustomer.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ListCustomer CustomerForReport => Helpers.DomainReportHelper.GetCustomerForReport(ReportCustomer ?? Customer);

        #endregion IHasReportCustomer

        #region IHasDomainSubType

        /// <summary>
        /// Required, and read-only once the entity exists. DomainSubType and
        /// ReportFormulaProjectType are both derived from it.
        /// </summary>
        string domainSubTypeName;
        [ProtectedField]
        [DatabaseField]
        [RequiredField]
        [AlwaysAvailableField]
        [ReadOnlyForExistingEntity]
        [EnumNameField(nameof(DomainSubType))]
        [FieldToken(nameof(BestmixToken.Field_Type))]
        public string DomainSubTypeName
        {
            get => domainSubTypeName;
            set
            {
                if (string.Equals(domainSubTypeName, value, StringComparison.Ordinal)) return;
                domainSubTypeName = value;
                NotifyOfPropertyChange(nameof(DomainSubType));
                NotifyOfPropertyChange(nameof(ReportFormulaProjectType));
                NotifyOfPropertyChange();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        #endregion IHasDomainSubType

        #region IHasReportData

        /// <summary>
        /// Explicit interface member that stores through the public ReportData property, so the
        /// public notifications also fire.
        /// </summary>
        IReportData IHasReportData.ReportData
        {
            get => ReportData;
            set
            {
                if (object.Equals(ReportData, value)) return;
                // A value of any other IReportData type becomes null through the as cast and is
                // stored as null.
                ReportData = value as ReportFormulaProjectData;
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasReportData.ReportData");
            }
        }

        #endregion IHasReportData

        #region IHasEquation

        [Newtonsoft.Json.JsonIgnore]
        public int? EquationId => null;

        [Newtonsoft.Json.JsonIgnore]
        public ListEquation Equation => null;

        #endregion IHasEquation

        #region IRefreshMaterials

        bool materialsAreRefreshed;
        /// <summary>
        /// These three flags are only stored and announced here. Nothing in this class sets or
        /// reads them.
        /// </summary>
        public bool MaterialsAreRefreshed
        {
            get => materialsAreRefreshed;
            set
            {
                if (materialsAreRefreshed == value) return;

                materialsAreRefreshed = value;

                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Plain flag that only raises its own notification when it changes.
        /// </summary>
        bool hasRemovedMaterials;
        public bool HasRemovedMaterials
        {
            get => hasRemovedMaterials;
            set
            {
                if (hasRemovedMaterials == value) return;

                hasRemovedMaterials = value;

                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Plain flag that only raises its own notification when it changes.
        /// </summary>
        bool hasDuplicateSubRecipesChanges;
        public bool HasDuplicateSubRecipesChanges
        {
            get => hasDuplicateSubRecipesChanges;
            set
            {
                if (hasDuplicateSubRecipesChanges == value) return;

                hasDuplicateSubRecipesChanges = value;

                NotifyOfPropertyChange();
            }
        }

        #endregion IRefreshMaterials

        #region IHasPermissionVersion

        /// <summary>
        /// Has no backing field. It is derived from CustomerId on each read, which is why the
        /// CustomerId setter announces it.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [PermissionVersionProperty(0, typeof(Bestmix.Domain.NorrorelEnums.PermissionVersions.HasCustomerPermissionVersion))]
        [AlwaysAvailableField]
        public string CustomerPermissionVersionName
        {
            get
            {
                // Maps the customer id to a version name: 0 gives null, -1 gives General, and any
                // other value gives Customer. That includes other negative values, so -5 also
                // gives Customer.
                switch (CustomerId)
                {
                    case 0:
                        {
                            return null;
                        }
                    case -1:
                        {
                            return HasCustomerPermissionVersion.General.Name;
                        }
                    default:
                        {
                            return HasCustomerPermissionVersion.Customer.Name;
                        }

                }
            }
        }

        /// <summary>
        /// Resolved from the name on each read. It follows whatever the name lookup returns for the
        /// null produced when CustomerId is 0.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Bestmix.Domain.NorrorelEnums.PermissionVersions.HasCustomerPermissionVersion CustomerPermissionVersion => Bestmix.Domain.NorrorelEnums.PermissionVersions.HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);

        /// <summary>
        /// Null-conditional, so it becomes null whenever CustomerPermissionVersion is null.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string PermissionVersionName => CustomerPermissionVersion?.Name;

        #endregion IHasPermissionVersion

        #region ChangeManagement

        /// <summary>
        /// A set, so marking the same formula dirty twice records its id only once. Changes made
        /// through Add do not pass through the setter and raise no notification.
        /// </summary>
        HashSet<int> changedFormulaIds = new HashSet<int>();
        /// <summary>
        /// When all history is lost this field is sorted out.
        /// </summary>
        public HashSet<int> ChangedFormulaIds
        {
            get => changedFormulaIds;
            set
            {
                if (object.Equals(changedFormulaIds, value)) return;
                changedFormulaIds = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Created along with the object, so the Mark methods can use it without prior
        /// initialization.
        /// </summary>
        FormulaProjectChangeManagement changeManagement = new FormulaProjectChangeManagement();
        public void MarkConstraintsAsDirty(int changedFormulaId)
        {
            // The formula id is recorded before the Constraints flag is set. Both changes happen
            // in place and raise no property notification.
            ChangedFormulaIds.Add(changedFormulaId);
            ChangeManagement.FormulaProjectChanges.MakeDirty(Enums.FormulaProjectChanges.Constraints);
        }

        public void MarkPricesAsDirty(int changedFormulaId)
        {
            // Same as MarkConstraintsAsDirty, but it flags Prices instead.
            ChangedFormulaIds.Add(changedFormulaId);
            ChangeManagement.FormulaProjectChanges.MakeDirty(Enums.FormulaProjectChanges.Prices);
        }

        /// <summary>
        /// Serialized under the short JSON name "CM", so that key has to stay stable for stored
        /// data to keep reading back.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("CM")]
        public FormulaProjectChangeManagement ChangeManagement
        {
            get => changeManagement;
            set
            {
                if (object.Equals(changeManagement, value)) return;
                changeManagement = value;
                NotifyOfPropertyChange();
            }

        }
        #endregion ChangeManagement

        #region IEntityLock

        /// <summary>
        /// Nullable group id that is only stored and announced. Nothing in this class reads it.
        /// </summary>
        int? entityLockGroupId;
        public int? EntityLockGroupId
        {
            get => entityLockGroupId;
            set
            {
                if (Nullable.Equals(entityLockGroupId, value)) return;
                entityLockGroupId = value;    
                NotifyOfPropertyChange();
            }
        }
        #endregion IEntityLock
    }
}
