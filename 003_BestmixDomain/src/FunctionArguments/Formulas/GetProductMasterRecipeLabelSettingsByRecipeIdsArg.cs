/*
 * Carries the input for looking up product master recipe label settings in one of two forms. The
 * first form is a list of recipe ids with label definition ids and a product master creation flag.
 * The second form is batch label selection rows with label definitions keyed by id. The
 * parameterless constructor leaves every property at its default so it can be set afterwards.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class GetProductMasterRecipeLabelSettingsByRecipeIdsArg : CustomFunctionArgument
    {
        public GetProductMasterRecipeLabelSettingsByRecipeIdsArg() { }
        public GetProductMasterRecipeLabelSettingsByRecipeIdsArg(
            List<int> recipeIds,
            bool createProductMasters,
            List<int> labelDefinitionIds)
        {
            RecipeIds = recipeIds;
            CreateProductMasters = createProductMasters;
            LabelDefinitionIds = labelDefinitionIds;
        }

        /// <summary>
        /// Selection form: both id lists end up null, and CreateProductMasters stays at its default
        /// of false.
        /// </summary>
        public GetProductMasterRecipeLabelSettingsByRecipeIdsArg(
            List<BatchProcessingAssignLabelSelectionDto> batchProcessingAssignLabelSelectionDtos,
            Dictionary<int, LabelDefinition> labelDefinitionsById)
        {
            RecipeIds = null;
            LabelDefinitionIds = null;

            BatchProcessingAssignLabelSelectionDtos = batchProcessingAssignLabelSelectionDtos;
            LabelDefinitionsById = labelDefinitionsById;
        }

        public List<int> RecipeIds { get; set; }

        public bool CreateProductMasters { get; set; }

        public List<int> LabelDefinitionIds { get; set; }

        public List<BatchProcessingAssignLabelSelectionDto> BatchProcessingAssignLabelSelectionDtos { get; set; }

        public Dictionary<int, LabelDefinition> LabelDefinitionsById { get; set; }
    }
}
