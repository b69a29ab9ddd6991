using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas;

public class RecipeTemplateRowModel : IFullRowModel
{

    /// <summary>
    /// Computed on each read and marked JsonIgnore, so it is never written to or read from JSON. It
    /// reports the recipe-template type whatever the row contains.
    /// </summary>
    [JsonIgnore]
    public NorrorelDomainType DomainType => BestmixDomainType.RecipeTemplate;

    /// <summary>
    /// Derived from DomainType, so it shares the same fixed value and is also left out of JSON.
    /// </summary>
    [JsonIgnore]
    public string DomainTypeName => DomainType.Name;
    
    public int Id { get; set; }
    public byte[]? Timestamp { get; set; }
    public DateTime CreatedOn { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime ModifiedOn { get; set; }
    public string? ModifiedBy { get; set; }
    
    public string? Code { get; set; } = null;
    public string? DescriptionJson { get; set; }
    public string? ExtendedDescriptionJson { get; set; }
    /// <summary>
    /// FolderId is a plain int, so an unset row carries 0 rather than null.
    /// </summary>
    public int FolderId { get; set; }
    public string? DomainSubTypeName { get; set; }
    
    /// <summary>
    /// The nullable ids and values default to null, meaning not set, and pass to the domain object
    /// unchanged, null included.
    /// </summary>
    public int? AnimalTypeId { get; set; } = null;
    public int? IngredientPricelistId { get; set; } = null;
    public double? BatchWeight { get; set; } = null;
    public int? ReferenceNutrientId { get; set; } = null;
    public double? ReferenceNutrientValue { get; set; } = null;
    /// <summary>
    /// Boolean flags default to false and are copied directly without conversion.
    /// </summary>
    public bool OptimizeMinPricePerRefNutr { get; set; } = false;
    /// <summary>
    /// Parsed into the domain object's NutrientSelectionTables, not into a property with this
    /// column's name.
    /// </summary>
    public string? NutrientSelectionTableJson { get; set; } = null;
    public string? ParameterSelectionsJson { get; set; } = null;
    /// <summary>
    /// Becomes TemplateSettings. It has no explicit initializer, but its default is still null,
    /// like the columns around it.
    /// </summary>
    public string? SettingsJson { get; set; }
    public int? ConstraintsParameterId { get; set; } = null;
    /// <summary>
    /// Parsed into a ParameterRecipeTemplateConstraintValueCollection assigned to
    /// ParameterConstraints.
    /// </summary>
    public string? ParameterConstraintsJson { get; set; } = null;
    public int? UndefinedParameterValueFormulaId { get; set; } = null;
    public string? ModelAnimalGroupName { get; set; } = null;
    public int? RequirementsEquationId { get; set; } = null;
    public int? EvaluationEquationId { get; set; } = null;
    public int? FinancialEquationId { get; set; } = null;
    public int? OptimizationEquationId { get; set; } = null;
    public bool SetReferenceWhenOpeningFormula { get; set; } = false;
    public string? CompositionStateName { get; set; } = null;
    public string? CompositionStateIncName { get; set; } = null;
    public bool AutocorrectHighestAmount { get; set; } = false;
    public string? ExtraParameterInformationValuesJson { get; set; } = null;
    public string? ExtraGeneralParameterInformationValuesJson { get; set; } = null;
    public string? ExtraNutrientInformationValuesJson { get; set; } = null;
    public string? NutritionalInfoSettingsJson { get; set; } = null;
   
    /// <summary>
    /// The three evaporation columns are independent nullable values copied unchanged; no relation
    /// between them is checked here.
    /// </summary>
    public string? EvaporationMethodName { get; set; } = null;
    public double? Evaporation { get; set; } = null;
    public double? EvaporationTill { get; set; } = null;
    
    public bool BlockedRecipe { get; set; } = false;
    public bool UseProduct { get; set; } = false;
    public bool ShowDisplayUnitOnTop { get; set; } = false;
    public bool Premix { get; set; } = false;
    public int? UserSettingsTableId { get; set; } = null;
    public bool MandatoryNST { get; set; } = false;
    public string? PricelistSourceName { get; set; } = null;
    public bool SwingUseConstraints { get; set; } = false;
    public string? LibraryValuesJson { get; set; } = null;
    public int? PushPullFrameworkId { get; set; } = null;
    public string? NstSelectionTypeName { get; set; } = null;
    /// <summary>
    /// Parsed as an EntityIdBlobCollection and assigned to NutrientSelectionTableFolders.
    /// </summary>
    public string? NutrientSelectionTableFolderJson { get; set; } = null;
    public int? DefaultNutrientSelectionTableId { get; set; } = null;
    
    /// <summary>
    /// These two nutrient-selection columns are mapped the same way as the others: the name passes
    /// through and the JSON becomes NutrientSelectionValues.
    /// </summary>
    public string? NutrientSelectionTypeName { get; set; } = null;
    public string? NutrientSelectionValuesJson { get; set; } = null;
    public int? ReferenceRecipeId { get; set; } = null;
    public bool UseProductFromReferenceRecipe { get; set; } = false;
    public int? SwingPeriod { get; set; } = null;
    public string? AllergenSelectionTablesJson { get; set; } = null;
    public bool MandatoryAllergenSelectionTable { get; set; } = false;
    public string? ClaimSelectionTablesJson { get; set; } = null;
    public bool MandatoryClaimSelectionTable { get; set; } = false;
    /// <summary>
    /// Parsed and assigned to the domain object's Statuses property.
    /// </summary>
    public string? StatusSelectionsJson { get; set; } = null;
    public int? StatusId { get; set; } = null;
    public string? PriceDifferenceName { get; set; } = null;
    /// <summary>
    /// Has no initializer but still starts as false, the bool default.
    /// </summary>
    public bool AllowManualAnalysis { get; set; }
    public bool LiquidRecipe { get; set; } = false;
    public string? WhenUsedInMultiblendName { get; set; } = null;
    public int? MaterialPriceListId { get; set; } = null;
    public bool IgnoreIngredientRehydrationFactor { get; set; } = false;
    public bool AllowUpdateAsSubDuringCopy { get; set; } = false;

    /// <summary>
    /// Each call constructs a new RecipeTemplate and runs FromJson again on every non-null JSON
    /// column. The row itself is not changed.
    /// </summary>
    public RecipeTemplate ToDomainObject()
    {
        // A single object initializer does the whole mapping, and Ts is assigned null. For
        // example, a row whose DescriptionJson is null gets Description = new MultiLanguageText(),
        // while non-null LibraryValuesJson text is parsed into a LibraryValueCollection.
        var domainObject = new RecipeTemplate
        {
            Id = Id,
            Ts = null,
            CreatedOn = CreatedOn,
            CreatedBy = CreatedBy,
            ModifiedOn = ModifiedOn,
            ModifiedBy = ModifiedBy,

            Code = Code,
            Description = DescriptionJson != null ? DescriptionJson.FromJson<MultiLanguageText>() : new MultiLanguageText(),
            ExtendedDescription = ExtendedDescriptionJson != null ? ExtendedDescriptionJson.FromJson<MultiLanguageText>() : new MultiLanguageText(),
            FolderId = FolderId,
            DomainSubTypeName = DomainSubTypeName,
            AnimalTypeId = AnimalTypeId,
            IngredientPricelistId = IngredientPricelistId,
            BatchWeight = BatchWeight,
            ReferenceNutrientId= ReferenceNutrientId,
            ReferenceNutrientValue = ReferenceNutrientValue,
            OptimizeMinPricePerRefNutr = OptimizeMinPricePerRefNutr,
            NutrientSelectionTypeName = NutrientSelectionTypeName,
            NutrientSelectionValues = NutrientSelectionValuesJson != null ? NutrientSelectionValuesJson.FromJson<NutrientSelectionValueCollection>() : new NutrientSelectionValueCollection(),
            NutrientSelectionTables = NutrientSelectionTableJson != null ? NutrientSelectionTableJson.FromJson<NutrientSelectionTableSelectionValueCollection>() : new NutrientSelectionTableSelectionValueCollection(),
            ParameterSelections = ParameterSelectionsJson != null ? ParameterSelectionsJson.FromJson<ParameterSelectionValueCollection>() : new ParameterSelectionValueCollection(),
            TemplateSettings = SettingsJson != null ? SettingsJson.FromJson<FormulaTemplateSettings>() : new FormulaTemplateSettings(),
            ConstraintsParameterId = ConstraintsParameterId,
            ParameterConstraints = ParameterConstraintsJson != null ? ParameterConstraintsJson.FromJson<ParameterRecipeTemplateConstraintValueCollection>() : new ParameterRecipeTemplateConstraintValueCollection(),
            UndefinedParameterValueFormulaId = UndefinedParameterValueFormulaId,
            ModelAnimalGroupName = ModelAnimalGroupName,
            RequirementsEquationId = RequirementsEquationId,
            EvaluationEquationId = EvaluationEquationId,
            FinancialEquationId = FinancialEquationId,
            OptimizationEquationId = OptimizationEquationId,
            SetReferenceWhenOpeningFormula = SetReferenceWhenOpeningFormula,
            CompositionStateName = CompositionStateName,
            CompositionStateIncName = CompositionStateIncName,
            AutocorrectHighestAmount = AutocorrectHighestAmount,
            ExtraParameterInformationValues = ExtraParameterInformationValuesJson != null ? ExtraParameterInformationValuesJson.FromJson<ExtraParameterInformationValueCollection>() : new ExtraParameterInformationValueCollection(),
            ExtraGeneralParameterInformationValues = ExtraGeneralParameterInformationValuesJson != null ? ExtraGeneralParameterInformationValuesJson.FromJson<ExtraGeneralParameterInformationValueCollection>() : new ExtraGeneralParameterInformationValueCollection(),
            ExtraNutrientInformationValues = ExtraNutrientInformationValuesJson != null ? ExtraNutrientInformationValuesJson.FromJson<ExtraNutrientInformationValueCollection>() : new ExtraNutrientInformationValueCollection(),
            NutritionalInfoSettings = NutritionalInfoSettingsJson != null ? NutritionalInfoSettingsJson.FromJson<FormulaTemplateNutritionalInfoSettings>() : new FormulaTemplateNutritionalInfoSettings(),
            EvaporationMethodName = EvaporationMethodName,
            Evaporation = Evaporation,
            EvaporationTill = EvaporationTill,
            BlockedRecipe = BlockedRecipe,
            UseProduct = UseProduct,
            ShowDisplayUnitOnTop = ShowDisplayUnitOnTop,
            Premix = Premix,
            UserSettingsTableId = UserSettingsTableId,
            MandatoryNST = MandatoryNST,
            PricelistSourceName = PricelistSourceName,
            SwingUseConstraints = SwingUseConstraints,
            LibraryValues = LibraryValuesJson != null ? LibraryValuesJson.FromJson<LibraryValueCollection>() : new LibraryValueCollection(),
            PushPullFrameworkId = PushPullFrameworkId,
            NstSelectionTypeName = NstSelectionTypeName,
            NutrientSelectionTableFolders = NutrientSelectionTableFolderJson != null ? NutrientSelectionTableFolderJson.FromJson<EntityIdBlobCollection>() : new EntityIdBlobCollection(),
            DefaultNutrientSelectionTableId = DefaultNutrientSelectionTableId,
            ReferenceRecipeId = ReferenceRecipeId,
            SwingPeriod = SwingPeriod,
            AllergenSelectionTables = AllergenSelectionTablesJson != null ? AllergenSelectionTablesJson.FromJson<AllergenSelectionTableSelectionValueCollection>() : new AllergenSelectionTableSelectionValueCollection(),
            MandatoryAllergenSelectionTable = MandatoryAllergenSelectionTable,
            ClaimSelectionTables = ClaimSelectionTablesJson != null ? ClaimSelectionTablesJson.FromJson<ClaimSelectionTableSelectionValueCollection>() : new ClaimSelectionTableSelectionValueCollection(),
            MandatoryClaimSelectionTable = MandatoryClaimSelectionTable,
            Statuses = StatusSelectionsJson != null ? StatusSelectionsJson.FromJson<StatusSelectionValueCollection>() : new StatusSelectionValueCollection(),
            StatusId = StatusId,
            PriceDifferenceName = PriceDifferenceName,
            AllowManualAnalysis = AllowManualAnalysis,
            LiquidRecipe = LiquidRecipe,
            UseProductFromReferenceRecipe = UseProductFromReferenceRecipe,
            WhenUsedInMultiblendName = WhenUsedInMultiblendName,
            MaterialPriceListId = MaterialPriceListId,
            IgnoreIngredientRehydrationFactor = IgnoreIngredientRehydrationFactor,
            AllowUpdateAsSubDuringCopy = AllowUpdateAsSubDuringCopy
        };
        return domainObject;
    }
}
