/*
 * Extends the create products state with the post-processing type name for copying sites,
 * additional recipes (as ids and as objects), formula selection items, a page count, a copy flag
 * and an entity lock helper.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Wizard.CreateLabels;
using Bestmix.Frontend.ViewModels.Wizard.CreateProducts;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateMultipleSitesProducts;

/// <summary>
/// Run-time variabelen tbv maken producten voor meerdere sites.
/// </summary>
public interface ISharedCreateProductsMultipleSites
    : ISharedCreateProducts
{
    string CopySitesPostProcessingTypeName { get; set; }

    List<int> AdditionalRecipeIds { get; set; }
    List<Recipe> AdditionalRecipes { get; set; }

    List<FormulaSelectionItem> FormulaSelectionItems { get; set; }

    /// <summary>
    /// PageCount and ExecuteCopy are read-only through this interface, so their values come from
    /// the implementation.
    /// </summary>
    int PageCount { get; }

    bool ExecuteCopy { get; }

    EntityLockHelper EntityLockHelper { get; set; }
}
