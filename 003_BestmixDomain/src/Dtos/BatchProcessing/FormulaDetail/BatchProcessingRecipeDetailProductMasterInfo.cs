/*
 * Collects validation flags per product master id in a dictionary. Each call to the setter updates
 * only the flags it is given and creates the entry on first use.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.BatchProcessing.FormulaDetail;

public class BatchProcessingRecipeDetailProductMasterInfo
{
    public void SetProductMasterValidationResult(int productMasterId, bool? notUnique = null,
        bool? noUpdateRights = null, bool? noUpdateRightsOnProducts = null)
    {
        // addToMemory is true when the id already has an entry. The found object is then changed
        // in place and not added a second time.
        var addToMemory = ProductMasterValidationResults.TryGetValue(productMasterId, out var validationInfo);

        if (validationInfo == null)
            validationInfo = new ProductMasterValidationResult();

        // A null argument keeps the current flag; on a new entry that flag is false. Calling with
        // (5, notUnique: true) and then (5, noUpdateRights: true) leaves entry 5 with both flags
        // true.
        validationInfo.NotUnique = notUnique ?? validationInfo.NotUnique;
        validationInfo.NoUpdateRights = noUpdateRights ?? validationInfo.NoUpdateRights;
        validationInfo.NoUpdateRightsOnProducts = noUpdateRightsOnProducts ?? validationInfo.NoUpdateRightsOnProducts;

        if (!addToMemory)
            ProductMasterValidationResults.Add(productMasterId, validationInfo);
    }

    public Dictionary<int, ProductMasterValidationResult> ProductMasterValidationResults { get; set; } = new();

    /// <summary>
    /// All three flags start false until a call to SetProductMasterValidationResult sets them.
    /// </summary>
    public class ProductMasterValidationResult
    {
        public bool NotUnique { get; set; } = false;
        public bool NoUpdateRights { get; set; } = false;
        public bool NoUpdateRightsOnProducts { get; set; } = false;
    }

}
