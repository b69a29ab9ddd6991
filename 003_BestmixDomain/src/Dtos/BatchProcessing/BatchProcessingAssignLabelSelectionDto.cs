/*
 * Pairs a recipe and an optional product master with label settings, and has settable slots for a
 * product master status, a new product master and an error with parameters.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Dtos.BatchProcessing;

public class BatchProcessingAssignLabelSelectionDto
{
    public BatchProcessingAssignLabelSelectionDto(int productMasterId, int recipeId, RecipeLabelSettingsValueCollection recipeLabelSettingsJson)
    {
        ProductMasterId = productMasterId;
        RecipeId = recipeId;
        RecipeLabelSettingsJson = recipeLabelSettingsJson;
    }
    /// <summary>
    /// This constructor leaves ProductMasterId and RecipeLabelSettingsJson null, RecipeId zero and
    /// ProductMasterStatus at its enum default.
    /// </summary>
    public BatchProcessingAssignLabelSelectionDto()
    {
    }

    #region Properties
    public int RecipeId { get; set; }

    public int? ProductMasterId { get; set; }

    public RecipeLabelSettingsValueCollection? RecipeLabelSettingsJson { get; set; }

    public ProductMasterStatus ProductMasterStatus { get; set; }

    public ProductMaster? NewProductMaster { get; set; }

    public TokenWithParameters? Error { get; set; }
    #endregion
}
