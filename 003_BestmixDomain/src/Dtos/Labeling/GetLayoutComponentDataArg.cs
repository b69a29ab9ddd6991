/*
 * Bundles the inputs that identify one layout component's data request: print settings,
 * declaration, component type and id, the nutrient, allergen and claim set ids, and a list of
 * parameter ids. Only the nutrient set used for RI can be null.
 */
using Bestmix.Domain.Blobs.Labels;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Labeling
{
    public class GetLayoutComponentDataArg
    {
        /// <summary>
        /// Each argument is stored as given. The parameter id list is kept by reference, so later
        /// changes the caller makes to that list show up here.
        /// </summary>
        public GetLayoutComponentDataArg(LabelPrintSettings printSettings,
            string layoutComponentType, int layoutComponentId,
            LabelDeclaration declaration,
            int nutrientSetId,
            int? nutrientSetForRiId,
            int allergenSetId,
            int claimSetId,
            List<int> parameterIds)
        {
            LayoutComponentType = layoutComponentType;
            LayoutComponentId = layoutComponentId;
            NutrientSetId = nutrientSetId;
            NutrientSetForRiId = nutrientSetForRiId;
            AllergenSetId = allergenSetId;
            ClaimSetId = claimSetId;
            PrintSettings = printSettings;
            Declaration = declaration;
            ParameterIds = parameterIds;
        }
        public string LayoutComponentType { get; set; }
        public int LayoutComponentId { get; set; }
        public int NutrientSetId { get; set; }
        public int? NutrientSetForRiId { get; set; }
        public int AllergenSetId { get; set; }
        public int ClaimSetId { get; set; }
        public LabelPrintSettings PrintSettings { get; set; }
        public LabelDeclaration Declaration { get; set; }
        public List<int> ParameterIds { get; set; }
    }
}
