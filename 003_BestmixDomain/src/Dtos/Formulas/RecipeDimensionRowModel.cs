using System;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas
{
    /// <summary>
    /// Implements IFullRowModel. DomainType and DomainTypeName are computed and marked JsonIgnore,
    /// so serializing the row carries only the stored columns.
    /// </summary>
    public class RecipeDimensionRowModel : IFullRowModel
    {
        [JsonIgnore] public NorrorelDomainType DomainType => BestmixDomainType.RecipeDimension;
        /// <summary>
        /// Derived from DomainType on each read, so it always reports the RecipeDimension type's
        /// name.
        /// </summary>
        [JsonIgnore] public string DomainTypeName => DomainType.Name;
        public int Id { get; set; }
        public string Ts { get; set; }
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string ModifiedBy { get; set; }
        public int FormulaId { get; set; }
        public int DimensionId { get; set; }
        public string CompositionJson { get; set; }
        /// <summary>
        /// JsonIgnore keeps this out of JSON output, so only the string form above is serialized.
        /// </summary>
        [JsonIgnore] public CompositionValueCollection Composition { get; set; }
        public string MaterialConstraintsJson { get; set; }
        [JsonIgnore] public MaterialConstraintCollection MaterialConstraints { get; set; }
        public string NutrientConstraintsJson { get; set; }
        /// <summary>
        /// Becomes the domain object's Analysis property, not a property named after this column.
        /// </summary>
        public string AnalysisValuesJson { get; set; }
        public string ConsolidatedMaterialConstraintsJson { get; set; }
        public string IngredientOverlaysJson { get; set; }
        /// <summary>
        /// Nullable and copied as is, so a row with no floater id gives a null FloaterId on the
        /// domain object.
        /// </summary>
        public int? FloaterId { get; set; }
        public string FloaterTypeName { get; set; }
        public string MaterialExternalConstraintsJson { get; set; }
        public string MaterialInternalConstraintsJson { get; set; }
        public bool FloaterIsConcentrate { get; set; }
        public string MainMaterialConstraintsJson { get; set; }
        public string ParameterValuesJson { get; set; }
        public string ReferenceValuesOnTopJson { get; set; }
        public string ConcentrateRatioConstraintsJson { get; set; }
        public string CalculatedMinMaxNutrientConstraintsJson { get; set; }
        public string CalculatedMinMaxConcentrateRatioConstraintsJson { get; set; }
        public string ConsolidatedCompositionJson { get; set; }
        public string UsedMainMaterialConstraintsJson { get; set; }
        public string ListIngredientsSettingsJson { get; set; }
        public string ReasonForChange { get; set; }
        /// <summary>
        /// Non-nullable, unlike FloaterId, so the domain object always receives a number here, 0 if
        /// never set.
        /// </summary>
        public double EvaporationFactor { get; set; }
        public bool SwingUseConstraints { get; set; }
        public string SwingDeviationsJson { get; set; }
        public string RecipeDeclarationSettingsJson { get; set; }
        public string AnalysisRemarkJson { get; set; }
        public string CompositionRemarkJson { get; set; }
        public string IngoingNutrientConstraintsJson { get; set; }
        /// <summary>
        /// Maps to ExternalMaterialValues on the domain object.
        /// </summary>
        public string MaterialExternalValuesJson { get; set; }

        /// <summary>
        /// Builds a new RecipeDimension in one object initializer. Every blob follows the same
        /// rule: only a null string falls back to new T(), and any other string, including an empty
        /// one, is handed to FromJson, so whatever FromJson returns or throws for that text passes
        /// straight through. For example, a null NutrientConstraintsJson gives an empty
        /// NutrientConstraintCollection, while a non-null JSON text is deserialized into one.
        /// Nothing is cached, so each call parses all the strings again and returns a distinct
        /// object.
        /// </summary>
        public RecipeDimension ToDomainObject()
        {
            // The order within the initializer carries no dependency, because each assignment
            // reads only this row's own properties.
            var tr = new RecipeDimension
            {
                Id = Id,
                Ts = Ts,
                CreatedOn = CreatedOn,
                CreatedBy = CreatedBy,
                ModifiedOn = ModifiedOn,
                ModifiedBy = ModifiedBy,
                FormulaId = FormulaId,
                DimensionId = DimensionId,
                MaterialConstraints = MaterialConstraintsJson != null ? MaterialConstraintsJson.FromJson<MaterialConstraintCollection>() : new MaterialConstraintCollection(),
                NutrientConstraints = NutrientConstraintsJson != null ? NutrientConstraintsJson.FromJson<NutrientConstraintCollection>() : new NutrientConstraintCollection(),
                Composition = CompositionJson != null ? CompositionJson.FromJson<CompositionValueCollection>() : new CompositionValueCollection(),
                Analysis = AnalysisValuesJson != null ? AnalysisValuesJson.FromJson<AnalysisValueCollection>() : new AnalysisValueCollection(),
                ConsolidatedMaterialConstraints = ConsolidatedMaterialConstraintsJson != null ? ConsolidatedMaterialConstraintsJson.FromJson<ConsolidatedMaterialConstraintCollection>() : new ConsolidatedMaterialConstraintCollection(),
                IngredientOverlays = IngredientOverlaysJson != null ? IngredientOverlaysJson.FromJson<EntityIngredientOverlaysCollection>() : new EntityIngredientOverlaysCollection(),
                FloaterId = FloaterId,
                FloaterTypeName = FloaterTypeName,
                ExternalMaterialConstraints = MaterialExternalConstraintsJson != null ? MaterialExternalConstraintsJson.FromJson<ExternalMaterialConstraintCollection>() : new ExternalMaterialConstraintCollection(),
                InternalMaterialConstraints = MaterialInternalConstraintsJson != null ? MaterialInternalConstraintsJson.FromJson<InternalMaterialConstraintCollection>() : new InternalMaterialConstraintCollection(),
                FloaterIsConcentrate = FloaterIsConcentrate,
                MainMaterialConstraints = MainMaterialConstraintsJson != null ? MainMaterialConstraintsJson.FromJson<MainMaterialConstraintCollection>() : new MainMaterialConstraintCollection(),
                ParameterValues = ParameterValuesJson != null ? ParameterValuesJson.FromJson<ParameterValueCollection>() : new ParameterValueCollection(),
                ReferenceValuesOnTop = ReferenceValuesOnTopJson != null ? ReferenceValuesOnTopJson.FromJson<FormulaReferenceValuesOnTop>() : new FormulaReferenceValuesOnTop(),
                ConcentrateRatioConstraints = ConcentrateRatioConstraintsJson != null ? ConcentrateRatioConstraintsJson.FromJson<ConcentrateRatioConstraintCollection>() : new ConcentrateRatioConstraintCollection(),
                CalculatedMinMaxNutrientConstraints = CalculatedMinMaxNutrientConstraintsJson != null ? CalculatedMinMaxNutrientConstraintsJson.FromJson<CalculatedMinMaxNutrientConstraintCollection>() : new CalculatedMinMaxNutrientConstraintCollection(),
                CalculatedMinMaxConcentrateRatioConstraints = CalculatedMinMaxConcentrateRatioConstraintsJson != null ? CalculatedMinMaxConcentrateRatioConstraintsJson.FromJson<CalculatedMinMaxConcentrateRatioConstraintCollection>() : new CalculatedMinMaxConcentrateRatioConstraintCollection(),
                ConsolidatedComposition = ConsolidatedCompositionJson != null ? ConsolidatedCompositionJson.FromJson<ConsolidatedComposition>() : new ConsolidatedComposition(),
                UsedMainMaterialConstraints = UsedMainMaterialConstraintsJson != null ? UsedMainMaterialConstraintsJson.FromJson<UsedMainMaterialConstraintCollection>() : new UsedMainMaterialConstraintCollection(),
                ListIngredientsSettings = ListIngredientsSettingsJson != null ? ListIngredientsSettingsJson.FromJson<ListIngredientsSettings>() : new ListIngredientsSettings(),
                ReasonForChange = ReasonForChange,
                EvaporationFactor = EvaporationFactor,
                SwingUseConstraints = SwingUseConstraints,
                SwingDeviations = SwingDeviationsJson != null ? SwingDeviationsJson.FromJson<SwingDeviations>() : new SwingDeviations(),
                RecipeDeclarationSettings = RecipeDeclarationSettingsJson != null ? RecipeDeclarationSettingsJson.FromJson<RecipeDeclarationSettings>() : new RecipeDeclarationSettings(),
                AnalysisRemark = AnalysisRemarkJson != null ? AnalysisRemarkJson.FromJson<AnalysisRemarkValueCollection>() : new AnalysisRemarkValueCollection(),
                CompositionRemark = CompositionRemarkJson != null ? CompositionRemarkJson.FromJson<CompositionRemarkValueCollection>() : new CompositionRemarkValueCollection(),
                IngoingNutrientConstraints = IngoingNutrientConstraintsJson != null ? IngoingNutrientConstraintsJson.FromJson<IngoingNutrientConstraintCollection>() : new IngoingNutrientConstraintCollection(),
                ExternalMaterialValues = MaterialExternalValuesJson != null ? MaterialExternalValuesJson.FromJson<ExternalMaterialValueCollection>() : new ExternalMaterialValueCollection(),
            };
            return tr;
        }
    }
}
