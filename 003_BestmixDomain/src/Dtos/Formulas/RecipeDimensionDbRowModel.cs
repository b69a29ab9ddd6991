/*
 * Maps one stored recipe dimension row, as read from the database, to a RecipeDimensionRowModel.
 * ToRowModel copies most columns, plain values and JSON text alike, across unchanged. Only the
 * material constraints and composition JSON are also parsed into typed collections, and a null
 * column there gives an empty collection. The binary Timestamp is turned into the string Ts.
 */
using System;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainInterfaces;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class RecipeDimensionDbRowModel
    {
        public int Id { get; set; }

        public int FormulaId { get; set; }

        public int DimensionId { get; set; }

        /// <summary>
        /// Held as raw JSON text; ToRowModel parses it into a MaterialConstraintCollection and also
        /// passes the text on.
        /// </summary>
        public string MaterialConstraintsJson { get; set; }

        public string NutrientConstraintsJson { get; set; }

        /// <summary>
        /// Parsed into a CompositionValueCollection by ToRowModel, and the raw text is passed on
        /// too.
        /// </summary>
        public string CompositionJson { get; set; }

        public string AnalysisValuesJson { get; set; }

        /// <summary>
        /// ToRowModel reads the first eight of these bytes as a long, so the array must be non-null
        /// and at least eight bytes long or BitConverter throws.
        /// </summary>
        public byte[] Timestamp { get; set; }

        public DateTime CreatedOn { get; set; }

        public string CreatedBy { get; set; }

        public DateTime ModifiedOn { get; set; }

        public string ModifiedBy { get; set; }

        public string ConsolidatedMaterialConstraintsJson { get; set; }

        public string IngredientOverlaysJson { get; set; }

        /// <summary>
        /// FloaterId is nullable while FloaterIsConcentrate is a plain bool, so a row with no
        /// floater still carries false for it.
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

        public double EvaporationFactor { get; set; }

        public bool SwingUseConstraints { get; set; }

        public string SwingDeviationsJson { get; set; }

        public string RecipeDeclarationSettingsJson { get; set; }

        public string AnalysisRemarkJson { get; set; }

        public string CompositionRemarkJson { get; set; }

        public string IngoingNutrientConstraintsJson { get; set; }

        public string MaterialExternalValuesJson { get; set; }

        /// <summary>
        /// Builds the row model in one object initializer. Apart from the two parsed collections
        /// and Ts, every value is copied as is, so the other JSON columns stay unparsed strings.
        /// </summary>
        public RecipeDimensionRowModel ToRowModel()
        {
            // Ts comes from BitConverter in the machine's byte order and is written as a decimal
            // string; on a little-endian machine, bytes 1,0,0,0,0,0,0,0 give "1". A null
            // MaterialConstraintsJson or CompositionJson yields a new empty collection instead of
            // null, so callers need no null check on those two.
            return new RecipeDimensionRowModel
            {
                Id = Id,
                Ts = BitConverter.ToInt64(Timestamp, 0).ToString(),
                CreatedOn = CreatedOn,
                CreatedBy = CreatedBy,
                ModifiedOn = ModifiedOn,
                ModifiedBy = ModifiedBy,
                FormulaId = FormulaId,
                DimensionId = DimensionId,
                MaterialConstraints = MaterialConstraintsJson != null ? MaterialConstraintsJson.FromJson<MaterialConstraintCollection>() : new(),
                MaterialConstraintsJson = MaterialConstraintsJson,
                NutrientConstraintsJson = NutrientConstraintsJson,
                Composition = CompositionJson != null ? CompositionJson.FromJson<CompositionValueCollection>() : new(),
                CompositionJson = CompositionJson,
                AnalysisValuesJson = AnalysisValuesJson,
                ConsolidatedMaterialConstraintsJson = ConsolidatedMaterialConstraintsJson,
                IngredientOverlaysJson = IngredientOverlaysJson,
                FloaterId = FloaterId,
                FloaterTypeName = FloaterTypeName,
                MaterialExternalConstraintsJson = MaterialExternalConstraintsJson,
                MaterialInternalConstraintsJson = MaterialInternalConstraintsJson,
                FloaterIsConcentrate = FloaterIsConcentrate,
                MainMaterialConstraintsJson = MainMaterialConstraintsJson,
                ParameterValuesJson = ParameterValuesJson,
                ReferenceValuesOnTopJson = ReferenceValuesOnTopJson,
                ConcentrateRatioConstraintsJson = ConcentrateRatioConstraintsJson,
                CalculatedMinMaxNutrientConstraintsJson = CalculatedMinMaxNutrientConstraintsJson,
                CalculatedMinMaxConcentrateRatioConstraintsJson = CalculatedMinMaxConcentrateRatioConstraintsJson,
                ConsolidatedCompositionJson = ConsolidatedCompositionJson,
                UsedMainMaterialConstraintsJson = UsedMainMaterialConstraintsJson,
                ListIngredientsSettingsJson = ListIngredientsSettingsJson,
                ReasonForChange = ReasonForChange,
                EvaporationFactor = EvaporationFactor,
                SwingUseConstraints = SwingUseConstraints,
                SwingDeviationsJson = SwingDeviationsJson,
                RecipeDeclarationSettingsJson = RecipeDeclarationSettingsJson,
                AnalysisRemarkJson = AnalysisRemarkJson,
                CompositionRemarkJson = CompositionRemarkJson,
                IngoingNutrientConstraintsJson = IngoingNutrientConstraintsJson,
                MaterialExternalValuesJson = MaterialExternalValuesJson
            };
        }
    }
}
