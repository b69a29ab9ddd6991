/*
 * Gives products new version numbers from the stored versions of matching (Code, SiteId,
 * CustomerId) entries, starting at the configured start for versions stored as 0.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Business.Helpers.Formulas.PostProcessing;

public class GenerateProductVersionsHelper
{
    /// <summary>
    /// First version given to a product whose stored version is 0; it is 1 when the setting is
    /// unset.
    /// </summary>
    private readonly int _productVersionStart;

    public GenerateProductVersionsHelper(IBestmixSharedBusinessServices businessServices)
    {
        _productVersionStart = businessServices.ApplicationSettings.ProductVersionStart.GetValueOrDefault(1);
    }
    
    /// <summary>
    /// Products with no matching entry keep their version, and a null version list changes nothing.
    /// </summary>
    public void SetProductVersions(OverwritableCollection<Product> products,
        IEnumerable<FormulaProductVersion> productVersions)
    {
        if (productVersions == null) return;

        // ToDictionary throws if two versions share the same Code, SiteId and CustomerId.
        var productVersionsDict = productVersions.ToDictionary(x => new
        {
            x.Code,
            x.SiteId,
            x.CustomerId
        },
            x => x.Version);

        foreach (var product in products.Cast<Product>())
        {
            {
                if (productVersionsDict.TryGetValue(new
                {
                    product.Code,
                    product.SiteId,
                    product.CustomerId
                }, out int value))
                {
                    if (value == 0)
                    {
                        product.ActiveVersion = true;
                        product.ActiveVersionReadOnly = true;
                        // With start 5, value becomes 4, so the product gets version 5 below.
                        value = _productVersionStart - 1;
                    }
                    // The dictionary is written back as well, so a later product with the same key
                    // counts on: stored 3 gives 4, then 5.
                    product.Version = productVersionsDict[new
                    {
                        product.Code,
                        product.SiteId,
                        product.CustomerId
                    }] = value + 1;
                }
            }
        }
    }
}
