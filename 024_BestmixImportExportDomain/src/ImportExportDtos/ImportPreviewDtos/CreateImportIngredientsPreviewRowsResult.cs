/*
 * Result of preparing an ingredient import preview. It carries the log and success of an
 * ImportResult together with the nutrients, the ingredients, the site and customer overlays, and
 * the ids of nutrients calculated by equation. On-product and on-dry-matter preview rows are kept
 * in two separate lists.
 */
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.ImportExport;

namespace Bestmix.ImportExport.Domain.ImportExportDtos.ImportPreviewDtos;

public class CreateImportIngredientsPreviewRowsResult : ImportResult, IImportPreviewResult
{
    public CreateImportIngredientsPreviewRowsResult()
    {
    }

    public CreateImportIngredientsPreviewRowsResult(ImportResult importResult, List<int> tempStoreIds, List<INutrient> nutrients,
        List<Ingredient> ingredients, Dictionary<int, Dictionary<int, IngredientSiteOverlay>> siteOverlaysBySiteIdByIngredientId,
        Dictionary<int, Dictionary<int, IngredientCustomerOverlay>> customerOverlaysByCustomerIdByIngredientId,
        HashSet<int> calculatedByEquationNutrientIds)
    {
        Log = importResult.Log;
        Success = importResult.Success;

        Nutrients = nutrients;
        Ingredients = ingredients;
        TempStoreIds = tempStoreIds;
        CalculatedByEquationNutrientIds = calculatedByEquationNutrientIds;
        SiteOverlaysBySiteIdByIngredientId = siteOverlaysBySiteIdByIngredientId;
        CustomerOverlaysByCustomerIdByIngredientId = customerOverlaysByCustomerIdByIngredientId;
        // Only this constructor starts both preview row lists empty; with the parameterless one
        // they stay null.
        OnProductPreviewRows = [];
        OnDryMatterPreviewRows = [];
    }

    public List<int>? TempStoreIds { get; set; }
    public List<INutrient>? Nutrients { get; set; }
    /// <summary>
    /// Neither constructor sets this, so it stays null until assigned.
    /// </summary>
    public List<string>? NewNutrientCodes { get; set; }
    /// <summary>
    /// A HashSet, so each nutrient id is held once and membership checks take constant time.
    /// </summary>
    public HashSet<int>? CalculatedByEquationNutrientIds { get; set; }
    public List<Ingredient>? Ingredients { get; set; }
    public Dictionary<int, Dictionary<int, IngredientSiteOverlay>>? SiteOverlaysBySiteIdByIngredientId { get; set; }

    public Dictionary<int, Dictionary<int, IngredientCustomerOverlay>>? CustomerOverlaysByCustomerIdByIngredientId
    {
        get;
        set;
    }

    public List<ImportIngredientPreviewRow>? OnProductPreviewRows { get; set; }
    public List<ImportIngredientPreviewRow>? OnDryMatterPreviewRows { get; set; }
}
