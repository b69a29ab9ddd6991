/*
 * Carries a recipe's settings, composition and constraint collections through batch processing as
 * a mutable data object. Only NewlyAddedMaterialConstraints starts non-null; every other
 * collection, including ReplaceMaterialListReplaceWith, is null until assigned. A few read-only
 * properties derive flags and a mapping from the stored values on each read.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects.Formulas;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class RecipeDto
    {
        public List<MaterialConstraint> NewlyAddedMaterialConstraints { get; set; } = new List<MaterialConstraint>();

        public RecipeDto()
        {
        }

        public RecipeDto(int id)
        {
            Id = id;
        }

        public int Id { get; set; }
        public string Code { get; set; }
        public int CustomerId { get; set; }
        public int? ReferenceNutrientId { get; set; }
        public string DomainSubTypeName { get; set; }
        public string CompositionDisplayTypeNameOverride { get; set; }
        public double? VisualBatchWeight { get; set; }
        public double? ReferenceNutrientValue { get; set; }
        public double EvaporationFactor { get; set; }
        public double? TotalWeight { get; set; }
        public double? InclusionRate { get; set; }
        public bool PerBaseForAnalysisUnit { get; set; }
        public MaterialConstraintCollection MaterialConstraints { get; set; }
        public NutrientConstraintCollection NutrientConstraints { get; set; }
        public InternalMaterialConstraintCollection InternalMaterialConstraints { get; set; }
        public ExternalMaterialConstraintCollection ExternalMaterialConstraints { get; set; }
        public MainMaterialConstraintCollection MainMaterialConstraints { get; set; }
        public MaterialInfoCollection FormulaMaterialInfos { get; set; }
        public ConsolidatedMaterialConstraintCollection ConsolidatedMaterialConstraints { get; set; }

        public List<(NorrorelTypedId MaterialByOriginalProductId, NorrorelTypedId MaterialByNewProductId, bool ReAddedIfCompExists, bool ReAddedIfNotCompExists, bool ConvertedIfExist)> ReplaceMaterialListReplaceWith { get; set; }

        /// <summary>
        /// Projects each replacement tuple to its original and new material ids, dropping the three
        /// flags, into a new list on every read; Select throws ArgumentNullException if
        /// ReplaceMaterialListReplaceWith is still null.
        /// </summary>
        public List<(NorrorelTypedId MaterialByOriginalProductId, NorrorelTypedId MaterialByNewProductId)> ReplaceMaterialsMapping =>
            ReplaceMaterialListReplaceWith.Select(x => (x.MaterialByOriginalProductId, x.MaterialByNewProductId)).ToList();

        /// <summary>
        /// True only for the percentual recipe subtype with no TotalWeight; a set TotalWeight, even
        /// 0, turns it off.
        /// </summary>
        public bool ApplyFactor100ToComposition => DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name && TotalWeight == null;

        /// <summary>
        /// Both the reference nutrient id and its value must be present; either one alone gives
        /// false.
        /// </summary>
        public bool HasValidReferenceNutrientAndValue => ReferenceNutrientId.HasValue && ReferenceNutrientValue.HasValue;
        
        public bool HasAbsoluteComposition { get; set; }
        public bool FormulateAsConcentrate { get; set; }
        public CompositionValueCollection FormulaComposition { get; set; }
        public bool CalculateMaterialsQuantity { get; set; }
        public bool HasFloater { get; set; }
    }
}
