#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Procision
{

    #region Procision

    public class ProductionOrderTemplateRowModel : IFullRowModel
    {
        /// <summary>
        /// Computed from a fixed constant rather than stored, so it is excluded from JSON and is
        /// the same for every instance.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DomainType => BestmixDomainType.ProductionOrderTemplate;

        [JsonIgnore]
        public string DomainTypeName => DomainType.Name;

        public int Id { get; set; }

        public byte[] Timestamp { get; set; }

        public DateTime CreatedOn { get; set; }

        public string CreatedBy { get; set; }

        public DateTime ModifiedOn { get; set; }

        public string ModifiedBy { get; set; }

        public string Code { get; set; }

        public string DescriptionJson { get; set; }

        public string ExtendedDescriptionJson { get; set; }

        public int FolderId { get; set; }

        public string DomainSubTypeName { get; set; }

        /// <summary>
        /// Nullable foreign keys such as this one are copied unchanged, so a null here stays null
        /// on the domain object.
        /// </summary>
        public int? ProductionLineId { get; set; }

        public int? IngredientPricelistId { get; set; }

        public string CompositionViewName { get; set; }

        public string NutrientSelectionTableJson { get; set; }

        public string ReportDefinitionSelectionJson { get; set; }

        public string SettingsJson { get; set; }

        public string ExtraParameterInformationValuesJson { get; set; }

        public string ExtraGeneralParameterInformationValuesJson { get; set; }

        public string ExtraNutrientInformationValuesJson { get; set; }

        public string ParameterSelectionsJson { get; set; }

        public bool ShowDisplayUnitOnTop { get; set; }

        public int? EquationId { get; set; }

        public string ExecuteEquationTriggerName { get; set; }

        /// <summary>
        /// Nullable numeric settings keep null as a separate state from zero, and the conversion
        /// passes that state through unchanged.
        /// </summary>
        public double? ToleranceOnTotalQuantity { get; set; }

        public bool UseProductCompositionAsConstraints { get; set; }

        public bool AssignProductVersionManually { get; set; }

        public int? ApproveConfigurationId { get; set; }

        public string OptimizationTypeName { get; set; }

        public string LeadingWeightName { get; set; }

        public string ProductionParameterConstraintsInIncludeName { get; set; }

        public double? AllowedDeviation { get; set; }

        public bool MandatoryNST { get; set; }

        public string NstSelectionTypeName { get; set; }

        public string NutrientSelectionTableFolderJson { get; set; }

        public int? DefaultNutrientSelectionTableId { get; set; }

        public string NutrientSelectionTypeName { get; set; }

        public string NutrientSelectionValuesJson { get; set; }

        public string ProductSelectionTypeName { get; set; }

        public string ProductMasterFolderSelectionsJson { get; set; }

        /// <summary>
        /// Builds a new ProductionOrderTemplate from this row. Plain columns are assigned directly,
        /// and each JSON column is deserialized with FromDbJson into the matching collection or
        /// settings type. The row model itself is not changed, so calling this twice gives two
        /// separate domain objects.
        /// </summary>
        public ProductionOrderTemplate ToDomainObject()
        {
            // Ts becomes the decimal text of the first eight timestamp bytes, read as a signed
            // Int64 in the machine's byte order; for example, bytes 01 00 00 00 00 00 00 00 on a
            // little-endian machine give "1". SettingsJson maps to TemplateSettings, and
            // NutrientSelectionTableFolderJson maps to an EntityIdBlobCollection.
            return new ProductionOrderTemplate
            {
                Id = Id,
                Code = Code,
                Ts = BitConverter.ToInt64(Timestamp, 0).ToString(),
                Description = DescriptionJson.FromDbJson<MultiLanguageText>(),
                ExtendedDescription = ExtendedDescriptionJson.FromDbJson<MultiLanguageText>(),
                CreatedOn = CreatedOn,
                CreatedBy = CreatedBy,
                ModifiedOn = ModifiedOn,
                ModifiedBy = ModifiedBy,
                FolderId = FolderId,
                DomainSubTypeName = DomainSubTypeName,
                ProductionLineId = ProductionLineId,
                IngredientPricelistId = IngredientPricelistId,
                ApproveConfigurationId = ApproveConfigurationId,
                CompositionViewName = CompositionViewName,
                ShowDisplayUnitOnTop = ShowDisplayUnitOnTop,
                NutrientSelectionTables = NutrientSelectionTableJson.FromDbJson<NutrientSelectionTableSelectionValueCollection>(),
                NutrientSelectionTableFolders = NutrientSelectionTableFolderJson.FromDbJson<EntityIdBlobCollection>(),
                MandatoryNST = MandatoryNST,
                NutrientSelectionTypeName = NutrientSelectionTypeName,
                NutrientSelectionValues = NutrientSelectionValuesJson.FromDbJson<NutrientSelectionValueCollection>(),
                TemplateSettings = SettingsJson.FromDbJson<ProductionOrderTemplateSettings>(),
                ReportDefinitionSelections = ReportDefinitionSelectionJson.FromDbJson<ReportDefinitionSelectionValueCollection>(),
                ExtraGeneralParameterInformationValues = ExtraGeneralParameterInformationValuesJson.FromDbJson<ExtraGeneralParameterInformationValueCollection>(),
                ExtraNutrientInformationValues = ExtraNutrientInformationValuesJson.FromDbJson<ExtraNutrientInformationValueCollection>(),
                ExtraParameterInformationValues = ExtraParameterInformationValuesJson.FromDbJson<ExtraParameterInformationValueCollection>(),
                ParameterSelections = ParameterSelectionsJson.FromDbJson<ParameterSelectionValueCollection>(),
                EquationId = EquationId,
                ExecuteEquationTriggerName = ExecuteEquationTriggerName,
                ToleranceOnTotalQuantity = ToleranceOnTotalQuantity,
                AssignProductVersionManually = AssignProductVersionManually,
                UseProductCompositionAsConstraints = UseProductCompositionAsConstraints,
                OptimizationTypeName = OptimizationTypeName,
                LeadingWeightName = LeadingWeightName,
                ProductionParameterConstraintsInIncludeName = ProductionParameterConstraintsInIncludeName,
                AllowedDeviation = AllowedDeviation,
                NstSelectionTypeName = NstSelectionTypeName,
                DefaultNutrientSelectionTableId = DefaultNutrientSelectionTableId,
                ProductSelectionTypeName = ProductSelectionTypeName,
                ProductMasterFolderSelections = ProductMasterFolderSelectionsJson.FromDbJson<ProductMasterFolderSelectionValueCollection>()
            };
        }
    }

    #endregion

    #region Procision

    public class ProductMasterTemplateRowModel
    {

        /// <summary>
        /// Excluded from serialization. It returns the fixed domain type value written here,
        /// whatever the row contents.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DomainType => BestmixDomainType.ProductionOrderTemplate;

        [JsonIgnore]
        public string DomainTypeName => DomainType.Name;

        public int Id { get; set; }

        public byte[] Timestamp { get; set; }

        public DateTime CreatedOn { get; set; }

        public string CreatedBy { get; set; }

        public DateTime ModifiedOn { get; set; }

        public string ModifiedBy { get; set; }

        public string Code { get; set; }

        public string DescriptionJson { get; set; }

        public string ExtendedDescriptionJson { get; set; }

        public int FolderId { get; set; }

        public string DomainSubTypeName { get; set; }

        public int? IngredientPricelistId { get; set; }

        /// <summary>
        /// Nullable, so a template can leave the batch weight unset instead of storing zero.
        /// </summary>
        public double? BatchWeight { get; set; }

        public bool ActivateNewProduct { get; set; }

        public string UsePriceOptionName { get; set; }

        public string UseAnalysisOptionName { get; set; }

        public int? RequirementsEquationId { get; set; }

        public int? EvaluationEquationId { get; set; }

        public int? FinancialEquationId { get; set; }

        /// <summary>
        /// Deserialized as ProductMasterTemplateSettings, which is a different settings type from
        /// the production order row's.
        /// </summary>
        public string SettingsJson { get; set; }

        public string ParameterSelectionsJson { get; set; }

        public string NutrientSelectionTableJson { get; set; }

        public string ReportDefinitionSelectionJson { get; set; }

        public  string ExtraParameterInformationValuesJson { get; set; }

        public string ExtraNutrientInformationValuesJson { get; set; }

        public string ExtraGeneralParameterInformationValuesJson { get; set; }

        public bool ShowDisplayUnitOnTop { get; set; }

        public bool Premix { get; set; }
        
        public int? UserSettingsTableId { get; set; }
    
        /// <summary>
        /// Gets or sets the mandatory nst.
        /// </summary>
        /// <value>The mandatory nst.</value>
        public bool MandatoryNST { get; set; }

        /// <summary>
        /// Gets or sets the perform ghs classification.
        /// </summary>
        /// <value>The perform ghs classification.</value>
        public bool PerformGhsClassification { get; set; }
        
        public string NstSelectionTypeName { get; set; }
        
        public string NutrientSelectionTableFolderJson { get; set; }
        
        public int? DefaultNutrientSelectionTableId { get; set; }

        /// <summary>
        /// Creates a ProductMasterTemplate by copying every scalar column and parsing every JSON
        /// column. Ts gets the same Int64-to-string treatment as the production order row.
        /// </summary>
        public ProductMasterTemplate ToDomainObject()
        {
            // SettingsJson becomes TemplateSettings and NutrientSelectionTableFolderJson becomes
            // NutrientSelectionTableFolders. The remaining JSON columns map to properties named
            // after them without the Json suffix.
            return new ProductMasterTemplate
            {
                Id = Id,
                Code = Code,
                Ts = BitConverter.ToInt64(Timestamp, 0).ToString(),
                Description = DescriptionJson.FromDbJson<MultiLanguageText>(),
                ExtendedDescription = ExtendedDescriptionJson.FromDbJson<MultiLanguageText>(),
                CreatedOn = CreatedOn,
                CreatedBy = CreatedBy,
                ModifiedOn = ModifiedOn,
                ModifiedBy = ModifiedBy,
                FolderId = FolderId,
                DomainSubTypeName = DomainSubTypeName,
                IngredientPricelistId = IngredientPricelistId,
                BatchWeight = BatchWeight,
                ActivateNewProduct = ActivateNewProduct,
                UsePriceOptionName = UsePriceOptionName,
                UseAnalysisOptionName = UseAnalysisOptionName,
                RequirementsEquationId = RequirementsEquationId,
                EvaluationEquationId = EvaluationEquationId,
                FinancialEquationId = FinancialEquationId,
                TemplateSettings = SettingsJson.FromDbJson<ProductMasterTemplateSettings>(),
                ParameterSelections = ParameterSelectionsJson.FromDbJson<ParameterSelectionValueCollection>(),
                NutrientSelectionTables = NutrientSelectionTableJson.FromDbJson<NutrientSelectionTableSelectionValueCollection>(),
                ReportDefinitionSelections = ReportDefinitionSelectionJson.FromDbJson<ReportDefinitionSelectionValueCollection>(),
                ExtraParameterInformationValues = ExtraParameterInformationValuesJson.FromDbJson<ExtraParameterInformationValueCollection>(),
                ExtraNutrientInformationValues = ExtraNutrientInformationValuesJson.FromDbJson<ExtraNutrientInformationValueCollection>(),
                ExtraGeneralParameterInformationValues = ExtraGeneralParameterInformationValuesJson.FromDbJson<ExtraGeneralParameterInformationValueCollection>(),
                ShowDisplayUnitOnTop = ShowDisplayUnitOnTop,
                Premix = Premix,
                UserSettingsTableId = UserSettingsTableId,
                MandatoryNST = MandatoryNST,
                PerformGhsClassification = PerformGhsClassification,
                NstSelectionTypeName = NstSelectionTypeName,
                NutrientSelectionTableFolders = NutrientSelectionTableFolderJson.FromDbJson<EntityIdBlobCollection>(),
                DefaultNutrientSelectionTableId = DefaultNutrientSelectionTableId
            };
        }
    }

    #endregion

    #region ProcisionOnlineJobGenerator

    /// <summary>
    /// Immutable composite key pairing a production order id with a product master id. It has value
    /// equality, so it can serve as a dictionary or set key.
    /// </summary>
    public class ProductionOrderWithProductMasterKey
    {

        /// <summary>
        /// Newtonsoft uses this constructor on deserialization, matching JSON names to the
        /// parameter names so the get-only properties can be filled.
        /// </summary>
        [JsonConstructor]
        public ProductionOrderWithProductMasterKey(int productionOrderId, int productMasterId)
        {
            ProductionOrderId = productionOrderId;
            ProductMasterId = productMasterId;
        }


        public int ProductionOrderId { get; }

        public int ProductMasterId { get; }

        /// <summary>
        /// Two keys are equal only when both ids match; for example, (12, 7) equals (12, 7) but not
        /// (12, 8). The caller must pass a non-null instance.
        /// </summary>
        protected bool Equals(ProductionOrderWithProductMasterKey other)
        {
            return ProductionOrderId == other.ProductionOrderId
                   && ProductMasterId == other.ProductMasterId;
        }

        /// <summary>
        /// Null gives false and the same reference gives true before any ids are compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an instance of a derived class never equals
            // a base instance even when both ids match.
            if (obj.GetType() != GetType()) return false;

            return Equals((ProductionOrderWithProductMasterKey)obj);
        }

        /// <summary>
        /// Uses null-propagation, so two null operands compare equal (null == null on int? is
        /// true). One null and one non-null operand compare unequal because a null int? never
        /// equals a value.
        /// </summary>
        public static bool operator ==(ProductionOrderWithProductMasterKey a, ProductionOrderWithProductMasterKey b)
        {
            return a?.ProductionOrderId == b?.ProductionOrderId
                   && b?.ProductMasterId == a?.ProductMasterId;
        }

        /// <summary>
        /// Defined as the negation of ==, so the null handling above carries over unchanged.
        /// </summary>
        public static bool operator !=(ProductionOrderWithProductMasterKey a, ProductionOrderWithProductMasterKey b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Adds the two ids and XORs the sum with 11, so keys that Equals treats as equal always
        /// get the same hash. For example, (5, 7) gives 12 ^ 11 = 7. Swapped pairs such as (7, 5)
        /// give the same hash but are not equal.
        /// </summary>
        public override int GetHashCode()
        {
            return (ProductionOrderId.GetHashCode() + ProductMasterId) ^ 11;
        }

        /// <summary>
        /// Formats as the order id followed by the labelled master id; for example, (12, 7) gives
        /// "12 ProductMasterId:7".
        /// </summary>
        public override string ToString()
        {
            return $"{ProductionOrderId} ProductMasterId:{ProductMasterId}";
        }

    }

    /// <summary>
    /// Read-only bundle of a main production order, its included orders, the linked product and a
    /// previous order. The constructor stores the arguments as given, without null checks or
    /// copying the list.
    /// </summary>
    public class ProductionOrderWithRelatedEntities
    {
        public ProductionOrderWithRelatedEntities(ProductionOrder mainProductionOrder, List<ProductionOrder> includedProductionOrders, Product linkedProduct, ProductionOrder previousProductionOrder)
        {
            MainProductionOrder = mainProductionOrder;
            IncludedProductionOrders = includedProductionOrders;
            LinkedProduct = linkedProduct;
            PreviousProductionOrder = previousProductionOrder;
        }

        public ProductionOrder MainProductionOrder { get; }
        public List<ProductionOrder> IncludedProductionOrders { get; }
        public Product LinkedProduct { get; }
        public ProductionOrder PreviousProductionOrder { get; }
    }

    #endregion

    #region Procision 2

    /// <summary>
    /// Per-production-line rules plus a flag for whether constraints may be relaxed.
    /// </summary>
    public class RulesAndSettingsForProductionLine
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="RulesAndSettingsForProductionLine"/> class.
        /// </summary>
        public RulesAndSettingsForProductionLine()
        {
            // Parameterless construction starts with an empty rule list and relaxation allowed.
            this.ProductionRules = [];
            this.AllowConstraintRelaxation = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RulesAndSettingsForProductionLine"/> class.
        /// </summary>
        /// <param name="productionRules">The production rules.</param>
        /// <param name="allowConstraintRelaxation">Whether constraint relaxation is allowed.</param>
        /// <exception cref="ArgumentNullException">productionRules</exception>
        [JsonConstructor]
        public RulesAndSettingsForProductionLine(List<ProductionRule> productionRules, bool allowConstraintRelaxation)
        {
            // On Newtonsoft deserialization, a missing productionRules value arrives as null and
            // throws here. A missing allowConstraintRelaxation arrives as false, which differs
            // from the parameterless constructor's default of true.
            this.ProductionRules = productionRules ?? throw new ArgumentNullException(nameof(productionRules));
            this.AllowConstraintRelaxation = allowConstraintRelaxation;
        }

        /// <summary>
        /// Gets the production rules.
        /// </summary>
        /// <value>The production rules.</value>
        public List<ProductionRule> ProductionRules { get; }

        /// <summary>
        /// Gets whether constraint relaxation is allowed.
        /// </summary>
        public bool AllowConstraintRelaxation { get; }
    }

    /// <summary>
    /// Plain list of lot material values, given its own type so scripts can refer to a named
    /// collection.
    /// </summary>
    public class ScriptProductionOrderLotComposition : List<ScriptProductionOrderLotCompositionValue>
    {
        public ScriptProductionOrderLotComposition()
        {

        }
    }

    /// <summary>
    /// Lot material value used during script. Analysis and parameter values are built on first use and cached, since a script is a workspace.
    /// </summary>
    [ScriptTypeName("LotMaterial")]
    public class ScriptProductionOrderLotCompositionValue : IMetaModelObject
    {
        /// <summary>
        /// Marked as the first domain key field, so identity for this object rests on Id.
        /// </summary>
        [DomainKeyField(1)]
        public int Id { get; set; }

        /// <summary>
        /// The lot.
        /// </summary>
        public Lot Lot { get; set; }

        /// <summary>
        /// Computation results.
        /// </summary>
        public CompositionValue CompositionValue { get; set; }

        /// <summary>
        /// Nr of batches abs.
        /// </summary>
        public int? NumberOfBatches { get; set; }

        /// <summary>
        /// Evapo times percentage 0-1
        /// </summary>
        public double EvaporationFactor { get; set; }


        /// <summary>
        /// Amounts as computed.
        /// </summary>
        [JsonIgnore]
        public double? AllocatedQuantity => this.CompositionValue.VisualAmountAbsoluteFE;

        /// <summary>
        /// Analysis of the lot , with caching a workspace. cached as not all structural matches are loaded at the same time and a 
        /// new version would start a new analysis.
        /// </summary>
        [JsonIgnore]
        public ScriptProductionOrderLotOverlayCollection Analysis
        {
            get
            {
                // Builds the analysis only on the first read, and only when a builder delegate is
                // assigned. Without a builder the getter returns null and tries again on later
                // reads. Once a non-null result is cached, changing Lot or BuildAnalysis has no
                // effect on what is returned.
                if (this._scriptProductionOrderLotOverlayCollection == null && this.BuildAnalysis != null)
                {
                    this._scriptProductionOrderLotOverlayCollection = this.BuildAnalysis(this.Lot);
                }

                return this._scriptProductionOrderLotOverlayCollection;
            }
        }

        /// <summary>
        /// Public delegate field the caller must assign before Analysis is first read. It receives
        /// the current Lot and returns the overlay collection that gets cached.
        /// </summary>
        public Func<Lot, ScriptProductionOrderLotOverlayCollection> BuildAnalysis;
        /// <summary>
        /// Backing cache for Analysis. Null means not built yet, or that the builder returned null.
        /// </summary>
        private ScriptProductionOrderLotOverlayCollection _scriptProductionOrderLotOverlayCollection;

        /// <summary>
        /// Available date value of a lot.
        /// </summary>
        [JsonIgnore]
        public DateTime? DateAvailable => this.Lot.AvailableDateLocal;

        /// <summary>
        /// Intake date value of a lot.
        /// </summary>
        [JsonIgnore]
        public DateTime? DateIntake => this.Lot.IntakeDateLocal;

        /// <summary>
        /// Shelflife date value of a lot.
        /// </summary>
        [JsonIgnore]
        public DateTime? DateShelfLife => this.Lot.ShelflifeDateLocal;

        /// <summary>
        /// Lot .. Code
        /// </summary>
        [JsonIgnore]
        public string LotCode => this.Lot.Code;

        /// <summary>
        /// Lot .. Description
        /// </summary>
        [JsonIgnore]
        public string LotDescription => this.Lot.Description?.ToString() ?? string.Empty;

        /// <summary>
        /// Lot . Site
        /// </summary>
        [JsonIgnore]
        public int? LotSite => this.Lot.SiteId;

        /// <summary>
        /// Material code linked to lot.
        /// </summary>
        [JsonIgnore]
        public string MaterialCode => this.Lot.LinkedMaterial.Code;

        /// <summary>
        /// Material description linked to lot.
        /// </summary>
        [JsonIgnore]
        public string MaterialDescription => this.Lot.LinkedMaterial.Description?.ToString() ?? string.Empty;

        /// <summary>
        /// Material site linked to lot.
        /// </summary>
        [JsonIgnore]
        public int? MaterialSite => (this.Lot.LinkedMaterial as IHasSite)?.SiteId;

        /// <summary>
        /// Material version linked to lot.
        /// </summary>
        [JsonIgnore]
        public int? MaterialVersion => (this.Lot.LinkedMaterial as IHasVersion)?.Version;

        /// <summary>
        /// Calculations results ..
        /// </summary>
        [JsonIgnore]
        public ParameterValueCollection ParameterValues
        {
            get
            {
                // Same lazy pattern as Analysis: the builder runs on the first read with the
                // current Lot. A non-null result is kept for all later reads, and a null result
                // leads to another build attempt next time.
                if (this._parameterValues == null && this.BuildParameterValues != null)
                {
                    this._parameterValues = this.BuildParameterValues(this.Lot);
                }

                return this._parameterValues;
            }
        }

        /// <summary>
        /// Caller-supplied builder for ParameterValues. It is assigned from outside because this
        /// class has no means of computing parameter values itself.
        /// </summary>
        public Func<Lot, ParameterValueCollection> BuildParameterValues;
        private ParameterValueCollection _parameterValues;

        /// <summary>
        /// The computed quantity per batch if any batches is selected.
        ///
        /// </summary>
        [JsonIgnore]
        public double? QuantityBatch
        {
            get
            {
                // AllocatedQuantity comes from CompositionValue, which must be set before this is
                // read. With a batch count, the quantity is divided: 1200 allocated over 4 batches
                // gives 300. A null or zero batch count returns the whole 1200, which avoids
                // dividing by zero. A null allocated quantity gives null either way.
                if (this.NumberOfBatches is not null && this.NumberOfBatches != 0)
                {
                    return this.AllocatedQuantity / this.NumberOfBatches;
                }
                else
                {
                    return this.AllocatedQuantity;
                }
            }
        }

        /// <summary>
        /// Status of a lot.
        /// </summary>
        [JsonIgnore]
        public string Status => this.Lot.Status?.HasReadPermission == true ? this.Lot.Status?.DescriptionOrNoDescription : string.Empty;

    }

    /// <summary>
    /// An analysis value by nutrient.
    /// </summary>
    /// <seealso cref="Norrorel.Framework.Blobs.BlobValue" />
    public class ScriptProductionOrderLotOverlay : BlobValue
    {
        /// <summary>
        /// Access delegates shared with the owning collection. They are only set by the
        /// three-argument constructor, so an overlay made with the parameterless constructor cannot
        /// read or write values.
        /// </summary>
        private Func<int, BestmixAnalysisBase, double?> _getAnalysisValue;
        private Action<int, BestmixAnalysisBase, double?> _setAnalysisValue;

        /// <summary>
        /// Nutrient id used both as the domain key and as the lookup argument passed to the
        /// delegates.
        /// </summary>
        private int _id;

        /// <summary>
        /// Gets the domain key.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(this.Id);

        /// <summary>
        /// Gets or sets the nutrient identifier.
        /// </summary>
        /// <value>The nutrient identifier.</value>
        [DomainKeyField(1)]
        [JsonIgnore]
        public int Id
        {
            get => this._id;
            // Private, so the id is fixed at construction. Changing it raises notifications for
            // the key and both value properties because all of them depend on the id.
            private set
            {
                this._id = value;
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("ValueOnProduct");
                this.NotifyOfPropertyChange("ValueOnDryMatter");
                this.NotifyOfPropertyChange("Id");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptProductionOrderLotOverlay" /> class.
        /// </summary>
        public ScriptProductionOrderLotOverlay()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptProductionOrderLotOverlay"/> class.
        /// </summary>
        /// <param name="nutrientId">The nutrient identifier.</param>
        /// <param name="getAnalysisValue">The get analysis value.</param>
        /// <param name="setAnalysisValue">The set analysis value.</param>
        public ScriptProductionOrderLotOverlay(int nutrientId, Func<int, BestmixAnalysisBase, double?> getAnalysisValue, Action<int, BestmixAnalysisBase, double?> setAnalysisValue)
        {
            // Sets the id through the property so change notifications fire, then stores the
            // getter and setter that will serve the value properties.
            this.Id = nutrientId;
            this._getAnalysisValue = getAnalysisValue;
            this._setAnalysisValue = setAnalysisValue;
        }

        /// <summary>
        /// Gets or sets the value on product.
        /// </summary>
        /// <value>The value on product.</value>
        [JsonIgnore]
        public double? ValueOnProduct
        {
            // Holds no stored value. Each read asks the getter delegate for this nutrient on the
            // product basis, so results reflect whatever data source the delegate reads.
            get => this._getAnalysisValue(this.Id, BestmixAnalysisBase.OnProduct);
            set
            {
                // Sends the new value, which may be null, to the setter delegate on the product
                // basis, then notifies listeners of the change.
                this._setAnalysisValue(this.Id, BestmixAnalysisBase.OnProduct, value);
                this.NotifyOfPropertyChange("ValueOnProduct");
            }
        }

        /// <summary>
        /// Gets or sets the value on dry matter.
        /// </summary>
        /// <value>The value on dry matter.</value>
        [JsonIgnore]
        public double? ValueOnDryMatter
        {
            // Same delegate lookup as ValueOnProduct, but on the dry-matter basis.
            get => this._getAnalysisValue(this.Id, BestmixAnalysisBase.OnDryMatter);
            set
            {
                // Writes through the setter delegate on the dry-matter basis and notifies only
                // this property's listeners.
                this._setAnalysisValue(this.Id, BestmixAnalysisBase.OnDryMatter, value);
                this.NotifyOfPropertyChange("ValueOnDryMatter");
            }
        }
    }

    /// <summary>
    /// Blob with nutrient analysis values.
    /// </summary>
    /// <seealso cref="Norrorel.Framework.Blobs.BlobValueCollection{ScriptProductionOrderLotOverlay}" />
    public class ScriptProductionOrderLotOverlayCollection : BlobValueCollection<ScriptProductionOrderLotOverlay>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptProductionOrderLotOverlayCollection"/> class.
        /// </summary>
        public ScriptProductionOrderLotOverlayCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptProductionOrderLotOverlayCollection"/> class.
        /// </summary>
        /// <param name="nutrients">The nutrients.</param>
        /// <param name="getAnalysisValue">The get analysis value.</param>
        /// <param name="setAnalysisValue">The set analysis value.</param>
        public ScriptProductionOrderLotOverlayCollection(
            IEnumerable<INutrient> nutrients,
            Func<int, BestmixAnalysisBase, double?> getAnalysisValue,
            Action<int, BestmixAnalysisBase, double?> setAnalysisValue)
        {
            // Adds one overlay per supplied nutrient, in enumeration order, and all of them share
            // the same getter and setter. An empty sequence gives an empty collection, and
            // duplicate nutrient ids are not removed here.
            this.AddRange(nutrients.Select(x => new ScriptProductionOrderLotOverlay(x.Id, getAnalysisValue, setAnalysisValue)));
        }
    }
    #endregion

}
