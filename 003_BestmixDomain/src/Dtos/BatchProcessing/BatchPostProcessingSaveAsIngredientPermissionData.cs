/*
 * Records which ingredient templates may be read and which ingredients, price lists and overlays
 * may be updated; ints identify templates, ingredients and price lists, while domain-key strings
 * identify overlays.
 */
namespace Bestmix.Domain.Dtos.BatchProcessing;

public class BatchPostProcessingSaveAsIngredientPermissionData
{
    public BatchPostProcessingSaveAsIngredientPermissionData()
    {
        // All sets start empty, so an id missing from a set means no permission was recorded for
        // it.
        IngredientTemplateIdsWithReadPermissions = [];

        IngredientIdsWithUpdatePermissions = [];
        IngredientOverlayDomainKeysWithUpdatePermissions = [];

        IngredientPricelistIdsWithUpdatePermissions = [];
        IngredientPricelistOverlayDomainKeysWithUpdatePermissions = [];
    }

    public HashSet<int> IngredientTemplateIdsWithReadPermissions { get; }

    public HashSet<int> IngredientIdsWithUpdatePermissions { get; }

    public HashSet<string> IngredientOverlayDomainKeysWithUpdatePermissions { get; }

    public HashSet<int> IngredientPricelistIdsWithUpdatePermissions { get; }

    public HashSet<string> IngredientPricelistOverlayDomainKeysWithUpdatePermissions { get; }
}
