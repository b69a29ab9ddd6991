using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas;

public class RationDimensionRowModel :
    Norrorel.Framework.DomainObjectInterfaces.IFullRowModel
{
    // Implementation of `IHasDomainType`
    [JsonIgnore]
    public Norrorel.Framework.NorrorelEnums.NorrorelDomainType DomainType => BestmixDomainType.RationDimension;
    /// <summary>
    /// DomainTypeName is derived from DomainType on each read and, like it, is left out of JSON, so
    /// neither has to be stored with the row.
    /// </summary>
    [JsonIgnore]
    public string DomainTypeName => DomainType.Name;

    public int Id { get; set; }
    public string Ts { get; set; }
    public System.DateTime CreatedOn { get; set; }
    public string CreatedBy { get; set; }
    public System.DateTime ModifiedOn { get; set; }
    public string ModifiedBy { get; set; }
    public int FormulaId { get; set; }
    public int DimensionId { get; set; }
    public string CompositionJson { get; set; }
    [JsonIgnore]
    public CompositionValueCollection Composition { get; set; }
    public string MaterialConstraintsJson { get; set; }
    [JsonIgnore]
    public MaterialConstraintCollection MaterialConstraints { get; set; }
    public string NutrientConstraintsJson { get; set; }
    /// <summary>
    /// Maps to the domain object's Analysis property, which has a different name from this column.
    /// </summary>
    public string AnalysisValuesJson { get; set; }
    public string ConsolidatedMaterialConstraintsJson { get; set; }
    public string IngredientOverlaysJson { get; set; }
    /// <summary>
    /// Nullable and copied as is, unlike the JSON columns, which get an empty default when null.
    /// </summary>
    public int? FloaterId { get; set; }
    public string FloaterTypeName { get; set; }
    /// <summary>
    /// The Material...Json columns feed properties whose words run in the other order: this one
    /// becomes ExternalMaterialConstraints, the next becomes InternalMaterialConstraints, and
    /// MaterialExternalValuesJson becomes ExternalMaterialValues.
    /// </summary>
    public string MaterialExternalConstraintsJson { get; set; }
    public string MaterialInternalConstraintsJson { get; set; }
    /// <summary>
    /// The basis and concentrate constraints deserialize into the same NutrientConstraintCollection
    /// type as NutrientConstraintsJson, each into its own property.
    /// </summary>
    public string BasisNutrientConstraintsJson { get; set; }
    public string ConcentrateNutrientConstraintsJson { get; set; }
    public string GeneralConstraintsJson { get; set; }
    public bool FloaterIsConcentrate { get; set; }
    public string MainMaterialConstraintsJson { get; set; }
    public string ParameterValuesJson { get; set; }
    public string ReferenceValuesOnTopJson { get; set; }
    public string ConsolidatedCompositionJson { get; set; }
    public string AnalysisRemarkJson { get; set; }
    public string CompositionRemarkJson { get; set; }
    public string MaterialExternalValuesJson { get; set; }

    /// <summary>
    /// Each JSON column is tested only against null: a null column gets a freshly constructed empty
    /// instance, and any other string is handed to FromJson with no further checks. Example: a row
    /// whose GeneralConstraintsJson is null yields a RationDimension with an empty
    /// GeneralConstraintCollection, while a row holding serialized constraints yields the
    /// deserialized collection.
    /// </summary>
    public RationDimension ToDomainObject() =>
        new RationDimension
        {
            Id = Id,
            Ts = Ts,
            CreatedOn = CreatedOn,
            CreatedBy = CreatedBy,
            ModifiedOn = ModifiedOn,
            ModifiedBy = ModifiedBy,
            FormulaId = FormulaId,
            DimensionId = DimensionId,
            MaterialConstraints = (MaterialConstraintsJson != null) ? MaterialConstraintsJson.FromJson<MaterialConstraintCollection>() : new MaterialConstraintCollection(),
            NutrientConstraints = (NutrientConstraintsJson != null) ? NutrientConstraintsJson.FromJson<NutrientConstraintCollection>() : new NutrientConstraintCollection(),
            Composition = (CompositionJson != null) ? CompositionJson.FromJson<CompositionValueCollection>() : new CompositionValueCollection(),
            Analysis = (AnalysisValuesJson != null) ? AnalysisValuesJson.FromJson<AnalysisValueCollection>() : new AnalysisValueCollection(),
            ConsolidatedMaterialConstraints = (ConsolidatedMaterialConstraintsJson != null) ? ConsolidatedMaterialConstraintsJson.FromJson<ConsolidatedMaterialConstraintCollection>() : new ConsolidatedMaterialConstraintCollection(),
            IngredientOverlays = (IngredientOverlaysJson != null) ? IngredientOverlaysJson.FromJson<EntityIngredientOverlaysCollection>() : new EntityIngredientOverlaysCollection(),
            FloaterId = FloaterId,
            FloaterTypeName = FloaterTypeName,
            ExternalMaterialConstraints = (MaterialExternalConstraintsJson != null) ? MaterialExternalConstraintsJson.FromJson<ExternalMaterialConstraintCollection>() : new ExternalMaterialConstraintCollection(),
            InternalMaterialConstraints = (MaterialInternalConstraintsJson != null) ? MaterialInternalConstraintsJson.FromJson<InternalMaterialConstraintCollection>() : new InternalMaterialConstraintCollection(),
            BasisNutrientConstraints = (BasisNutrientConstraintsJson != null) ? BasisNutrientConstraintsJson.FromJson<NutrientConstraintCollection>() : new NutrientConstraintCollection(),
            ConcentrateNutrientConstraints = (ConcentrateNutrientConstraintsJson != null) ? ConcentrateNutrientConstraintsJson.FromJson<NutrientConstraintCollection>() : new NutrientConstraintCollection(),
            GeneralConstraints = (GeneralConstraintsJson != null) ? GeneralConstraintsJson.FromJson<GeneralConstraintCollection>() : new GeneralConstraintCollection(),
            FloaterIsConcentrate = FloaterIsConcentrate,
            MainMaterialConstraints = (MainMaterialConstraintsJson != null) ? MainMaterialConstraintsJson.FromJson<MainMaterialConstraintCollection>() : new MainMaterialConstraintCollection(),
            ParameterValues = (ParameterValuesJson != null) ? ParameterValuesJson.FromJson<ParameterValueCollection>() : new ParameterValueCollection(),
            ReferenceValuesOnTop = (ReferenceValuesOnTopJson != null) ? ReferenceValuesOnTopJson.FromJson<FormulaReferenceValuesOnTop>() : new FormulaReferenceValuesOnTop(),
            ConsolidatedComposition = (ConsolidatedCompositionJson != null) ? ConsolidatedCompositionJson.FromJson<ConsolidatedComposition>() : new ConsolidatedComposition(),
            AnalysisRemark = (AnalysisRemarkJson != null) ? AnalysisRemarkJson.FromJson<AnalysisRemarkValueCollection>() : new AnalysisRemarkValueCollection(),
            CompositionRemark = (CompositionRemarkJson != null) ? CompositionRemarkJson.FromJson<CompositionRemarkValueCollection>() : new CompositionRemarkValueCollection(),
            ExternalMaterialValues = (MaterialExternalValuesJson != null) ? MaterialExternalValuesJson.FromJson<ExternalMaterialValueCollection>() : new ExternalMaterialValueCollection(),
        };
}
