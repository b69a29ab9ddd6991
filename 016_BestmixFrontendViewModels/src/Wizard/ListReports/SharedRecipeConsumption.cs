/*
 * Shared state for the recipe consumption report pages: included ingredient, recipe and product
 * ids, recipe-to-active-product links, plus configuration, layout and change flags.
 */
using System;
using System.Collections.Generic;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.ListReports;

public class SharedRecipeConsumption : ISharedRecipeConsumption
{
    #region Properties

    public List<int> IncludedIngredientIds { get; set; }

    public List<int> IncludedRecipeIds { get; set; }

    public List<int> IncludedProductIds { get; set; }

    /// <summary>
    /// Each tuple pairs two ids, a recipe id and a linked active product id, so one recipe can
    /// appear in several tuples.
    /// </summary>
    public List<Tuple<int, int>> RecipeIdsWithLinkedActiveProductIds { get; set; }

    public Configuration Configuration { get; set; }

    public bool HasPendingChanges { get; set; }

    public bool IndividualSelectionChanged { get; set; }

    public string Layout { get; set; }

    /// <summary>
    /// Computed from the configuration settings on each read, so it throws while Configuration is
    /// null.
    /// </summary>
    public int? SpreadsheetDefinitionId => Configuration.Settings.SpreadsheetDefinitionId;

    #endregion
}
